/*
 * Supplies delivery-zone data for a map screen: a shape holding deliveries, pickup points, zone
 * polygons and driver flags, plus a method that wraps a server response with a fixed set of four
 * hard-coded zones. Zones travel as PolygonData records whose colors are hex strings and whose
 * outlines are lists of PositionData latitude/longitude pairs. GetPolygon turns those records into
 * GoogleMaps Polygon objects, resolving each stroke and fill color from the record, then from the
 * busy flag, then from application resources. Both methods catch every exception and return
 * whatever they have built so far.
 */
using Xamarin.Forms;
using System.Collections.Generic;
using System;
using Xamarin.Forms.GoogleMaps;
using DranoZo.Models;

namespace DranoZo.ViewModels
{
    public class DeliveriesViewModel
    {
        /// <summary>
        /// Stays null until a non-null list is assigned. After that the setter keeps it non-null,
        /// because assigning null is ignored rather than clearing it.
        /// </summary>
        private List<PolygonData> _polygons;
        public List<JobViewModel> Deliveries { get; set; }

        public IList<PickupPoint> PickupPointItems { get; set; }

        public List<PolygonData> Polygons
        {
            get
            {
                return _polygons;
            }
            set
            {
                if (value != null)
                {
                    _polygons = value;
                }
            }
        }

        public bool IsDriverOnline { get; set; }

        public string ExtraInfo { get; set; }

