/*
 * Drives a delivery driver's dashboard. On each appearance it restores the driver's online or
 * offline state, fetches nearby deliveries from the server, groups them into pickup points and
 * draws them with zone polygons on a map, or shows a location-permission panel instead. The status
 * switch posts availability events to the server and flips itself back when the change does not
 * take effect. IsConstructorCall and _isManualToggle make the Toggled handler ignore the changes
 * the code makes itself. An app-wide timer refetches deliveries while the switch is on and the
 * page is in the foreground. Most methods share _viewModel.AvailabilityStatus, the lazily built
 * map, the last known _lat/_lon and static App state, and OnAppearing and OnDisappearing attach
 * and detach the resume, sleep and messaging handlers in pairs.
 */
using Rg.Plugins.Popup.Services;
using DranoZo.Resx;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DranoZo.Models;
using DranoZo.ViewModels;
using System.Net.Http;
using Newtonsoft.Json;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using DranoZo.Helper.Geolocalisation;
using Xamarin.Forms.GoogleMaps;
using DranoZo.Helper;
using DranoZo.Services;
using Xamarin.Essentials;
using Acr.UserDialogs;
using static DranoZo.ViewModels.OrderViewModel;
using System.Diagnostics;
using DranoZo.DependencyServices;
using Plugin.Media;

