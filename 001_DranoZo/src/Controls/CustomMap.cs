/*
 * Wraps the Xamarin.Forms map for pickup points. GetPins turns each PickupPoint that has both
 * coordinates into a CustomPin, adds it to CustomPins and to the map's own Pins, then moves the
 * camera. When no pin could be placed, it centres on the app's current user location instead, or
 * on 0,0 with IsMapPinLocationMissing set when that location is unknown. The constructors only
 * store addresses, pin image ids or a radius and draw nothing; ClearMapPins empties both pin
 * collections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.ViewModels;
using Xamarin.Forms.Maps;
using Distance = Xamarin.Forms.Maps.Distance;

namespace DranoZo.Controls
{
    

    public class CustomMap : global::Xamarin.Forms.Maps.Map
    {
        const string _strModuleName = "CustomMap";
        

        public ObservableCollection<CustomPin> CustomPins { get; set; }

        public IList<PickupPoint> PickupPointList { get; set; }

        public String SourceAddress { get; set; }
        public String DestinationAddress { get; set; }
        public String WayPointAddress_one { get; set; }
        public String WayPointAddress_two { get; set; }
        public String SourcePinImage { get; set; }
        public String DestinationPinImage { get; set; }
        public bool IsMapPinLocationMissing { get; set; }

        public double MobileDashBoardMapViewRadius { get; set; }

        /// <summary>
        /// Dashboard form: stores the radius in miles and sets the addresses and pin images to
        /// empty strings.
        /// </summary>
        public CustomMap(double RediusMiles)
        {
            this.SourceAddress = "";
            this.DestinationAddress = "";
            this.SourcePinImage = "";
            this.DestinationPinImage = "";
            this.MobileDashBoardMapViewRadius = RediusMiles;
        }

        public CustomMap(String SourceAddress, String DestinationAddress, String SourcePinId = "", String DestinationPinId = "")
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
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Route form with two waypoints; both pin images are set to empty strings.
        /// </summary>
        public CustomMap(String SourceAddress, String DestinationAddress, String Point_1 ,String Point_2 ,bool pathMoreThanTwoPoints)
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
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Replaces CustomPins with a new collection on every call, so references to an earlier
        /// collection no longer see updates. It contains no await and so completes synchronously. A
        /// null list throws in the foreach; the catch reports it, and the empty or partly filled
        /// collection is returned.
        /// </summary>
        public async System.Threading.Tasks.Task<ObservableCollection<CustomPin>> GetPins(IList<PickupPoint> pickupPointItem)
        {
            this.CustomPins = new ObservableCollection<CustomPin>();

            try
            {
                if (CustomPins != null && CustomPins.Count > 0 )
                {
                    CustomPins.Clear();
                }

                this.Pins.Clear();

                foreach (PickupPoint item in pickupPointItem)
                {
                   
                    // Skips null items and items missing either coordinate. The coordinate strings
                    // are parsed by Common.Instance.ConvertToDouble.
                    if(item != null && !string.IsNullOrEmpty(item.latitude) && !string.IsNullOrEmpty(item.longitude))
                    {
                    
                    double lat = Common.Instance.ConvertToDouble(item.latitude);
                    double longi = Common.Instance.ConvertToDouble(item.longitude);

                        CustomPin pin = new CustomPin
                        {
                            Type = PinType.Place,
                            Position = new Position(lat, longi),
                            Label = item.name,
                            Address = string.IsNullOrEmpty(item.pickupAddress) ? "" : item.pickupAddress,
                            Id = Convert.ToString(item.PointId),
                            JobCount = item.availableJobCount,
                            IsPriorityUrgent = GetPriorityOrder(item)
                    };

                    this.CustomPins.Add(pin);

                    this.Pins.Add(pin);
                    }
                }

                // With pins, the map centres on the first one at a 1-mile radius. Without pins, it
                // falls back to the user location at a 10-mile radius.
                if(this.Pins.Count > 0)
                {
                    this.MoveToRegion(
                     MapSpan.FromCenterAndRadius(
                        new Position(this.Pins[0].Position.Latitude, this.Pins[0].Position.Longitude), Distance.FromMiles(1)));

                    this.IsMapPinLocationMissing = false;
                }
                else
                {
                    // This only ever sets the flag to true. When a location is known, this branch
                    // leaves the flag at its earlier value.
                    if(App.UserCurrentLocation == null)
                    {
                       this.IsMapPinLocationMissing = true;
                    }
                    

                    this.MoveToRegion(
                     MapSpan.FromCenterAndRadius(
                        new Position(
                        App.UserCurrentLocation == null ? 0 : App.UserCurrentLocation.Latitude,
                     App.UserCurrentLocation == null ? 0 : App.UserCurrentLocation.Longitude), Distance.FromMiles(10)));
                }

            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }


            return CustomPins;
        }

        /// <summary>
        /// Checks for null and emptiness before clearing, so it can be called before GetPins has
        /// created CustomPins.
        /// </summary>
        public void ClearMapPins()
        {
            if (CustomPins != null && CustomPins.Count > 0)
            {
                CustomPins.Clear();
            }

            if (this.Pins != null && this.Pins.Count > 0)
            {
                this.Pins.Clear();
            }
        }

        /// <summary>
        /// Returns true when any available job's single prioritized order has priority "urgent",
        /// compared after ToLower. Single throws if a job has no order with a priority or more than
        /// one, and the catch then makes the whole store false; a null store or an empty job list
        /// also gives false. Example: orders with priorities null and "Urgent" yield "Urgent", so
        /// the result is true.
        /// </summary>
        private bool GetPriorityOrder(PickupPoint store)
        {
            try
            {
                if(store != null && store.ListOfAvailableJob != null && store.ListOfAvailableJob.Count > 0)
                {
                  return  store.ListOfAvailableJob.Select(x =>
                                                   x.Orders.Single(y => !string.IsNullOrEmpty(y.Priority)))
                                .Any(i => i.Priority.ToLower() == "urgent");
                }
            }
            catch(Exception ex)
            {

            }

            return false;
        }
    }

}
