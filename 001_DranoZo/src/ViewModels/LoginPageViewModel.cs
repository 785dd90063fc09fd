/*
 * Signs a driver in: it validates the entered username and password, calls the authenticate
 * endpoint, loads the driver profile, posts a login event, uploads device info, and stores the
 * driver locally before replacing the main page with the menu. LoginSubmit is the interactive path
 * behind NavigateToHomePageCommand and drives loading dialogs and alerts. LoginAndGetDriverDetails
 * repeats the success steps without UI and returns the driver to its caller. Both share
 * GetDriverDetails and UpdateDriverEvent. Results are shared through static App members, mainly
 * App.CurrentDriver, which must be assigned before UpdateDriverEvent reads it. A driver whose
 * status is "new" is sent a verification code and taken to VerifyPhoneNumberPage, using an Android
 * hash key that arrives through a MessagingCenter subscription made in the constructor.
 */
using DranoZo.Database;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.Services;
using DranoZo.Validation;
using DranoZo.View;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using System.Timers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Acr.UserDialogs;
using System.Windows.Input;
using DranoZo.ServiceMessages;
using Newtonsoft.Json;

namespace DranoZo.ViewModels
{
    public class LoginPageViewModel : ValidatableBase
    {
        #region Fields 

        /// <summary>
        /// Tag passed as the module name to every action log entry and exception mail written by
        /// this class.
        /// </summary>
        private static readonly string _strModuleName = "LoginPageViewModel";
        private string username;
        private string password;
        private string appVersionName = "";
        private string userToken;
        private string id;
        private string email;
        private string fullName;
        private string roleName;
        private bool rememberMe;
        private string countDownTime;
        /// <summary>
        /// These three public fields back ApplicationFlow, EventServiceBaseURL and
        /// DriverServiceBaseURL. Those properties assign them directly rather than through
        /// SetProperty, so changing them raises no property-change notification.
        /// </summary>
        public string _applicationFlow = "";
        public string _eventServiceBaseURL = "";
        public string _driverServiceBaseURL = "";
        private bool _isLoginSuccess;
        /// <summary>
        /// Holds the last value delivered by the "AndroidHashKey" message. It stays null until one
        /// arrives, and LoginSubmit sends whatever it holds as "androidhashkey" in the verification
        /// request.
        /// </summary>
        private string androidHashKey;

        #endregion

        #region Properties 
        /// <summary>
        /// Display name and required-field message both come from AppResources, so the validation
        /// text follows the app's resource language.
        /// </summary>
        [Display(Name = "LoginUserName", ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceName = "FieldRequired", ErrorMessageResourceType = typeof(AppResources))]
        public string UserName
        {
            get { return username; }
            set { SetProperty(ref username, value); }
        }

        [Display(Name = "LoginPassword", ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceName = "FieldRequired", ErrorMessageResourceType = typeof(AppResources))]
        public string Password
        {
            get { return password; }
            set { SetProperty(ref password, value); }
        }

        public string UserToken
        {
            get { return userToken; }
            set { SetProperty(ref userToken, value); }
        }
        public string Id
        {
            get { return id; }
            set { SetProperty(ref id, value); }
        }
        public string Email
        {
            get { return email; }
            set { SetProperty(ref email, value); }
        }
        public string FullName
        {
            get { return fullName; }
            set { SetProperty(ref fullName, value); }
        }
        public string RoleName
        {
            get { return roleName; }
            set { SetProperty(ref roleName, value); }
        }

        [Display(Name = "Remember me?")]
        public bool RememberMe
        {
            get { return rememberMe; }
            set { SetProperty(ref rememberMe, value); }
        }

        public string AppVersionName
        {
            get { return appVersionName; }
            set { SetProperty(ref appVersionName, value); }
        }

        public Driver Driver { get; set; }

        public string CountDownTime
        {
            get
            {

                return countDownTime;
            }
            set
            {
                value = App.DeliveryRemaningTime.ToString();
                SetProperty(ref countDownTime, value);

            }
        }

        public string ApplicationFlow
        {
            get
            {
                return _applicationFlow;
            }
            set { _applicationFlow = value; }
        }
        public string EventServiceBaseURL
        {
            get
            {
                return _eventServiceBaseURL;
            }
            set
            {
                _eventServiceBaseURL = value;
            }
        }

