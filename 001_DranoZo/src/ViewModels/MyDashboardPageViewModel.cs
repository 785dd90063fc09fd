/*
 * Backs the driver dashboard with bindable state for online status, job presence, slot label and
 * map data, and fetches the driver's jobs from the server. GetPickupPointListAsync checks
 * connectivity and the driver token, then calls RestService. It groups the returned deliveries by
 * pickup address into numbered PickupPoint entries that link back to their jobs. Server failure
 * codes become flags on App.CurrentDriver or user alerts. Exceptions are mailed and swallowed, so
 * the method hands back its result object instead of throwing. GetMockData supplies two fixed map
 * polygons.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.MVVM;
using DranoZo.Resx;
using DranoZo.Services;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;

namespace DranoZo.ViewModels
{
    /// <summary>
    /// Class MyDashboardPageViewModel.
    /// </summary>
    public class MyDashboardPageViewModel : BindableBase
    {

        /// <summary>
        /// Module tag passed to the driver action logs and exception mails written by this class.
        /// </summary>
        readonly string _strModuleName = "MyDashboardPageViewModel";

        ObservableCollection<PickupPoint> _pickupPointItems;
        ObservableCollection<DeliveriesViewModel.PolygonData> _polygonDataItems;
        bool _isJobpresent = true;
        bool _isRefreshing;
        bool _isDriverOnline;
        /// <summary>
        /// Public field set to the local time of the last response whose Status was true. It is
        /// left unchanged when the device is offline, when the call fails, or when an exception is
        /// thrown.
        /// </summary>
        public DateTime SyncDeliveriesTime;
        string availabilityStatus;
        string statusColor;
        /// <summary>
        /// The slot label starts empty and the slot state starts as in-slot. Nothing in this class
        /// changes them, so only outside assignments through the properties update them.
        /// </summary>
        string slotLableText = "";
        string slotStatusColor = "#2d9203";
        bool isInSlot=true;

        public ObservableCollection<PickupPoint> PickupPointItems
        {
            get { return _pickupPointItems; }
            set
            {
                SetProperty(ref _pickupPointItems, value);
            }
        }
        public ObservableCollection<DeliveriesViewModel.PolygonData> PolygonDataItems
        {
            get { return _polygonDataItems; }
            set
            {
                SetProperty(ref _polygonDataItems, value);
            }
        }
        /// <summary>
        /// Raises the change notification through OnPropertyChanged on every assignment, whether or
        /// not the value changed.
        /// </summary>
        public bool IsRefreshing
        {
            set
            {
                _isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
            get { return _isRefreshing; }
        }
        public bool IsDriverOnline
        {
            set
            {
                _isDriverOnline = value;
                OnPropertyChanged(nameof(IsDriverOnline));
            }
            get { return _isDriverOnline; }
        }

        public MyDashboardPageViewModel()
        {
            // Status text and color are written straight to the backing fields, which is enough
            // while the object is still being built. Each branch sets a matching text, color and
            // online flag together.
            if (App.CurrentDriver.CurrentStatus == "available")
            {
                availabilityStatus = AppResources.DriverOnline;
                statusColor = "#2d9203";
                IsDriverOnline = true;
            }
            else
            {
                availabilityStatus = AppResources.DriverOffline;
                statusColor = "#F03232";
                IsDriverOnline = false;
            }
        }

        /// <summary>
        /// Gets or sets the availability status.
        /// </summary>
        /// <value>The availability status.</value>
        public string AvailabilityStatus
        {
            get { return availabilityStatus; }
            set
            {
                SetProperty(ref availabilityStatus, value);
            }
        }
        public string StatusColor
        {
            get { return statusColor; }
            set
            {
                SetProperty(ref statusColor, value);
            }
        }

        public bool IsJobpresent
        {
            get { return _isJobpresent; }
            set
            {
                SetProperty(ref _isJobpresent, value);
            }
        }
        public string SlotLableText
        {
            get { return slotLableText; }
            set
            {
                SetProperty(ref slotLableText, value);
            }
        }
        public string SlotStatusColor
        {
            get { return slotStatusColor; }
            set
            {
                SetProperty(ref slotStatusColor, value);
            }
        }

        public bool IsInSlot
        {
            get { return isInSlot; }
            set
            {
                SetProperty(ref isInSlot, value);
            }
        }
        #region Methods
        /// <summary>
        /// Gets the pickup point list.
        /// </summary>
        /// <returns>The pickup point list.</returns>
        /// <param name="isForegroundSync">If set to <c>true</c> is foreground sync.</param>
        /// <param name="latitude">Latitude.</param>
        /// <param name="longitude">Longitude.</param>
        /// <param name="IsNetworkAlert">If set to <c>true</c> is network alert.</param>
        /// <param name="IsRefresh">If set to <c>true</c> is refresh.</param>
        public async Task<DeliveriesViewModel> GetPickupPointListAsync(bool isForegroundSync,
      double latitude, double longitude, bool IsNetworkAlert,bool IsRefresh=false)
        {
            
            // The result is built first with an empty point list and IsDriverOnline set to true.
            // Every early exit (offline, no driver or token, failed status, exception) therefore
            // still returns a usable object.
            DeliveriesViewModel DeliveriesResult = new DeliveriesViewModel();
            DeliveriesResult.PickupPointItems = new List<PickupPoint>();
            DeliveriesResult.IsDriverOnline = true;
            try
            {
                // When offline, the server is not called at all. An alert is shown only when
                // IsNetworkAlert is true, and the empty default result is returned.
                if (EssentialHelper.Instance.IsNetworkAvailable())
                {
                    // Without a driver or a token, nothing is fetched and no alert is shown; the
                    // default result comes back silently.
                    if (App.CurrentDriver != null && !string.IsNullOrEmpty(App.CurrentDriver.DriverToken))
                    {
                        if (isForegroundSync)
                        {
                            // The loading overlay is shown only for a foreground sync while
                            // App.IsAppBackground is true. The matching HideLoading below runs for
                            // every foreground sync whether or not the overlay was shown.
                            if (App.IsAppBackground)
                            {
                                UserDialogs.Instance.ShowLoading(AppResources.MsgSearchingForOrders);
                            }
                        }
                        var requestparams = Convert.ToString(App.CurrentDriver.Driverid);
                        Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.JobListDriverActionLog, "baseUrl/Jobs/GetJobByDriverId/+ DriverId", "requestparams:" + requestparams, true);

                        // Sends the driver id, the token and the caller's coordinates. The whole
                        // response is serialized into the action log before its status is checked.
                        ResponseViewModel<DeliveriesViewModel> DeliveriesResponse = await RestService.Instance.GetDeliveriesByDriverIdAsync(Convert.ToString(App.CurrentDriver.Driverid), App.CurrentDriver.DriverToken, latitude, longitude);
                        if (DeliveriesResponse != null)
                        {
                            Common.Instance.WriteDriverActionLog(_strModuleName
                          , AppResources.JobListDriverActionLog
                          , "baseUrl/Jobs/GetJobByDriverId/+ DriverId"
                          , "response:" + Newtonsoft.Json.JsonConvert.SerializeObject(DeliveriesResponse)
                          , true);

                            if (DeliveriesResponse.Status)
                            {
                                // Set whenever the server reports success, even when Result is
                                // null and no points are built.
                                SyncDeliveriesTime = DateTime.Now;
                                new JobViewModel();
                                
                                if (DeliveriesResponse.Result != null)
                                {
                                    // The server's online flag replaces the default true. During a
                                    // refresh, an offline answer also sets the app-wide status to
                                    // "busy"; an online answer leaves the current status as it is.
                                    DeliveriesResult.IsDriverOnline = DeliveriesResponse.Result.IsDriverOnline;
                                    if (IsRefresh)
                                    {
                                        if (!DeliveriesResponse.Result.IsDriverOnline)
                                        {
                                            App.CurrentDriver.CurrentStatus = "busy";
                                        }
                                    }
                                    // Polygons stay null in the result unless the server sends
                                    // them.
                                    if (DeliveriesResponse.Result.Polygons != null)
                                    {
                                        
                                        DeliveriesResult.Polygons = DeliveriesResponse.Result.Polygons;
                                    }
                                    if (DeliveriesResponse.Result.Deliveries?.Count > 0)
                                    {
                                        DeliveriesResult.Deliveries = DeliveriesResponse.Result.Deliveries;
                                        // Deliveries with a null or empty pickup address are
                                        // dropped. The rest are grouped by the exact address
                                        // string, in order of first appearance. Example: addresses
                                        // A, B, A, "" give group A with 2 jobs and group B with 1.
                                        var GroupByPickupAddress = DeliveriesResult.Deliveries.Where(x => !string.IsNullOrEmpty(x.PickUpAddress)).GroupBy(g => (g.PickUpAddress));
                                        // Point counter starting at 1, used for PointId and for
                                        // the default name. It goes up for every group, including
                                        // one whose first job has no orders, so a skipped group
                                        // leaves a gap (for example, points 1 and 3).
                                        var j = 1;
                                        foreach (var item in GroupByPickupAddress)
                                        {
                                            List<JobViewModel> _lstJob = item.ToList();
                                            if (_lstJob.Count > 0)
                                            {

                                                // Only the first job of the group supplies the
                                                // point's data. Name, merchant state and city,
                                                // pickup address, navigation address and coordinates
                                                // all come from that job's first order.
                                                JobViewModel objResultJob = item.FirstOrDefault();
                                                if (objResultJob.Orders != null && objResultJob.Orders.Count > 0)
                                                {
                                                    var merchantData = objResultJob.Orders[0].Merchant;
                                                    PickupPoint _pickupPoint = new PickupPoint();
                                                    _pickupPoint.PointId = Convert.ToString(j);
                                                    string strDefaultPointName = AppResources.LabelPoint + " " + j;
                                                    // The default name is LabelPoint, a space, and the
                                                    // counter, so point 2 ends in " 2". GetPointName
                                                    // receives this default together with the job.
                                                    _pickupPoint.name = objResultJob.GetPointName(objResultJob, strDefaultPointName);
                                                    _pickupPoint.state = merchantData.address.state;
                                                    _pickupPoint.city = merchantData.address.city;
                                                    _pickupPoint.pickupAddress = objResultJob.PickUpAddress;
                                                    _pickupPoint.pickupAddressNavigation = objResultJob.Orders[0].Pickup_address_navigation;
                                                    _pickupPoint.latitude = objResultJob.Orders[0].Pickup_latitude;
                                                    _pickupPoint.longitude = objResultJob.Orders[0].Pickup_longitude;
                                                    // The count covers every job at this address, not
                                                    // just the first one.
                                                    _pickupPoint.availableJobCount = _lstJob.Count;
                                                    // Each job gets a reference back to the shared
                                                    // point, and the point keeps the full job list, so
                                                    // either can be reached from the other.
                                                    _lstJob.ForEach(job => { job.DeliveryPickPoint = _pickupPoint; });
                                                    _pickupPoint.ListOfAvailableJob = _lstJob;
                                                    DeliveriesResult.PickupPointItems.Add(_pickupPoint);
                                                }
                                                j++;
                                            }

                                        }
                                    }
                                }

                                Common.Instance.WriteDriverActionLog(_strModuleName
                                    , AppResources.JobListDriverActionLog
                                    , DeliveriesResponse.Message
                                    , "");
                            }
                            else
                            {
                                // Failure handling depends on StatusCode. Only the last branch
                                // needs KeyMessage entries and a foreground sync. Any other
                                // failure is dropped apart from the earlier response log.
                                if (DeliveriesResponse.StatusCode == AppConfig.Statuscode_ExpectationFailed)
                                {
                                    // On a server timeout the driver is reset to "available" and
                                    // the overlay is hidden before the alert. A "server_timeout"
                                    // event naming this method is also sent.
                                    App.CurrentDriver.CurrentStatus = "available";
                                    UserDialogs.Instance.HideLoading();
                                    Common.Instance.SendEventToFirebase("server_timeout", "GetPickupPointListAsync");
                                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.cannotConnectToServer, AppResources.Ok);
                                }
                                else if (DeliveriesResponse.StatusCode == AppConfig.Statuscode_UnauthorizedUser)
                                {
                                    // Unauthorized and outdated-app answers only set flags on
                                    // App.CurrentDriver; no alert is shown here.
                                    App.CurrentDriver.IsAppFlowChanged = true;
                                }
                                else if (DeliveriesResponse.StatusCode == AppConfig.Statuscode_InvalidAppVersion)
                                {
                                    App.CurrentDriver.IsAppUpdateAvailable = true;
                                    // The server's Message is kept as the update link.
                                    App.CurrentDriver.AppUpdateUrl = DeliveriesResponse.Message;
                                }
                                else if (DeliveriesResponse.KeyMessage?.Count > 0 && isForegroundSync == true)
                                {
                                    Common.Instance.WriteDriverActionLog(_strModuleName
                              , AppResources.JobListDriverActionLog
                              , DeliveriesResponse.Message
                              , "");

                                    // The key messages go to GetValueFromKeyMessage, and the
                                    // single string it returns is shown in one alert.
                                    string strMulipleMessage = Common.Instance.GetValueFromKeyMessage(DeliveriesResponse.KeyMessage);
                                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, strMulipleMessage, AppResources.Ok);
                                }

                            }

                        }
                        if (isForegroundSync)
                        {
                            // Runs after every completed server call on a foreground sync,
                            // including one that returned a null response.
                            UserDialogs.Instance.HideLoading();
                        }

                    }
                }
                else
                {
                    if (IsNetworkAlert == true)
                    {
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.MsgCheckInternet, AppResources.Ok);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are mailed and swallowed. Whatever was already added to the result,
                // possibly a partial list of points, is still returned.
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }

            // This end-of-call log runs on every path, including after a caught exception.
            Common.Instance.WriteOutputLog("{Tag#3} Function END GetStoreListAsync= " + DateTime.Now.ToString());
            return DeliveriesResult;
        }
        /// <summary>
        /// Gets the zone background color.
        /// </summary>
        /// <returns>The zone background color.</returns>
        /// <param name="isBusy">If set to <c>true</c> is busy.</param>
        public Color GetZoneNameBackgroundColor(bool isBusy)
        {

            // Returns one fixed hex color for busy and another for not busy; no other state is
            // consulted.
            if (isBusy)
            {
                return Color.FromHex("#B92B00");
            }
            else
            {
                return Color.FromHex("#1B75BC");
            }
        }

        #endregion

        #region testing Marker
        /// <summary>
        /// Gets the mock data.
        /// </summary>
        /// <returns>The mock data.</returns>
        public List<Polygon> GetMockData()
        {

            // Two test rectangles, each 0.01 degrees in both directions, sharing the edge at
            // latitude 37.78752. Each ring repeats its first position as its last, so five
            // positions describe four corners.
            var polygons = new List<Polygon>();

            polygons.Add(new Polygon
            {
                StrokeWidth = 8,
                StrokeColor = Color.FromHex("#1BA1E2"),
                FillColor = Color.FromHex("#15B02BC5"),
                Positions =
            {
                new Position(37.79752, -122.40183),
                new Position(37.78752, -122.40183),
                new Position(37.78752, -122.41183),
                new Position(37.79752, -122.41183),
                new Position(37.79752, -122.40183)
            }
            });
            polygons.Add(new Polygon
            {
                StrokeWidth = 8,
                StrokeColor = Color.FromHex("#1BA1E2"),
                FillColor = Color.FromHex("#15B02BC5"),
                Positions =
            {
                new Position(37.78752, -122.40183),
                new Position(37.77752, -122.40183),
                new Position(37.77752, -122.41183),
                new Position(37.78752, -122.41183),
                new Position(37.78752, -122.40183)
            }
            });



            return polygons;
        }
        #endregion testing Marker
    }
}