        /// <summary>
        /// Copies Status, StatusCode and Message from the incoming response into a new one and
        /// pairs them with a fresh DeliveriesViewModel; the instance this is called on is neither
        /// read nor changed. Deliveries come from data.Result when present, while Polygons are
        /// always the four zones listed below and IsDriverOnline is always true.
        /// </summary>
        public ResponseViewModel<DeliveriesViewModel> ResponseGetMockData_Texas(ResponseViewModel<DeliveriesViewModel> data)
        {
            ResponseViewModel<DeliveriesViewModel> rvm = new ResponseViewModel<DeliveriesViewModel>();
            try
            {
                // A null data throws here. The catch swallows it and the method returns a response
                // with none of these fields copied and no Result assigned.
                rvm.Status = data.Status;
                rvm.StatusCode = data.StatusCode;
                rvm.Message = data.Message;
                DeliveriesViewModel dvm = new DeliveriesViewModel();

                // Either a missing Result or a missing Deliveries list gives an empty list, so the
                // returned model never has Deliveries as null.
                if (data.Result != null && data.Result.Deliveries != null)
                {
                    dvm.Deliveries = data.Result.Deliveries;
                }
                else
                {
                    dvm.Deliveries = new List<JobViewModel>();
                }

                List<PolygonData> ljpoints = new List<PolygonData>();
                // Four zones in this order. The first and third have IsBusy false, the second and
                // fourth true. All four share the same stroke width and color strings, so only
                // ZoneName, IsBusy and Geopath differ between them.
                ljpoints = new List<PolygonData>()
                {
                    new PolygonData
                    {
                        StrokeWidth=1f,
                        ZoneName="Cedar Park",
                        StrokeColor="#007AD1",
                        FillColor="#660095FF",
                        SelectFillColor="#CC0095FF",
                        SelectStrokeColor="#0095FF",
                        BusyFillColor ="#66B92B00",
                        BusyStrokeColor="#FF0000",
                        SelectBusyFillColor ="#CCB92B00",
                        SelectBusyStrokeColor="#FF0000",
                        IsBusy=false,
                        Geopath = new List<PositionData>
                        {
                            new PositionData
                            {
                                // Each outline ends with a repeat of its first position, so the
                                // ring is explicitly closed. A zone with n corners therefore has n
                                // + 1 entries, as in this one: four corners and five positions.
                                Latitude =  30.52751486153069,
                                Longitude = -97.85786146085458
                            },
                            new PositionData
                            {
                                Latitude =  30.460656184645867,
                                Longitude = -97.83245557706552
                            },
                            new PositionData
                            {
                                Latitude =  30.47486009998462,
                                Longitude = -97.75967115323739
                            },
                            new PositionData
                            {
                                Latitude =  30.54318745588551,
                                Longitude = -97.77889722745614
                            },
                            new PositionData
                            {
                                Latitude =  30.52751486153069,
                                Longitude = -97.85786146085458
                            }
                        }
                    },
                    new PolygonData
                    {
                        StrokeWidth=1f,
                        ZoneName="zone_001",
                        StrokeColor="#007AD1",
                        FillColor="#660095FF",
                        SelectFillColor="#CC0095FF",
                        SelectStrokeColor="#0095FF",
                        BusyFillColor ="#66B92B00",
                        BusyStrokeColor="#FF0000",
                        SelectBusyFillColor ="#CCB92B00",
                        SelectBusyStrokeColor="#FF0000",
                        Geopath = new List<PositionData>
                        {
                            new PositionData
                            {
                                Latitude =  30.536852487119457,
                                Longitude = -98.10429280915245
                            },
                            new PositionData
                            {
                                Latitude =  30.51881282207646,
                                Longitude = -98.10360616364464
                            },
                            new PositionData
                            {
                                Latitude =  30.52502357661459,
                                Longitude = -98.00610250153527
                            },
                            new PositionData
                            {
                                Latitude =  30.54454050652185,
                                Longitude = -98.00884908356652
                            },
                            new PositionData
                            {
                                Latitude =  30.536852487119457,
                                Longitude = -98.10429280915245
                            }
                        },
                        IsBusy=true
                    },
                    new PolygonData
                    {
                            StrokeWidth=1f,
                            ZoneName="Leander",
                           StrokeColor="#007AD1",
                           FillColor="#660095FF",
                           SelectFillColor="#CC0095FF",
                           SelectStrokeColor="#0095FF",
                           BusyFillColor ="#66B92B00",
                            BusyStrokeColor="#FF0000",
                            SelectBusyFillColor ="#CCB92B00",
                            SelectBusyStrokeColor="#FF0000",
                            Geopath = new List<PositionData>
                    {
                            new PositionData
                            {
                                // This outline has six distinct corners, listed as seven positions
                                // including the closing repeat.
                                Latitude =  30.550650586440195,
                                Longitude = -97.7825918960766
                            },
                            new PositionData
                            {
                                Latitude =  30.622765475893466,
                                Longitude = -97.79769809724847
                            },
                            new PositionData
                            {
                                Latitude =  30.599127161867017,
                                Longitude = -97.98858554842035
                            },
                            new PositionData
                            {
                                Latitude =  30.461911263653672,
                                Longitude = -97.94326694490472
                            },
                            new PositionData
                            {
                                Latitude =  30.459543773548063,
                                Longitude = -97.83477695467035
                            },
                            new PositionData
                            {
                                Latitude =  30.529360535263304,
                                Longitude = -97.86361606599847
                            },
                            new PositionData
                            {
                                Latitude =  30.550650586440195,
                                Longitude = -97.7825918960766
                            }
                        },
                        IsBusy=false
                    },
                    new PolygonData
                    {
                            StrokeWidth=1f,
                            ZoneName="Austin",
                           StrokeColor="#007AD1",
                           FillColor="#660095FF",
                           SelectFillColor="#CC0095FF",
                           SelectStrokeColor="#0095FF",
                           BusyFillColor ="#66B92B00",
                            BusyStrokeColor="#FF0000",
                            SelectBusyFillColor ="#CCB92B00",
                            SelectBusyStrokeColor="#FF0000",
                            Geopath = new List<PositionData>
                    {
                            new PositionData
                            {
                                // Also six distinct corners plus the closing repeat. The fifth and
                                // sixth positions share a longitude, and the fourth and sixth
                                // share a latitude.
                                Latitude =  30.450297857271945,
                                Longitude = -97.83210087260686
                            },
                            new PositionData
                            {
                                Latitude =  30.203741950712462,
                                Longitude = -97.95020389995061
                            },
                            new PositionData
                            {
                                Latitude =  30.11825126682204,
                                Longitude = -97.74695682963811
                            },
                            new PositionData
                            {
                                Latitude =  30.46687065249558,
                                Longitude = -97.52723026713811
                            },
                            new PositionData
                            {
                                Latitude =  30.516572117661557,
                                Longitude = -97.73871708354436
                            },
                            new PositionData
                            {
                                Latitude =  30.46687065249558,
                                Longitude = -97.73871708354436
                            },
                            new PositionData
                            {
                                Latitude =  30.450297857271945,
                                Longitude = -97.83210087260686
                            }
                        },
                        IsBusy=true
                    }
                };
                // Goes through the Polygons setter, and because the list is non-null it is stored.
                dvm.Polygons = ljpoints;
                dvm.IsDriverOnline = true;
                // Result is assigned only after every step above succeeds, so a failure anywhere
                // leaves the response without a model.
                rvm.Result = dvm;
            }
            catch (Exception ex)
            {
            }
            return rvm;
        }