        public string DriverServiceBaseURL
        {
            get
            {
                return _driverServiceBaseURL;
            }
            set { _driverServiceBaseURL = value; }
        }

        /// <summary>
        /// Plain property with no change notification. LoginSubmit sets it to true once validation
        /// passes, before any server call, and nothing in this class sets it back.
        /// </summary>
        public bool IsLoginSuccess
        {
            get { return _isLoginSuccess; }
            set { _isLoginSuccess = value; }
        }

        #endregion

        #region Constructors Methods 
        /// <summary>
        /// Subscribing here means the hash key can be captured for as long as this instance is
        /// subscribed, before any login attempt.
        /// </summary>
        public LoginPageViewModel()
        {
            SubscribeMessages();
        }
        #endregion

        #region Command and Methods 
        /// <summary>
        /// Each read builds a new Command. It calls LoginSubmit with its default argument, which
        /// LoginSubmit overwrites anyway, and LoginSubmit catches its own exceptions, so the async
        /// lambda does not throw.
        /// </summary>
        public ICommand NavigateToHomePageCommand
        {
            get
            {
                return new Command(async () => await LoginSubmit());
            }
        }

        /// <summary>
        /// Full interactive sign-in. Every branch ends with the loading dialog hidden, the exception
        /// path included.
        /// </summary>
        public async Task LoginSubmit(bool isNetworkAvailable = false)
        {
            try
            {
                // UserName and Password carry Required attributes. When validation fails, the
                // method does nothing further: no loading dialog and no alert.
                if (ValidateProperties())
                {
                    IsLoginSuccess = true;
                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);

                    // The parameter is overwritten by the live network check, so the value a
                    // caller passes has no effect.
                    isNetworkAvailable = EssentialHelper.Instance.IsNetworkAvailable();

                    if (isNetworkAvailable)
                    {
                        // Only the username is trimmed. The password is sent exactly as typed. A
                        // null UserName would throw here and end up in the catch block.
                        string strEmail = UserName.Trim();
                        var parameters = new Dictionary<string, object>();
                        parameters.Add("Email", strEmail);
                        parameters.Add("Password", Password);

                        // The log line masks the password with asterisks and records only the
                        // email.
                        string strLoginRequestLog = "Email:" + strEmail + ":: " + "Password: ********";
                        Common.Instance.WriteDriverActionLog(_strModuleName, "LoginSubmit", "baseUrl/Auth/Authenticate", "requestparams:" + strLoginRequestLog, false);
                        var result = await RestService.Instance.LoginAsync(parameters);
                        if (result != null)
                        {
                            Common.Instance.WriteDriverActionLog(_strModuleName, "LoginSubmit", "baseUrl/Auth/Authenticate", "response:" + "Status:" + result.Status + ":: " + "Message:" + result.Message, false);
                            if (result.Status)
                            {
                                if (result.Result != null)
                                {
                                    string strLoginResponseLog = "Status:" + result.Status + ":: " + "Result:" + result.Result;
                                    Common.Instance.WriteDriverActionLog(_strModuleName, "LoginSubmit", "baseUrl/Auth/Authenticate", strLoginResponseLog, false);

                                    //Driver Login success
                                    App.AppConfigSetting = null;
                                    await Common.Instance.UpdateConfigSettingsAsync();

                                    string driverToken = result.Result.UserToken;
                                    // An empty or null id gives 0. Otherwise the number comes from
                                    // ConvertStringToInt, so an id of "42" is expected to become
                                    // driver id 42.
                                    int driverId = string.IsNullOrEmpty(result.Result.id) ? 0 : Common.Instance.ConvertStringToInt(result.Result.id);
                                    string driverFullName = result.Result.fullName;
                                    // A missing ApplicationFlow falls back to "StoreDashboard".
                                    // Missing service URLs become empty strings rather than null,
                                    // so the driver record never stores null for them.
                                    var _applicationFlowNew = string.IsNullOrEmpty(result.Result.ApplicationFlow) ? "StoreDashboard" : result.Result.ApplicationFlow;
                                    var _eventServiceBaseURLNew = string.IsNullOrEmpty(result.Result.EventServiceBaseURL) ? "" : result.Result.EventServiceBaseURL;
                                    var _driverServiceBaseURLNew = string.IsNullOrEmpty(result.Result.DriverServiceBaseURL) ? "" : result.Result.DriverServiceBaseURL;

                                    App.CurrentDriver = await GetDriverDetails(driverToken, driverId, RememberMe,
                                        _applicationFlowNew, _eventServiceBaseURLNew, _driverServiceBaseURLNew);
                                    
                                    // When the profile lookup yields no driver or a driver without
                                    // FirstName, a minimal driver is built from the authenticate
                                    // result's token, id and full name. GetDriverDetails returns
                                    // the new Driver it started with if the profile call fails.
                                    // Either way, the three permission flags end up true.
                                    if (App.CurrentDriver == null || string.IsNullOrEmpty(App.CurrentDriver.FirstName))
                                    {
                                        App.CurrentDriver = new Driver();
                                        App.CurrentDriver.DriverToken = driverToken;
                                        App.CurrentDriver.Driverid = driverId;
                                        App.CurrentDriver.FullName = driverFullName;
                                        App.CurrentDriver.IsAllowInstructionPage = true;
                                        App.CurrentDriver.IsAllowEditVehicleDetails = true;
                                        App.CurrentDriver.IsShowPermissionAlert = true;
                                    }
                                    else
                                    {
                                        App.CurrentDriver.IsAllowInstructionPage = true;
                                        App.CurrentDriver.IsAllowEditVehicleDetails = true;
                                        App.CurrentDriver.IsShowPermissionAlert = true;
                                        if (!string.IsNullOrEmpty(App.CurrentDriver.CurrentStatus))
                                        {
                                            // Comparison is case-insensitive through ToLower. For
                                            // example, "Available" sets the flag to false, "busy"
                                            // sets it to true, and an empty status leaves the flag
                                            // as it was.
                                            AppConfig.AvailableBusyFlag = App.CurrentDriver.CurrentStatus.ToLower().Equals("available") ? false : true;
                                        }
                                    }

                                    // These values are applied on both branches, so even the
                                    // fallback driver carries the flow and service URLs taken from
                                    // the authenticate result.
                                    App.CurrentDriver.ApplicationFlow = _applicationFlowNew;
                                    App.CurrentDriver.EventServiceBaseURL = _eventServiceBaseURLNew;
                                    App.CurrentDriver.DriverServiceBaseUrl = _driverServiceBaseURLNew;

                                    // Read from the driver object App.CurrentDriver now points to.
                                    App.CurrentDriver.IsAppFlowChanged = false;

                                    Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.LoginActionLog, result.Message, "", false);
                                    // Must run after App.CurrentDriver is assigned, because
                                    // UpdateDriverEvent takes the driver id from it and would send
                                    // id 0 otherwise.
                                    await UpdateDriverEvent();

                                    await Common.Instance.UploadDeviceInfo();
                                    App.IsLoginActionDone = true;
                                    // On iOS the permission alert flag is cleared before the
                                    // driver is saved, so the stored record has it false there and
                                    // true on other platforms.
                                    if (Device.RuntimePlatform == Device.iOS)
                                    {
                                        App.CurrentDriver.IsShowPermissionAlert = false;
                                    }

                                    // Saves the driver with the flags set above. GetDriverDetails
                                    // has already inserted the profile-mapped driver earlier in
                                    // this flow.
                                    await App.Database.Driver.InsertAsync(App.CurrentDriver);

                                    // Replacing MainPage instead of pushing makes the menu the new
                                    // navigation root, so the back button cannot return to the
                                    // login page.
                                    Application.Current.MainPage = new NavigationPage(new MenuPage())
                                    {
                                        BarBackgroundColor = Color.FromHex("#1B75BC"),
                                        BarTextColor = Color.FromHex("#FFFFFF")
                                    };
                                    // This branch returns early and skips the shared HideLoading
                                    // further down, so it hides the dialog itself.
                                    UserDialogs.Instance.HideLoading();
                                    return;
                                }
                                else
                                {
                                    // Status true but no Result: the dialog is hidden, no alert is
                                    // shown and the driver stays on the login page.
                                    UserDialogs.Instance.HideLoading();
                                }
                            }
                            else
                            {
                                // A status code matching AppConfig.Statuscode_InvalidAppVersion
                                // triggers the update alert instead of any login message.
                                if (result.StatusCode == AppConfig.Statuscode_InvalidAppVersion)
                                {
                                    await Common.Instance.ApplicationUpdateAlert(result.Message);
                                }
                                else
                                {
                                    // A failed status that still carries a Result and a resolvable
                                    // KeyMessage is treated as a known account state. The message
                                    // is shown, and the embedded Driver is inspected.
                                    string strMsg = Common.Instance.GetValueFromKeyMessage(result.KeyMessage);
                                    if (result.Result != null && !string.IsNullOrEmpty(strMsg))
                                    {
                                        UserDialogs.Instance.HideLoading();

                                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, strMsg, AppResources.Ok);

                                        string strLoginResponseLog = "Status:" + result.Status + ":: " + "Result:" + result.Result;
                                        Common.Instance.WriteDriverActionLog(_strModuleName, "LoginSubmit", "baseUrl/Auth/Authenticate", strLoginResponseLog, false);
                                        Driver driverDetails = result.Result.Driver;
                                        // Only an exact, lowercase "new" status starts phone
                                        // verification. Any other status ends after the alert
                                        // above.
                                        if (driverDetails.Status == "new")
                                        {
                                            if (Device.RuntimePlatform == Device.Android)
                                            {
                                                // On Android these messages ask for the app hash key
                                                // and start the SMS retriever. The key comes back
                                                // through the "AndroidHashKey" subscription into
                                                // androidHashKey, which is read a few steps later.
                                                MessagingCenter.Send(new IntentMessage(), "GenrateAndroidHashKey");
                                                MessagingCenter.Send(new IntentMessage(), "StartSmsRetriever");
                                            }

                                            UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                                            App.CurrentDriver = new Driver();
                                            App.CurrentDriver.FullName = driverDetails.FirstName + " " + driverDetails.LastName;
                                            // The temporary current driver records the full name
                                            // and the running build number and version.
                                            App.CurrentDriver.AppBuildNumber = App.ReleaseInfo.BuildNumber;
                                            App.CurrentDriver.AppBuildVersion = App.ReleaseInfo.Version;
                                            Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.DriverProfileDetailsActionLog, "Driver details saved", "", false);


                                            var verificationParameters = new Dictionary<string, object>();
                                            verificationParameters = new Dictionary<string, object>();
                                            verificationParameters.Add("driverid", driverDetails.Driverid);
                                            verificationParameters.Add("mobile", result.Result.Driver.MobileNo);
                                            // The request email falls back to the typed username
                                            // when the driver record has no email.
                                            var _email = UserName;
                                            if (!string.IsNullOrEmpty(result.Result.Driver.Email))
                                            {
                                                _email = result.Result.Driver.Email;
                                            }
                                            verificationParameters.Add("email", _email);
                                            // IsMobileUpdate is sent as an empty string on this
                                            // sign-in path.
                                            verificationParameters.Add("IsMobileUpdate", string.Empty);
                                            verificationParameters.Add("androidhashkey", androidHashKey);
                                            Common.Instance.WriteDriverActionLog(_strModuleName, "LoginSubmit", "baseUrl/Driver/SendVerificationCode", "requestParameter:" + JsonConvert.SerializeObject(verificationParameters), false);
                                            var responseText = await RestService.Instance.SendVerificationCode(verificationParameters);
                                            if (responseText != null)
                                            {
                                                Common.Instance.WriteDriverActionLog(_strModuleName, "LoginSubmit", "baseUrl/Driver/SendVerificationCode", "sendCodeResponse:" + JsonConvert.SerializeObject(responseText), false);
                                                if (responseText.Status == true)
                                                {
                                                    UserDialogs.Instance.HideLoading();
                                                    // The null-conditional makes a null KeyMessage
                                                    // compare as false, so no alert appears in that
                                                    // case.
                                                    if (responseText.KeyMessage?.Count > 0)
                                                    {
                                                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, Common.Instance.GetValueFromKeyMessage(responseText.KeyMessage), AppResources.Ok);
                                                    }
                                                }
                                                else
                                                {
                                                    UserDialogs.Instance.HideLoading();
                                                    // Error text takes precedence. With an empty error
                                                    // list, the LoginPageOTPSend resource text is shown
                                                    // instead.
                                                    if (responseText.Errors.Count > 0)
                                                    {
                                                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, Common.Instance.GetValueFromKeyError(responseText.Errors), AppResources.Ok);
                                                    }
                                                    else
                                                    {
                                                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.LoginPageOTPSend, AppResources.Ok);
                                                    }
                                                }

                                                // Navigation happens for any non-null response,
                                                // successful or not. The typed username and password
                                                // are passed on to the verification page.
                                                await Application.Current.MainPage.Navigation.PushAsync(new VerifyPhoneNumberPage(driverDetails, false, null, null, UserName, Password), true);
                                            }
                                            else
                                            {
                                                // A null response from the send-code call leaves the
                                                // driver on the login page with no alert.
                                                UserDialogs.Instance.HideLoading();
                                            }
                                        }
                                        driverDetails = null;
                                    }
                                    else
                                    {
                                        // Alert text is chosen in order: errors first, then key
                                        // messages, then the plain Message. For example, with no
                                        // errors, one key message and a Message, only the key
                                        // message text is shown.
                                        string alertMessage = string.Empty;
                                        if (result.Errors != null && result.Errors.Count > 0)
                                        {
                                            alertMessage = Common.Instance.GetValueFromKeyError(result.Errors);
                                        }
                                        else if (result.KeyMessage != null && result.KeyMessage.Count > 0)
                                        {
                                            alertMessage = Common.Instance.GetValueFromKeyMessage(result.KeyMessage);
                                        }
                                        else
                                        {
                                            alertMessage = result.Message;
                                        }
                                        UserDialogs.Instance.HideLoading();
                                        // If all three sources were empty, the generic
                                        // cannotConnectToServer text is shown so the driver still
                                        // sees an alert.
                                        if (!string.IsNullOrEmpty(alertMessage))
                                        {
                                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, alertMessage, AppResources.Ok);
                                        }
                                        else
                                        {
                                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.cannotConnectToServer, AppResources.Ok);
                                        }
                                    }
                                }
                            }
                            // Shared hide for every branch of a non-null result that did not
                            // return early. Calling it after an earlier hide is repeated on
                            // several of these paths.
                            UserDialogs.Instance.HideLoading();

                            result = null;
                        }
                        else
                        {
                            // A null result from LoginAsync gets a fixed "Failed to login" alert
                            // rather than a resource string.
                            UserDialogs.Instance.HideLoading();
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, "Failed to login", AppResources.Ok);
                        }
                    }
                    else
                    {
                        // With no network, no request is made and the MsgCheckInternet resource
                        // text is shown.
                        UserDialogs.Instance.HideLoading();
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.MsgCheckInternet, AppResources.Ok);
                    }
                }
            }
            catch (Exception ex)
            {
                // All failures end here. Nothing is rethrown and no alert is shown, but the
                // loading dialog is hidden.
                UserDialogs.Instance.HideLoading();
                // The exception is mailed with this module's tag. Because the catch swallows it,
                // the command caller sees the task complete normally.
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }


        /// <summary>
        /// Non-interactive login. It mirrors LoginSubmit's success path and returns the driver, or
        /// null when authentication fails or an exception is thrown. The caller opens the next page.
        /// </summary>
        public async Task<Driver> LoginAndGetDriverDetails(string _userName, string _password)
        {
            // Stays null on every path except a successful authentication with a Result. Callers
            // use null as the failure signal.
            Driver oDriver = null;
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "LoginAndGetDriverDetails", "UserName : " + _userName + "Password : ********");

                // Sends an anonymous object with the same Email and Password keys that LoginSubmit
                // puts in its dictionary. Here the username is not trimmed.
                var loginData = new { Email = _userName, Password = _password };
                string strLoginRequestLog = "Email:" + this.UserName + ":: " + "Password: ********";
                Common.Instance.WriteDriverActionLog(_strModuleName, "LoginAndGetDriverDetails", "baseUrl/Auth/Authenticate", "requestparams:" + strLoginRequestLog, false);
                var result = await RestService.Instance.LoginAsync(loginData);
                if (result != null)
                {
                    Common.Instance.WriteDriverActionLog(_strModuleName, "LoginAndGetDriverDetails", "baseUrl/Auth/Authenticate", "response:" + "Status:" + result.Status + ":: " + "Message:" + result.Message, false);
                    // A failed status or a null Result falls through with no alert and no state
                    // change, so the method returns null.
                    if (result.Status && result.Result != null)
                    {
                        string strGetAuthResponseLog = "Status:" + result.Status + ":: " + "Result:" + result.Result;
                        Common.Instance.WriteDriverActionLog(_strModuleName, "LoginSubmit", "baseUrl/Auth/Authenticate", strGetAuthResponseLog, false);
                        //Driver Login success
                        App.AppConfigSetting = null;
                        await Common.Instance.UpdateConfigSettingsAsync();

                        string driverToken = result.Result.UserToken;
                        int driverId = string.IsNullOrEmpty(result.Result.id) ? 0 : Common.Instance.ConvertStringToInt(result.Result.id);
                        string driverFullName = result.Result.fullName;
                        var _applicationFlowNew = string.IsNullOrEmpty(result.Result.ApplicationFlow) ? "StoreDashboard" : result.Result.ApplicationFlow;
                        var _eventServiceBaseURLNew = string.IsNullOrEmpty(result.Result.EventServiceBaseURL) ? "" : result.Result.EventServiceBaseURL;
                        var _driverServiceBaseURLNew = string.IsNullOrEmpty(result.Result.DriverServiceBaseURL) ? "" : result.Result.DriverServiceBaseURL;

                        oDriver = await GetDriverDetails(driverToken, driverId, RememberMe, _applicationFlowNew, _eventServiceBaseURLNew, _driverServiceBaseURLNew);
                        // The fallback driver carries only the token, id and full name. Unlike
                        // LoginSubmit, this path sets no permission flags and performs no extra
                        // database insert.
                        if (oDriver == null || string.IsNullOrEmpty(oDriver.FirstName))
                        {
                            oDriver = new Driver();
                            oDriver.DriverToken = driverToken;
                            oDriver.Driverid = driverId;
                            oDriver.FullName = driverFullName;
                        }
                        else
                        {
                            // Same case-insensitive mapping as LoginSubmit: "available" clears the
                            // busy flag, and any other non-empty status sets it.
                            if (!string.IsNullOrEmpty(oDriver.CurrentStatus))
                            { AppConfig.AvailableBusyFlag = oDriver.CurrentStatus.ToLower().Equals("available") ? false : true; }
                        }
                        // The login event below is sent for this driver.
                        App.CurrentDriver = oDriver;

                        Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.LoginActionLog, result.Message, "", false);
                        await UpdateDriverEvent();

                        // Device info is uploaded after the login event, in the same order
                        // LoginSubmit uses.
                        await Common.Instance.UploadDeviceInfo();
                        // Hides any loading dialog the caller may have shown. This method never
                        // shows one itself.
                        UserDialogs.Instance.HideLoading();
                        App.IsLoginActionDone = true;

                        // Clears locals only. oDriver, which is returned, keeps its own token and
                        // name.
                        driverToken = null;
                        driverFullName = null;

                    }
                    result = null;
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return oDriver;
        }

        /// <summary>
        /// Fetches the driver profile, maps it through DriverViewModel, stamps it with the token,
        /// remember-me choice, build info, flow and service URLs, and inserts it locally. On a null
        /// response or false status it returns the new Driver created at the start, unfilled. If an
        /// exception is thrown after mapping, the partly filled driver is still returned.
        /// </summary>
        private async Task<Driver> GetDriverDetails(string DriverToken, int DriverId, bool RememberMe, string applicationFlow, string eventServiceBaseUrl, string driverServiceBaseUrl)
        {
            Driver tblDriver = new Driver();

            try
            {
                // Only the driver id is logged. The token is replaced by asterisks.
                string strLoginResponseLog = "DriverToken:" + "********" + ":: " + "DriverId:" + DriverId;
                Common.Instance.WriteDriverActionLog(_strModuleName, "GetDriverDetails", "baseUrl/Driver/", "requestparams:" + strLoginResponseLog, false);
                var responseText = await RestService.Instance.GetDriverProfileDetails(DriverToken, DriverId);
                if (responseText != null)
                {
                    Common.Instance.WriteDriverActionLog(_strModuleName, "GetDriverDetails", "baseUrl/Driver/", "driverResponse:" + JsonConvert.SerializeObject(responseText), false);
                    if (responseText.Status)
                    {
                        string strLoginResponseLogAuth = "Status:" + responseText.Status + ":: " + "Result:" + responseText.Result;
                        Common.Instance.WriteDriverActionLog(_strModuleName, "LoginSubmit", "baseUrl/Auth/Authenticate", strLoginResponseLogAuth, false);

                        DriverViewModel tblDriverRes = new DriverViewModel();
                        tblDriver = tblDriverRes.GetDriverDetails(responseText.Result);
                        // The token is set from the argument because it is reattached after
                        // mapping rather than taken from the profile response.
                        tblDriver.DriverToken = DriverToken;
                        App.Database.Area.GetSelectedAreaAsync();
                        // The remember-me value comes from the caller, which passes the page's
                        // RememberMe property.
                        tblDriver.IsRememberMe = RememberMe;
                        // Notification hub registration is marked as not done for every freshly
                        // loaded driver.
                        tblDriver.IsNotificationHubRegister = false;
                        tblDriver.AppBuildNumber = App.ReleaseInfo.BuildNumber;
                        tblDriver.AppBuildVersion = App.ReleaseInfo.Version;

                        // The flow and URLs come from the authenticate result via the caller, not
                        // from the profile response, so the inserted record matches what the login
                        // methods apply afterwards.
                        tblDriver.ApplicationFlow = applicationFlow;
                        tblDriver.EventServiceBaseURL = eventServiceBaseUrl;
                        tblDriver.DriverServiceBaseUrl = driverServiceBaseUrl;
                        await App.Database.Driver.InsertAsync(tblDriver);

                    }
                    else
                    {
                        string strLoginResponseLogAuth = "Status:" + responseText.Status + ":: " + "Result:" + responseText.Result;
                        Common.Instance.WriteDriverActionLog(_strModuleName, "LoginSubmit", "baseUrl/Auth/Authenticate", strLoginResponseLogAuth, false);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return tblDriver;
        }

        /// <summary>
        /// Posts a "driverlogin" event for App.CurrentDriver. With no current driver it uses id 0.
        /// Failures are only logged or mailed, so login continues regardless.
        /// </summary>
        private async Task UpdateDriverEvent()
        {
            try
            {
                int DriverId = 0;
                string DriverToken = "";
                if (App.CurrentDriver != null)
                {
                    DriverId = App.CurrentDriver.Driverid;
                    DriverToken = App.CurrentDriver.DriverToken;
                }
                // The event time is the current UTC time formatted by
                // ConvertUtcWithMillisecondTImeZoneFormat, and the same string is both logged and
                // sent.
                string strCreatedDate = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);
                // Log-only string built by plain concatenation. For driver 42 it reads
                // "driverlogin42", followed by the timestamp and a masked token.
                string strEventParam = "driverlogin" + DriverId + "" + strCreatedDate + "********";
                Common.Instance.WriteDriverActionLog(_strModuleName, "UpdateDriverEvent", "baseUrl/Event/driverPost", "requestparams:" + strEventParam, false);
                // The request carries the event name, driver id and timestamp.
                var responseText = await RestService.Instance.DriverEventsAsync("driverlogin", DriverId, strCreatedDate);
                if (responseText != null)
                {
                    // The response is logged twice: once serialized as JSON, and once as a status,
                    // result and message summary.
                    Common.Instance.WriteDriverActionLog(_strModuleName, "UpdateDriverEvent", "baseUrl/Event/driverPost", "eventResponse:" + JsonConvert.SerializeObject(responseText), false);
                    string strEventRes = "Status:" + responseText.Status + ":: " + "Result:" + responseText.Result + responseText.Message;
                    Common.Instance.WriteDriverActionLog(_strModuleName, "UpdateDriverEvent", "BaseUrl/Event/driverPost", strEventRes, false);
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        private void SubscribeMessages()
        {
            // Registered with this instance as subscriber. The handler casts Result to string, so
            // a non-string payload would throw inside the handler rather than be stored.
            MessagingCenter.Subscribe<IntentMessage>(this, "AndroidHashKey", message =>
            {
                androidHashKey = (string)message.Result;
            });
        }

        #endregion
    }
}
