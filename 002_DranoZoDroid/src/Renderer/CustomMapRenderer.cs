/*
 * Renders a CustomMap on Android in one of two modes, chosen when the element is attached. With no
 * source and no destination address it shows job pins built from the map's pickup list. With
 * addresses it requests a route from the Google Directions service, places start, end and waypoint
 * markers, and draws the route as a red polyline. OnElementChanged copies the map's addresses, pin
 * image names and radius into fields; GetMapAsync then leads to OnMapReady, which reads those
 * fields and draws the route only when both addresses are set. Marker taps are matched back to
 * pins through the marker title, which CreateMarker sets to the pin Id, and are forwarded to the
 * app through MessagingCenter.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using DranoZo.Controls;
using DranoZo.Droid.Renderer;
using Xamarin.Forms;
using Xamarin.Forms.Maps.Android;
using Android.App;
using System.Threading.Tasks;
using DranoZo.Models;
using System.Net;
using System.Linq;
using Android.Graphics;
using Xamarin.Forms.Maps;
using System.Globalization;
using Newtonsoft.Json;
using DranoZo.Helper;
using System.Collections.ObjectModel;
using DranoZo.ServiceMessages;

[assembly: ExportRenderer(typeof(CustomMap), typeof(CustomMapRenderer))]
namespace DranoZo.Droid.Renderer
{
    /// <summary>
    /// Custom map renderer.
    /// </summary>
    public class CustomMapRenderer : Xamarin.Forms.Maps.Android.MapRenderer
    {
        private const string _strModuleName = "CustomMapRenderer_Android";

        /// <summary>
        /// Pins shown in pin mode; loaded from the pickup list or emptied when that list is empty,
        /// and searched by Map_MarkerClick.
        /// </summary>
        private ObservableCollection<CustomPin> customPins;
        /// <summary>
        /// Set by SetpointMarker from the start of the first route leg; the camera is animated to
        /// it once the route is drawn.
        /// </summary>
        private LatLng latLngSource;
        private LatLng latLngDestination;
        private WebClient webclient;
        /// <summary>
        /// Filled in OnElementChanged with empty strings in place of null, so the IsNullOrEmpty
        /// checks there and in OnMapReady can pick the mode.
        /// </summary>
        private string sourceAddress = "";
        private string destinationAddress = "";
        private string wayPointAddressOne = "";
        private string wayPointAddressTwo = "";
        /// <summary>
        /// Geocoded waypoint positions; they stay null until LoadPointFromAddress finds a match,
        /// and SetpointMarker marks only the ones that are set.
        /// </summary>
        private LatLng wayPointLatLngOne;
        private LatLng wayPointLatLngTwo;
        /// <summary>
        /// Drawable names from the CustomMap, resolved to resource ids by GetResourceImage.
        /// </summary>
        private string sourcePinImage = "";
        private string destinationPinImage = "";
        /// <summary>
        /// Radius in miles of the pin-mode region around the user; replaced by the map's
        /// MobileDashBoardMapViewRadius.
        /// </summary>
        private double MoveToRegionFromMiles = 1;

        public CustomMapRenderer(Context context) : base(context)
        {
            // Subscribes to DisposeMap as soon as the renderer exists, before any element is
            // attached.
            WiredUpMessages();
        }

        /// <summary>
        /// Map_s the marker click.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void Map_MarkerClick(object sender, GoogleMap.MarkerClickEventArgs e)
        {
            try
            {
                // Reports a "map_pin" event for every tap, before checking that any pin matches.
                Common.Instance.SendEventToFirebase("map_pin", null);
                if (customPins == null)
                {
                    Common.Instance.WriteDriverActionLog(_strModuleName, "Map_MarkerClick", "customPins is null: no action done on store icon", "", false);
                    return;
                }
                // CreateMarker stores the pin Id as the marker title, so the tapped pin is found
                // by comparing Id.ToString() with the title; the first match wins.
                var pin = customPins.FirstOrDefault(x => x.Id.ToString().Equals(e.Marker.Title));
                if (pin == null)
                {
                    Common.Instance.WriteDriverActionLog(_strModuleName, "Map_MarkerClick", "pin is null: no action done on store icon", e.Marker.Title, false);
                    return;
                }
                // Subscribers to "StorePinClick" receive the tapped pin in Result.
                var intentMessage = new IntentMessage()
                {
                    Result = pin,
                    IsMessageRecived = false
                };
                MessagingCenter.Send(intentMessage, "StorePinClick");
            }
            catch (Exception ex)
            {
                // Any failure is reported by mail and the tap is ignored.
                Common.Instance.SendExceptionMail(_strModuleName, ex, "");
            }
        }

        private CustomPin GetCustomPin(Marker annotation)
        {
            // The native marker position becomes a Forms Position. The first pin with an exactly
            // equal position is returned, or null when none matches.
            var position = new Xamarin.Forms.Maps.Position(annotation.Position.Latitude, annotation.Position.Longitude);
            foreach (var pin in customPins)
            {
                if (pin.Position == position)
                {
                    return pin;
                }
            }
            return null;
        }

        /// <summary>
        /// Raises the element changed event.
        /// </summary>
        /// <param name="e">E.</param>
        protected override async void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Maps.Map> e)
        {


            base.OnElementChanged(e);

            // Pins of the map being detached are cleared so that they are not carried over.
            if (e.OldElement != null)
            {
                var mapOld = (CustomMap)e.OldElement;
                if (mapOld != null)
                    mapOld.ClearMapPins();
            }

            if (e.NewElement != null)
            {
                CustomMap formsMap = (CustomMap)e.NewElement;
                if (formsMap != null)
                    formsMap.ClearMapPins();

                // Null addresses become empty strings here, which the mode checks below and in
                // OnMapReady rely on.
                sourceAddress = string.IsNullOrEmpty(formsMap.SourceAddress) ? "" : formsMap.SourceAddress;
                destinationAddress = string.IsNullOrEmpty(formsMap.DestinationAddress) ? "" : formsMap.DestinationAddress;

                wayPointAddressOne = formsMap.WayPointAddress_one == null ? "" : formsMap.WayPointAddress_one;
                wayPointAddressTwo = formsMap.WayPointAddress_two == null ? "" : formsMap.WayPointAddress_two;

                sourcePinImage = formsMap.SourcePinImage;
                destinationPinImage = formsMap.DestinationPinImage;
                MoveToRegionFromMiles = formsMap.MobileDashBoardMapViewRadius;

                // Neither address is set, so the map runs in pin mode.
                if (string.IsNullOrEmpty(sourceAddress) && string.IsNullOrEmpty(destinationAddress))
                {
                    if (formsMap.PickupPointList != null && formsMap.PickupPointList.Count > 0)
                    {
                        // The await completes before GetMapAsync is called, so the pins are in
                        // place when the map becomes ready.
                        customPins = await formsMap.GetPins(formsMap.PickupPointList);
                    }
                    else
                    {
                        // The existing collection is reused and emptied instead of replaced.
                        if (customPins == null)
                            customPins = new ObservableCollection<CustomPin>();
                        else
                            customPins.Clear();
                    }
                    //Zoom to Current Location
                    if (App.UserCurrentLocation != null)
                        formsMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(App.UserCurrentLocation.Latitude, App.UserCurrentLocation.Longitude), Xamarin.Forms.Maps.Distance.FromMiles(MoveToRegionFromMiles)));

                    // GetMapAsync leads to OnMapReady, which in pin mode only clears the map and
                    // attaches the tap handler.
                    Control.GetMapAsync(this);
                }
                else
                {


                    // At least one address is set. The region is centred on the user, or on (0, 0)
                    // when no location is known, with a fixed radius of 1 mile.
                    var centerLocation = new Position(App.UserCurrentLocation == null ? 0 : App.UserCurrentLocation.Latitude, App.UserCurrentLocation == null ? 0 : App.UserCurrentLocation.Longitude);

                    var zoomLevel = 1;
                    Control.GetMapAsync(this);

                    //Zoom to Current Location
                    formsMap.MoveToRegion(MapSpan.FromCenterAndRadius(centerLocation, Xamarin.Forms.Maps.Distance.FromMiles(zoomLevel)));
                }


            }
        }

        /// <summary>
        /// Creates annotation for Map.
        /// called after JS map ready callback
        /// called after GetMapAsync method calling
        /// </summary>
        /// <param name="map">Map.</param>
        protected override void OnMapReady(GoogleMap map)
        {
            try
            {
                // The base call runs first so that the base renderer's map setup happens before
                // this map is changed.
                base.OnMapReady(map);

                if (map == null)
                    return;

                // Markers and shapes from an earlier run are removed before anything new is drawn.
                if (map != null)
                    map.Clear();

                // FnProcessOnMap is async void, so OnMapReady returns before the route request
                // finishes and the tap handler below is attached at once.
                if (!string.IsNullOrEmpty(sourceAddress) && !string.IsNullOrEmpty(destinationAddress))
                {
        
                    FnProcessOnMap(map);
                }

                map.MarkerClick += Map_MarkerClick;
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex, "");
            }
        }

        /// <summary>
        /// Override for creating custome marker.
        /// Called after JS callback for creating all pins on map called.
        /// </summary>
        /// <param name="pin">Pin.</param>
        protected override MarkerOptions CreateMarker(Xamarin.Forms.Maps.Pin pin)
        {
            var marker = new MarkerOptions();

            try
            {
                // This is a direct cast: a pin of another type throws, and the catch below returns
                // a marker with position, label and address but no custom icon.
                var customPin = (CustomPin)pin;
                marker.SetPosition(new LatLng(pin.Position.Latitude, pin.Position.Longitude));
                marker.SetTitle(pin.Label);
                marker.SetSnippet(pin.Address);


                if (customPin != null)
                {
                    // The label is replaced by the pin Id so that Map_MarkerClick can find the pin
                    // from the marker title.
                    marker.SetTitle(customPin.Id);
                    // Urgent pins get a red icon and others a yellow one, with the job count drawn
                    // on it; the bitmap is disposed once the descriptor is made.
                    using (var bitMap = CreatCustomeMarkerWithText(customPin.JobCount, customPin.IsPriorityUrgent))
                        marker.SetIcon(BitmapDescriptorFactory.FromBitmap(bitMap));
                }
                else
                {
                    using (var bitMap = BitmapFactory.DecodeResource(this.Resources, Resource.Drawable.ic_map_store_raw))
                        marker.SetIcon(BitmapDescriptorFactory.FromBitmap(bitMap));
                }
            }



            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex, "");
            }

            return marker;
        }

        private async void FnProcessOnMap(GoogleMap map)
        {
            try
            {
                // Errors from drawing the route are only written to the console.
                await FnDrawPath( sourceAddress, destinationAddress, map);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// fn set estimated path on map from direction api.
        /// </summary>
        /// <returns>The path.</returns>
        /// <param name="strSource">Source.</param>
        /// <param name="strDestination">String destination.</param>
        /// <param name="map">Map.</param>
        private async Task FnDrawPath(string strSource, string strDestination, GoogleMap map)
        {
            try
            {
                // Nothing is requested unless a Google API key is configured.
                if (App.AppConfigSetting != null && !string.IsNullOrEmpty(App.AppConfigSetting.GoogleApiKey))
                {
                    // The URL is built from the address fields, not from the method parameters.
                    string strUri = GetFullDirectionURL(sourceAddress, destinationAddress, wayPointAddressOne, wayPointAddressTwo);
                    string strJSONDirectionResponse = await FnHttpRequest(strUri);

                    // FnHttpRequest returns the literal "Exception" on failure, so that value is
                    // handled like an empty reply.
                    if (!string.IsNullOrEmpty(strJSONDirectionResponse) && !strJSONDirectionResponse.Equals("Exception"))
                    {
                        // Waypoints are geocoded first so that SetpointMarker can mark them.
                        await LoadPointFromAddress();

                        var objDirectionResponse = JsonConvert.DeserializeObject<GoogleDirectionClass>(strJSONDirectionResponse);

                        // SetpointMarker clears the map before adding markers. It must therefore
                        // run before FnSetDirectionQuery adds the polyline, or the route line
                        // would be wiped.
                        SetpointMarker(objDirectionResponse, map);

                        if (!string.IsNullOrEmpty(strJSONDirectionResponse))
                        {
                            FnSetDirectionQuery(strJSONDirectionResponse);
                            // The camera moves to the route start set by SetpointMarker.
                            FnUpdateCameraPosition(latLngSource, map);
                        }
                    }
                    else
                    {
                        System.Console.WriteLine("Unable to connect server!,Please try after sometime");
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex, "");
            }
        }

        /// <summary>
        /// fn to set map location of Map.
        /// </summary>
        /// <returns>The update camera position.</returns>
        /// <param name="pos">Position.</param>
        private void FnUpdateCameraPosition(LatLng pos, GoogleMap map)
        {
            try
            {
                if (pos != null)
                {
                    // The camera is centred on pos at zoom 11, turned 45 degrees and tilted 10
                    // degrees, then animated; nothing happens when pos is null.
                    var Builder = CameraPosition.InvokeBuilder();
                    Builder.Target(pos);
                    Builder.Zoom(11);
                    Builder.Bearing(45);
                    Builder.Tilt(10);
                    var cameraPosition = Builder.Build();

                    if (cameraPosition != null)
                    {
                        var cameraUpdate = CameraUpdateFactory.NewCameraPosition(cameraPosition);
                        map.AnimateCamera(cameraUpdate);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex, "");
            }
        }

        /// <summary>
        /// Function to set marker on coordinate c.
        /// </summary>
        /// <param name="title">Title.</param>
        /// <param name="pos">Position.</param>
        /// <param name="resourceId">Icon resource id.</param>
        /// <param name="map">Map.</param>
        private void MarkOnMap(string title, LatLng pos, int resourceId, GoogleMap map)
        {

            try
            {
                var marker = new MarkerOptions();
                marker.SetTitle(title);
                marker.SetPosition(pos);
                // The icon resource is decoded to a bitmap, which is disposed once the marker
                // descriptor holds it.
                using (var bitMap = BitmapFactory.DecodeResource(this.Resources, resourceId))
                    marker.SetIcon(BitmapDescriptorFactory.FromBitmap(bitMap));
                map.AddMarker(marker);
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex, "");
            }
        }

        /// <summary>
        /// HTTP for Get update from server.
        /// </summary>
        /// <returns>The request.</returns>
        /// <param name="strUri">String URI.</param>
        private async Task<string> FnHttpRequest(string strUri)
        {
            // A new WebClient is made for each call; it is held in the field only while the
            // request runs and is disposed in finally.
            webclient = new WebClient();
            string strJSONResponse = string.Empty;

            try
            {

                var response = await webclient.DownloadStringTaskAsync(new Uri(strUri));
                strJSONResponse = response;
                System.Console.WriteLine(strJSONResponse);

            }
            catch
            {
                // Any failure, including a URI that cannot be parsed, yields the literal
                // "Exception", which FnDrawPath checks for.
                strJSONResponse = "Exception";
            }
            finally
            {
                if (webclient != null)
                {
                    webclient.Dispose();
                    webclient = null;
                }
            }

            return strJSONResponse;
        }

        /// <summary>
        /// FN to extract result and set to polyline on map.
        /// </summary>
        /// <param name="strJSONDirectionResponse">String JSO direction response.</param>
        private void FnSetDirectionQuery(string strJSONDirectionResponse)
        {
            try
            {
                // The reply is parsed again, separately from FnDrawPath. Only the first route's
                // overview polyline is drawn.
                var objDirectionResponse = JsonConvert.DeserializeObject<GoogleDirectionClass>(strJSONDirectionResponse);

                if (objDirectionResponse != null && objDirectionResponse.routes != null && objDirectionResponse.routes.Count > 0)
                {
                    string encodedPoints = objDirectionResponse.routes[0].overview_polyline.points;

                    if (!string.IsNullOrEmpty(encodedPoints))
                    {
                        var lstDecodedPoints = FnDecodePolylinePoints(encodedPoints);


                        if (lstDecodedPoints != null && lstDecodedPoints.Count > 0)
                        {
                            // Decoded Forms positions are copied in order into the native LatLng
                            // array that PolylineOptions takes.
                            var latLngPoints = new LatLng[lstDecodedPoints.Count];
                            int index = 0;

                            foreach (var position in lstDecodedPoints)
                            {
                                latLngPoints[index++] = new LatLng(position.Latitude, position.Longitude);
                            }

                            var polylineOptions = new PolylineOptions();
                            polylineOptions.InvokeColor(Android.Graphics.Color.Red);
                            // A geodesic line follows the earth's curvature between points instead
                            // of a straight line on the flat map.
                            polylineOptions.Geodesic(true);
                            polylineOptions.Add(latLngPoints);

                            // NativeMap is the base renderer's map; nothing is drawn if it is not
                            // yet set.
                            if (NativeMap != null && polylineOptions != null)
                            {
                                NativeMap.AddPolyline(polylineOptions);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex, "");
            }
        }

        /// <summary>
        /// Fn to Decode ploy line point for draw on map.
        /// </summary>
        /// <returns>The decode polyline points.</returns>
        /// <param name="encodedPoints">Encoded points.</param>
        private List<Position> FnDecodePolylinePoints(string encodedPoints)
        {
            // An empty input returns null, not an empty list; FnSetDirectionQuery checks for both.
            if (string.IsNullOrEmpty(encodedPoints))
                return null;

            var lstPoints = new List<Position>();
            char[] polylinechars = encodedPoints.ToCharArray();

            // Latitude and longitude are kept as running integer totals because each encoded value
            // is a difference from the previous point.
            int index = 0,
                currentLat = 0,
                currentLng = 0;

            try
            {
                while (index < polylinechars.Length)
                {
                    int next5Bits, sum, shifter;

                    sum = 0; shifter = 0;
                    do
                    {
                        // Each character minus '?' (63) gives six bits. The low five are data,
                        // added at shifts of 0, 5, 10 and so on, and the bit worth 32 means
                        // another chunk follows. Example: '_' gives 32 (continue, data 0), and 'A'
                        // gives 2 (last chunk, data 2).
                        next5Bits = polylinechars[index++] - '?';
                        sum |= (next5Bits & 31) << shifter;
                        shifter += 5;
                    } while (next5Bits >= 32 && index < polylinechars.Length);

                    // If the latitude used up the string, no longitude is left for it and that
                    // point is dropped.
                    if (index >= polylinechars.Length)
                        break;

                    // This undoes the sign folding. An even sum is a positive delta of sum/2, and
                    // an odd sum gives the negative ~(sum>>1). Example: sum 2 gives +1 and sum 1
                    // gives -1.
                    currentLat += (sum & 1) == 1 ? ~(sum >> 1) : sum >> 1;

                    sum = 0; shifter = 0;

                    do
                    {
                        next5Bits = polylinechars[index++] - '?';
                        sum |= (next5Bits & 31) << shifter;
                        shifter += 5;
                    } while (next5Bits >= 32 && index < polylinechars.Length);

                    // Decoding stops only when the string ended in the middle of a value; a
                    // longitude that ends exactly at the last character still yields its point.
                    if (index >= polylinechars.Length && next5Bits >= 32)
                        break;

                    currentLng += (sum & 1) == 1 ? ~(sum >> 1) : sum >> 1;

                    // Totals are in units of 1e-5 degrees, so a running total of 3850000 becomes
                    // 38.5.
                    var lat1 = Convert.ToDouble(currentLat) / 100000.0;
                    var lng1 = Convert.ToDouble(currentLng) / 100000.0;
                    lstPoints.Add(new Position(lat1, lng1));
                }
            }
            catch (Exception ex)
            {
                // On an error, the points decoded so far are still returned.
                Common.Instance.SendExceptionMail(_strModuleName, ex, "");
            }
            return lstPoints;
        }

        /// <summary>
        /// Get Direction URL.
        /// </summary>
        /// <returns>The full direction URL.</returns>
        /// <param name="source">Source.</param>
        /// <param name="destination">Destination.</param>
        private string GetFullDirectionURL(string source, string destination, string poni_1, string poni_2)
        {
            string strDirectionURL = string.Empty;

            try
            {
                // The waypoint fragment stays empty when no waypoint is given.
                string strTmpPonit = "";
                if (!string.IsNullOrEmpty(poni_1))
                {
                    strTmpPonit = "&waypoints=" + poni_1;
                }

                if (!string.IsNullOrEmpty(poni_2))
                {
                    // The second waypoint is joined with " | "; with "A" and "B" the fragment is
                    // "&waypoints=A | B".
                    strTmpPonit = strTmpPonit + " | " + poni_2;
                }
                // The request is built from the origin, destination, waypoints and key, then
                // passed through RestService.WithServerSetting. If this throws, the empty string
                // is returned.
                strDirectionURL = DranoZo.Services.RestService.WithServerSetting(string.Format("https://maps.googleapis.com/maps/api/directions/json?origin={0}&destination={1}{2}&key={3}", source, destination, strTmpPonit, App.AppConfigSetting.GoogleApiKey));
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex, "");
            }

            return strDirectionURL;
        }

        private void SetpointMarker(GoogleDirectionClass objRoutes, GoogleMap map)
        {
            // With no route the fields and markers stay as they were.
            if (objRoutes.routes.Count <= 0)
                return;

            // The source is the start of the first leg. With waypoints a route has several legs,
            // and the destination comes from the end of the last leg.
            var objPointRoute = objRoutes.routes[0].legs[0];
            int LastElement = objRoutes.routes[0].legs.Count - 1;
            // Coordinates pass through invariant-culture text and back to double, so the decimal
            // separator does not depend on the device locale.
            double sourceLat = Convert.ToDouble(objPointRoute.start_location.lat.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            double sourceLong = Convert.ToDouble(objPointRoute.start_location.lng.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            latLngSource = new LatLng(sourceLat, sourceLong);

            // LastElement is Count - 1, so this test holds and the last leg is used; with a single
            // leg that is leg 0 again.
            if (LastElement < objRoutes.routes[0].legs.Count)
                objPointRoute = objRoutes.routes[0].legs[LastElement];

            double destinationLat = Convert.ToDouble(objPointRoute.end_location.lat.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            double destinationLong = Convert.ToDouble(objPointRoute.end_location.lng.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
            latLngDestination = new LatLng(destinationLat, destinationLong);

            if (map == null)
                return;
            // The map is cleared here, before markers are added; the route polyline is drawn after
            // this method.
            map.Clear();

            int intSourceImage = GetResourceImage(sourcePinImage);
            // GetResourceImage returns 0 for a missing or empty name, so any value below 1 falls
            // back to the built-in start or end icon.
            MarkOnMap("Source", latLngSource, intSourceImage < 1 ? Resource.Drawable.beginpoint : intSourceImage, map);

            int intDestinationImage = GetResourceImage(destinationPinImage);
            MarkOnMap("Destination", latLngDestination, intDestinationImage < 1 ? Resource.Drawable.endpoint : intDestinationImage, map);

            // Waypoints reuse the destination icon and the title "Destination".
            if (!(wayPointLatLngOne == null))
            {
                MarkOnMap("Destination", wayPointLatLngOne, intDestinationImage < 1 ? Resource.Drawable.endpoint : intDestinationImage, map);
            }

            if (!(wayPointLatLngTwo == null))
            {
                MarkOnMap("Destination", wayPointLatLngTwo, intDestinationImage < 1 ? Resource.Drawable.endpoint : intDestinationImage, map);
            }
        }

        /// <summary>
        /// Loads the point from address.
        /// </summary>
        /// <returns>The point from address.</returns>
        private async Task LoadPointFromAddress()
        {
            // Geocoding errors are ignored, and the waypoints keep their earlier values.
            try
            {
                Geocoder geoCoder = new Geocoder();

                if (!string.IsNullOrEmpty(wayPointAddressOne))
                {
                    var wayPointOnes = await geoCoder.GetPositionsForAddressAsync(wayPointAddressOne);
                    // If several positions come back, the last one is kept; an empty result leaves
                    // the earlier value.
                    foreach (var position in wayPointOnes)
                    {
                        wayPointLatLngOne = new LatLng(position.Latitude, position.Longitude);
                    }
                }

                if (!string.IsNullOrEmpty(wayPointAddressTwo))
                {
                    var wayPointTwoes = await geoCoder.GetPositionsForAddressAsync(wayPointAddressTwo);
                    foreach (var position in wayPointTwoes)
                    {
                        wayPointLatLngTwo = new LatLng(position.Latitude, position.Longitude);
                    }
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Gets the resource image.
        /// </summary>
        /// <returns>The resource image.</returns>
        /// <param name="strImageName">String image name.</param>
        private int GetResourceImage(string strImageName)
        {
            int resID = 0;

            try
            {
                if (!string.IsNullOrEmpty(strImageName))
                {
                    // Example: "pin.png" becomes "pin", which is then looked up as a static field
                    // of Resource.Drawable by reflection.
                    strImageName = strImageName.Replace(".jpg", "").Replace(".png", "");
                    // An unknown name makes GetField return null, so the call throws; the error is
                    // reported and 0 is returned.
                    resID = (int)typeof(Resource.Drawable).GetField(strImageName).GetValue(null);
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex, "");
            }

            return resID;

        }

        private Bitmap CreatCustomeMarkerWithText(int count, bool isPriority)
        {
            Bitmap result = null;
            try
            {
                string text = count.ToString();
                // The decoded resource is copied to a mutable ARGB_8888 bitmap because a Canvas
                // can draw only on a mutable bitmap.
                if (isPriority)
                    result = BitmapFactory.DecodeResource(this.Resources, Resource.Drawable.ic_mapstore_red_raw).Copy(Bitmap.Config.Argb8888, true);
                else
                    result = BitmapFactory.DecodeResource(this.Resources, Resource.Drawable.ic_mapStore_yellow_raw).Copy(Bitmap.Config.Argb8888, true);

                float scale = Resources.DisplayMetrics.Density;
                Canvas canvas = new Canvas(result);
                canvas.Save();

                float centerY = result.Height / 2f;
                float centerX = result.Width / 2f;

                Paint paint = new Paint(PaintFlags.AntiAlias);
                paint.SetStyle(Paint.Style.Fill);
                paint.Color = Android.Graphics.Color.White;

                // Counts of three or more digits use 14 dp text and shorter counts 16 dp,
                // converted to pixels with the screen density.
                if (text.Length > 2)
                    paint.TextSize = 14 * scale;
                else
                    paint.TextSize = 16 * scale;

                Android.Graphics.Rect bounds = new Android.Graphics.Rect();
                paint.GetTextBounds(text, 0, text.Length, bounds);
                // Example: a 100 px wide icon, a text 20 px wide and one digit give gap 1.28 and x
                // = 80 / 1.28 = 62. A height of 120 and a text height of 16 give y = 136 × 0.3 =
                // 40 as the baseline.
                float gap = text.Length > 1 ? 1.19f : 1.28f;
                int x = (int)((result.Width - bounds.Width()) / gap);
                int y = (int)((result.Height + bounds.Height()) * 0.3);

                canvas.DrawText(text, x, y, paint);

            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex, "");
            }
            // If the coloured icon could not be made, the plain store icon is returned instead.
            return result ?? BitmapFactory.DecodeResource(this.Resources, Resource.Drawable.ic_map_store_raw);
        }

        #region <Message Center method>

        /// <summary>
        /// Wireds up messages.
        /// </summary>
        private void WiredUpMessages()
        {
            try
            {
                // The null source accepts DisposeMap from any sender. The handler only marks the
                // message as received and releases nothing on the map.
                MessagingCenter.Subscribe<IntentMessage>(this, "DisposeMap", (IntentMessage message) =>
                {
                    try
                    {
                        if (!message.IsMessageRecived)
                        {
                            message.IsMessageRecived = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        Common.Instance.WriteOutputLog("Error" + ex);

                    }
                }, null);
            }
            catch (Exception)
            {
            }
        }

        #endregion </Message Center method>

    }
}
