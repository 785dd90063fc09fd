/*
 * Runs the driver dashboard each time it appears. It shows a pending-delivery alert or handles a
 * queued notification. If the stored driver's build differs from the release info, it forces a
 * logout; otherwise it refreshes config, registers for notifications and uploads device info. On
 * the first appearance after construction it reads the driver's busy or available status from the
 * server into the bound view model. The availability switch posts a status event through
 * ChangeDriverWorkingStatus and flips itself back when the resulting view model status disagrees,
 * with _isConstructorCall and _isManualToggle stopping code-driven toggles from posting events. A
 * MessagingCenter subscription, renewed on appear and removed on disappear, refreshes the profile
 * image.
 */
using System;
using DranoZo.DependencyServices;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.ServiceMessages;
using DranoZo.Services;
using DranoZo.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using DranoZo.Helper.Geolocalisation;
using Acr.UserDialogs;
using DranoZo.Services.EventTrackerService;

namespace DranoZo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DriverDashboardPage : ContentPage
    {
        /// <summary>
        /// Bound as BindingContext; its status, colour and online fields are written by OnAppearing
        /// and ChangeDriverWorkingStatus, and the switch handler reads AvailabilityStatus back to
        /// decide whether to reset the switch.
        /// </summary>
        DriverDashboardPageViewModel _viewModel;
        /// <summary>
        /// While _isConstructorCall is true, Toggled posts nothing; _isManualToggle marks the next
        /// Toggled as one caused by code resetting the switch, so that call is skipped and the flag
        /// cleared.
        /// </summary>
        private bool _isConstructorCall, _isManualToggle = false;
        private readonly string _strModuleName = "DriverDashboardPage";
        public DriverDashboardPage()
        {
            try
            {
                InitializeComponent();               
                // Stays true until the first OnAppearing reaches its status-fetch branch, keeping
                // the switch inert until the server status has been loaded.
                _isConstructorCall = true;
                _viewModel = new DriverDashboardPageViewModel();
                NavigationPage.SetBackButtonTitle(this, string.Empty);
                this.Title = AppResources.MyDashboardTitle;
                BindingContext = _viewModel;
                App.EventTrackereventTracker.SendScreenName(Title, _strModuleName);
                
            }
            catch (Exception nonfatelEx)
            {
                // Construction errors are reported and not rethrown, so the page can still be
                // shown with _viewModel or the binding context left unset.
                Common.Instance.SendExceptionMail(_strModuleName, nonfatelEx);
            }

        }
        /// <summary>
        /// Declared async void, so every failure must be handled by the catch at the end; nothing
        /// awaits this method.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                base.OnAppearing();

                // Subscribing before the first await lets profile photo updates sent during the
                // slow steps below reach this page.
                SubscribeMessage();
                await GeoEssentials.Instance.GetDriverCurrentLocation();
                // True when the stored build number is lower than the release build or the version
                // strings differ; for example stored build 41 against release 42 gives true, and
                // equal builds with versions "1.2" and "1.3" also give true. App.CurrentDriver is
                // dereferenced here, so a null driver goes straight to the catch.
                bool isAppUpgrade = App.CurrentDriver.AppBuildNumber < App.ReleaseInfo.BuildNumber ||
                    !(App.CurrentDriver.AppBuildVersion.Equals(App.ReleaseInfo.Version));
                // Network state is captured once here and reused for the status fetch further
                // down.
                var network = EssentialHelper.Instance.IsNetworkAvailable();
                // The flag is cleared before navigating, so the profile edit page is pushed only
                // once.
                if (App.IsFountainRegisterDriver)
                {
                    App.IsFountainRegisterDriver = false;
                    await Application.Current.MainPage.Navigation.PushAsync(new EditProfilePage());
                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                }
                else
                {
                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                    // When the alert is shown the method returns early, skipping the log upload,
                    // the GPS timer and the status fetch; _isConstructorCall then stays true, so
                    // the switch sends nothing until a later appearance gets past this point.
                    if (await Common.Instance.PendingDeliveryAlert(App.PendingDeliveryDetails))
                    {
                        UserDialogs.Instance.HideLoading();
                        return;
                    }
                    if (App.NotificationMessageInfo != null)
                    {
                        await Common.Instance.PushNotificationHelper.SortNotificationAction(App.NotificationMessageInfo);
                    }
                    // After an upgrade the driver is told to log in again and local data is
                    // cleared; config, notification hub and device info steps run only on the
                    // non-upgrade path.
                    if (isAppUpgrade)
                    {
                        if (App.CurrentDriver != null)
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.JobListLoginAgainMessage, AppResources.Ok);
                            await LogOutUserAfterApplicationUpgrade();
                        }
                    }
                    else
                    {
                        await GeoEssentials.Instance.GetDriverCurrentLocation();
                        await Common.Instance.UpdateConfigSettingsAsync();
                        await RegisterDriverWithNotificationHub();
                        await Common.Instance.UploadDeviceInformation();
                    }

                    UserDialogs.Instance.HideLoading();
                }
                // Reached on both branches whenever the early return above did not happen.
                await Common.Instance.UploadDriverLog();
                // The location beacon timer needs the driver's service base URL, so it is not
                // started without one.
                if (App.CurrentDriver != null && !string.IsNullOrEmpty(App.CurrentDriver.DriverServiceBaseUrl))
                {
                    DriverGpsLocationBeatsTimer.Instance.StartLocationBeconTimer();
                }
                // Only the first appearance after construction loads the server status; returning
                // from other pages keeps the current switch state.
                if (_isConstructorCall)
                {

                    _isConstructorCall = false;
                    if (network)
                    {
                        // Only a result of exactly "busy" puts the view model offline; any other
                        // successful result, such as "available", is shown as online.
                        var changeStatusResult = await RestService.Instance.GetDriverStatus();
                        if (changeStatusResult != null && changeStatusResult.Status)
                        {
                            if (changeStatusResult.Result == "busy")
                            {
                                App.CurrentDriver.Status = "busy";
                                _viewModel.AvailabilityStatus = AppResources.DriverOffline;
                                _viewModel.StatusColor = "#F03232";
                                _viewModel.IsDriverOnline = false;
                            }
                            else
                            {
                                App.CurrentDriver.Status = "available";
                                _viewModel.AvailabilityStatus = AppResources.DriverOnline;
                                _viewModel.StatusColor = "#2d9203";
                                _viewModel.IsDriverOnline = true;
                            }
                        }
                    }
                    else
                    {
                        // Without network the status is not fetched and, because the flag was
                        // already cleared, no retry happens on later appearances.
                        UserDialogs.Instance.HideLoading();
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                    }
                }
            }
            catch (Exception nonfatelEx)
            {
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, nonfatelEx);
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            UnsubscribeMessage();
        }
        /// <summary>
        /// Returning true consumes the back press at once; the exit confirmation runs afterwards on
        /// the main thread and closes the app only on a yes answer.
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
        void SubscribeMessage()
        {
            // Removing any earlier subscription first keeps repeated OnAppearing calls from
            // stacking handlers for the same message.
            UnsubscribeMessage();
            MessagingCenter.Subscribe<IntentMessage>(this, "UpdateDriverProfilePhoto", (message) =>
            {
                try
                {
                    if (App.CurrentDriver != null && App.CurrentDriver.ProfileImage != null)
                    {
                        // The image address is built from the server base URL, the stored image
                        // path and the driver's token; caching is off so a new photo stored under
                        // the same path is loaded again.
                        var Url = RestService.Instance.ServerBaseUrl + @"baseUrl/" + App.CurrentDriver.ProfileImage + "/?UserToken=" + App.CurrentDriver.DriverToken + "&AppToken=YOUR_APP_TOKEN";
                        Imgprofile.Source = new UriImageSource
                        {
                            CachingEnabled = false,
                            Uri = new Uri(Url)
                        };
                    }
                    else
                    {
                        // Falls back to the bundled placeholder image when there is no driver or
                        // no stored image path.
                        Imgprofile.Source = "profile.png";
                    }
                }
                catch (Exception nonfatelEx)
                {
                    Common.Instance.SendExceptionMail(_strModuleName, nonfatelEx);
                }
            });

        }
        void UnsubscribeMessage()
        {
            MessagingCenter.Unsubscribe<IntentMessage>(this, "UpdateDriverProfilePhoto");
        }
        /// <summary>
        /// Registration is tried only while the driver record is not marked as registered; a failed
        /// attempt leaves the flag false, so it is retried on the next appearance.
        /// </summary>
        async Task RegisterDriverWithNotificationHub()
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "RegisterDriverWithNotificationHub", "Register Driver With Notification Hub", "");
            if (App.CurrentDriver != null && !App.CurrentDriver.IsNotificationHubRegister)
            {
                var response = await DependencyService.Get<INotificationService>().RegisterNotificationHub();
                if (response)
                {
                    App.CurrentDriver.IsNotificationHubRegister = true;
                    // Persisting the flag stops later launches from registering again.
                    await App.Database.Driver.InsertAsync(App.CurrentDriver);
                }
            }
        }
        /// <summary>
        /// Clears local tables, stops location beats, posts the driver's current availability event
        /// and sends the driver to the login page; App.CurrentDriver is nulled afterwards.
        /// </summary>
        async Task LogOutUserAfterApplicationUpgrade()
        {
            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                var eventName = string.Empty;
                // The event mirrors the stored status: "available" posts driveravailable, any
                // other value posts driverbusy.
                if (App.CurrentDriver.CurrentStatus == "available")
                {
                    eventName = "driveravailable";
                }
                else
                {
                    eventName = "driverbusy";
                }
                await SecureStorage.SetAsync("LastUploadDeviceInfoDate", "");
                // Each delete is waited on synchronously in turn, so all tables have been cleared
                // before the job table is read back below.
                _ = App.Database.Job.DeleteJobRecord().Result;
                _ = App.Database.JobEvent.DeleteEventsRecord().Result;
                _ = App.Database.PickupPoint.DeletePickupPointRecord().Result;
                _ = App.Database.Driver.DeleteDriverRecord().Result;
                _ = App.Database.Order.DeleteOrderRecord().Result;
                _ = App.Database.ReturnReason.DeleteReturnReasonRecord().Result;
                _ = App.Database.Area.DeleteAreaRecord().Result;
                _ = App.Database.TimeZone.DeleteTimeZoneRecord().Result;
                _ = App.Database.DeviceInformation.DeleteDeviceInformation().Result;

                // Only a non-null, empty job table lets the logout continue to the server event
                // and the login page.
                var jobs = App.Database.Job.GetDataAsync().Result;
                // Location beats are stopped whether or not the job table came back empty.
                MessagingCenter.Send(new IntentMessage(), "StopLocationBeatsService");
                if (jobs != null && jobs.Count == 0)
                {
                    if (EssentialHelper.Instance.IsNetworkAvailable())
                    {
                        // The unregister result is ignored; the event is posted either way.
                        _ = await DependencyService.Get<INotificationService>().UnRegisterNotificationHub();
                        var timeZone = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);
                        // Used only for the action log; the request itself passes its values
                        // separately, with zero coordinates.
                        var requestParams = eventName + App.CurrentDriver.Driverid + "" + timeZone;
                        Common.Instance.WriteDriverActionLog(_strModuleName, "Logout after application upgrade", "baseUrl/Event/driverPost", "requestparams:" + requestParams);
                        var response = await RestService.Instance.DriverEventsAsync(eventName, App.CurrentDriver.Driverid, timeZone, 0.0, 0.0, "");
                        if (response != null)
                        {
                            Common.Instance.WriteDriverActionLog(_strModuleName, "Logout after application upgrade", "baseUrl/Event/driverPost", "eventResponseparams:" + Common.Instance.JsonConvertSerializeObject(response));
                        }
                        // Config settings are cleared on both the online and offline paths before
                        // the login page is pushed.
                        App.AppConfigSetting = null;
                        await Application.Current.MainPage.Navigation.PushAsync(new LoginPage());
                        UserDialogs.Instance.HideLoading();
                    }
                    else
                    {
                        App.AppConfigSetting = null;
                        await Application.Current.MainPage.Navigation.PushAsync(new LoginPage());
                        UserDialogs.Instance.HideLoading();

                    }
                }
                else
                {
                    // With jobs still present the page stays where it is, and the driver is still
                    // set to null below.
                    UserDialogs.Instance.HideLoading();
                    Common.Instance.WriteDriverActionLog(_strModuleName, "Logout after application upgrade", "Job table data not deleted", "");
                }
                App.CurrentDriver = null;
                eventName = null;
            }
            catch (Exception nonfatelEx)
            {
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, nonfatelEx);
            }



        }
        /// <summary>
        /// Posts driveravailable when isOnline is true and driverbusy otherwise, then updates the
        /// view model, AppConfig flag and stored driver only when the server reports success.
        /// </summary>
        async Task ChangeDriverWorkingStatus(bool isOnline)
        {
            try
            {
                if (EssentialHelper.Instance.IsNetworkAvailable())
                {
                    var eventName = "driverbusy";
                    if (isOnline)
                    {
                        eventName = "driveravailable";
                    }
                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                    var message = new IntentMessage();
                    var timeZone = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);
                    var requestParams = eventName + App.CurrentDriver.Driverid + "" + timeZone;
                    Common.Instance.WriteDriverActionLog(_strModuleName, eventName, "baseUrl/Event/driverPost", "requestparams:" + requestParams);
                    var response = await RestService.Instance.DriverEventsAsync(eventName, App.CurrentDriver.Driverid, timeZone, 0.0, 0.0, "");
                    if (response != null)
                    {
                        Common.Instance.WriteDriverActionLog(_strModuleName, eventName, "Response" + Common.Instance.JsonConvertSerializeObject(response));
                        if (response.Status)
                        {
                            // The beacon timer is started only when going online with a service
                            // base URL; going busy does not stop it here.
                            if (!string.IsNullOrEmpty(App.CurrentDriver.DriverServiceBaseUrl) && isOnline)
                            {
                                DriverGpsLocationBeatsTimer.Instance.StartLocationBeconTimer();
                            }
                            if (isOnline)
                            {
                                App.CurrentDriver.CurrentStatus = "available";
                                _viewModel.IsDriverOnline = true;
                                _viewModel.StatusColor = "#2d9203";
                                // AvailableBusyFlag is the inverse of isOnline: false when
                                // available, true when busy.
                                AppConfig.AvailableBusyFlag = false;
                                message.Result = AppResources.DriverOnline;
                                _viewModel.AvailabilityStatus = AppResources.DriverOnline;
                            }
                            else
                            {
                                App.CurrentDriver.CurrentStatus = "busy";
                                _viewModel.IsDriverOnline = false;
                                _viewModel.StatusColor = "#F03232";
                                AppConfig.AvailableBusyFlag = true;
                                message.Result = AppResources.DriverOffline;
                                _viewModel.AvailabilityStatus = AppResources.DriverOffline;
                            }
                            UserDialogs.Instance.HideLoading();
                            // The new CurrentStatus is written to the local database only after a
                            // successful response.
                            await App.Database.Driver.InsertAsync(App.CurrentDriver);
                        }
                        else
                        {
                            // An expectation-failed code is treated as a server timeout and
                            // recorded as an analytics event before the alert.
                            if (response.StatusCode == AppConfig.Statuscode_ExpectationFailed)
                            {
                                UserDialogs.Instance.HideLoading();
                                Common.Instance.SendEventToFirebase("server_timeout", "ChangeDriverWorkingStatus");
                                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.ServerUnreachableMessage, AppResources.Ok);
                            }
                            else if (response.StatusCode == AppConfig.Statuscode_UnauthorizedUser)
                            {
                                UserDialogs.Instance.HideLoading();
                                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.TokenExpiredMessage, AppResources.Ok);
                                await Common.Instance.LogOutUserAfterTokenChanged();
                            }
                            else
                            {
                                // Messages from the Errors list take precedence; response.Message
                                // is used only when that gives nothing, and no alert is shown when
                                // both are empty.
                                string errorMsg = string.Empty;
                                if ((response.Errors != null) && (response.Errors.Count > 0))
                                {
                                    errorMsg = Common.Instance.GetValueFromKeyError(response.Errors);
                                }
                                if (string.IsNullOrEmpty(errorMsg))
                                {
                                    errorMsg = response.Message;
                                }
                                UserDialogs.Instance.HideLoading();
                                if (!string.IsNullOrEmpty(errorMsg))
                                {
                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, errorMsg, AppResources.Ok);
                                }
                            }

                        }

                    }
                    else
                    {
                        // A null response hides the loader silently and leaves the view model
                        // unchanged, so the switch handler then flips the switch back.
                        UserDialogs.Instance.HideLoading();
                    }
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                }
            }
            catch (Exception nonfatelEx)
            {
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, nonfatelEx);
            }
        }
        void ChatIcon_Clicked(object sender, EventArgs e)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, nameof(ChatIcon_Clicked), "Chat Icon Clicked");
                // Chat opens only when the event comes from an Image element.
                if (sender is Image)
                {
                    Common.Instance.OpenChat();
                }
            }
            catch (Exception nonfatelEx)
            {
                Common.Instance.SendExceptionMail(_strModuleName, nonfatelEx);
            }
        }
        void SupportIcon_Clicked(object sender, EventArgs e)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, nameof(SupportIcon_Clicked), "Support Icon Clicked");
                Common.Instance.SendEventToFirebase("support_clicked", "support_screen: " + Title);
                string url = Common.Instance.GetSupportUrl();
                // Only absolute http or https addresses are opened; anything else is ignored
                // without a message, and the launch is not awaited.
                if (Uri.TryCreate(url, UriKind.Absolute, out Uri uriResult)
                       && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps))
                {
                    Launcher.OpenAsync(new Uri(url));
                }
            }
            catch (Exception nonfatelEx)
            {
                Common.Instance.SendExceptionMail(_strModuleName, nonfatelEx);
            }
        }
        void SwtchChangeDriverStatus_Toggled(System.Object sender, Xamarin.Forms.ToggledEventArgs e)
        {
            try
            {
                // Skips posting until the first status load has run, and skips the Toggled raised
                // by resetting the switch in code.
                if (!_isConstructorCall && !_isManualToggle)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {

                        await ChangeDriverWorkingStatus(e.Value);
                        // If the requested state did not stick, the switch is reset. For example,
                        // flipping on gives e.Value true; if the request fails, AvailabilityStatus
                        // stays DriverOffline, so checkStatus is false and IsToggled is set back
                        // to false. That raises Toggled again, which sees _isManualToggle, posts
                        // nothing and clears the flag below.
                        bool checkStatus = _viewModel.AvailabilityStatus.Equals(AppResources.DriverOnline);
                        if (checkStatus != e.Value)
                        {
                            _isManualToggle = true;
                            switchChangeDriverStatus.IsToggled = checkStatus;
                        }

                    });
                }
                // Clears the marker in the Toggled call raised by the reset, so the next user
                // toggle is handled normally.
                if (_isManualToggle)
                {
                    _isManualToggle = false;
                }
            }
            catch (Exception) { }
        }

    }
}