namespace DranoZo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyDashboardPage : ContentPage
    {
        #region Declaration
        /// <summary>
        /// Binding context for the page. Its AvailabilityStatus holds the localized DriverOnline or
        /// DriverOffline text, and nearly every branch below compares against that text rather than
        /// against the driver record.
        /// </summary>
        MyDashboardPageViewModel _viewModel;
        /// <summary>
        /// True from construction until the first load in OnAppearing finishes. While it is set,
        /// the Toggled handler ignores switch changes, so a status set by code during startup sends
        /// no availability event.
        /// </summary>
        bool IsConstructorCall;
        /// <summary>
        /// Set just before the code flips the switch back to its previous value. The Toggled event
        /// that flip raises sees the flag, skips the status change and clears it.
        /// </summary>
        bool _isManualToggle;
        /// <summary>
        /// Last known driver position, shared by every delivery request. The pair 0,0 is read as
        /// "no position yet", and DisplayOfflineDriverMap and LoadLatestDeliveries fetch a fresh
        /// location only in that case.
        /// </summary>
        double _lat = 0;
        double _lon = 0;
        /// <summary>
        /// Created once by InitCustomNewGoogleMapview and then reused. It is added to and removed
        /// from stkMap as the page switches between the map and the permission panel.
        /// </summary>
        DranoZo.Controls.CustomNewGoogleMap map;
        /// <summary>
        /// Holds the slots returned by LoadTodaySlots on each appearance. It is an empty list when
        /// that fetch finds nothing or fails.
        /// </summary>
        private List<Slot> _todaySlots;
        private readonly string _strModuleName = "MyDashboardPage";
       
        /// <summary>
        /// Minutes between automatic delivery refreshes. StartAutoRefreshDeliveryTimer overwrites
        /// it from config or from a server-supplied value each time it runs.
        /// </summary>
        private int _syncDiffrenceMinute = 1;
        /// <summary>
        /// True while the page is shown and, on iOS, while the app is awake. When it is false,
        /// RefreshDeliveries stops the timer instead of fetching.
        /// </summary>
        bool _foregroundState = false;
        /// <summary>
        /// The polygon last tapped. Its Tag, the zone name, decides which rebuilt polygon gets the
        /// selected colours.
        /// </summary>
        Polygon _selectedPolygon;
        private readonly string permissionGuidUrl = "https://support.example/support/solutions/articles/43000613312-updating-location-permissions";
        /// <summary>
        /// Zoom of the last handled camera-idle event. Only its integer part is compared, so small
        /// zoom changes are ignored.
        /// </summary>
        double currentZoomLevel;
        private bool iszoneCoverEntireMap;
    
       

        /// <summary>
        /// Raises the page's property-changed notification under its own name whenever it is set,
        /// so bindings to it refresh.
        /// </summary>
        public string MyStringProperty
        {
            get { return myStringProperty; }
            set { myStringProperty = value; OnPropertyChanged("MyStringProperty"); }

        }
        /// <summary>
        /// True after a zone polygon is tapped, and false after the map background is tapped while
        /// a zone label is shown.
        /// </summary>
        public bool IsPolygonSelected
        {
            get;
            set;
        }
        string myStringProperty;
        /// <summary>
        /// Passed to map.SetPinBadge when the map already exists. LoadLatestDeliveries clears it
        /// before its redraw, and DisplayMapView's finally block sets it back to true, so a false
        /// value lasts for one redraw.
        /// </summary>
        bool _isAllowMovetoRegion = true;
        /// <summary>
        /// Set from the login flag in UpdateDriverStatus and cleared when OnAppearing fails.
        /// </summary>
        bool isAndroidLocationPopupAllow;
        #endregion

        #region Constructor
        /// <summary>
        /// Builds the page with the status switch disabled and IsConstructorCall set; OnAppearing
        /// does the actual loading. A failure here is reported and swallowed, and the page keeps
        /// whatever state it had reached.
        /// </summary>
        public MyDashboardPage()
        {
            try
            {
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "MyDashboardPage", "MyDashboard Page loading");
                InitializeComponent();
                IsPolygonSelected = false;
                // Stays disabled until OnAppearing reaches its end or its catch block, so the
                // driver cannot toggle status while the stored status is still being applied.
                switchChangeDriverStatus.IsEnabled = false;
                Title = AppResources.MyDashboardTitle;
               
                IsConstructorCall = true;
                _viewModel = new MyDashboardPageViewModel();
                App.EventTrackereventTracker.SendScreenName(Title, _strModuleName);
               

                #region UchangeLang
                textBusymsg.Text = AppResources.DriverOfflineMessage;
                textDeliverismsg.Text = AppResources.SearchingDeliveriesNearYou;
               
                #endregion
                // Set after the labels are filled, so the first binding pass sees a ready view
                // model.
                BindingContext = _viewModel;
            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }

        }

        #endregion
     
        #region OnOverridenMethods
        /// <summary>
        /// Runs the whole load in order: permission check, profile redirect, pending-delivery and
        /// notification handling, status sync, busy check, upgrade stamp, config, slots, hub
        /// registration, status apply, timer, first delivery fetch, map, cleanup, log upload and
        /// message subscriptions. Because it is an async void override, every failure must be
        /// caught here. The catch block re-enables the switch and hides the loader.
        /// </summary>
        protected async override void OnAppearing()
        {
            try
            {
                // The resume and sleep handlers are attached on every appearance and detached in
                // OnDisappearing, which keeps one subscription of each while the page is shown.
                base.OnAppearing();
                (Application.Current as App).OnResumeHandler += Handle_OnResumeHandler;
                (Application.Current as App).OnSleepHandler += Handle_OnSleepHandler;
                _foregroundState = true;

                // The Android permission prompt is shown only on the first appearance after a
                // login action, not on every return to the page.
                if (Device.RuntimePlatform == Device.Android && IsConstructorCall && App.IsLoginActionDone)
                {
                    App.IslocationPermissionAllow = await GeoEssentials.Instance.GetLocationPermissionStatus_PlatformWise();
                    if (!App.IslocationPermissionAllow)
                    {
                         await Application.Current.MainPage.DisplayAlert(AppResources.TitleNeedLocation, AppResources.AndroidLocationPermissionMessage, AppResources.Ok);
                    }
                }

                // Worked out here, before any early return, and applied further down. A stored
                // build of 41 against a release build of 42, or any mismatch in the version
                // string, gives true.
                bool isAppUpgrade = App.CurrentDriver.AppBuildNumber < App.ReleaseInfo.BuildNumber || !App.CurrentDriver.AppBuildVersion.Equals(App.ReleaseInfo.Version);
                // A newly registered driver is sent to EditProfilePage once. The flag is reset
                // first, and the method returns, so the rest of the load waits for a later
                // appearance.
                if (App.IsFountainRegisterDriver)
                {
                    App.IsFountainRegisterDriver = false;
                    await Application.Current.MainPage.Navigation.PushAsync(new EditProfilePage());
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                    });
                    return;
                }
                else
                {
                    // The loader text says it is searching for orders only when the switch is
                    // already on; otherwise the plain loading text is used.
                    string strProMsg = AppResources.MsgSearchingForOrders + ".";
                    if (!switchChangeDriverStatus.IsToggled)
                    {
                        strProMsg = AppResources.MsgPbLoading;
                    }
                    // The loader is not shown over a NewDeliveryArrive popup at the front of the
                    // popup stack.
                    if (!IsNewDeliveryPopupExist())
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            UserDialogs.Instance.ShowLoading(strProMsg);
                        });
                    }

                    // When the pending-delivery alert takes over, the load stops here after hiding
                    // the loader.
                    if (await Common.Instance.PendingDeliveryAlert(App.PendingDeliveryDetails))
                    {
                        UserDialogs.Instance.HideLoading();
                        return;
                    }

                    // A queued push notification is handled instead of the online-status sync
                    // below; only one of the two runs on a given appearance.
                    if (App.NotificationMessageInfo != null)
                    {
                        await Common.Instance.PushNotificationHelper.SortNotificationAction(App.NotificationMessageInfo);
                    }
                    else
                    {
                        // OnlineStatusChanged means the stored status was changed elsewhere. The
                        // UI and switch are brought in line, the flag is cleared and the driver
                        // record is saved.
                        if (App.CurrentDriver != null && App.CurrentDriver.OnlineStatusChanged)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                            });
                            string status = AppResources.DriverOffline;
                            // "available" maps to the online text. Any other status, including
                            // "busy", maps to offline.
                            if (App.CurrentDriver.CurrentStatus.Equals("available"))
                            {
                                status = AppResources.DriverOnline;
                            }

                            await SetDriverStatusUI(status, true);
                            App.CurrentDriver.OnlineStatusChanged = false;
                            await App.Database.Driver.InsertAsync(App.CurrentDriver);
                            UserDialogs.Instance.HideLoading();
                            // Clearing the flag here means the first-load block further down runs
                            // only when IsAutoresumeJoblist is true.
                            IsConstructorCall = false;
                        }
                    }
                }
                
                // A busy driver must not show the switch on. Setting IsToggled raises the Toggled
                // event, and its handler acts or not depending on IsConstructorCall and
                // _isManualToggle.
                if (!string.IsNullOrEmpty(App.CurrentDriver?.CurrentStatus))
                {
                    if (App.CurrentDriver.CurrentStatus.Equals("busy"))
                    {
                        if (switchChangeDriverStatus.IsToggled == true)
                        {
                            switchChangeDriverStatus.IsToggled = false;
                        }
                    }
                }
                #region UCheck is app upgrade                 
                // After an upgrade, the driver record is reloaded if missing, stamped with the new
                // build number and version, and saved, so the check is false on the next
                // appearance.
                if (isAppUpgrade)
                {
                    if (App.CurrentDriver == null)
                    {
                        App.CurrentDriver = await App.Database.Driver.GetCurrentDataAsync();
                    }
                        App.CurrentDriver.AppBuildNumber = App.ReleaseInfo.BuildNumber;
                        App.CurrentDriver.AppBuildVersion = App.ReleaseInfo.Version;
                        await App.Database.Driver.InsertAsync(App.CurrentDriver);
                   
                }

                // InitCustomNewGoogleMapview and StartAutoRefreshDeliveryTimer below read
                // App.AppConfigSetting, so config is fetched now if it is not loaded yet.
                if (App.AppConfigSetting == null)
                {
                   await Common.Instance.UpdateConfigSettingsAsync();
                }
                _todaySlots = await LoadTodaySlots();
                await RegisterDriverWithNotificationHub();
                #endregion

                // Reapplies the stored status to the UI, posts the status event only right after a
                // login, and clears App.IsLoginActionDone.
                await UpdateDriverStatus(App.IsLoginActionDone);
                // Starts the refresh timer only if none is active and the switch is on. Otherwise
                // it just updates the stored interval.
                StartAutoRefreshDeliveryTimer();

                // OnDisappearing sets App.IsSyncJobList. Coming back to the page with the switch
                // on therefore triggers a fresh fetch, even though it is not the first load.
                bool IsAutoresumeJoblist = App.IsSyncJobList && switchChangeDriverStatus.IsToggled;
                if (IsConstructorCall || IsAutoresumeJoblist)
                {
                    Xamarin.Essentials.Location location = null;
                    // iOS uses the plain location call and other platforms use the platform-wise
                    // one. A null result keeps the previous position, which is 0,0 on the first
                    // load.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        location = await GeoEssentials.Instance.GetDriverCurrentLocation();
                    }
                    else
                    {
                        location = await GeoEssentials.Instance.GetPlatformWise_DriverCurrentLocation(false);
                    }
                    if (location != null)
                    {
                        _lat = location.Latitude;
                        _lon = location.Longitude;
                    }

                    await LoadLatestDeliveries_OnAppearing(true, _lat, _lon);

                    // The config refresh and device-info upload run once per page instance, on the
                    // first load. An auto-resume only clears the resume flag.
                    if (IsConstructorCall)
                    {
                        await Helper.Common.Instance.UpdateConfigSettingsAsync();
                        await Helper.Common.Instance.UploadDeviceInformation();
                        IsConstructorCall = false;
                    }
                    else if (IsAutoresumeJoblist)
                    {
                        App.IsSyncJobList = false;
                    }
                }
                // Drawn after the deliveries are loaded, so the pins and polygons reflect the
                // fresh data.
                await DisplayMapView();

                await App.Database.Order.DeleteCompletedOrderListAsync();

                //Upload Pending Logfile to server
                if (App.CurrentDriver != null )
                {
                    // The location beacon timer starts only when the driver record carries a
                    // service base URL. The driver log is uploaded only when log tracking is on.
                    if (!string.IsNullOrEmpty(App.CurrentDriver.DriverServiceBaseUrl))
                    {
                        DriverGpsLocationBeatsTimer.Instance.StartLocationBeconTimer();
                    }
                    if (App.CurrentDriver.IsTrackDriverLog)
                    {
                        await Helper.Common.Instance.UploadDriverLog();
                    }
                }
                // SubscribeMessage unsubscribes first, so repeated appearances do not stack
                // handlers.
                SubscribeMessage();
                // The switch is re-enabled here and in the catch block. The early returns above
                // skip this line.
                switchChangeDriverStatus.IsEnabled = true;
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception er)
            {
                // On failure, the switch is made usable and the loader hidden, so the page is not
                // left locked.
                switchChangeDriverStatus.IsEnabled = true;
                UserDialogs.Instance.HideLoading();
                Helper.Common.Instance.SendExceptionMail(_strModuleName, er);
                isAndroidLocationPopupAllow = false;
            }

        }

        /// <summary>
        /// On iOS, a resume marks the page foreground and redraws with
        /// iOSLoadMapAfterPermissionChange set. If access was granted in settings meanwhile, the
        /// permission panel can then be swapped for the map.
        /// </summary>
        private async void Handle_OnResumeHandler(object sender, EventArgs e)
        {
            try
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    _foregroundState = true;
                    await DisplayMapView(true);
                }
            }
            catch (Exception er)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, er);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            try
            {
                // Only wraps the base call, so a layout exception is reported instead of
                // propagating.
                base.OnSizeAllocated(width, height);
            }
            catch (Exception er)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, er);
            }

        }

        /// <summary>
        /// Returns true at once to consume the back press. The exit confirmation runs later on the
        /// main thread, and only a Yes closes the app through the ICloseApplication service.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var result = await DisplayAlert(AppResources.TitleAlert, AppResources.MyDashboardAlertAreYouSureToExit, AppResources.FlagYes, AppResources.FlagNo);
                if (result)
                {
                    DependencyService.Get<ICloseApplication>().CloseApp();
                }
            });

            return true;
        }

        /// <summary>
        /// Undoes OnAppearing. It detaches the handlers, marks the page background, requests a
        /// refetch for the next appearance, stops the timer, drops the message subscriptions and
        /// removes the map from stkMap.
        /// </summary>
        protected override void OnDisappearing()
        {
            try
            {
                base.OnDisappearing();
                (Application.Current as App).OnResumeHandler -= Handle_OnResumeHandler;
                (Application.Current as App).OnSleepHandler -= Handle_OnSleepHandler;

                _foregroundState = false;
                App.IsSyncJobList = true;
                StopAutoRefreshDeliveryTimer();
                UnsubscribeMessage();
                // Emptying stkMap lets DisplayStoresOnMap and DisplayOfflineDriverMap add the map
                // again, because both add it only when stkMap has no children.
                DranoZo.Helper.Common.Instance.RemoveChildViewFromStackLayout(stkMap, 0, true);
                GC.Collect();
            }
            catch (Exception er)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, er);
            }


        }

        /// <summary>
        /// On iOS, sleep clears the foreground flag, so the next timer tick stops the timer instead
        /// of fetching. Other platforms leave the flag alone here.
        /// </summary>
        private void Handle_OnSleepHandler(object sender, EventArgs e)
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                _foregroundState = false;
            }
        }
        #endregion

        #region Tap Event Handler
        /// <summary>
        /// Manual refresh, which acts only while the driver is online. With location permission and
        /// network, it refetches deliveries at the current position, resets the timer and replaces
        /// the pickup points and polygons. It then redraws the map or, when the server reports the
        /// driver offline, runs MakeDriverOffline.
        /// </summary>
        async void RefreashMap_Tapped(object sender, EventArgs e)
        {
            try
            {
                DranoZo.Helper.Common.Instance.SendEventToFirebase("map_refresh", null);
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "RefreashMap_Tapped", "Refresh Map Tapped by driver");
                

                if (_viewModel.AvailabilityStatus.Equals(AppResources.DriverOnline))
                {
                    lblZoneName.IsVisible = false;
                    // Fires the job events still waiting to be sent before the list is refreshed.
                    JobEventsTracker.Instance.TriggeredUnFiredEvents();
                    App.IslocationPermissionAllow = await GeoEssentials.Instance.GetLocationPermissionStatus_PlatformWise();
                    if (App.IslocationPermissionAllow)
                    {
                        UserDialogs.Instance.ShowLoading(AppResources.MsgSearchingForOrders);
                        AppConfig.isMapFlag = true;
                        AppConfig.IsListFlag = false;

                        if (EssentialHelper.Instance.IsNetworkAvailable())
                        {
                            // Defaults to online with no pickup points. A successful response
                            // without a Result therefore keeps the driver online and redraws the
                            // existing data.
                            DeliveriesViewModel DeliveriesResult = new DeliveriesViewModel();
                            DeliveriesResult.PickupPointItems = new List<PickupPoint>();
                            DeliveriesResult.IsDriverOnline=true;

                            //only for get lat lon
                            var location = await GeoEssentials.Instance.GetDriverCurrentLocation();
                            if (location != null)
                            {
                                _lat = location.Latitude;
                                _lon = location.Longitude;
                            }

                            // If no fresh location was found, the previously stored _lat/_lon are
                            // sent.
                            var response =  await RestService.Instance.GetDeliveriesByDriverIdAsync(Convert.ToString(App.CurrentDriver.Driverid), App.CurrentDriver.DriverToken, _lat, _lon);
                            if (response != null)
                            {
                                if (response.Status)
                                {
                                    // A positive interval from the server restarts the timer with
                                    // that many minutes; otherwise the config interval is used.
                                    // Either way, the sync time is stamped now.
                                    if (response.Result?.RefreshDeliveryListMinute > 0)
                                    {
                                        SetSyncTimeAndResetAutoRefresh(response.Result.RefreshDeliveryListMinute);
                                    }
                                    else
                                    {
                                        SetSyncTimeAndResetAutoRefresh();
                                    }
                                    if (response.Result!= null)
                                    {                                        
                                        DeliveriesResult = SetDeliveryData(response);
                                        // New collections are assigned rather than cleared and
                                        // refilled, so each binding sees a single replacement.
                                        _viewModel.PickupPointItems = new ObservableCollection<PickupPoint>(DeliveriesResult.PickupPointItems);
                                        _viewModel.PolygonDataItems = new ObservableCollection<DeliveriesViewModel.PolygonData>(DeliveriesResult.Polygons);
                                    }
                                    UpdateDeliveryStatusMessage();
                                    // The server decides the status. A false IsDriverOnline shows
                                    // the offline instruction and posts a busy event.
                                    if (!DeliveriesResult.IsDriverOnline)
                                    {
                                        await MakeDriverOffline(_lat, _lon);
                                        UserDialogs.Instance.HideLoading();
                                    }
                                    else
                                    {
                                      
                                        await DisplayMapView();
                                        // On iOS the stores are drawn a second time after
                                        // DisplayMapView, which already calls DisplayStoresOnMap
                                        // itself.
                                        if (Device.RuntimePlatform == Device.iOS)
                                        {
                                            await DisplayStoresOnMap();
                                        }
                                        UserDialogs.Instance.HideLoading();
                                    }

                                }
                                else
                                {
                                    // ExpectationFailed resets the in-memory status to
                                    // "available", logs a server_timeout event and shows the
                                    // connection alert. The driver record is not saved here.
                                    if (response.StatusCode == AppConfig.Statuscode_ExpectationFailed)
                                    {
                                        App.CurrentDriver.CurrentStatus = "available";
                                        UserDialogs.Instance.HideLoading();
                                        Helper.Common.Instance.SendEventToFirebase("server_timeout", "RefreashMap_Tapped");
                                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.cannotConnectToServer, AppResources.Ok);
                                    }
                                    else if (response.StatusCode == AppConfig.Statuscode_UnauthorizedUser)
                                    {
                                        // An expired token hides the loader, tells the driver,
                                        // then logs them out.
                                        UserDialogs.Instance.HideLoading();
                                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.TokenExpiredMessage, AppResources.Ok);
                                        await Helper.Common.Instance.LogOutUserAfterTokenChanged();
                                    }
                                    else if (response.StatusCode == AppConfig.Statuscode_InvalidAppVersion)
                                    {
                                        await Helper.Common.Instance.ApplicationUpdateAlert(true);
                                    }
                                    else
                                    {
                                        // The text shown is the KeyMessage lookup when any key
                                        // messages exist, else response.Message, and the generic
                                        // connection text when that result is empty.
                                        string strStatusMessage = string.Empty;
                                        if (response.Errors?.Count > 0)
                                        {
                                            strStatusMessage = Helper.Common.Instance.GetValueFromKeyError(response.Errors);
                                        }

                                        if (response.KeyMessage?.Count > 0)
                                        {
                                            strStatusMessage = Helper.Common.Instance.GetValueFromKeyMessage(response.KeyMessage);
                                        }
                                        else
                                        {
                                            strStatusMessage = response.Message;
                                        }
                                        if (string.IsNullOrEmpty(strStatusMessage))
                                        {
                                            strStatusMessage = AppResources.cannotConnectToServer;
                                        }
                                        UserDialogs.Instance.HideLoading();
                                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, strStatusMessage, AppResources.Ok);

                                    }
                                }
                            }                            
                        }
                        else
                        {
                            // Without network, the loader is hidden and an internet-check alert is
                            // shown. No request is made.
                            UserDialogs.Instance.HideLoading();
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.MsgCheckInternet, AppResources.Ok);
                        }
                    }
                    else
                    {
                        // No loader was shown on this path, only the permission alert.
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.AllowLocationPermissionMessage, AppResources.Ok);
                    }
                }
            }
            catch (Exception er)
            {
                UserDialogs.Instance.HideLoading();
                Helper.Common.Instance.SendExceptionMail(_strModuleName, er);
            }
            finally
            {
                // The finally block hides the loader on every exit path, including the early
                // alerts.
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Opens chat only when the tap came from an Image. Other senders are ignored.
        /// </summary>
        private void ChatIcon_Clicked(object sender, EventArgs e)
        {
            try
            {
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "ChatIcon_Clicked", "Chat Icon Tapped");

                if(sender is  Image)
                {
                    DranoZo.Helper.Common.Instance.OpenChat();
                }
            }
            catch (Exception er)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, er);
            }

        }

        private void SupportIcon_Clicked(object sender, EventArgs e)
        {
            try
            {
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "SupportIcon_Clicked", "Support Icon Tapped");
                DranoZo.Helper.Common.Instance.SendEventToFirebase("support_clicked", "support_screen: " + Title);
                // The support URL is opened only when it parses as an absolute http or https URI.
                // The launch is started without being awaited.
                string str = Helper.Common.Instance.GetSupportUrl();
                if (Uri.TryCreate(str, UriKind.Absolute, out var uriResult)
             && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps))
                {
                    Launcher.OpenAsync(new System.Uri(str));
                }

            }
            catch (Exception er)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, er);
            }

        }

        /// <summary>
        /// Handles the driver flipping the status switch, with changes made by code filtered out by
        /// IsConstructorCall and _isManualToggle. Turning the switch on needs a complete profile.
        /// The actual change runs on the main thread through ChangeDriverWorkingStatus. If the
        /// view-model status afterwards does not match the switch, the switch is flipped back with
        /// _isManualToggle set.
        /// </summary>
        private async void SwtchChangeDriverStatus_Toggled(object sender, ToggledEventArgs e)
        {
            try
            {
                if (!IsConstructorCall && !_isManualToggle)
                {
                    bool oldStatus = false;                  

                    // When GetDriverProfilePendingStatus returns false, going online is refused:
                    // the alert is shown and the switch is restored from the current view-model
                    // status.
                    if (e.Value == true && !Common.Instance.GetDriverProfilePendingStatus())
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.MissingProfileInfoMessage, AppResources.Ok);
                        oldStatus = _viewModel.AvailabilityStatus.Equals(AppResources.DriverOnline) ? true : false;
                        // The flag is set only when the flip back actually changes the value.
                        // Assigning the same value raises no Toggled event, so the flag would
                        // otherwise stay set and swallow the driver's next toggle.
                        if (oldStatus != e.Value)
                        {
                            _isManualToggle = true;
                        }
                        switchChangeDriverStatus.IsToggled = oldStatus;

                        return;
                    }
                    // The server call is queued on the main thread. The handler continues straight
                    // to the flag check below before the queued work runs.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        oldStatus = _viewModel.AvailabilityStatus.Equals(AppResources.DriverOnline) ? true : false;
                        string currentStatus = _viewModel.AvailabilityStatus.Equals(AppResources.DriverOffline) ? AppResources.DriverOnline : AppResources.DriverOffline;
                        App.IslocationPermissionAllow = await GeoEssentials.Instance.GetLocationPermissionStatus_PlatformWise();
                        if (App.IslocationPermissionAllow)
                        {
                           // The status is read back after the call. A failed server call leaves
                           // the view-model status unchanged, which triggers the revert below.
                           await ChangeDriverWorkingStatus(e.Value);
                            oldStatus = _viewModel.AvailabilityStatus.Equals(AppResources.DriverOnline) ? true : false;
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.AllowLocationPermissionMessage, AppResources.Ok);
                        }
                        // Example: the driver switches on (e.Value true) but the server refuses.
                        // The status stays offline and oldStatus is false, so the flag is set and
                        // the switch goes back to off. The Toggled event this raises is skipped
                        // and clears the flag.
                        if (oldStatus != e.Value)
                        {
                            _isManualToggle = true;
                            switchChangeDriverStatus.IsToggled = oldStatus;
                        }

                    });
                }
                // Reached by the Toggled event raised from a revert. Clearing the flag lets the
                // next driver toggle be handled normally.
                if (_isManualToggle)
                {
                    _isManualToggle = false;
                }
            }
            catch (Exception er)
            {
                UserDialogs.Instance.HideLoading();
                Helper.Common.Instance.SendExceptionMail(_strModuleName, er);
            }

        }

        /// <summary>
        /// Opens the location-permission help article from the permission panel's link label, when
        /// the stored address is an absolute http or https URI. Any failure is ignored.
        /// </summary>
        private void HyperLinkGesture_Tapped(object sender, EventArgs e)
        {
            try
            {

                #region uOpen url

                string gThisRideValidationLink = permissionGuidUrl;

                if (Uri.TryCreate(gThisRideValidationLink, UriKind.Absolute, out var uriResult)
             && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps))
                {
                    Launcher.OpenAsync(new System.Uri(gThisRideValidationLink));
                }

                #endregion
            }
            catch(Exception ) { }
        }



        /// <summary>
        /// Tapping the map while a zone label is visible deselects the zone. The label hides and
        /// SetPolygonsOnMap redraws all polygons in their unselected colours.
        /// </summary>
        void Map_MapClicked(object sender, MapClickedEventArgs e)
        {
            try
            {
                if (map?.Polygons?.Count > 0 && lblZoneName.IsVisible == true)
                {
                    lblZoneName.IsVisible = false;
                    IsPolygonSelected = false;
                    map.Polygons.Clear();
                    SetPolygonsOnMap();                    
                    Position point = e.Point;
                }                
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Rebuilds every zone polygon from _viewModel.PolygonDataItems rather than restyling the
        /// tapped one. Polygons whose ZoneName equals the tapped polygon's Tag get the selected
        /// colours and show the zone label. Each rebuilt polygon is wired back to this handler, so
        /// later taps still work. The stroke width here comes from the data, not the fixed 1 used
        /// by SetPolygonsOnMap.
        /// </summary>
        void PolygonItem_Clicked(object sender, EventArgs e)
        {
            try
            {

                _selectedPolygon = sender as Polygon;
                if (_selectedPolygon != null)
                {
                    IsPolygonSelected = true;
                    map.Polygons.Clear();
                    if (_viewModel.PolygonDataItems != null && _viewModel.PolygonDataItems?.Count > 0)
                    {
                        foreach (var item in _viewModel.PolygonDataItems)
                        {
                            Polygon polygon = new Polygon();
                            foreach (var item2 in item.Geopath)
                            {
                                polygon.Positions.Add(new Position(item2.Latitude, item2.Longitude));
                            }
                            polygon.Tag = item.ZoneName;
                            polygon.StrokeWidth = item.StrokeWidth;
                            polygon.IsClickable = true;
                            polygon.Clicked += PolygonItem_Clicked;
                            // Matching is by zone name text, so zones that share a name are all
                            // highlighted together.
                            if (item.ZoneName == (string)_selectedPolygon.Tag)
                            {
                                lblZoneName.IsVisible = true;
                                lblZoneName.BackgroundColor = _viewModel.GetZoneNameBackgroundColor(item.IsBusy);
                                if (item.IsBusy)
                                {
                                    // Example: a busy zone tagged "North" shows "North is busy",
                                    // on a background chosen by GetZoneNameBackgroundColor.
                                    lblZoneName.Text = string.Format("{0} is busy", _selectedPolygon.Tag);
                                    polygon.FillColor = Color.FromHex(item.SelectBusyFillColor);
                                    polygon.StrokeColor = Color.FromHex(item.SelectBusyStrokeColor);
                                }
                                else
                                {
                                    lblZoneName.Text = string.Format("{0}", _selectedPolygon.Tag);
                                    polygon.FillColor = Color.FromHex(item.SelectFillColor);
                                    polygon.StrokeColor = Color.FromHex(item.SelectStrokeColor);
                                }
                            }
                            else if (item.IsBusy)
                            {
                                polygon.FillColor = Color.FromHex(item.BusyFillColor);
                                polygon.StrokeColor = Color.FromHex(item.BusyStrokeColor);

                            }
                            else
                            {
                                polygon.FillColor = Color.FromHex(item.FillColor);
                                polygon.StrokeColor = Color.FromHex(item.StrokeColor);

                            }
                            map.Polygons.Add(polygon);
                           
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            
        }

        /// <summary>
        /// Marking the event handled stops the map library's default pin handling. The pin's Tag is
        /// cast to PickupPoint. The job list page opens only when the point's job list length
        /// equals its availableJobCount; SetDeliveryData sets both from the same list.
        /// </summary>
        async void Map_PinClicked(object sender, PinClickedEventArgs e)
        {
            try
            {
                e.Handled = true;
                var pin = e.Pin;
                if (pin != null)
                {
                    lblZoneName.IsVisible = false;
                    if (Common.Instance.GetDriverProfilePendingStatus())
                    {
                        UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                        PickupPoint selectedPickUpData = (PickupPoint)pin.Tag;
                        if (selectedPickUpData != null && selectedPickUpData.ListOfAvailableJob != null)
                        {
                            List<JobViewModel> list = selectedPickUpData.ListOfAvailableJob;
                            if (list.Count == selectedPickUpData.availableJobCount)
                            {
                                UpdateJobList(list);
                                await Application.Current.MainPage.Navigation.PushAsync(new JobListPage(list));
                                // The map is removed from stkMap after navigating, so
                                // DisplayStoresOnMap adds it again when the dashboard next
                                // appears.
                                DranoZo.Helper.Common.Instance.RemoveChildViewFromStackLayout(stkMap, 0, true);
                                UserDialogs.Instance.HideLoading();
                            }
                        }
                        UserDialogs.Instance.HideLoading();
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.MissingProfileInfoMessage, AppResources.Ok);
                    }
                }
            }

            catch (Exception)
            {
                UserDialogs.Instance.HideLoading();
            }

        }

        /// <summary>
        /// Handles camera idle. Example: a zoom change from 14.2 to 14.8 truncates to 14 both times
        /// and returns early, while 14.8 to 15.1 is processed. While the driver is online, polygons
        /// are cleared when BoundsCoverFullPolygon returns true for the visible bounds. When none
        /// are shown and the visible radius in miles is at least MobileDashBoardMapViewRadius, they
        /// are drawn again.
        /// </summary>
        private void CustomNewGoogleMap_ChangeZoomLevel(object sender, CameraIdledEventArgs e)
        {
            try
            {
                if ((int)e.Position.Zoom == (int)currentZoomLevel)
                {
                    return;
                }
                currentZoomLevel = e.Position.Zoom;
                if (_viewModel.AvailabilityStatus.Equals(AppResources.DriverOnline))
                {
                    if (map?.Polygons != null)
                    {
                        if (map?.Polygons?.Count > 0)
                        {
                            var region = map.GetDisplayMapBound(map.VisibleRegion);
                            if (map.BoundsCoverFullPolygon(map.Polygons.ToList(), region))
                            {
                                Console.WriteLine("Fill");
                                map.Polygons.Clear();
                            }
                            else
                            {
                                Console.WriteLine("Not Fill");
                            }
                        }
                        else if (map.VisibleRegion.Radius.Miles >= map.MobileDashBoardMapViewRadius)
                        {
                            SetPolygonsOnMap();

                        }

                    }
                }
            }
            catch (Exception)
            {
            }
        }


        #endregion


        #region private method
        /// <summary>
        /// Draws the online map. It creates the map on first use, sets pin badges from the pickup
        /// points, clears and redraws the polygons, and adds the map to stkMap only when stkMap is
        /// empty. With iOSLoadMapAfterPermissionChange, a permission panel occupying stkMap is
        /// removed first so the map can take its place.
        /// </summary>
        private async Task DisplayStoresOnMap(bool isLocationRefresh=false, bool iOSLoadMapAfterPermissionChange=false)
        {
            try
            {
                if(map==null)
                {
                    InitCustomNewGoogleMapview();
                    // A newly created map gets false as SetPinBadge's second argument; a reused
                    // map gets _isAllowMovetoRegion.
                    map.SetPinBadge(_viewModel.PickupPointItems,false);
                }
                else
                {
                    map.SetPinBadge(_viewModel.PickupPointItems,_isAllowMovetoRegion);
                }
                // Cleared here because SetPolygonsOnMap appends rather than replaces.
                map.Polygons.Clear();
                 

                
                SetPolygonsOnMap();
                App.IslocationPermissionAllow = await GeoEssentials.Instance.GetLocationPermissionStatus_PlatformWise();

                if (App.IslocationPermissionAllow && !isLocationRefresh)
                {
                    var location = await GeoEssentials.Instance.GetDriverCurrentLocation();

                }

                bool LoadMap = (stkMap != null && stkMap.Children.Count < 1);
                if (!LoadMap & iOSLoadMapAfterPermissionChange)
                {
                    RemoveGotoSettingsButtonUi();
                    LoadMap = (stkMap != null && stkMap.Children.Count < 1);
                }
                if (LoadMap)
                {
                    lblZoneName.IsVisible = false;
                    stkMap.Children.Add(map);
                    // Once the map is placed, a missing App.UserCurrentLocation is reported to the
                    // driver.
                    if (App.UserCurrentLocation == null)
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.MyDashboardCurrentLocationNotFound, AppResources.Ok);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shows the map for an offline driver. It removes whatever is first in stkMap, empties the
        /// pin data and polygons, fills _lat/_lon if they are still 0,0 and permission allows, then
        /// adds the map back.
        /// </summary>
        private async Task DisplayOfflineDriverMap(bool isPermissionAllow)
        {
            try
            {
                if (stkMap != null && stkMap.Children?.Count > 0)
                {
                    DranoZo.Helper.Common.Instance.RemoveChildViewFromStackLayout(stkMap, 0, true);
                }

                if(map==null)
                {
                    InitCustomNewGoogleMapview();
                    }

                // Clearing PickupPointList and the pins keeps an offline driver from seeing stale
                // pickup points.
                map.PickupPointList = new List<PickupPoint>();
                map.ClearMapPins();
                        map.Polygons.Clear();
                        lblZoneName.IsVisible = false;
                        if (isPermissionAllow && _lat == 0 && _lon == 0)
                        {
                            var location = await GeoEssentials.Instance.GetDriverCurrentLocation();
                            if (location != null)
                            {
                                _lat = location.Latitude;
                                _lon = location.Longitude;
                            }
                        }

                if (stkMap != null && stkMap.Children.Count < 1)
                {
                    if (!stkMap.Children.Any(x => x is DranoZo.Controls.CustomNewGoogleMap))
                    {
                        lblZoneName.IsVisible = false;
                        stkMap.Children.Add(map);
                    }
                }
                
            }
            catch (Exception er)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, er);
            }
        }
        /// <summary>
        /// Builds the map control. The radius defaults to 1 and is taken from App.AppConfigSetting
        /// when that is loaded. The size requests copy stkMap's current size only when stkMap has
        /// children; otherwise they stay 0 and the fill layout options size the map. The click, pin
        /// and camera-idle handlers are wired here, and currentZoomLevel starts from the initial
        /// camera.
        /// </summary>
        public void InitCustomNewGoogleMapview()
        { 
            try
            {                
                double radius = 1;
                double heightReq = 0;
                double widthReq = 0;
                if (stkMap != null && stkMap.Children?.Count > 0)
                {
                    heightReq = stkMap.Height;
                    widthReq = stkMap.Width;
                }
                if (App.AppConfigSetting != null)
                {
                    radius = (double)App.AppConfigSetting.MobileDashBoardMapViewRadius;
                }
                map = new DranoZo.Controls.CustomNewGoogleMap(radius);

                map.MyLocationEnabled = true;
                map.VerticalOptions = LayoutOptions.FillAndExpand;
                map.HorizontalOptions = LayoutOptions.FillAndExpand;
                map.WidthRequest = widthReq;
                map.HeightRequest = heightReq;
                map.MapType = MapType.Street;

                map.MapClicked += new EventHandler<MapClickedEventArgs>(Map_MapClicked);
                map.PinClicked += new EventHandler<PinClickedEventArgs>(Map_PinClicked);
                map.CameraIdled += new EventHandler<CameraIdledEventArgs>(CustomNewGoogleMap_ChangeZoomLevel);
                currentZoomLevel = map.CameraPosition.Zoom;
                
            }
            catch (Exception ) { }
        }
        /// <summary>
        /// Chooses what stkMap shows from permission and status. Online with permission draws the
        /// stores, offline with permission draws the empty map, and no permission swaps the map for
        /// the instruction panel. The finally block restores _isAllowMovetoRegion to true on every
        /// exit.
        /// </summary>
        private async Task DisplayMapView(bool iOSLoadMapAfterPermissionChange=false)
        {

            try
            {
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "DisplayMapView", "Display Map View");
                AppConfig.isMapFlag = true;
                AppConfig.IsListFlag = false;

                App.IslocationPermissionAllow = await GeoEssentials.Instance.GetLocationPermissionStatus_PlatformWise();
               
                if (App.IslocationPermissionAllow)
                {
                    if (_viewModel.AvailabilityStatus.Equals(AppResources.DriverOnline))
                    {
                        // IsJobpresent is true only when at least one pickup point exists.
                        _viewModel.IsJobpresent = _viewModel.PickupPointItems != null && _viewModel.PickupPointItems.Count > 0 ? true : false;
                        await DisplayStoresOnMap();
                        if (Device.RuntimePlatform == Device.iOS)
                        {
                            // On iOS, a second pass carries iOSLoadMapAfterPermissionChange, so a
                            // leftover permission panel can be removed.
                            await DisplayStoresOnMap(false, iOSLoadMapAfterPermissionChange);
                        }
                        Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "Show Map", "Done");
                    }
                    else
                    {
                       await DisplayOfflineDriverMap(App.IslocationPermissionAllow);
                    }
                }
                else
                {
                    // Without permission, IsJobpresent is forced true. The panel is added only if
                    // no StackLayout is already in stkMap, and the map is taken out first.
                    _viewModel.IsJobpresent = true;
                    StackLayout mapPermissionSettingStack = LoadPermissionInstructionUI();
                    if (!stkMap.Children.Any(x => x is StackLayout))
                    {
                        if (stkMap.Children.Any(x => x is DranoZo.Controls.CustomNewGoogleMap))
                        {
                            lblZoneName.IsVisible = false;
                            stkMap.Children.Remove(map);
                        }
                        stkMap.Children.Add(mapPermissionSettingStack);
                    }
                }
                if (Device.RuntimePlatform == Device.Android)
                {
                    // On Android, a ClearAppCache message is also sent after each map display.
                    MessagingCenter.Send(new ServiceMessages.IntentMessage(), "ClearAppCache");
                }
                    return;
            }
            catch (Exception er)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, er);
                return;
            }
            finally
            {
                _isAllowMovetoRegion = true;
            }            
        }


        /// <summary>
        /// Sends OpenPermissionSetting through MessagingCenter, to whichever subscriber opens the
        /// app's permission settings.
        /// </summary>
        private void BtnGotosettings_Clicked(object sender, EventArgs e)
        {
            MessagingCenter.Send(new ServiceMessages.IntentMessage(), "OpenPermissionSetting");
        }
        /// <summary>
        /// Appends one clickable polygon per zone, in its normal or busy colours, with stroke width
        /// 1 and Tag set to the zone name. It does not clear existing polygons, so callers clear or
        /// check the collection first.
        /// </summary>
        private void SetPolygonsOnMap()
        {
            try
            {
               if (_viewModel.PolygonDataItems != null && _viewModel.PolygonDataItems?.Count > 0)
                {
                    lblZoneName.IsVisible = false;
                    foreach (DeliveriesViewModel.PolygonData currentItem in _viewModel.PolygonDataItems)
                    {
                        Polygon polygon = new Polygon();
                        if (currentItem.IsBusy)
                        {
                            polygon.FillColor = Color.FromHex(currentItem.BusyFillColor);
                            polygon.StrokeColor = Color.FromHex(currentItem.BusyStrokeColor);
                        }
                        else
                        {
                            polygon.FillColor = Color.FromHex(currentItem.FillColor);
                            polygon.StrokeColor = Color.FromHex(currentItem.StrokeColor);
                        }                    
                        polygon.IsClickable = true;
                        polygon.Clicked += PolygonItem_Clicked;
                        polygon.Tag = currentItem.ZoneName;
                       
                            polygon.StrokeWidth = 1;
                        
                        foreach (DeliveriesViewModel.PositionData currentItem2 in currentItem.Geopath)
                        {
                            polygon.Positions.Add(new Position(currentItem2.Latitude, currentItem2.Longitude));
                        }
                        map.Polygons.Add(polygon);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Registers three MessagingCenter handlers with this page as subscriber.
        /// UnsubscribeMessage runs first, so a repeated call leaves one of each.
        /// </summary>
        private void SubscribeMessage()
        {
            UnsubscribeMessage();
            // StorePinClick opens the job list for a tapped store pin. IsMessageRecived is set
            // only after a successful navigation, so the same message object is not acted on
            // twice.
            MessagingCenter.Subscribe<ServiceMessages.IntentMessage>(this, "StorePinClick", async message =>
            {
                try
                {
                    if (!message.IsMessageRecived)
                    {
                        if (Common.Instance.GetDriverProfilePendingStatus())
                        {
                            List<JobViewModel> list = null;
                            UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                            // Waits 250 ms with the loader shown before reading the pin.
                            await Task.Delay(250);
                            Helper.CustomPin pin = message.Result as Helper.CustomPin;
                            if (pin != null)
                            {
                                string storeId = pin.Id;
                                if (_viewModel != null && _viewModel.PickupPointItems != null)
                                {
                                    // Stores are found by comparing the pin's Id with PointId, the
                                    // running-number string ("1", "2", ...) that SetDeliveryData
                                    // assigns.
                                    var stores = _viewModel.PickupPointItems.Where(x => x.PointId == storeId)?.FirstOrDefault();
                                    if (stores != null)
                                    {
                                        if (stores.ListOfAvailableJob != null)
                                        {
                                            list = stores.ListOfAvailableJob;
                                            // Navigation happens only when the store's job count
                                            // matches the pin's; otherwise the loader is hidden
                                            // below and nothing opens.
                                            if (list.Count == pin.JobCount)
                                            {
                                                UpdateJobList(list);
                                                await Application.Current.MainPage.Navigation.PushAsync(new JobListPage(list));
                                                DranoZo.Helper.Common.Instance.RemoveChildViewFromStackLayout(stkMap, 0, true);
                                                UserDialogs.Instance.HideLoading();
                                                message.IsMessageRecived = true;

                                            }
                                        }
                                    }
                                }
                            }
                            UserDialogs.Instance.HideLoading();
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.MissingProfileInfoMessage, AppResources.Ok);
                        }
                    }

                }
                catch (Exception er)
                {
                    UserDialogs.Instance.HideLoading();
                    Helper.Common.Instance.SendExceptionMail(_strModuleName, er);
                }

            });

            // DriverStatus passes the message's string result to SetDriverStatusUI with
            // toggledSwitch set. A null or non-string result reaches it as null and is ignored
            // there.
            MessagingCenter.Subscribe<ServiceMessages.IntentMessage>(this, "DriverStatus", async message =>
            {
                try
                {
                    string status = message.Result as string;
                    await SetDriverStatusUI(status, true);

                  
                }
                catch (Exception er)
                {
                    Helper.Common.Instance.SendExceptionMail(_strModuleName, er);
                }
            });
            // SetDriverOffline rereads the stored CurrentStatus, so "available" still produces the
            // online UI. The OnlineStatusChanged flag is then cleared and the driver saved, as in
            // OnAppearing.
            MessagingCenter.Subscribe<ServiceMessages.IntentMessage>(this, "SetDriverOffline", async message =>
            {
                try
                {
                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                    string status = AppResources.DriverOffline;
                    if (App.CurrentDriver.CurrentStatus.Equals("available"))
                    {
                        status = AppResources.DriverOnline;
                    }

                    await SetDriverStatusUI(status, true);
                    App.CurrentDriver.OnlineStatusChanged = false;
                    await App.Database.Driver.InsertAsync(App.CurrentDriver);
                    UserDialogs.Instance.HideLoading();
                }
                catch (Exception er)
                {
                    Helper.Common.Instance.SendExceptionMail(_strModuleName, er);
                }

            });


        }
        private void UnsubscribeMessage()
        {
            MessagingCenter.Unsubscribe<ServiceMessages.IntentMessage>(this, "StorePinClick");
            MessagingCenter.Unsubscribe<ServiceMessages.IntentMessage>(this, "DriverStatus");
            MessagingCenter.Unsubscribe<ServiceMessages.IntentMessage>(this, "SetDriverOffline");

        }
        /// <summary>
        /// Applies App.CurrentDriver.CurrentStatus to the UI and starts or stops location tracking.
        /// With IsLogin true it also posts a driveravailable or driverbusy event, with a
        /// millisecond UTC timestamp and App.UserCurrentLocation, or 0,0 when no location is known.
        /// Both branches end by clearing App.IsLoginActionDone, unless an exception skips that
        /// step.
        /// </summary>
        private async Task UpdateDriverStatus(bool IsLogin)
        {
            try
            {
                isAndroidLocationPopupAllow = IsLogin;
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "UpdateDriverStatus", "IsLogin : " + IsLogin);
                if (IsLogin)
                {
                    string status = "";
                    if (App.CurrentDriver.CurrentStatus == "available")
                    {
                        status = "driveravailable";
                        _viewModel.AvailabilityStatus = AppResources.DriverOnline;
                        // Green for online and red for offline, the same colours SetDriverStatusUI
                        // uses.
                        _viewModel.StatusColor = "#2d9203";
                        textBusymsg.IsVisible = false;
                        textDeliverismsg.IsVisible = true;
                        await StartLocationTrackingService();
                    }
                    else
                    {
                        status = "driverbusy";
                        _viewModel.AvailabilityStatus = AppResources.DriverOffline;
                        _viewModel.StatusColor = "#F03232";
                        textBusymsg.IsVisible = true;
                        textDeliverismsg.IsVisible = false;
                        _viewModel.IsJobpresent = true;
                        MessagingCenter.Send(new ServiceMessages.IntentMessage(), "StopLocationBeatsService");
                    }

                    string str = DranoZo.Helper.Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);

                    // Built only for the action log; it is not sent.
                    string requestparams = status + App.CurrentDriver.Driverid + "" + str;
                    Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "UpdateDriverStatus", "baseUrl/Event/driverPost", "requestparams:" + requestparams);
                    double currLat = 0;
                    double currLng = 0;
                    if (App.UserCurrentLocation != null)
                    {
                        currLat = App.UserCurrentLocation.Latitude;
                        currLng = App.UserCurrentLocation.Longitude;
                    }
                    var response = await RestService.Instance.DriverEventsAsync(status, App.CurrentDriver.Driverid, str, currLat, currLng, "");
                    if (response != null)
                    {
                        Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "UpdateDriverStatus", "baseUrl/Event/driverPost", "response:" + JsonConvert.SerializeObject(response));
                        if (response.Status)
                        {
                            ServiceMessages.IntentMessage intentMessage = new ServiceMessages.IntentMessage();
                            intentMessage.Result = true;
                        }

                        // Example log text: a successful call with a null Result logs
                        // "Status:True:: Result:0Message:" followed by the server message.
                        string requestparam = "Status:" + response.Status + ":: " + "Result:" + (response.Result == null ? 0 : response.Result.Count) + "Message:" + response.Message;
                        Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "UpdateDriverStatus", "baseUrl/Event/driverPost", requestparam);
                    }
                }
                else
                {
                    ServiceMessages.IntentMessage intentMessage = new ServiceMessages.IntentMessage();
                    
                    // Without a login, only the UI and the tracking service change; no event is
                    // posted.
                    if (App.CurrentDriver.CurrentStatus == "available")
                    {
                        _viewModel.AvailabilityStatus = AppResources.DriverOnline;
                        _viewModel.StatusColor = "#2d9203";
                        textBusymsg.IsVisible = false;
                        textDeliverismsg.IsVisible = true;
                        intentMessage.Result = true;
                        await StartLocationTrackingService();

                    }
                    else
                    {
                        _viewModel.AvailabilityStatus = AppResources.DriverOffline;
                        _viewModel.StatusColor = "#F03232";
                        textBusymsg.IsVisible = true;
                        textDeliverismsg.IsVisible = false;
                        _viewModel.IsJobpresent = true;
                        intentMessage.Result = false;
                        MessagingCenter.Send(new ServiceMessages.IntentMessage(), "StopLocationBeatsService");

                    }
                    Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "Driver status", _viewModel.AvailabilityStatus);
                }
                App.IsLoginActionDone = false;
            }
            catch (Exception er)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, er);
            }
        }

        /// <summary>
        /// Fetches today's allotted slots by local date in year-month-day form, stores them locally
        /// and returns them. It returns an empty list when there is no network, no response, no
        /// slots or any exception.
        /// </summary>
        private async Task<List<Slot>> LoadTodaySlots()
        {
            bool bNetwork = true;
            List<Slot> result = new List<Slot>();
            try
            {
                if (bNetwork && EssentialHelper.Instance.IsNetworkAvailable())
                {
                    string jsonResponseToShow = string.Empty;
                    // Logged only; the request itself sends the token, driver id and date.
                    string requestparams = App.CurrentDriver.Driverid + Helper.Common.Instance.ConvertUtcWithTimeZoneFormat(DateTime.UtcNow);
                    Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "LoadTodaySlots", "baseUrl/DriverBooking/GetDriversAllotedSlots/", "requestparams:" + requestparams);
                    string strDate = DateTime.Now.Date.ToString("yyyy-MM-dd");
                    var response = await RestService.Instance.GetDriverAllottedSlotsByDate(App.CurrentDriver.DriverToken, App.CurrentDriver.Driverid,strDate);
                    if (response != null)
                    {
                        Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "LoadTodaySlots", "baseUrl/DriverBooking/GetDriversAllotedSlots/", "response:" + JsonConvert.SerializeObject(response));
                        if (response.Result != null && response.Result.Count > 0)
                        {
                            result = response.Result;                            
                           // All slots are stored under the BookingId of the first slot.
                           int slotCount = await App.Database.Slot.InsertSlotsInLocalDB(result, result[0].BookingId);
                           if (slotCount > 0)
                           {
                               Helper.Common.Instance.WriteOutputLog("SlotUpdated " + slotCount);
                           }

                           jsonResponseToShow = "Status:" + response.Status + ":: " + "Result:" + response.Result.Count;

                        }
                        Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "LoadTodaySlots", "baseUrl/DriverBooking/GetDriversAllotedSlots/+ Date+/+DriverId", jsonResponseToShow);
                    }
                }

            }
            catch(Exception er) { }
            return result;
        }

        /// <summary>
        /// Prepares a pickup point's jobs for JobListPage in place. Start and end times become
        /// 12-hour "hh:mm tt" text when both are present, and each job gets a numbered label.
        /// Customer1_Address is taken from the first order, or left empty when there are no orders.
        /// </summary>
        private void UpdateJobList(List<JobViewModel> list)
        {
            int tempJobCount = 0;
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "UpdateJobList", "JobList:" + Helper.Common.Instance.JsonConvertSerializeObject(list));
            foreach (JobViewModel model in list)
            {
                if (!string.IsNullOrEmpty(model.JobStart) && !string.IsNullOrEmpty(model.JobEnd))
                {
                    // Parsed with Convert.ToDateTime, which uses the current culture. The parsed
                    // values are kept in the DateTime properties before the text is reformatted.
                    model.JobStartDateTime = Convert.ToDateTime(model.JobStart);
                    model.JobEndDateTime = Convert.ToDateTime(model.JobEnd);
                    model.JobStart = model.JobStartDateTime.ToString("hh:mm tt");
                    model.JobEnd = model.JobEndDateTime.ToString("hh:mm tt");
                }
                // Example: the third job (tempJobCount 2) with JobId "812" gets the Delivery text
                // followed by "3 [812]". JobIndexWithoutSKDSId gets the same text without the
                // bracketed id.
                model.JobIndex = string.Format("{0}{1}", AppResources.Delivery, tempJobCount + 1)+ " [" +model.JobId + "]";
                model.JobIndexWithoutSKDSId = string.Format("{0}{1}", AppResources.Delivery, tempJobCount + 1);
                model.JobButtonAccept = AppResources.MyDashboardShowDetails;

                if (model.Orders != null && model.Orders.Count > 0)
                {
                    var data = model.Orders[0];
                    // The string job id is turned into an int for the order conversion that
                    // supplies the delivery address.
                    int jobId = Common.Instance.ConvertStringToInt(model.JobId);
                    
                    Orders order = data.OrderVmToOrders(data, jobId);
                    model.Customer1_Address = order.DeliveryAddress;
                }
                else
                {
                    model.Customer1_Address = "";
                }
                tempJobCount++;
            }
        }

       /// <summary>
       /// Registers with the notification hub once per driver record. The flag is saved only after
       /// success, so a failed registration is retried on the next appearance.
       /// </summary>
       private async Task RegisterDriverWithNotificationHub()
        {
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "RegisterDriverWithNotificationHub", "Register Driver With Notification Hub");
            if (App.CurrentDriver != null && !App.CurrentDriver.IsNotificationHubRegister)
            {
                if (await DependencyService.Get<INotificationService>().RegisterNotificationHub())
                {
                    App.CurrentDriver.IsNotificationHubRegister = true;
                    await App.Database.Driver.InsertAsync(App.CurrentDriver);
                }
            }           
        }
        /// <summary>
        /// Posts the driveravailable or driverbusy event for the switch. On success it updates the
        /// stored status and UI. Going online also starts the timer and location tracking and loads
        /// deliveries; going offline stops both. Failures map the status code to an alert, logout
        /// or update prompt, while no network shows an alert and no response just hides the loader.
        /// </summary>
        public async Task ChangeDriverWorkingStatus(bool isOnline)
        {
            try
            {
                if (EssentialHelper.Instance.IsNetworkAvailable())
                {
                   
                    string eventName = "driverbusy";
                    if (isOnline)
                    {
                        eventName = "driveravailable";
                        DranoZo.Helper.Common.Instance.SendEventToFirebase("driver_online", "DriverOnlineTime");
                    }
                    DranoZo.Helper.Common.Instance.SendEventToFirebase("driver_offline", "DriverOfflineTime");
                    Device.BeginInvokeOnMainThread(() => {
                        UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                    });
                    ServiceMessages.IntentMessage message = new ServiceMessages.IntentMessage();
                    string utcDateTime = DranoZo.Helper.Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);
                    string requestparams = string.Empty;
                    int driverId = 0;

                    // The driver id comes from App.CurrentDriver, else from the local database,
                    // and otherwise stays 0.
                    if (App.CurrentDriver != null)
                    {
                        driverId = App.CurrentDriver.Driverid;
                        requestparams = "driveravailable" + App.CurrentDriver.Driverid + "" + utcDateTime;
                        Helper.Common.Instance.WriteDriverActionLog(_strModuleName, eventName, "baseUrl/Event/driverPost", "requestparams:" + requestparams);
                    }
                    else
                    {
                        var data = await App.Database.Driver.GetCurrentDataAsync();
                        if (data != null)
                        {
                            driverId = data.Driverid;
                        }
                    }

                    // The current location, when available, replaces _lat/_lon and is sent with
                    // the event and the delivery fetch.
                    var location = await GeoEssentials.Instance.GetDriverCurrentLocation();
                    if (location != null)
                    {
                        _lat = location.Latitude;
                        _lon = location.Longitude;
                    }
                    var response = await RestService.Instance.DriverEventsAsync(eventName, driverId, utcDateTime, _lat, _lon, "");
                    if (response != null)
                    {
                        Helper.Common.Instance.WriteDriverActionLog(_strModuleName, eventName, "Response" + Helper.Common.Instance.JsonConvertSerializeObject(response));
                        if (response.Status)
                        {
                            // With no App.CurrentDriver, a successful call changes nothing but the
                            // loader.
                            if (App.CurrentDriver != null)
                            {
                                if (isOnline)
                                {
                                    App.CurrentDriver.CurrentStatus = "available";
                                    _viewModel.IsDriverOnline = true;
                                    await SetDriverStatusUI(AppResources.DriverOnline);
                                    message.Result = AppResources.DriverOnline;
                                    // Started after SetDriverStatusUI. The timer needs the switch
                                    // on, which it is when the driver has just turned it on.
                                    StartAutoRefreshDeliveryTimer();
                                    await StartLocationTrackingService();
                                    await LoadDeliveries_StatusOnline(_lat, _lon);
                                }
                                else
                                {
                                    // Going offline stops the refresh timer before the status
                                    // changes, so no refresh runs for an offline driver.
                                    StopAutoRefreshDeliveryTimer();
                                    MessagingCenter.Send(new ServiceMessages.IntentMessage(), "StopLocationBeatsService");
                                    App.CurrentDriver.CurrentStatus = "busy";
                                    await SetDriverStatusUI(AppResources.DriverOffline);
                                    message.Result = AppResources.DriverOffline;
                                    
                                }
                                await App.Database.Driver.InsertAsync(App.CurrentDriver);
                            }
                            UserDialogs.Instance.HideLoading();
                            
                        }
                        else
                        {
                            if (response.StatusCode == AppConfig.Statuscode_ExpectationFailed)
                            {
                                UserDialogs.Instance.HideLoading();
                                Helper.Common.Instance.SendEventToFirebase("server_timeout", "ChangeDriverWorkingStatus");
                                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.cannotConnectToServer, AppResources.Ok);
                            }
                            else if (response.StatusCode == AppConfig.Statuscode_UnauthorizedUser)
                            {
                                UserDialogs.Instance.HideLoading();
                                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.TokenExpiredMessage, AppResources.Ok);
                                await Helper.Common.Instance.LogOutUserAfterTokenChanged();
                            }
                            else if (response.StatusCode == AppConfig.Statuscode_InvalidAppVersion)
                            {
                                UserDialogs.Instance.HideLoading();
                                await Helper.Common.Instance.ApplicationUpdateAlert(response.Message);
                            }
                            else
                            {
                                // The Errors lookup is tried first, then response.Message if that
                                // is empty. When both are empty, no alert is shown.
                                string str = string.Empty;
                                if (response.Errors != null && response.Errors.Count > 0)
                                {
                                    str = Helper.Common.Instance.GetValueFromKeyError(response.Errors);
                                }

                                if (string.IsNullOrEmpty(str))
                                {
                                    str = response.Message;
                                }
                                UserDialogs.Instance.HideLoading();
                                if (!string.IsNullOrEmpty(str))
                                {
                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, str, AppResources.Ok);
                                }
                            }
                        }
                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                    }
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                }
            }
            
            catch (Exception er)
            {
                UserDialogs.Instance.HideLoading();
                Helper.Common.Instance.SendExceptionMail(_strModuleName, er);
            }

        }
        /// <summary>
        /// Applies a status given as localized text. DriverOnline gives the online UI and map. Any
        /// other non-empty text gives the offline UI with the map or permission panel, and stops
        /// the timer. toggledSwitch can only turn the switch off, never on. The matching
        /// "available" or "busy" status is saved to the driver record. Null or empty input does
        /// nothing, and exceptions are swallowed.
        /// </summary>
        private async Task SetDriverStatusUI(string data, bool toggledSwitch = false)
        {
            try
            {
                if (!string.IsNullOrEmpty(data))
                {
                    string statusText = "available";
                    if (toggledSwitch && data.Equals(AppResources.DriverOffline))
                    {
                        // Setting IsToggled raises the Toggled event.
                        // SwtchChangeDriverStatus_Toggled then decides from IsConstructorCall and
                        // _isManualToggle whether to act.
                        switchChangeDriverStatus.IsToggled = false;                    
                    }

                    _viewModel.AvailabilityStatus = data;
                    if (_viewModel.AvailabilityStatus.Equals(AppResources.DriverOnline))
                    {
                        // Firebase log
                        DranoZo.Helper.Common.Instance.SendEventToFirebase("driver_online", "DriverOnlineTime");
                       
                        _viewModel.StatusColor = "#2d9203";
                        AppConfig.AvailableBusyFlag = false;
                        textBusymsg.IsVisible = false;
                        textDeliverismsg.IsVisible = true;
                        App.IslocationPermissionAllow = await GeoEssentials.Instance.GetLocationPermissionStatus_PlatformWise();
                        if (App.IslocationPermissionAllow)
                        {
                            textDeliverismsg.Text = AppResources.SearchingDeliveriesNearYou;
                            _viewModel.IsJobpresent = _viewModel.PickupPointItems != null && _viewModel.PickupPointItems.Count > 0 ? true : false;
                        }
                        // Redraws with the current pickup points. The permission check above only
                        // changes the message text and IsJobpresent.
                        await DisplayMapView();
                    }
                    else
                    {
                        App.IslocationPermissionAllow = await GeoEssentials.Instance.GetLocationPermissionStatus_PlatformWise();
                       
                        if (App.IslocationPermissionAllow)
                        {
                            
                             await DisplayOfflineDriverMap(App.IslocationPermissionAllow);
                        }
                        else
                        {
                            // The same panel swap as in DisplayMapView for the no-permission case.
                            _viewModel.IsJobpresent = true;
                            StackLayout mapPermissionSettingStack = LoadPermissionInstructionUI();
                            if (!stkMap.Children.Any(x => x is StackLayout))
                            {
                                if (stkMap.Children.Any(x => x is DranoZo.Controls.CustomNewGoogleMap))
                                {
                                    lblZoneName.IsVisible = false;
                                    stkMap.Children.Remove(map);
                                }
                                stkMap.Children.Add(mapPermissionSettingStack);
                            }
                        }
                        // Firebase log
                        DranoZo.Helper.Common.Instance.SendEventToFirebase("driver_offline", "DriverOfflineTime");

                        statusText = "busy";
                        StopAutoRefreshDeliveryTimer();
                        _viewModel.StatusColor = "#F03232";
                        AppConfig.AvailableBusyFlag = true;
                        textBusymsg.IsVisible = true;
                        textDeliverismsg.IsVisible = false;
                        _viewModel.IsJobpresent = true;
                    }
                    if (App.CurrentDriver != null)
                    {
                        App.CurrentDriver.CurrentStatus = statusText;
                        await App.Database.Driver.InsertAsync(App.CurrentDriver);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Used when a refresh reports the driver offline. It tells the driver and posts a
        /// driverbusy event at the given position. On success it saves status "busy", shows the
        /// offline UI and turns the switch off. Every server failure resets the in-memory status to
        /// "available" before its alert, logout or update prompt.
        /// </summary>
        async Task MakeDriverOffline(double lat, double lon)
        {
            try
            {
                if (EssentialHelper.Instance.IsNetworkAvailable())
                {
                    UserDialogs.Instance.HideLoading();
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.DriverIsOfflineinstruction, AppResources.Ok);
                    string eventName = "driverbusy";
                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);                    
                    ServiceMessages.IntentMessage message = new ServiceMessages.IntentMessage();
                    string utcDateTime = DranoZo.Helper.Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);
                    string requestparams = "driveravailable" + App.CurrentDriver.Driverid + "" + utcDateTime + App.CurrentDriver.DriverToken;
                    var response = await RestService.Instance.DriverEventsAsync(eventName, App.CurrentDriver.Driverid, utcDateTime, lat, lon, "");
                    if (response != null)
                    {
                        Helper.Common.Instance.WriteDriverActionLog(_strModuleName, eventName, "Response" + Helper.Common.Instance.JsonConvertSerializeObject(response));
                        if (response.Status)
                        {
                            if (App.CurrentDriver != null)
                            {
                                App.CurrentDriver.CurrentStatus = "busy";
                                await SetDriverStatusUI(AppResources.DriverOffline);
                                message.Result = AppResources.DriverOffline;
                                await App.Database.Driver.InsertAsync(App.CurrentDriver);
                                // The switch is turned off last, after the status is saved.
                                switchChangeDriverStatus.IsToggled = false;
                            }
                            UserDialogs.Instance.HideLoading();
                        }
                        else
                        {
                            if (response.StatusCode == AppConfig.Statuscode_ExpectationFailed)
                            {
                                App.CurrentDriver.CurrentStatus = "available";
                                UserDialogs.Instance.HideLoading();
                                Helper.Common.Instance.SendEventToFirebase("server_timeout", "MakeDriverOffline");
                                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.cannotConnectToServer, AppResources.Ok);
                            }
                            else if (response.StatusCode == AppConfig.Statuscode_UnauthorizedUser)
                            {
                                App.CurrentDriver.CurrentStatus = "available";
                                UserDialogs.Instance.HideLoading();
                                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.TokenExpiredMessage, AppResources.Ok);
                                await Helper.Common.Instance.LogOutUserAfterTokenChanged();

                            }
                            else if (response.StatusCode == AppConfig.Statuscode_InvalidAppVersion)
                            {
                                App.CurrentDriver.CurrentStatus = "available";
                                UserDialogs.Instance.HideLoading();
                                await Helper.Common.Instance.ApplicationUpdateAlert(response.Message);
                              
                            }
                            else
                            {
                                App.CurrentDriver.CurrentStatus = "available";
                                string str = string.Empty;
                                if (response.Errors != null && response.Errors.Count > 0)
                                {
                                    str = Helper.Common.Instance.GetValueFromKeyError(response.Errors);
                                }

                                if (string.IsNullOrEmpty(str))
                                {
                                    str = response.Message;
                                }

                                UserDialogs.Instance.HideLoading();

                                if (!string.IsNullOrEmpty(str))
                                {
                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, str, AppResources.Ok);
                                
                                }
                            }
                        }
                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                    }
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                }
                
            }

            catch (Exception er)
            {
                UserDialogs.Instance.HideLoading();
                Helper.Common.Instance.SendExceptionMail(_strModuleName, er);
            }

        }
        /// <summary>
        /// Like UpdateDeliveryStatusMessage, but when the offline message is visible the deliveries
        /// message is hidden and IsJobpresent is forced true, whatever the pickup points.
        /// </summary>
        private void UpdateDeliveryStatusMessage__OnAppearing()
        {
            try
            {
                if (_viewModel == null)
                {
                    return;
                }
                if (textBusymsg.IsVisible == true )
                {
                    textDeliverismsg.IsVisible = false;
                    _viewModel.IsJobpresent = true;
                    return;
                }

                if (_viewModel.PickupPointItems != null && _viewModel.PickupPointItems.Count > 0)
                {
                    _viewModel.IsJobpresent = true;

                }
                else
                {
                    _viewModel.IsJobpresent = false;
                }
            }
            catch (Exception er)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, er);
            }
        }
        /// <summary>
        /// IsJobpresent follows whether any pickup point exists. A null view model leaves
        /// everything unchanged.
        /// </summary>
        private void UpdateDeliveryStatusMessage()
        {
            try
            {
                if (_viewModel == null)
                {
                    return;
                }
                if (_viewModel.PickupPointItems != null && _viewModel.PickupPointItems.Count > 0)
                {
                    _viewModel.IsJobpresent = true;

                }
                else
                {
                    _viewModel.IsJobpresent = false;
                }
            }
            catch (Exception er)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, er);
            }
        }

        /// <summary>
        /// First delivery load on appearing. IsNetworkAlert decides whether the no-network and
        /// server-message alerts are shown. Unlike the manual refresh, Unauthorized only sets
        /// IsAppFlowChanged on the driver record, and InvalidAppVersion gets no handling here. A
        /// server-reported offline state turns the UI and switch off through SetDriverStatusUI.
        /// </summary>
        async Task LoadLatestDeliveries_OnAppearing(bool IsNetworkAlert, double _latPoint, double _lonPoint)
        {
            try
            {

                if (EssentialHelper.Instance.IsNetworkAvailable())
                {
                    // we should not use selected lat long for refresh because it may be diff if repeate driver when driver offline               
                    DeliveriesViewModel DeliveriesResult = new DeliveriesViewModel();
                    DeliveriesResult.PickupPointItems = new List<PickupPoint>();
                    DeliveriesResult.IsDriverOnline = true;
                    var response = await RestService.Instance.GetDeliveriesByDriverIdAsync(Convert.ToString(App.CurrentDriver.Driverid), App.CurrentDriver.DriverToken, _latPoint, _lonPoint);
                    if (response != null)
                    {
                        if (response.Status)
                        {
                            {
                                if (response.Result?.RefreshDeliveryListMinute > 0)
                                {
                                    SetSyncTimeAndResetAutoRefresh(response.Result.RefreshDeliveryListMinute);
                                }
                                else
                                {
                                    SetSyncTimeAndResetAutoRefresh();
                                }
                                if (response.Result != null)
                                {

                                    DeliveriesResult = SetDeliveryData(response);
                                    _viewModel.PickupPointItems = new ObservableCollection<PickupPoint>(DeliveriesResult.PickupPointItems);
                                    _viewModel.PolygonDataItems = new ObservableCollection<DeliveriesViewModel.PolygonData>(DeliveriesResult.Polygons);
                                }
                                // Uses the on-appearing variant, which keeps IsJobpresent true
                                // while the offline message is shown.
                                UpdateDeliveryStatusMessage__OnAppearing();
                                if (!DeliveriesResult.IsDriverOnline)
                                {
                                    // Passing true turns the switch off when the server says the
                                    // driver is offline.
                                    await SetDriverStatusUI(AppResources.DriverOffline, true);
                                }
                            }
                        }
                        else
                        {
                            if (response.StatusCode == AppConfig.Statuscode_ExpectationFailed)
                            {
                                App.CurrentDriver.CurrentStatus = "available";
                                UserDialogs.Instance.HideLoading();
                                Helper.Common.Instance.SendEventToFirebase("server_timeout", "LoadLatestDeliveries_OnAppearing");
                                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.cannotConnectToServer, AppResources.Ok);
                            }
                            else if (response.StatusCode == AppConfig.Statuscode_UnauthorizedUser)
                            {
                                // Sets the flag in memory, with no logout or alert.
                                App.CurrentDriver.IsAppFlowChanged = true;
                            }
                            else if (response.StatusCode == AppConfig.Statuscode_InvalidAppVersion)
                            {
                            }
                            else
                            {
                                string str = string.Empty;
                                if (response.Errors?.Count > 0)
                                {
                                    str = Helper.Common.Instance.GetValueFromKeyError(response.Errors);
                                }

                                if (response.KeyMessage?.Count > 0)
                                {
                                    str = Helper.Common.Instance.GetValueFromKeyMessage(response.KeyMessage);
                                }
                                else
                                {
                                    str = response.Message;
                                }
                                if (string.IsNullOrEmpty(str))
                                {
                                    str = AppResources.cannotConnectToServer;
                                }
                                UserDialogs.Instance.HideLoading();
                                if (IsNetworkAlert)
                                {
                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, str, AppResources.Ok);
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (IsNetworkAlert)
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.MsgCheckInternet, AppResources.Ok);
                    }
                }

            }
            catch (Exception er)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, er);
            }

        }

        /// <summary>
        /// Fetch used right after going online, with no network check and no alerts. Pickup points,
        /// polygons and the map are updated only when Result is non-null.
        /// </summary>
        async Task LoadDeliveries_StatusOnline(double _latPoint, double _lonPoint)
        {
            try
            {
                // we should not use selected lat long for refresh because it may be diff if repeate driver when driver offline

                var response = await RestService.Instance.GetDeliveriesByDriverIdAsync(Convert.ToString(App.CurrentDriver.Driverid), App.CurrentDriver.DriverToken, _latPoint, _lonPoint);
                if (response != null)
                {
                    if (response.Status)
                    {
                        {
                            if (response.Result?.RefreshDeliveryListMinute > 0)
                            {
                                SetSyncTimeAndResetAutoRefresh(response.Result.RefreshDeliveryListMinute);
                            }
                            else
                            {
                                SetSyncTimeAndResetAutoRefresh();
                            }
                            // The type pattern doubles as the null check on Result.
                            if (response.Result is DeliveriesViewModel model)
                            {
                                DeliveriesViewModel DeliveriesResult = SetDeliveryData(response);
                                _viewModel.PickupPointItems = new ObservableCollection<PickupPoint>(DeliveriesResult.PickupPointItems);
                                _viewModel.PolygonDataItems = new ObservableCollection<DeliveriesViewModel.PolygonData>(DeliveriesResult.Polygons);
                                UpdateDeliveryStatusMessage();
                                await DisplayStoresOnMap();
                                if (Device.RuntimePlatform == Device.iOS)
                                {
                                    await DisplayStoresOnMap();
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception er)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, er);
            }

        }
        /// <summary>
        /// Turns a deliveries response into pickup points. Deliveries with a non-empty
        /// PickUpAddress are grouped by that address, in first-seen order. Each group whose first
        /// job has orders becomes one PickupPoint, using that first order's merchant city and state
        /// and its pickup coordinates. The result starts as online, and if an exception occurs it
        /// is returned with whatever was filled so far.
        /// </summary>
        DeliveriesViewModel SetDeliveryData(ResponseViewModel<DeliveriesViewModel> response)
        {
            DeliveriesViewModel DeliveriesResult = new DeliveriesViewModel();
            DeliveriesResult.IsDriverOnline = true;
            try
            {
                DeliveriesResult.PickupPointItems = new List<PickupPoint>();
                DeliveriesResult.Deliveries = new List<JobViewModel>();
                DeliveriesResult.IsDriverOnline = response.Result.IsDriverOnline;
               
                if (response.Result.Polygons != null)
                {
                    DeliveriesResult.Polygons = response.Result.Polygons;
                }
                else
                {
                    DeliveriesResult.Polygons = new List<DeliveriesViewModel.PolygonData>();
                }
                
                if (response.Result.Deliveries?.Count > 0)
                {
                    DeliveriesResult.Deliveries = response.Result.Deliveries;
                    var pickuppoint = DeliveriesResult.Deliveries.Where(x => !string.IsNullOrEmpty(x.PickUpAddress)).GroupBy(g => g.PickUpAddress);
                    // sno counts every group, including those skipped for lacking orders. Example:
                    // addresses A (orders), B (none) and C (orders) produce points "1" and "3".
                    int sno = 1;
                    var temp = pickuppoint.ToList();
                    foreach (var p in pickuppoint)
                    {
                        List<JobViewModel> list = p.ToList();
                        if (list.Count > 0)
                        {
                            var firstJob = p.FirstOrDefault();
                            if (firstJob.Orders != null && firstJob.Orders.Count > 0)
                            {
                                var pickUpAddress = firstJob.PickUpAddress;

                                OrderViewModel.MerchantViewModel merchantViewModel = firstJob.Orders[0].Merchant;


                                PickupPoint _pickupPoint = new PickupPoint();
                                _pickupPoint.PointId = Convert.ToString(sno);
                                string strName = AppResources.LabelPoint + " " + sno;
                                // GetPointName receives the fallback "LabelPoint n" text; for
                                // example, the second group gets the point label followed by " 2".
                                _pickupPoint.name = firstJob.GetPointName(firstJob,strName);
                                _pickupPoint.state = merchantViewModel.address.state;
                                _pickupPoint.city = merchantViewModel.address.city;
                                _pickupPoint.pickupAddress =firstJob.PickUpAddress;
                                _pickupPoint.pickupAddressNavigation = firstJob.Orders[0].Pickup_address_navigation;
                                _pickupPoint.latitude = firstJob.Orders[0].Pickup_latitude;
                                _pickupPoint.longitude = firstJob.Orders[0].Pickup_longitude;

                                _pickupPoint.availableJobCount = list.Count;
                                // Each job keeps a back-reference to its pickup point, and the
                                // point keeps the whole group as its job list.
                                list.ForEach(j => j.DeliveryPickPoint = _pickupPoint);
                                _pickupPoint.ListOfAvailableJob = list;

                                DeliveriesResult.PickupPointItems.Add(_pickupPoint);
                            }
                            sno++;
                        }
                    }
                }
            }
            catch (Exception er)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, er);
            }
            return DeliveriesResult;
        }

        /// <summary>
        /// Sends StartLocationBeatsService only when location permission is granted; without it,
        /// nothing starts.
        /// </summary>
        private async System.Threading.Tasks.Task StartLocationTrackingService()
        {
            App.IslocationPermissionAllow = await GeoEssentials.Instance.GetLocationPermissionStatus_PlatformWise();
            if (App.IslocationPermissionAllow)
            {
                MessagingCenter.Send(new ServiceMessages.IntentMessage(), "StartLocationBeatsService");
            }
        }
        #region DriverLoginFlowChanged

        /// <summary>
        /// Builds the panel shown in place of the map when there is no location permission. It
        /// holds a red platform-specific instruction, a settings button and an underlined link to
        /// the help article. The button's side margins are a quarter of the main page width, for
        /// example 100 each for a 400-wide page, and 20 when the width is not yet known.
        /// </summary>
        private StackLayout LoadPermissionInstructionUI()
        {
            StackLayout permissionSetting = new StackLayout { };
           
            try
            {
                permissionSetting.VerticalOptions = LayoutOptions.StartAndExpand;
                permissionSetting.HorizontalOptions = LayoutOptions.FillAndExpand;
                permissionSetting.Orientation = StackOrientation.Vertical;

                Label lblInstruction = new Label
                {
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Style = (Style)Application.Current.Resources["MediumTextStyle"],
                    Margin = new Thickness(10, 10, 10, 10),
                    TextColor = Color.FromHex("#F03232")
                };
                lblInstruction.Text = AppResources.LocationpermissionInstructionMessage;
                if (Device.RuntimePlatform == Device.Android)
                {
                    lblInstruction.Text = AppResources.LocationpermissionInstructionAndroidMessage;
                }
                else if (Device.RuntimePlatform == Device.iOS)
                {
                    lblInstruction.Text = AppResources.LocationpermissionInstructioniOSMessage;
                }
                permissionSetting.Children.Add(lblInstruction);
                Button BtnGotosettings = new Button()
                {
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Text = AppResources.btnGoToSettings
                };

                double width = 20;
                if (Application.Current != null && Application.Current.MainPage != null && Application.Current.MainPage.Width > 0)
                {
                    int width1 = (int)Application.Current.MainPage.Width;
                    int height = (int)Application.Current.MainPage.Height;

                    width = width1 * 0.25;
                }

                BtnGotosettings.Margin = new Thickness(width, 25, width, 0);
                BtnGotosettings.Clicked += BtnGotosettings_Clicked;
                BtnGotosettings.Style = (Style)Application.Current.Resources["ButtonStyle"];
                permissionSetting.Children.Add(BtnGotosettings);

                Label lblLearnHowToUpdate = new Label
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Center,
                    TextColor = Color.FromHex("#1B75BC"),
                    TextDecorations = TextDecorations.Underline,
                    Text = AppResources.lblLearnHowToUpdate,
                    FontSize = 16,
                    Margin = new Thickness(0, 25, 0, 0)

                };
                TapGestureRecognizer gestureRecognizer = new TapGestureRecognizer();
                lblLearnHowToUpdate.GestureRecognizers.Add(gestureRecognizer);
                gestureRecognizer.Tapped += HyperLinkGesture_Tapped;
                permissionSetting.Children.Add(lblLearnHowToUpdate);

            }
            catch (Exception)
            {
            }
            return permissionSetting;

        }

        /// <summary>
        /// Removes stkMap's first child when any StackLayout is present. The panel is added to
        /// stkMap only after the map is taken out, so in that case it is the first child.
        /// </summary>
        private void RemoveGotoSettingsButtonUi()
        {
            try
            {
                if (stkMap.Children.Any(x => x is StackLayout))
                {
                    Xamarin.Forms.View oldStackLayout = stkMap.Children[0];
                    stkMap.Children.Remove(oldStackLayout);
                }
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// NewTenure -1 means the config interval is used. The period is minutes × 60 − 1 seconds,
        /// so 2 minutes gives 119 s and a server value of 5 gives 299 s. The timer lives on App and
        /// is created only when none is active and the switch is on, so an already active timer
        /// keeps its old period.
        /// </summary>
        void StartAutoRefreshDeliveryTimer(int NewTenure =-1)
        {
            try
            {
                if (App.AppConfigSetting != null && NewTenure<0)
                {
                    _syncDiffrenceMinute = (int)App.AppConfigSetting.GetJobListAsyncTime;
                }
                else
                {
                    _syncDiffrenceMinute = NewTenure;
                }
                if ((App.AutoRefreshDeliveryTimer == null || !App.AutoRefreshDeliveryTimer.IsTimerActive) && switchChangeDriverStatus.IsToggled)
                {
                    App.AutoRefreshDeliveryTimer = new Helper.AlaramHelper(TimeSpan.FromSeconds((_syncDiffrenceMinute * 60) - 1), RefreshDeliveries, true);
                    App.AutoRefreshDeliveryTimer.Start();
                }
            }
            catch(Exception)
            {

            }
        }
        /// <summary>
        /// Stops and discards the app-wide timer and resets SyncDeliveriesTime to
        /// DateTime.MinValue. With no timer, nothing changes.
        /// </summary>
        public void StopAutoRefreshDeliveryTimer()
        {
            try
            {
                if (App.AutoRefreshDeliveryTimer != null)
                {
                    App.AutoRefreshDeliveryTimer.Stop();
                    App.AutoRefreshDeliveryTimer = null;
                    _viewModel.SyncDeliveriesTime =DateTime.MinValue;
                }
            }
            catch(Exception )
            {
              
            }
        }
        /// <summary>
        /// Timer callback. With the switch off or the page in the background, it stops the timer.
        /// Otherwise it queues LoadLatestDeliveries on the main thread, with the loader and
        /// server-message alerts but no no-network alert.
        /// </summary>
        void RefreshDeliveries()
        {
            try
            {
                if (!switchChangeDriverStatus.IsToggled || !_foregroundState )
                {
                    StopAutoRefreshDeliveryTimer();
                    return;
                }

                // Not awaited; the callback returns once the fetch is queued.
                Device.InvokeOnMainThreadAsync(async () =>
                {
                    await LoadLatestDeliveries(false, true);
                });
            }
            catch (Exception )
            {
                
            }
        }

        /// <summary>
        /// NewTenure is passed through to StartAutoRefreshDeliveryTimer, so -1 restarts the timer
        /// with the config interval.
        /// </summary>
        void SetSyncTimeAndResetAutoRefresh(int NewTenure=-1)
        {
            try
            {
                // The sync time is stamped after the stop, which clears it, and before the timer
                // restarts, so the shown time and the next tick are measured from the same moment.
                StopAutoRefreshDeliveryTimer();
                _viewModel.SyncDeliveriesTime = DateTime.Now;
                StartAutoRefreshDeliveryTimer(NewTenure);
            }
            catch (Exception er)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, er);
            }
        }

        /// <summary>
        /// Timed refresh, which does nothing while a NewDeliveryArrive popup is first in the popup
        /// stack. isForegroundSync shows the loader and the alert for other server errors;
        /// IsNetworkAlert controls only the no-network alert. The timer is reset only when the
        /// server sends a positive interval; otherwise the running timer continues.
        /// </summary>
        async Task LoadLatestDeliveries(bool IsNetworkAlert, bool isForegroundSync)
        {
            try
            {
                if (IsNewDeliveryPopupExist() )
                {
                    return;
                }
                if (isForegroundSync)
                {
                    Device.BeginInvokeOnMainThread(() => {
                        UserDialogs.Instance.ShowLoading(AppResources.MsgSearchingForOrders);
                    });
                }
                if (EssentialHelper.Instance.IsNetworkAvailable())
                {
                    // we should not use selected lat long for refresh because it may be diff if repeate driver when driver offline
                    DeliveriesViewModel DeliveriesResult = new DeliveriesViewModel();
                    DeliveriesResult.PickupPointItems = new List<PickupPoint>();
                    DeliveriesResult.IsDriverOnline = true;
                    // A location is fetched only while _lat/_lon are still 0,0; later refreshes
                    // reuse the stored position.
                    if (_lat == 0 && _lon == 0)
                    {
                        var location = await GeoEssentials.Instance.GetDriverCurrentLocation();
                        _lat = location ==null ? 0 : location.Latitude;
                        _lon = location == null ? 0 : location.Longitude;
                    }
                    // Call this service for refresh and set wherever requred
                    var response = await RestService.Instance.GetDeliveriesByDriverIdAsync(Convert.ToString(App.CurrentDriver.Driverid), App.CurrentDriver.DriverToken, _lat, _lon);
                    if (response != null)
                    {
                        if (response.Status)
                        {
                            // Stamped on every successful response, even when the timer is not
                            // reset.
                            _viewModel.SyncDeliveriesTime = DateTime.Now;
                            if (response.Result != null)
                            {
                                {
                                    if (response.Result.RefreshDeliveryListMinute > 0)
                                    {
                                        SetSyncTimeAndResetAutoRefresh(response.Result.RefreshDeliveryListMinute);
                                    }
                                    DeliveriesResult = SetDeliveryData(response);
                                    _viewModel.PickupPointItems = new ObservableCollection<PickupPoint>(DeliveriesResult.PickupPointItems);
                                    _viewModel.PolygonDataItems = new ObservableCollection<DeliveriesViewModel.PolygonData>(DeliveriesResult.Polygons);
                                }
                            }
                            UpdateDeliveryStatusMessage();
                            if (!DeliveriesResult.IsDriverOnline)
                            {                                
                                await SetDriverStatusUI(AppResources.DriverOffline, true);
                            }
                            else
                            {
                                // The redraw after a timed refresh passes false to SetPinBadge,
                                // and DisplayMapView's finally block sets the flag back.
                                _isAllowMovetoRegion = false;                                
                                await DisplayMapView();                              
                                
                            }
                            UserDialogs.Instance.HideLoading();
                        }
                        else
                        {
                            if (response.StatusCode == AppConfig.Statuscode_ExpectationFailed)
                            {
                                App.CurrentDriver.CurrentStatus = "available";
                                UserDialogs.Instance.HideLoading();
                                Helper.Common.Instance.SendEventToFirebase("server_timeout", "LoadLatestDeliveries");
                                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.cannotConnectToServer, AppResources.Ok);
                            }
                            else if (response.StatusCode == AppConfig.Statuscode_UnauthorizedUser)
                            {
                                // Handled the same quiet way as on appearing: only the flag is
                                // set.
                                App.CurrentDriver.IsAppFlowChanged = true;
                            }
                            else if (response.StatusCode == AppConfig.Statuscode_InvalidAppVersion)
                            {
                            }
                            else
                            {
                                string str = string.Empty;
                                if (response.Errors?.Count > 0)
                                {
                                    str = Helper.Common.Instance.GetValueFromKeyError(response.Errors);
                                }

                                if (response.KeyMessage?.Count > 0)
                                {
                                    str = Helper.Common.Instance.GetValueFromKeyMessage(response.KeyMessage);
                                }
                                else
                                {
                                    str = response.Message;
                                }
                                if (string.IsNullOrEmpty(str))
                                {
                                    str = AppResources.cannotConnectToServer;
                                }
                                {
                                    UserDialogs.Instance.HideLoading();
                                    if (isForegroundSync)
                                    {
                                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, str, AppResources.Ok);
                                    }
                                }
                                
                            }
                        }
                    }
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    if (IsNetworkAlert)
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.MsgCheckInternet, AppResources.Ok);
                    }
                }

                return;
            }
            catch (Exception er)
            {
                UserDialogs.Instance.HideLoading();
                Helper.Common.Instance.SendExceptionMail(_strModuleName, er);
                return;
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        #endregion
        /// <summary>
        /// True only when the first entry of the popup stack has the type name "NewDeliveryArrive".
        /// An empty stack or any exception gives false.
        /// </summary>
        public bool IsNewDeliveryPopupExist()
        {
            try
            {
                var index = PopupNavigation.Instance.PopupStack.Count;
                if (index == 0) return false;
                if (PopupNavigation.Instance.PopupStack[0].GetType().Name == "NewDeliveryArrive")
                {
                    return true;
                }
                return false;
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// On Android, removes every NewDeliveryArrive popup from the popup stack with animation.
        /// Other platforms are left alone, and failures are ignored.
        /// </summary>
        async Task CleanPopupNavigationStack()
        {
            try
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    var popupstack = PopupNavigation.Instance.PopupStack;
                    int intCount = popupstack?.Count ?? 0;
                    if (intCount > 0)
                    {
                        for (int i = 0; i < intCount; i++)
                        {
                            var popup = popupstack[i];
                            if (popup != null && popup.GetType().Name == "NewDeliveryArrive")
                            {
                                await PopupNavigation.Instance.RemovePageAsync(popup, true);
                            }


                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }
        #endregion
    }
}