        /// <summary>
        /// Converts zone records into map polygons, one per record in list order, each clickable
        /// and tagged with its ZoneName. A null list, or a record with a null Geopath, throws
        /// inside the try. The method then returns only the polygons completed before that record.
        /// </summary>
        private List<Polygon> GetPolygon(List<PolygonData> Polygons)
        {
            List<Polygon> lPolygons = new List<Polygon>();
            try
            {
                int count = 1;
                foreach (PolygonData item in Polygons)
                {
                    Polygon polygon = new Polygon();
                    polygon.Tag = count;
                    polygon.IsClickable = true;
                    polygon.Tag = item.ZoneName;
                    polygon.StrokeWidth = item.StrokeWidth;
                    // Color choice runs in a fixed order: an explicit hex string wins, then a busy
                    // zone gets yellow, and otherwise the "PolygonStrokeColor" application
                    // resource is used. Every zone built in ResponseGetMockData_Texas has
                    // StrokeColor set, so for those zones IsBusy never affects this choice.
                    if (!string.IsNullOrEmpty(item.StrokeColor))
                    {
                        polygon.StrokeColor = Color.FromHex(item.StrokeColor);
                    }
                    else if (item.IsBusy)
                    {
                        polygon.StrokeColor = Color.Yellow;
                    }
                    else
                    {
                        // The resource value is cast to Color, so the entry must exist and hold a
                        // Color. If it does not, the exception stops the loop and the catch
                        // returns the polygons finished before this one.
                        polygon.StrokeColor = (Color)Application.Current.Resources["PolygonStrokeColor"];
                    }
                    // Same three-step order as the stroke, falling back to LightYellow for busy
                    // zones and to the "PolygonFillColor" resource otherwise.
                    if (!string.IsNullOrEmpty(item.FillColor))
                    {
                        polygon.FillColor = Color.FromHex(item.FillColor);
                    }
                    else if (item.IsBusy)
                    {
                        polygon.FillColor = Color.LightYellow;
                    }
                    else
                    {
                        polygon.FillColor = (Color)Application.Current.Resources["PolygonFillColor"];
                    }
                    // Positions are added in Geopath order, including the closing repeat of the
                    // first point.
                    foreach (PositionData pd in item.Geopath)
                    {
                        polygon.Positions.Add(new Position(pd.Latitude, pd.Longitude));
                    }

                    lPolygons.Add(polygon);
                    count += 1;
                }
            }
            catch (Exception ex)
            {

            }
            // Never null. It is empty when the input is null or empty, or when the first record
            // fails.
            return lPolygons;
        }

        public int RefreshDeliveryListMinute { get; set; }

        #region  "Inner Classes"

        /// <summary>
        /// Zone record as it arrives in data. Colors are hex strings for Color.FromHex, with
        /// separate busy, selected and selected-busy variants, and Geopath is the outline as
        /// latitude/longitude pairs.
        /// </summary>
        public class PolygonData
        {
            public string StrokeColor { get; set; }
            public string FillColor { get; set; }
            public string BusyStrokeColor { get; set; }
            public string BusyFillColor { get; set; }
            public string SelectBusyStrokeColor { get; set; }
            public string SelectBusyFillColor { get; set; }
            public string SelectFillColor { get; set; }
            public string SelectStrokeColor { get; set; }
            public string SelectedColor { get; set; }
            public string ZoneName { get; set; }
            public float StrokeWidth { get; set; }
            public IList<PositionData> Geopath { get; set; }
            /// <summary>
            /// Marks a zone as busy. GetPolygon uses it only when the matching color string is null
            /// or empty.
            /// </summary>
            public bool IsBusy { get; set; }
        }

        /// <summary>
        /// One outline vertex in degrees, turned into a GoogleMaps Position by GetPolygon.
        /// </summary>
        public class PositionData
        {
            public double Latitude { get; set; }
            public double Longitude { get; set; }
        }

        /// <summary>
        /// Holds the same eight color strings as PolygonData, without a zone name, outline or busy
        /// flag.
        /// </summary>
        public class ColorCodeInfo
        {
            public string StrokeColor { get; set; }
            public string FillColor { get; set; }
            public string BusyStrokeColor { get; set; }
            public string BusyFillColor { get; set; }
            public string SelectBusyStrokeColor { get; set; }
            public string SelectBusyFillColor { get; set; }
            public string SelectFillColor { get; set; }
            public string SelectStrokeColor { get; set; }
        }
        #endregion
    }
}
