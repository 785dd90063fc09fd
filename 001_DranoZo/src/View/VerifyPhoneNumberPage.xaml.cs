/*
 * Verifies a four-digit SMS code entered by a driver and moves the app to the next screen, in one
 * of two modes chosen by which constructor builds the page. The driver constructor serves
 * registration and mobile or email changes. Its Proceed handler verifies the code, then logs in,
 * updates the profile, or both, and replaces the app's MainPage. The single-argument constructor
 * serves password recovery. Its Proceed handler checks the code with CheckDriverEmailAsync and
 * pushes ResetPasswordPage. In both modes the code reaches entryAutoFillOTP by typing, from
 * App.OTP, or from "AndroidOTP" messages, and TextChanged swaps gridOTP for btnProceed once four
 * characters are present. The Android hash key arrives through an "AndroidHashKey" message and is
 * sent with the resend and profile requests.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using System.Collections.Generic;
using System.Linq;
using Plugin.Media;
using System.Threading.Tasks;
using DranoZo.Controls;
using DranoZo.Helper;
using DranoZo.Resx;
using DranoZo.Services;
using DranoZo.ViewModels;

using DranoZo.ServiceMessages;


namespace DranoZo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VerifyPhoneNumberPage : ContentPage
    {
        #region Private Declearation
        /// <summary>
        /// Used as the module name in every action log and exception mail written by this page.
        /// </summary>
        private const string _strModuleName = "VerifyPhoneNumberPage";
        /// <summary>
        /// Set only by the driver constructor; the password-recovery constructor leaves it null,
        /// and that constructor wires the resend and Proceed handlers that do not read it.
        /// </summary>
        private Models.Driver RegisterDriver;
        /// <summary>
        /// Static, so it is shared by every instance; the recovery constructor sets it to true and
        /// nothing in this class sets it back.
        /// </summary>
        public static bool IsBack = false;
        /// <summary>
        /// Filled by the "AndroidHashKey" subscription and stays null until such a message arrives;
        /// it is sent as "androidhashkey" by ResendOtp_Tapped and UpdateProfile.
        /// </summary>
        private string androidHashKey;
        /// <summary>
        /// When true, a successful verification is followed by UpdateProfile, and the next page
        /// depends on whether that update succeeds.
        /// </summary>
        private bool _isEmailUpdated = false;
        /// <summary>
        /// Holds the profile photo bytes read in UpdateProfile, or an empty array when no stored
        /// photo matches the driver.
        /// </summary>
        private byte[] ByteData;
        /// <summary>
        /// Supplies the edited vehicle, mobile and email values that UpdateProfile sends to the
        /// server.
        /// </summary>
        private EditProfilePageViewModel _editProfilePageViewModel;
        /// <summary>
        /// The email to restore on the current driver and in the local database when the profile
        /// update after verification fails.
        /// </summary>
        private string _currentDriverEmail = null;
        #endregion

        #region Constructor
        /// <summary>
        /// Upper bound used by textcode, which trims one trailing character when the cleaned text
        /// is longer than this.
        /// </summary>
        int maxLength = 1;
        /// <summary>
        /// Proceed is shown only when the entry holds exactly this many characters, checked in both
        /// TextChanged and Focused.
        /// </summary>
        int maxOTPLength = 4;
        /// <summary>
        /// In driver mode, a non-empty user name together with a non-empty password selects the
        /// registration endpoints and the login after verification. In recovery mode it is sent as
        /// "emailid".
        /// </summary>
        string _userName = "";
        string _password = "";
        /// <summary>
        /// Builds the page for a driver whose mobile number must be verified; the optional
        /// arguments decide between the login flow and the email-update flow.
        /// </summary>
        public VerifyPhoneNumberPage(Models.Driver RegisterDriver, bool IsEmailUpdated = false, string currentDriverEmail = null, EditProfilePageViewModel editProfilePageViewModel = null, string userName = "", string password = "")
        {
            // Logs the whole driver object as JSON along with the user name before the page is
            // built.
            Common.Instance.WriteDriverActionLog(_strModuleName, _strModuleName, "RegisterDriver : "+ Newtonsoft.Json.JsonConvert.SerializeObject(RegisterDriver) + "userName :"+userName, "", false);
            InitializeComponent();
            // Subscribes to the OTP and hash-key messages straight after the controls exist, so a
            // message arriving while the rest of the setup runs can already fill the entry.
            SubscribeMessages();
            Title = AppResources.VerifyPhoneNumber;
            lblFourDigitCode.Text = AppResources.VerifyPhoneNumberPageFourDigitCode;

            NavigationPage.SetBackButtonTitle(this, string.Empty);
            this.RegisterDriver = RegisterDriver;
            textVerification.Text = AppResources.VerificationText;
            textVerificationCode.Text = AppResources.VerificationCode;
            textReceiveCode.Text = AppResources.VerificationReceiveCode;
            textResendOTP.Text = AppResources.VerificationResendOTP;
            var tapGestureController = new TapGestureRecognizer();
            tapGestureController.Tapped += ResendOtp_Tapped;
            textResendOTP.GestureRecognizers.Add(tapGestureController);
            btnProceed.Text = AppResources.VerificationProceed;
            btnProceed.Clicked += btnProcced_Clicked;
            // TextChanged is attached before the Android prefill below, so a four-digit App.OTP
            // already waiting shows Proceed as soon as the page is built.
            entryAutoFillOTP.TextChanged += EntryAutoFillOTP_TextChanged;
            textmobileno.Text = RegisterDriver.MobileNo;
            if (Device.RuntimePlatform == "Android")
            {
                // On Android, App.OTP may already hold a code read from SMS; OnDisappearing clears
                // it again.
                entryAutoFillOTP.Text = App.OTP;
            }
            // All mode arguments are stored after the controls are set, and no handler can read
            // them until the user taps, so the order is harmless.
            _userName = userName;
            _password = password;
            _isEmailUpdated = IsEmailUpdated;
            _currentDriverEmail = currentDriverEmail;
            _editProfilePageViewModel = editProfilePageViewModel;
            App.EventTrackereventTracker.SendScreenName(this.Title, _strModuleName);
        }

        /// <summary>
        /// Builds the password-recovery variant, which has no driver object, so the mobile number
        /// label and the four-digit caption are left unset and no screen name is tracked.
        /// </summary>
        public VerifyPhoneNumberPage(string userName)
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, _strModuleName, _strModuleName, "", false);
            InitializeComponent();
            SubscribeMessages();
            IsBack = true;
            Title = AppResources.VerifyPhoneNumberForgetPasswordVerification;
            textVerification.Text = AppResources.VerificationText;
            textVerificationCode.Text = AppResources.VerificationCode;
            textReceiveCode.Text = AppResources.VerificationReceiveCode;
            textResendOTP.Text = AppResources.VerificationResendOTP;
            var tapGestureController = new TapGestureRecognizer();
            // Resend in this mode asks CheckDriverEmailAsync with an empty code, rather than
            // SendVerificationCode, which needs a driver id.
            tapGestureController.Tapped += ForgetpasswordOtp_Tapped;
            textResendOTP.GestureRecognizers.Add(tapGestureController);

            btnProceed.Text = AppResources.VerificationProceed;
            // Proceed here verifies through the password-recovery endpoint and opens
            // ResetPasswordPage on success.
            btnProceed.Clicked += btnProccedClicked_ForResetPassword;
            entryAutoFillOTP.TextChanged += EntryAutoFillOTP_TextChanged;
            if (Device.RuntimePlatform == "Android")
            {
                entryAutoFillOTP.Text = App.OTP;
            }
            _userName = userName;
        }
        #endregion

        #region Events

        /// <summary>
        /// Only writes an action log before the base call; it does no loading.
        /// </summary>
        protected override async void OnAppearing()
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "OnAppearing", "OnAppearing event called", "", false);
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Clears the shared App.OTP when the page goes away, so a later instance or a focus
            // event does not prefill an old code.
            App.OTP = string.Empty;
            base.OnDisappearing();

        }


        /// <summary>
        /// To Validate Otp 
        /// for international mobile no also
        /// Return to Login
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void btnProcced_Clicked(object sender, EventArgs e)
        {
            // Every failure inside, including a failing REST call, lands in the catch, which hides
            // the loader and mails the exception.
            try
            {
                // This placeholder is replaced by the awaited result of whichever verification
                // endpoint is chosen below.
                ResponseViewModel<string> VerifyCodeResponse = new ResponseViewModel<string>();
                Common.Instance.WriteDriverActionLog(_strModuleName, "btnProcced_Clicked", "Button Process Clicked", "", false);
                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                string smsCode = entryAutoFillOTP.Text;
                bool updateProfileResponse = false;
                // Only the empty string is rejected here; any other text is trimmed and sent.
                if (smsCode != "")
                {
                    Dictionary<string, object> d = new Dictionary<string, object>();
                    // A missing driver is sent as id "0".
                    d.Add("driverid", (RegisterDriver == null ? "0" : RegisterDriver.Driverid.ToString()));
                    d.Add("smscode", smsCode.Trim());
                    // Builds a flat string for the log only, for example driver 57 and code "1234"
                    // give "driverid57smscode1234".
                    string requestparams = "driverid" + (RegisterDriver == null ? "0" : RegisterDriver.Driverid.ToString()) + "smscode" + smsCode.Trim();
                    Common.Instance.WriteDriverActionLog(_strModuleName, "btnProceed_Clicked", "baseUrl/Driver/VerifySmsCode", "requestparams:" + requestparams, false);
                    // Both credentials present means a fresh registration, verified with
                    // VerifySmsCode; otherwise the code confirms a changed mobile number through
                    // VerifySmsCodeForNewMobileNo.
                    if (!string.IsNullOrEmpty(_userName) && !string.IsNullOrEmpty(_password)) {
                        VerifyCodeResponse = await RestService.Instance.VerifySmsCode(d);
                    }
                    else {
                        VerifyCodeResponse = await RestService.Instance.VerifySmsCodeForNewMobileNo(d);
                    }
                    if (VerifyCodeResponse != null)
                    {
                        Common.Instance.WriteDriverActionLog(_strModuleName, "btnProceed_Clicked", "baseUrl/Driver/VerifySmsCode", "VerifyCodeResponse:" + Newtonsoft.Json.JsonConvert.SerializeObject(VerifyCodeResponse), false);
                        if (VerifyCodeResponse.Status == true)
                        {
                            Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.SignupActionLog, VerifyCodeResponse.Message, "", false);
                            UserDialogs.Instance.HideLoading();
                            // Records the driver's region, converted from its string form, on the
                            // app before any next page is built.
                            App.DriverSelectedRegionId = Common.Instance.ConvertStringToInt(RegisterDriver.RegionId); 
                            Page startPage = null;
                            LoginPageViewModel loginPageViewModel = new LoginPageViewModel();
                            // Registration path: logs in with the stored credentials, and a null
                            // driver result sends the user back to LoginPage.
                            if (!string.IsNullOrEmpty(_userName) && !string.IsNullOrEmpty(_password)) {
                                App.CurrentDriver = await loginPageViewModel.LoginAndGetDriverDetails(_userName, _password);

                                if (App.CurrentDriver != null)
                                {
                                    App.IsFountainRegisterDriver = true;
                                    // An email change during registration is saved through
                                    // UpdateProfile. On failure the old email is written back to
                                    // the in-memory driver and the local database, and the user
                                    // returns to EditProfilePage.
                                    if (_isEmailUpdated) {
                                        updateProfileResponse = await UpdateProfile(_editProfilePageViewModel);
                                        if (updateProfileResponse) {
                                            startPage = new NavigationPage(new MenuPage());
                                        }
                                        else {
                                            App.CurrentDriver.Email = _currentDriverEmail;
                                            await App.Database.Driver.UpdateAsync(App.CurrentDriver);
                                            startPage = new NavigationPage(new EditProfilePage());
                                        }
                                    }
                                    else {
                                        startPage = new NavigationPage(new MenuPage());
                                    }
                                }
                                else
                                {
                                    startPage = new NavigationPage(new LoginPage());
                                }
                            }
                            else if (_isEmailUpdated)
                            {
                                updateProfileResponse = await UpdateProfile(_editProfilePageViewModel);
                                if (updateProfileResponse)
                                {
                                    startPage = new NavigationPage(new MenuPage());
                                }
                                else
                                {
                                    App.CurrentDriver.Email = _currentDriverEmail;
                                    await App.Database.Driver.UpdateAsync(App.CurrentDriver);
                                    startPage = new NavigationPage(new EditProfilePage());
                                }
                            }
                            else
                            {
                                startPage = new NavigationPage(new MenuPage());
                            }
                            // Replacing MainPage drops the whole navigation stack, so the
                            // verification page cannot be returned to.
                            Application.Current.MainPage = startPage;

                            // Only after a successful email update does it alert the user to sign
                            // in again and call LogOutUserAfterTokenChanged.
                            if(updateProfileResponse && _isEmailUpdated)
                            {
                               await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.LoginAgainMessage, AppResources.Ok);
                                await Common.Instance.LogOutUserAfterTokenChanged();
                            }
                        }
                        else
                        {
                            // Failure messages come from Errors when any exist. The alert appears
                            // only if the first error has text, and the whole list goes to
                            // GetValueFromKeyError. Otherwise the KeyMessage lookup is used.
                            if (VerifyCodeResponse.Errors != null && VerifyCodeResponse.Errors.Count > 0)
                            {
                                if (!string.IsNullOrEmpty(VerifyCodeResponse.Errors[0].Message))
                                {
                                    UserDialogs.Instance.HideLoading();
                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, Common.Instance.GetValueFromKeyError(VerifyCodeResponse.Errors), AppResources.Ok);
                                }
                            }
                            else if (VerifyCodeResponse.KeyMessage?.Count > 0)
                            {
                                Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.SignupActionLog, VerifyCodeResponse.Message, "", false);
                                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, Common.Instance.GetValueFromKeyMessage(VerifyCodeResponse.KeyMessage), AppResources.Ok);
                            }

                            // Clears the code and brings back the digit grid so the user can enter
                            // or request a new code.
                            entryAutoFillOTP.Text = string.Empty;
                            btnProceed.IsVisible = false;
                            gridOTP.IsVisible = true;
                        }

                        string log = "Status:" + VerifyCodeResponse.Status + ":: " + "Result:" + VerifyCodeResponse.Result + "Message:" + VerifyCodeResponse.Message;
                        Common.Instance.WriteDriverActionLog(_strModuleName, "btnProceed_Clicked", "baseUrl/Driver/VerifySmsCode", log, false);
                        // A null response gets no alert; only the loading dialog is hidden just
                        // below.
                        UserDialogs.Instance.HideLoading();
                    }
                    UserDialogs.Instance.HideLoading();
                }
                else
                {
                    // Shown when Proceed is pressed with an empty entry.
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.VerifyPhoneNumberEnterSMSCode, AppResources.Ok);
                    UserDialogs.Instance.HideLoading();
                }

            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }


        /// <summary>
        /// To otp validate for forgetpassword
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void btnProccedClicked_ForResetPassword(object sender, EventArgs e)
        {
            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                string smsCode = entryAutoFillOTP.Text;

                if (smsCode != "")
                {
                    // The password-recovery request carries the email id and the typed code, with
                    // an empty passkey. The resend handler sends the same shape with an empty
                    // code.
                    var driverModel = new
                    {
                        emailid = _userName,
                        smscode = smsCode,
                        encrpasskey = string.Empty
                    };
                    var requestParams = Common.Instance.JsonConvertSerializeObject(driverModel);
                    Common.Instance.WriteDriverActionLog(_strModuleName, "btnProcced1_Clicked", "baseUrl/Driver/ForgotPassword", "requestparams:" + requestParams, false);
                    var response = await RestService.Instance.CheckDriverEmailAsync(driverModel);

                    if (response != null)
                    {
                        Common.Instance.WriteDriverActionLog(_strModuleName, "btnProcced1_Clicked", "baseUrl/Driver/ForgotPassword", "response:" + Newtonsoft.Json.JsonConvert.SerializeObject(response), false);
                        if (response.Status)
                        {
                            // Stores the accepted code in AppConfig.OPT before ResetPasswordPage
                            // is pushed.
                            AppConfig.OPT = smsCode;
                            // Pushed on the current MainPage's navigation, so this page stays on
                            // the stack beneath the reset page.
                            await Application.Current.MainPage.Navigation.PushAsync(new ResetPasswordPage(_userName), true);
       
                            UserDialogs.Instance.HideLoading();
                        }
                        else if (response.KeyMessage?.Count > 0)
                        {
                            UserDialogs.Instance.HideLoading();
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, Common.Instance.GetValueFromKeyMessage(response.KeyMessage), AppResources.Ok);
                            entryAutoFillOTP.Text = string.Empty;
                            btnProceed.IsVisible = false;
                            gridOTP.IsVisible = true;
                        }


                        string log = "Status:" + response.Status + ":: " + "Result:" + response.Result + "Message:" + response.Message;
                        Common.Instance.WriteDriverActionLog(_strModuleName, "btnProceed1_Clicked", "baseUrl/Driver/ForgotPassword", log, false);
                        UserDialogs.Instance.HideLoading();
                    }
                    else
                    {
                        // A null response shows the same "enter SMS code" prompt as an empty entry
                        // does.
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.VerifyPhoneNumberEnterSMSCode, AppResources.Ok);
                        UserDialogs.Instance.HideLoading();
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.VerifyPhoneNumberEnterSMSCode, AppResources.Ok);
                    UserDialogs.Instance.HideLoading();
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }


        }

        /// <summary>
        /// To Resend Otp on tap event .Accept Otp For International mobileno also
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void ResendOtp_Tapped(object sender, EventArgs e)
        {
            // Without a network connection the tap does nothing, with no message shown.
            if (EssentialHelper.Instance.IsNetworkAvailable())
            {
                // On Android, asks the platform side to regenerate the hash key and restart the
                // SMS retriever, so the new code can be read automatically. The request below
                // sends whatever value androidHashKey holds at that moment.
                if (Device.RuntimePlatform == "Android") {
                    MessagingCenter.Send(new IntentMessage(), "GenrateAndroidHashKey");
                    MessagingCenter.Send(new IntentMessage(), "StartSmsRetriever");
                }
                    
                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                Dictionary<string, object> d = new Dictionary<string, object>();
                d.Add("driverid", RegisterDriver.Driverid);
                d.Add("mobile", RegisterDriver.MobileNo);
                d.Add("email", RegisterDriver.Email);
                // Follows the same rule as the Proceed handler: credentials present means
                // registration, so the flag is empty; otherwise "true" marks a mobile number
                // update.
                if (!string.IsNullOrEmpty(_userName) && !string.IsNullOrEmpty(_password)) {
                    d.Add("IsMobileUpdate", string.Empty);
                }
                else {
                    d.Add("IsMobileUpdate", "true");
                }
                d.Add("androidhashkey", androidHashKey);
                // Log-only string, for example driver 57 with mobile "5551234" gives
                // "driverid57mobile5551234".
                string requestparams = "driverid" + RegisterDriver.Driverid + "mobile"+ RegisterDriver.MobileNo;
                Common.Instance.WriteDriverActionLog(_strModuleName, "ResendOtp_Tapped", "baseUrl/Driver/SendVerificationCode", "requestparams:" + requestparams, false);
                var sendCodeResponse = await RestService.Instance.SendVerificationCode(d);
                if (sendCodeResponse != null)
                {
                    Common.Instance.WriteDriverActionLog(_strModuleName, "ResendOtp_Tapped", "baseUrl/Driver/SendVerificationCode", "sendCodeResponse:" + Newtonsoft.Json.JsonConvert.SerializeObject(sendCodeResponse), false);
                    // A failed status is only logged; no alert is shown to the user.
                    if (sendCodeResponse.Status == true)
                    {
                        // Clears the old code so the incoming one can fill the entry.
                        entryAutoFillOTP.Text = string.Empty;
                        
                        if (sendCodeResponse.KeyMessage?.Count > 0)
                        {
                            Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.SignupActionLog, sendCodeResponse.Message, "", false);
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert,
                                Common.Instance.GetValueFromKeyMessage(sendCodeResponse.KeyMessage), AppResources.Ok);
                        }
                    }
                    string log = "Status:" + sendCodeResponse.Status + ":: " + "Result:" + sendCodeResponse.Result + "Message:" + sendCodeResponse.Message;
                    Common.Instance.WriteDriverActionLog(_strModuleName, "ResendOtp_Tapped", "baseUrl/Driver/SendVerificationCode", log, false);
                }
                // Runs whether the response was null or not, closing the loader opened above.
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// To Resend Otp  on forgetpassword for tap event .
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void ForgetpasswordOtp_Tapped(object sender, EventArgs e)
        {
            // Like the driver-mode resend, the tap is ignored when there is no network.
            if (EssentialHelper.Instance.IsNetworkAvailable())
            {
                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);

                // An empty smscode asks the recovery endpoint to send a new code; the Proceed
                // handler sends the typed code to the same call.
                var driverModel = new
                {
                    emailid = _userName,
                    smscode = string.Empty,
                    encrpasskey = string.Empty
                };
                string requestparams = "emailid" + _userName;
                Common.Instance.WriteDriverActionLog(_strModuleName, "ForgetpasswordOtp_Tapped", "baseUrl/Driver/ForgotPassword", "requestparams:" + requestparams, false);
                var response = await RestService.Instance.CheckDriverEmailAsync(driverModel);

                if (response != null)
                {
                    Common.Instance.WriteDriverActionLog(_strModuleName, "ForgetpasswordOtp_Tapped", "baseUrl/Driver/ForgotPassword", "response:" + Newtonsoft.Json.JsonConvert.SerializeObject(response), false);
                    if (response.Status)
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.VerifyPhoneNumberVerificationCodeSent, AppResources.Ok);
                        UserDialogs.Instance.HideLoading();
                    }
                    else if (response.Errors?.Count > 0 && !string.IsNullOrEmpty(response.Errors[0].Message))
                    {
                        UserDialogs.Instance.HideLoading();
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, response.Errors[0].Message, AppResources.Ok);
                    }


                    string log = "Status:" + response.Status + ":: " + "Result:" + response.Result + "Message:" + response.Message;
                    Common.Instance.WriteDriverActionLog(_strModuleName, "ForgetpasswordOtp_Tapped", "baseUrl/Driver/ForgotPassword", log, false);
                }
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// To Find Focused Event .
        /// Setting Otp on tab bar entry control focus event for android
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void EntryAutoFillOTP_Focused(object sender, FocusEventArgs e)
        {
            // Exceptions are mailed, but this catch does not hide the loading dialog.
            try
            {
                // On Android, focusing the entry reloads it from App.OTP. This replaces any typed
                // text, even when App.OTP is empty, and fires TextChanged.
                if (Device.RuntimePlatform == "Android")
                {
                    UserDialogs.Instance.ShowLoading(AppResources.MsgLoading);
                    entryAutoFillOTP.Text = App.OTP;
                    // Same four-character rule as TextChanged, so a complete stored code shows
                    // Proceed at once.
                    if (!string.IsNullOrEmpty(entryAutoFillOTP.Text) && entryAutoFillOTP.Text.Length == maxOTPLength)
                    {
                        btnProceed.IsVisible = true;
                        gridOTP.IsVisible = false;
                    }
                    // Keeps the loading dialog on screen for half a second after the prefill.
                    await Task.Delay(500);
                    UserDialogs.Instance.HideLoading();
                }
            }
            catch(Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Show/Hide Proceed butoon based on otp length
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void EntryAutoFillOTP_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Fired by typing and by every programmatic assignment, such as the "AndroidOTP"
            // message, the Android prefill, and the resets after failure.
            var enteredText = entryAutoFillOTP.Text;
            // It only ever switches toward Proceed; dropping back below four characters does not
            // hide the button, and the digit grid returns only in the failure branches of the
            // Proceed handlers.
            if (!string.IsNullOrEmpty(entryAutoFillOTP.Text) && enteredText.Length == maxOTPLength)
            {
                btnProceed.IsVisible = true;
                gridOTP.IsVisible = false;
            }
        }
        #endregion

        #region Other Events
        /// <summary>
        /// To update profile while updated email from profile page
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public async Task<bool> UpdateProfile(EditProfilePageViewModel data) {
            try
            {
                if (EssentialHelper.Instance.IsNetworkAvailable())
                {
                    string imgPath = "" ;
                    // Photos are matched by the name "<driverid>_DriverProfile". Example:
                    // driver 57 gives "57_DriverProfile". With no current driver, the name
                    // "0_DriverProfile" is used.
                    string OldImgPath = (App.CurrentDriver == null ? "0" : App.CurrentDriver.Driverid.ToString()) + "_DriverProfile";
                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                    List<Models.Photo> photos = App.Database.Photo.GetDataAsync().Result;
                    Models.Photo selectedPhoto = null;
                    // Scans every stored photo; if several carry the name, the last one in the
                    // list wins.
                    foreach (Models.Photo item in photos){
                        if (item.System_Name == OldImgPath){
                            selectedPhoto = item;
                        }
                    }
                    if (selectedPhoto != null){
                        // Reads the photo's file bytes through the platform IImageResize service.
                        ByteData = DependencyService.Get<IImageResize>().GetBytes(selectedPhoto.ImagePath).Result;
                    }else{
                        ByteData = new byte[0];
                    }
                    

                    // Id and token fall back to "0" when no driver is loaded; only the token
                    // reaches the request, the id is used in the log.
                    string driverid = (App.CurrentDriver == null ? "0" : App.CurrentDriver.Driverid.ToString());
                    string drivertoken = (App.CurrentDriver == null ? "0" : App.CurrentDriver.DriverToken);
                    if (!string.IsNullOrEmpty(data.Mobileno))
                    {
                        // Strips dashes, brackets and then spaces from the number, for example
                        // "(555) 123-4567" becomes "5551234567", and the cleaned value is written
                        // back to the view model.
                        data.Mobileno = new string(data.Mobileno.Where(i => !new[] { '-', '(', ')' }.Contains(i)).ToArray());
                        data.Mobileno = data.Mobileno.Replace(" ", "");
                    }
                    else
                    {
                        data.Mobileno = "";
                    }
                    imgPath = selectedPhoto == null ? "" : selectedPhoto.System_Name;
                    Dictionary<string, object> d = new Dictionary<string, object>();
                    // Reads App.CurrentDriver directly, unlike the fallbacks above, so a driver
                    // must be loaded by this point.
                    d.Add("driverId", App.CurrentDriver.Driverid);
                    d.Add("licenseplateno", data.Licenseplateno);
                    d.Add("vehicletype", data.Type);
                    d.Add("model", data.Model);
                    d.Add("make", data.Make);
                    d.Add("color", data.Color);
                    d.Add("mobileno", data.Mobileno);
                    d.Add("email", data.Email);
                    d.Add("androidhashkey", androidHashKey);
                    // Marks the upload as a profile photo only when more than one byte was read,
                    // so an empty array sends no "type" entry.
                    if (ByteData.Length > 1)
                    {
                        d.Add("type", "profile");
                    }
                    // Log-only concatenation of the upload details.
                    string requestparams = ByteData + imgPath + "profile" + driverid + data.Mobileno;
                    Common.Instance.WriteDriverActionLog(_strModuleName, "UpdateInfo", "baseUrl/Driver/EditProfile", "requestparams:" + requestparams, false);
                    // Sends the photo bytes, the photo's system name, the form fields and the
                    // driver token in one request.
                    ResponseViewModel<string> response = await RestService.Instance.EditDriverProfile(ByteData, imgPath, d, drivertoken);
                    if (response != null)
                    {
                        Common.Instance.WriteDriverActionLog(_strModuleName, "UpdateInfo", "baseUrl/Driver/EditProfile", "response:" + Newtonsoft.Json.JsonConvert.SerializeObject(response), false);
                        if (response.Status)
                        {
                            // On success the accepted values are copied to the in-memory driver,
                            // with the mobile stored in both MobileNo and MobileNumber, and the
                            // driver is written to the local database with InsertAsync.
                            App.CurrentDriver.VehicleLicensePlateNo = data.Licenseplateno;
                            App.CurrentDriver.VehicleMake = data.Make;
                            App.CurrentDriver.VehicleType = data.Type;
                            App.CurrentDriver.VehicleColor = data.Color;
                            App.CurrentDriver.VehicleModel = data.Model;
                            App.CurrentDriver.MobileNo = data.Mobileno;
                            App.CurrentDriver.MobileNumber = data.Mobileno;
                            App.CurrentDriver.Email = data.Email;
                            await App.Database.Driver.InsertAsync(App.CurrentDriver);
                            UserDialogs.Instance.HideLoading();
                            return await Task.FromResult(true);
                        }
                        else {
                            // An unauthorized status shows no alert; it only flags the driver with
                            // IsAppFlowChanged and falls through to return false.
                            if (response.StatusCode == AppConfig.Statuscode_UnauthorizedUser)
                            {
                                UserDialogs.Instance.HideLoading();
                                App.CurrentDriver.IsAppFlowChanged = true;
                            }
                            else
                            {
                                UserDialogs.Instance.HideLoading();
                                var errorMessage = string.Empty;
                                // The text is chosen in this order: the Errors lookup runs first,
                                // then the KeyMessage lookup replaces it when key messages exist,
                                // and response.Message replaces it otherwise.
                                if (response.Errors != null && response.Errors.Count > 0)
                                {
                                    errorMessage = Common.Instance.GetValueFromKeyError(response.Errors);
                                }
                                if (response.KeyMessage != null && response.KeyMessage.Count > 0)
                                {
                                    if (!string.IsNullOrEmpty(response.KeyMessage[0].Parameter))
                                    {
                                        // When the first key message carries a parameter, the
                                        // looked-up text is used as a format string and that
                                        // parameter fills its placeholder.
                                        errorMessage = string.Format(Common.Instance.GetValueFromKeyMessage(response.KeyMessage), response.KeyMessage[0].Parameter);
                                    }
                                    else
                                    {
                                        errorMessage = Common.Instance.GetValueFromKeyMessage(response.KeyMessage);
                                    }
                                }
                                else
                                {
                                    errorMessage = response.Message;
                                }
                                if (!string.IsNullOrEmpty(errorMessage))
                                {
                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, errorMessage, AppResources.Ok);
                                }
                                else
                                {
                                    // Used when no message text could be found.
                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.ServerUnreachableMessage, AppResources.Ok);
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
                    // Without a network connection only this alert is shown and the method returns
                    // false without opening the loader.
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return false;
        }
        #endregion

        #region Helper methods

        /// <summary>
        /// Subscribe Message for android device receive otp on auto fill
        /// </summary>
        private void SubscribeMessages()
        {
            // Both subscriptions register this page as the subscriber. The first keeps the hash
            // key sent back by the platform side after a "GenrateAndroidHashKey" request.
            MessagingCenter.Subscribe<IntentMessage>(this, "AndroidHashKey", (message) =>
            {
                androidHashKey = (string)message.Result;
            });

            MessagingCenter.Subscribe<IntentMessage>(this, "AndroidOTP", (message) =>
            {
                // A code read from SMS is written straight into the entry, and TextChanged then
                // shows Proceed if it has four characters.
                entryAutoFillOTP.Text = (string)message.Result;
            });
        }

        /// <summary>
        /// To Validate Entry Number Entry On this controll
        /// </summary>
        /// <param name="entrycode"></param>
        public void textcode(Entry entrycode)
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "textcode", "entrycode : " + entrycode.Text, "", false);
            var text = entrycode.Text;
            // Removes separators, symbols, spaces and the letter 'N' and keeps everything else, so
            // "1-" becomes "1".
            text = new string(text.Where(i => !new[] { '-', '(', ')', '.', ' ', '/', 'N', '*', ';', '#', '+' }.Contains(i)).ToArray());
            // Only one trailing character is dropped per call, so "12" becomes "1", while "123"
            // becomes "12".
            if (text.Length > maxLength)
            {
                text = text.Remove(text.Length - 1);
            }
            entrycode.Text = text;
        }
        #endregion
    }
}
