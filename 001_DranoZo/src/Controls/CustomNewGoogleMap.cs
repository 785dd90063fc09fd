/*
 * Shows pickup points as pins on a Google map, moves the visible region, and tests whether the
 * visible rectangle lies inside polygons. One constructor centres the map on
 * App.UserCurrentLocation; the others only store route addresses and pin image names. GetPins
 * replaces CustomGoogleMapPins and rebuilds Pins with JSON-tagged pins, while SetPinBadge rebuilds
 * only Pins, with icons drawn from a view. ClearMapPins empties both collections.
 * GetDisplayMapBound turns a MapSpan into Bounds, and BoundsCoverFullPolygon checks its four
 * corners with isPointInPolygon, which counts edge crossings found by rayCastIntersect. Exceptions
 * are caught in most methods; some report them through SendExceptionMail and others return their
 * default result.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Globalization;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Bounds = Xamarin.Forms.GoogleMaps.Bounds;
using Distance = Xamarin.Forms.GoogleMaps.Distance;
using DranoZo.Models;
using DranoZo.View.Base;
using DranoZo.ViewModels;
using DranoZo.Helper;
using Xamarin.Essentials;

namespace DranoZo.Controls
{
    public class CustomNewGoogleMap : Xamarin.Forms.GoogleMaps.Map
    {
        /// <summary>
        /// GetPins assigns a new collection here on every call, so any earlier reference to this
        /// property keeps the old pins and does not see the new ones.
        /// </summary>
        public ObservableCollection<CustomNewGoogleMapPin> CustomGoogleMapPins { get; set; }
        public IList<PickupPoint> PickupPointList { get; set; }
        public string SourceAddress { get; set; }
        public string DestinationAddress { get; set; }
        /// <summary>
        /// Set only by the five-argument constructor; the other constructors leave both waypoint
        /// addresses null.
        /// </summary>
        public string WayPointAddress_one { get; set; }
        public string WayPointAddress_two { get; set; }
        public string SourcePinImage { get; set; }
        public string DestinationPinImage { get; set; }
        /// <summary>
        /// GetPins sets this to false when at least one pin was placed, and to true when no pins
        /// were placed and the user location is unknown; with no pins but a known location it keeps
        /// its earlier value.
        /// </summary>
        public bool IsMapPinLocationMissing { get; set; }
        /// <summary>
        /// Radius in miles that SetPinBadge uses when it recentres on the user; the radius
        /// constructor copies its argument here.
        /// </summary>
        public double MobileDashBoardMapViewRadius { get; set; }

        private const String _strModuleName = "CustomMap";
        private double currentZoomLevel;
        /// <summary>
        /// Animates to a circle of RediusMiles around the user's current location; when that
        /// location is null, the map keeps its default region.
        /// </summary>
        public CustomNewGoogleMap(double RediusMiles)
        {
            try
            {
                SourceAddress = "";
                DestinationAddress = "";
                SourcePinImage = "";
                DestinationPinImage = "";
                MobileDashBoardMapViewRadius = RediusMiles;

                if (App.UserCurrentLocation != null)
                {
                    SetLocationRegion(RediusMiles, App.UserCurrentLocation.Latitude, App.UserCurrentLocation.Longitude);
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Stores the addresses and pin image identifiers without moving the map or adding pins.
        /// </summary>
        public CustomNewGoogleMap(string SourceAddress, string DestinationAddress, string SourcePinId = "", string DestinationPinId = "")
        {
            try
            {
                this.SourceAddress = SourceAddress;
                this.DestinationAddress = DestinationAddress;
                this.SourcePinImage = SourcePinId;
                this.DestinationPinImage = DestinationPinId;
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex, string.Empty);
            }
        }

        /// <summary>
        /// The waypoint constructor clears both pin image names to empty.
        /// </summary>
        public CustomNewGoogleMap(string SourceAddress, string DestinationAddress, string Point_1, string Point_2, bool pathMoreThanTwoPoints)
        {
            try
            {
                this.SourceAddress = SourceAddress;
                this.DestinationAddress = DestinationAddress;
                this.WayPointAddress_one = Point_1;
                this.WayPointAddress_two = Point_2;
                this.SourcePinImage = string.Empty;
                this.DestinationPinImage = string.Empty;
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex, string.Empty);
            }
        }

        /// <summary>
        /// Points that are null or lack either coordinate get neither a pin nor a wrapper. The
        /// method contains no await, so it runs to completion before the task is returned.
        /// </summary>
        public async Task<ObservableCollection<CustomNewGoogleMapPin>> GetPins(IList<PickupPoint> pickupPointItem)
        {
            CustomGoogleMapPins = new ObservableCollection<CustomNewGoogleMapPin>();
            try
            {
                if (CustomGoogleMapPins != null && CustomGoogleMapPins.Count > 0)
                {
                    CustomGoogleMapPins.Clear();
                }
                // This removes every pin on the map, including any added earlier by SetPinBadge.
                this.Pins.Clear();
                foreach (PickupPoint pt in pickupPointItem)
                {
                    if (pt != null)
                    {
                        if ((!string.IsNullOrEmpty(pt.latitude)) && (!string.IsNullOrEmpty(pt.longitude)))
                        {
                            double lat = Common.Instance.ConvertToDouble(pt.latitude);
                            double lon = Common.Instance.ConvertToDouble(pt.longitude);
                            // The tag carries the store id, job count and urgency flag as a JSON
                            // string, so code holding only the Pin can read them back.
                            string tag = JsonConvert.SerializeObject(new { StoreId = pt.PointId, AvailableJobCount = pt.availableJobCount, IsUrgent = GetPriorityOrder(pt) });
                            CustomNewGoogleMapPin mpa = new CustomNewGoogleMapPin();
                            Pin pin = new Pin()
                            {
                                Type = PinType.Place,
                                Position = new Position(lat, lon),
                                Label = pt.name,
                                Address = string.IsNullOrEmpty(pt.pickupAddress) ? "" : pt.pickupAddress,
                                Tag = tag
                            };
                            mpa.GMpaPin = pin;
                            mpa.Id = Convert.ToString(pt.PointId);
                            mpa.JobCount = pt.availableJobCount;
                            // Computes the same flag again that the tag already holds.
                            mpa.IsPriorityUrgent = GetPriorityOrder(pt);
                            CustomGoogleMapPins.Add(mpa);
                            this.Pins.Add(pin);
                        }
                    }
                }
                if (this.Pins.Count > 0)
                {
                    // Centres on the first pin with a 1-mile radius; the view is not fitted to the
                    // other pins.
                    this.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(this.Pins[0].Position.Latitude, this.Pins[0].Position.Longitude), Distance.FromMiles(1)));
                    IsMapPinLocationMissing = false;
                }
                else
                {
                    if (App.UserCurrentLocation == null)
                    {
                        IsMapPinLocationMissing = true;
                    }
                    // With no pins, the map falls back to a 10-mile circle around the user; if the
                    // location is unknown, it centres on latitude 0, longitude 0.
                    this.MoveToRegion(MapSpan.FromCenterAndRadius(new Position((App.UserCurrentLocation == null) ? 0 : App.UserCurrentLocation.Latitude, (App.UserCurrentLocation == null) ? 0 : App.UserCurrentLocation.Longitude), Distance.FromMiles(10)));

                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex, string.Empty);
            }
            // If an exception is caught, this still returns the wrappers added before the failure.
            return CustomGoogleMapPins;
        }

        public void ClearMapPins()
        {
            try
            {
                if (CustomGoogleMapPins != null && CustomGoogleMapPins.Count > 0)
                {
                    CustomGoogleMapPins.Clear();
                }
                if (this.Pins != null && this.Pins.Count > 0)
                {
                    this.Pins.Clear();
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Rebuilds Pins with icons rendered from StoreMapPinView, which shows the job count and
        /// urgency. Each Tag holds the PickupPoint itself rather than JSON, and CustomGoogleMapPins
        /// is left unchanged. Null or empty Data leaves the map with no pins and only recentres it.
        /// </summary>
        public void SetPinBadge(IList<PickupPoint> Data, bool AllowMoveToRegion)
        {
            try
            {
                if (this.Pins != null && this.Pins.Count > 0)
                {
                    this.Pins.Clear();
                }

                if (Data != null && Data.Count > 0)
                {
                    foreach (PickupPoint store in Data)
                    {
                        if (store != null)
                        {
                            BitmapDescriptor map_pin = null;
                            var isPriorityUrgent = GetPriorityOrder(store);
                            map_pin = BitmapDescriptorFactory.FromView(new StoreMapPinView(store.availableJobCount, isPriorityUrgent));
                            Pin pin = new Pin();
                            pin.Type = PinType.Place;
                            // A store without both coordinates is still added, and its pin keeps
                            // the default Position.
                            if ((!string.IsNullOrEmpty(store.latitude)) && (!string.IsNullOrEmpty(store.longitude)))
                            {
                                // The invariant culture makes "12.5" parse the same way under any
                                // device locale. A malformed value throws, and the outer catch
                                // ends the loop with the pins already added still on the map.
                                var lat = double.Parse(store.latitude, CultureInfo.InvariantCulture);
                                var lon = double.Parse(store.longitude, CultureInfo.InvariantCulture);
                                pin.Position = new Position(lat, lon);
                            }
                            pin.Label = store.name;
                            pin.Address = store.pickupAddress;
                            pin.Tag = store;
                            pin.Icon = map_pin;
                            this.Pins.Add(pin);
                            // This runs once for each store and moves to the same region every
                            // time.
                            if (App.UserCurrentLocation != null && AllowMoveToRegion)
                            {
                                this.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(App.UserCurrentLocation.Latitude, App.UserCurrentLocation.Longitude), Distance.FromMiles(MobileDashBoardMapViewRadius)));
                            }
                        }
                    }
                }
                else
                {
                    if (App.UserCurrentLocation != null && AllowMoveToRegion)
                    {
                        this.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(App.UserCurrentLocation.Latitude, App.UserCurrentLocation.Longitude), Distance.FromMiles(MobileDashBoardMapViewRadius)));
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }

        public void SetLocationRegion(double RediusMiles, double lat, double logt)
        {
            try
            {
                var map_region = MapSpan.FromCenterAndRadius(new Position(lat, logt), Distance.FromMiles(RediusMiles));
                // The true argument makes the move animated.
                MoveToRegion(map_region, true);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Returns true when any job has an order whose Priority equals "urgent", ignoring case.
        /// Single requires exactly one order per job with a non-empty Priority; zero or two such
        /// orders, or null Orders, throw. The catch then makes the whole store false, even if
        /// another job is urgent.
        /// </summary>
        private bool GetPriorityOrder(PickupPoint store)
        {
            try
            {
                if (store != null && store.ListOfAvailableJob != null && store.ListOfAvailableJob.Count > 0)
                {
                    var isPriorityUrgent = store.ListOfAvailableJob.Select(x => x.Orders.Single(y => !string.IsNullOrEmpty(y.Priority))).Any(i => i.Priority.ToLower() == "urgent");
                    return isPriorityUrgent;
                }
            }
            catch (Exception ex)
            { }

            return false;
        }

        /// <summary>
        /// Returns null if anything throws.
        /// </summary>
        public Bounds GetDisplayMapBound(MapSpan MapVisibleRegion)
        {
            Bounds DisplayedMapRegionBound = null;
            try
            {
                var visibleRegion = MapVisibleRegion;

                // Get the center position
                Position center = visibleRegion.Center;
                // Get distance from the center to the edge of the map
                double latDistanceKmFromCenter = visibleRegion.LatitudeDegrees / 2;
                // Both half-spans are in degrees, taken directly from LatitudeDegrees and
                // LongitudeDegrees.
                double longDistanceKmFromCenter = visibleRegion.LongitudeDegrees / 2;
                // Create a rectangle from the center point using the distances from center to edges
                double left = center.Longitude - longDistanceKmFromCenter;
                var right = center.Longitude + longDistanceKmFromCenter;
                var top = center.Latitude + latDistanceKmFromCenter;
                var bottom = center.Latitude - latDistanceKmFromCenter;

                // Wraps across the antimeridian. For example, centre longitude 179 with
                // LongitudeDegrees 4 gives left 177 and right 181, and the next check turns 181
                // into -179. A left edge of -182 becomes 178.
                if (left < -180.0)
                {
                    left = 180.0 + (180.0 + left);
                }
                if (right > 180.0)
                {
                    right = right - 180 - 180;
                }

                Position BL = new Position(bottom, left);
                Position TR = new Position(top, right);
                // Built with the south-west corner as (bottom, left) and the north-east corner as
                // (top, right).
                DisplayedMapRegionBound = new Bounds(BL, TR);
            }
            catch (Exception ex)
            {
            }
            return DisplayedMapRegionBound;
        }

        /// <summary>
        /// Returns true as soon as one non-null polygon contains all four corners, tested in the
        /// order NW, NE, SE, SW and stopping at the first corner outside. Otherwise it returns
        /// false, including for an empty list or a null list whose exception is caught. Only the
        /// corners are tested.
        /// </summary>
        public bool BoundsCoverFullPolygon(List<Polygon> ActivePolygons, Bounds MapBounds)
        {
            bool BoundsCoverFullPolygon = false;
            try
            {
                foreach (Polygon pg in ActivePolygons)
                {
                    if (pg != null)
                    {
                        BoundsCoverFullPolygon = isPointInPolygon(MapBounds.NorthWest, pg.Positions.ToList());
                        if (BoundsCoverFullPolygon == true)
                        {
                            BoundsCoverFullPolygon = isPointInPolygon(MapBounds.NorthEast, pg.Positions.ToList());
                            if (BoundsCoverFullPolygon == true)
                            {
                                BoundsCoverFullPolygon = isPointInPolygon(MapBounds.SouthEast, pg.Positions.ToList());
                                if (BoundsCoverFullPolygon == true)
                                {
                                    BoundsCoverFullPolygon = isPointInPolygon(MapBounds.SouthWest, pg.Positions.ToList());
                                    if (BoundsCoverFullPolygon == true)
                                    {
                                        if (BoundsCoverFullPolygon == true)
                                        {
                                            return BoundsCoverFullPolygon;
                                        }
                                    }
                                }
                            }
                        }

                    }
                }

            }
            catch (Exception ex)
            {
            }

            return BoundsCoverFullPolygon;
        }

        /// <summary>
        /// Tests only edges between consecutive positions, so the edge from the last vertex back to
        /// the first is counted only when the list repeats its first position at the end. With
        /// fewer than two positions there are no edges, and the result is false.
        /// </summary>
        public bool isPointInPolygon(Position tap, List<Position> vertices)
        {
            int intersectCount = 0;
            for (int j = 0; j < vertices.Count - 1; j++)
            {
                if (rayCastIntersect(tap, vertices[j], vertices[j + 1]))
                {
                    intersectCount++;
                }
            }

            return ((intersectCount % 2) == 1); // odd = inside, even = outside;
        }

        /// <summary>
        /// Reports whether a ray cast east from tap, toward increasing longitude, crosses edge A–B.
        /// For example, with tap at lat 1, lon 0 and edge (0,2)–(2,4): m = (0-2)/(2-4) = 1, bee =
        /// -2·1 + 0 = -2, x = (1+2)/1 = 3, which is greater than 0, so it crosses.
        /// </summary>
        private bool rayCastIntersect(Position tap, Position vertA, Position vertB)
        {
            double aY = vertA.Latitude;
            double bY = vertB.Latitude;
            double aX = vertA.Longitude;
            double bX = vertB.Longitude;
            double pY = tap.Latitude;
            double pX = tap.Longitude;

            if ((aY > pY && bY > pY) || (aY < pY && bY < pY) || (aX < pX && bX < pX))
            {
                return false; // a and b can't both be above or below pt.y, and a or
                              // b must be east of pt.x
            }

            // A vertical edge has no finite slope, so it is handled before the division: it
            // crosses exactly when it lies east of the tap.
            if (aX == bX)
            {
                return aX > pX;
            }
            double m = (aY - bY) / (aX - bX); // Rise over run
            double bee = (-aX) * m + aY; // y = mx + b
            double x = (pY - bee) / m; // algebra is neat!

            return x > pX;
        }
    }

    /// <summary>
    /// Pairs a Pin with the point id as a string, its available job count and its urgency flag, as
    /// filled in by GetPins.
    /// </summary>
    public class CustomNewGoogleMapPin
    {
        public Pin GMpaPin { get; set; }
        public string Id { get; set; }
        public int JobCount { get; set; }
        public bool IsPriorityUrgent { get; set; }
    }
}
