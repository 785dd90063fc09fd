/*
 * Builds the side menu page and wires each menu row to its action. The constructor logs, loads the
 * XAML, binds a MenuPageMasterViewModel and attaches one tap recognizer per row, then fills the
 * version label and greeting from App state. Most handlers check connectivity through
 * EssentialHelper, show or hide the UserDialogs loading overlay, push a page on
 * App.Current.MainPage.Navigation and send "MasterDetailPageMessage" through MessagingCenter.
 * Profile, Settings, Change Password, Earnings and Payment share the _userTapped flag, so while
 * one of them runs, taps on the others return at once. Logout clears secure storage and local
 * tables, reports a logout event to the server and opens the login page, and handler failures go
 * to Common.Instance.SendExceptionMail.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using Acr.UserDialogs;
using DranoZo.DependencyServices;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.Services;
using DranoZo.ServiceMessages;
using DranoZo.View;
using DranoZo.ViewModels;
using DranoZo.ViewPages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Launcher = Xamarin.Essentials.Launcher;
using Permissions = Xamarin.Essentials.Permissions;

namespace DranoZo.View
{
    /// <summary>  
    /// Sets Master Menu UI
    /// </summary>  
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPageMaster : ContentPage
    {
        /// <summary>
        /// Module name passed as the first argument to every action-log and exception-mail call on
        /// this page, so entries can be traced back to the menu.
        /// </summary>
        readonly string _strModuleName = "MenuPageMaster";

        /// <summary>  
        /// Initializes a new instance of the <see cref="MenuPageMaster"/> class.  
        /// </summary>  
        public MenuPageMaster()
        {
            // The log entry is written before InitializeComponent, so it is recorded even if
            // loading the XAML throws.
            Common.Instance.WriteDriverActionLog(_strModuleName, "MenuPageMaster",
                "MenuPageMaster Page loading");

            InitializeComponent();
            // Init must run after InitializeComponent because it attaches recognizers to named
            // XAML controls such as stkLogout and stkProfile, which are only created there.
            Init();

            // The version label is filled only when the XAML left it empty; for example, Version
            // "2.1" and BuildNumber 45 produce "2.1, Build 45".
            if (string.IsNullOrEmpty(textAppVersion.Text))
            {
                textAppVersion.Text = App.ReleaseInfo.Version + ", Build " + App.ReleaseInfo.BuildNumber;
            }
            
            // The greeting joins MenuHiText and the driver's full name with one space.
            // App.CurrentDriver is dereferenced here, so a driver must be set before this page is
            // constructed.
            lblDriverName.Text = AppResources.MenuHiText + " " + App.CurrentDriver.FullName;


            App.EventTrackereventTracker.SendScreenName("Menu Page Master", _strModuleName);
        }

        /// <summary>
        /// Created in Init and used as the page's BindingContext, so the XAML bindings resolve
        /// against it.
        /// </summary>
        MenuPageMasterViewModel _viewModel;

        protected override void OnAppearing()
        {

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Shared busy flag for the Profile, Settings, Change Password, Earnings and Payment
        /// handlers. Each handler that sets it clears it again on both the normal and the exception
        /// path, so a later tap is not blocked for good.
        /// </summary>
        bool _userTapped;

        void Init()
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "Init",
                    "Initialize control for Menu master page");

            // The view model is assigned before the recognizers are wired; the wiring order below
            // has no dependencies between rows.
            _viewModel = new MenuPageMasterViewModel();
            this.BindingContext = _viewModel;
            LogoutTapGesture();
            ProfileTap();
            UpdateApplication();
            ChangePasswordTap();
            Payment();
            Earnings();
            Settings();
            FQATab();
            SupportTapGesture();
        }

        /// <summary>
        /// Logout handler. Unlike most other rows, it does not check or set _userTapped.
        /// </summary>
        private void LogoutTapGesture()
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            stkLogout.GestureRecognizers.Add(tapGestureRecognizer);

            tapGestureRecognizer.Tapped += async (s, e) =>
            {
                try
                {
                    Common.Instance.WriteDriverActionLog(_strModuleName, "LogoutTapGesture",
                        "Logot tapped by driver");

                        // Nothing is cleared while offline: without a network the handler only
                        // shows InterneterrorMsg and leaves storage and tables untouched.
                        if (EssentialHelper.Instance.IsNetworkAvailable())
                        {
                            UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);

                        // Removes every SecureStorage entry the app holds before the local tables
                        // are cleared.
                        SecureStorage.RemoveAll();

                        // Local tables are cleared one after another by blocking on each delete
                        // task with .Result. The location beacon timer is stopped between the
                        // job-event and pickup-point deletes.
                        var r1 = App.Database.Job.DeleteJobRecord().Result;
                        var r3 = App.Database.JobEvent.DeleteEventsRecord().Result;
                        UpdateDriverLocationBeconTimer.Instance.StopLocationBeconTimer();

                        var r2 = App.Database.PickupPoint.DeletePickupPointRecord().Result;
                        var r4 = App.Database.Driver.DeleteDriverRecord().Result;
                        var r5 = App.Database.Order.DeleteOrderRecord().Result;
                        var r6 = App.Database.ReturnReason.DeleteReturnReasonRecord().Result;
                        var r7 = App.Database.Area.DeleteAreaRecord().Result;


                        var r8 = App.Database.TimeZone.DeleteTimeZoneRecord().Result;
                        
                        var r9 = App.Database.DeviceInformation.DeleteDeviceInformation().Result;
                        
                        // Job rows are read again after the delete. The server logout event is
                        // sent only when this list is empty and a current driver is still set.
                        List<Job> jobList = App.Database.Job.GetDataAsync().Result;
                        // Unregisters from the notification hub through the platform
                        // INotificationService dependency service.
                        await DependencyService.Get<INotificationService>().UnRegisterNotificationHub();
                        App.Database.VehicleOption.DeleteVehicleOptionRecord();
                        App.Database.AcceptedDelivery.DeleteAllAcceptedDel();

                        if (jobList.Count == 0 && App.CurrentDriver != null)

                        {
                            // The timestamp comes from UtcNow formatted by Common. strUrl is used
                            // only for the log line. For driver 42, for example, it is
                            // "driverlogout42" followed by that timestamp.
                            string dtTime = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);
                            string strUrl = "driverlogout" + App.CurrentDriver.Driverid + "" + dtTime;

                            Common.Instance.WriteDriverActionLog(_strModuleName, "UpdateDriverEvent",
                                "baseUrl/Event/driverPost",
                                "requestparams:" + strUrl);

                            // Posts the "driverlogout" event for the driver at that time, with 0,
                            // 0 and an empty string as the remaining arguments. Success is only
                            // logged, and a null or failed response does not stop the logout.
                            var responseExecuted = await RestService.Instance.DriverEventsAsync("driverlogout",
                                App.CurrentDriver.Driverid,
                                dtTime,
                                0, 0, ""
                            );
                            if (responseExecuted != null && responseExecuted.Status)
                            {
                                Common.Instance.WriteDriverActionLog(_strModuleName, "LogoutTapGesture",
                                    "baseUrl/Event/driverPost", "Driver Logout event added successfully");
                            }

                            // Cached configuration is dropped before the login page is shown.
                            App.AppConfigSetting = null;

                            // LoginPage is pushed on the main navigation stack. The
                            // "StopLocationBeatsService" message is sent afterwards, and the
                            // overlay is hidden last.
                            await App.Current.MainPage.Navigation.PushAsync(new LoginPage());
                            MessagingCenter.Send(new IntentMessage(), "StopLocationBeatsService");

                            UserDialogs.Instance.HideLoading();
                        }
                        else
                        {
                            // Reached when job rows remain or no driver is set; the driver is
                            // still cleared and the GPS timer still stopped below.
                            UserDialogs.Instance.HideLoading();
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert,
                                "Oops something went wrong please try again", AppResources.Ok);
                        }

                        // Runs in both branches, so after any online logout attempt CurrentDriver
                        // is null and the GPS beats timer is stopped.
                        App.CurrentDriver = null;

                        DriverGpsLocationBeatsTimer.Instance.StopLocationBeconTimer();
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert,
                            AppResources.InterneterrorMsg, AppResources.Ok);
                    }
                }
                catch (Exception ex)
                {
                    // The overlay may already be visible when the exception is thrown, so it is
                    // hidden before the error is mailed.
                    UserDialogs.Instance.HideLoading();
                    Common.Instance.SendExceptionMail(_strModuleName, ex, "");
                }

                // Runs after every logout tap, whether online, offline or after an exception.
                App.IsSyncJobList = false;
            };

        }

        private void ProfileTap()
        {
            var tapGestureRecognizer = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };

            stkProfile.GestureRecognizers.Add(tapGestureRecognizer);

            tapGestureRecognizer.Tapped += async (s, e) =>
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "ProfileTap",
                    "Profile button tapped");

                // A tap that arrives while another guarded handler is running is dropped.
                if (_userTapped)
                    return;

                _userTapped = true;

                try
                {
                    if (EssentialHelper.Instance.IsNetworkAvailable())
                    {
                        // Navigation happens first, then the loading overlay is shown; this
                        // handler does not hide it afterwards.
                        await App.Current.MainPage.Navigation.PushAsync(new EditProfilePage());

                        UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);

                        // Uses Result "RefreshList", as Earnings does; the Settings, Change
                        // Password, FAQ and Support rows send the message without a Result.
                        MessagingCenter.Send(new IntentMessage() { Result = "RefreshList" }, "MasterDetailPageMessage");
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert,
                            AppResources.MsgCheckInternet, AppResources.Ok);
                    }
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.HideLoading();
                    _userTapped = false;
                    Common.Instance.SendExceptionMail(_strModuleName, ex, "");
                }

                _userTapped = false;
            };

        }
        private void Settings()
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            stkSettings.GestureRecognizers.Add(tapGestureRecognizer);

            tapGestureRecognizer.Tapped += async (s, e) =>
            {
                try
                {
                    // The flag check sits inside the try block. An early return here skips the
                    // reset at the end, which is correct because another handler owns the flag.
                    if (_userTapped) return;

                    _userTapped = true;
                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                    Common.Instance.WriteDriverActionLog(_strModuleName, "Settings",
                                "Settings button tapped");
                    if (EssentialHelper.Instance.IsNetworkAvailable())
                    {
                        // Stays null unless the response has Status true and a non-null Result;
                        // SettingViewPage is then opened with null.
                        List<DriverNotificationSettings> notificationSettings = null;

                        string strmsg = string.Empty;
                        var response =
                            await RestService.Instance
                                .GetDriverNotificationSettingsByDriverId();
                        // Error text precedence: the Errors list first; otherwise, when Message is
                        // non-empty, the text is looked up from KeyMessage. A null response leaves
                        // strmsg empty, so no alert is shown.
                        if (response != null)
                        {
                            if (response.Status && response.Result != null)
                            {
                                notificationSettings = response.Result;
                            }
                            else if (response.Errors != null && response.Errors.Count > 0)
                            {
                                strmsg =
                                    Common.Instance.GetValueFromKeyError(response.Errors);
                            }
                            else if (!string.IsNullOrEmpty(response.Message))
                            {
                                strmsg =
                                    Common.Instance.GetValueFromKeyMessage(response
                                        .KeyMessage);
                            }
                        }

                        // After the alert is dismissed, execution continues, so the settings page
                        // still opens even when the request reported an error.
                        if (!string.IsNullOrEmpty(strmsg))
                        {
                            UserDialogs.Instance.HideLoading();
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, strmsg,
                                    AppResources.Ok);
                        }

                        // Pushes the page with whatever settings were obtained, then notifies
                        // MasterDetailPageMessage subscribers and hides the overlay.
                        await App.Current.MainPage.Navigation.PushAsync(new SettingViewPage(notificationSettings));
                        MessagingCenter.Send(new IntentMessage(), "MasterDetailPageMessage");
                        UserDialogs.Instance.HideLoading();
                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert,
                            AppResources.MsgCheckInternet,
                            AppResources.Ok);
                    }

                    _userTapped = false;
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.HideLoading();
                    _userTapped = false;
                    Common.Instance.SendExceptionMail(_strModuleName, ex, "");
                }
            };
        }

        /// <summary>
        /// The handler pushes QuestionsAndAnswers and sends the menu message. It neither checks
        /// connectivity nor uses _userTapped.
        /// </summary>
        private void FQATab()
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += async (s, e) =>
            {
                try
                {
                    Common.Instance.WriteDriverActionLog(_strModuleName, "FQATab",
                                "FQA Tab button tapped");
                    await App.Current.MainPage.Navigation.PushAsync(new QuestionsAndAnswers());
                    MessagingCenter.Send(new IntentMessage(), "MasterDetailPageMessage");
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.HideLoading();
                    Common.Instance.SendExceptionMail(_strModuleName, ex, "");
                }
            };
        }
        private void UpdateApplication()
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            stkUpdateApp.GestureRecognizers.Add(tapGestureRecognizer);

            tapGestureRecognizer.Tapped += async (s, e) =>
            {
                try
                {
                    Common.Instance.WriteDriverActionLog(_strModuleName, "UpdateApplication",
                        "Settings tapped");

                    // The update check and any prompts are left to Common, with both boolean
                    // arguments true. IsSyncJobList is reset only if the check completes without
                    // throwing.
                    await Common.Instance.CheckForAppUpdate(true, true);
                    App.IsSyncJobList = false;
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.HideLoading();
                    Common.Instance.SendExceptionMail(_strModuleName, ex, "");
                }
            };
        }

        void ChangePasswordTap()
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            stkChangePassword.GestureRecognizers.Add(tapGestureRecognizer);

            tapGestureRecognizer.Tapped += async (s, e) =>
            {
                // Same guard as the other rows; the flag is cleared on both the normal and
                // exception paths below.
                if (_userTapped)
                    return;

                _userTapped = true;

                try
                {
                    Common.Instance.WriteDriverActionLog(_strModuleName, "ChangePasswordTap",
                        "Change Password tapped");
                    // Opens the change-password page without a connectivity check.
                    await App.Current.MainPage.Navigation.PushAsync(new ChangePasswordViewPage());
                    MessagingCenter.Send(new IntentMessage(), "MasterDetailPageMessage");
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.HideLoading();
                    _userTapped = false;
                    Common.Instance.SendExceptionMail(_strModuleName, ex, "");
                }

                _userTapped = false;
            };

        }

        private void SupportTapGesture()
        {
            // The try block covers only attaching the recognizer; exceptions thrown inside the tap
            // handler itself are not caught here.
            try
            {
                var tapGestureRecognizer = new TapGestureRecognizer();
                stkSupport.GestureRecognizers.Add(tapGestureRecognizer);

                tapGestureRecognizer.Tapped += (s, e) =>
                {
                    string strSupportUrl = Common.Instance.GetSupportUrl();

                    // Opens the support URL only when it parses as an absolute http or https URI.
                    // Any other value, empty included, skips the launch, and only the message is
                    // sent.
                    if (Uri.TryCreate(strSupportUrl, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                    {
                        Launcher.OpenAsync(new Uri(strSupportUrl));
                    }

                    MessagingCenter.Send(new IntentMessage(), "MasterDetailPageMessage");

                };
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex, "");
            }
        }

        /// <summary>
        /// Earnings handler. It loads the current week's data before navigating, so the page opens
        /// already filled when the request succeeds.
        /// </summary>
        private void Earnings()
        {
            var tapGestureRecognizer = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };
            stkEarnings.GestureRecognizers.Add(tapGestureRecognizer);
            tapGestureRecognizer.Tapped += async (s, e) =>
            {
                try
                {
                    if (_userTapped)
                        return;
                    _userTapped = true;

                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);

                    Common.Instance.WriteDriverActionLog(_strModuleName, "Earnings",
                        "Earnings button tapped");
                    if (EssentialHelper.Instance.IsNetworkAvailable())
                    {
                        // The main page size is captured before the request and passed to
                        // EarningsPage for its layout.
                        var height = Application.Current.MainPage.Height;
                        var width = Application.Current.MainPage.Width;
                        // The week boundaries come from Common and are used both for the request
                        // and for the page, so the data and the displayed range match.
                        var startDate = Common.Instance.GetCurrentWeekStartDate();
                        var endDate = Common.Instance.GetCurrentWeekEndDate();
                        EarningsPageViewModel vm = new EarningsPageViewModel();

                        // The request goes through the same view model instance that is later
                        // handed to the page, so its ThisWeekEarning is set before navigation.
                        var response = await vm.GetCurrentWeekEarningsData(startDate, endDate);

                        if (response != null)
                        {
                            if (response.Status)
                            {
                                if (response.Result != null)
                                {
                                    vm.ThisWeekEarning = response.Result;
                                    await App.Current.MainPage.Navigation.PushAsync(new EarningsPage(height, width, vm, startDate, endDate));
                                    MessagingCenter.Send(new IntentMessage() { Result = "RefreshList" }, "MasterDetailPageMessage");
                                    UserDialogs.Instance.HideLoading();
                                }
                                else
                                {
                                    // Status true with a null Result only hides the overlay; no
                                    // page is opened and no message is shown.
                                    UserDialogs.Instance.HideLoading();
                                }
                            }
                            else if (response.StatusCode == AppConfig.Statuscode_InvalidAppVersion)
                            {
                                UserDialogs.Instance.HideLoading();
                                await Common.Instance.ApplicationUpdateAlert(response.Message);
                            }
                            else
                            {
                                // Message precedence: the Errors list, then a non-empty
                                // KeyMessage, then the raw Message. The page still opens
                                // afterwards, with a null view model.
                                string strMsg = string.Empty;
                                if (response.Errors != null && response.Errors.Count > 0)
                                {
                                    strMsg = Common.Instance.GetValueFromKeyError(response.Errors);
                                }
                                else if (response.KeyMessage != null && response.KeyMessage.Count > 0)
                                {
                                    strMsg = Common.Instance.GetValueFromKeyMessage(response.KeyMessage);
                                }
                                else
                                {
                                    strMsg = response.Message;
                                }

                                UserDialogs.Instance.HideLoading();
                                if (!string.IsNullOrEmpty(strMsg))
                                {
                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, strMsg,
                                        AppResources.Ok);
                                }

                                await App.Current.MainPage.Navigation.PushAsync(new EarningsPage(height, width, null, startDate, endDate));
                                MessagingCenter.Send(new IntentMessage() { Result = "RefreshList" }, "MasterDetailPageMessage");
                            }
                        }
                        else
                        {
                            // A null response means no usable server reply: the user gets
                            // cannotConnectToServer and no page opens.
                            UserDialogs.Instance.HideLoading();
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert,
                                AppResources.cannotConnectToServer,
                                AppResources.Ok);
                        }
                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert,
                            AppResources.MsgCheckInternet,
                            AppResources.Ok);
                    }

                    _userTapped = false;
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.HideLoading();
                    _userTapped = false;
                    Common.Instance.SendExceptionMail(_strModuleName, ex, "");
                }
            };

        }

        private void Payment()
        {

            // The current driver record is read synchronously, blocking on .Result, when the row
            // is wired, before any tap.
            var useDrive = App.Database.Driver.GetCurrentDataAsync().Result;

            var tapGestureRecognizer = new TapGestureRecognizer
            {
                NumberOfTapsRequired = 1
            };
            stkPayment.GestureRecognizers.Add(tapGestureRecognizer);

            tapGestureRecognizer.Tapped += async (s, e) =>
            {
                try
                {
                    if (_userTapped)
                        return;
                    _userTapped = true;
                    if (EssentialHelper.Instance.IsNetworkAvailable())
                    {
                        // The overlay is shown only on the online path; the offline branch shows
                        // the alert without an overlay to hide.
                        UserDialogs.Instance.ShowLoading(AppResources.MsgLoading);
                        Common.Instance.WriteDriverActionLog(_strModuleName, "Payment",
                    "Payment button tapped");

                        // Returns the navigation stack to its root page before the account-status
                        // action runs. Common decides what follows from the driver's account
                        // status.
                        await App.Current.MainPage.Navigation.PopToRootAsync();
                        await Common.Instance.GetActionOnDriverAccountStatus();
                        UserDialogs.Instance.HideLoading();
                        // IsSyncJobList is reset only after the account-status action completes
                        // without throwing.
                        App.IsSyncJobList = false;
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert,
                            AppResources.MsgCheckInternet, AppResources.Ok);
                    }
                    _userTapped = false;
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.HideLoading();
                    _userTapped = false;
                    Common.Instance.SendExceptionMail(_strModuleName, ex, "");
                }
            };
        }
    }
}
