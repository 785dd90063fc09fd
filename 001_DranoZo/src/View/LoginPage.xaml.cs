/*
 * Login screen code-behind that binds a LoginPageViewModel, shows the app version and build, and
 * posts a "CheckSMSPermission" MessagingCenter message when constructed. Each time the page
 * appears, it shows a loading dialog. With a network, it loads config settings if they are not yet
 * set, then fetches the state, time zone, region and return-reason lookups in turn before hiding
 * the dialog. Without a network, it hides the dialog and shows an alert. Tap handlers open the
 * sign-up web popup and the forgot-password page, and every handler reports caught exceptions
 * through SendExceptionMail instead of rethrowing.
 */
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using DranoZo.Helper;
using DranoZo.Resx;
using DranoZo.ViewModels;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        #region Constructor
        private LoginPageViewModel _viewModel;
        private bool _isConstructorCalled;
        /// <summary>
        /// Tag passed as the source name to every action log and exception mail from this page.
        /// </summary>
        private readonly string _strModuleName = "LoginPage";
        /// <summary>
        /// When true, the next OnAppearing rebuilds AppVersionName from App.ReleaseInfo and clears
        /// the flag.
        /// </summary>
        private bool _versionUpdated;

        public LoginPage()
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "LoginPage", "Login Page loading");
                InitializeComponent();
                _isConstructorCalled = true;
                _viewModel = new LoginPageViewModel();
                // Remember-me is switched on by default each time the page is built.
                _viewModel.RememberMe = true;
                BindingContext = _viewModel;
                _viewModel.AppVersionName = $"{App.ReleaseInfo.Version}, Build {App.ReleaseInfo.BuildNumber}";
                MessagingCenter.Send(new ServiceMessages.IntentMessage(), "CheckSMSPermission");

                // Any loss of focus on the username entry, including tapping elsewhere, moves
                // focus to the password entry.
                entryUsername.Unfocused += (object sender, FocusEventArgs e) => {entryPassword.Focus(); };
                _versionUpdated = false;
                App.EventTrackereventTracker.SendScreenName("Login", _strModuleName);
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Loads the configuration settings and lookup data
        /// when the network is available
        /// </summary>
        protected async override void OnAppearing()
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "OnAppearing", "OnAppearing event called");
                base.OnAppearing();

                // Shown before the network check, so each branch below and the catch must hide it.
                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);

                if (_versionUpdated)
                {
                    _viewModel.AppVersionName = $"{App.ReleaseInfo.Version}, Build {App.ReleaseInfo.BuildNumber}";
                    _versionUpdated = false;
                }

                if (EssentialHelper.Instance.IsNetworkAvailable())
                {
                    // Config settings are fetched only while none are loaded, so repeat
                    // appearances skip this call.
                    if (App.AppConfigSetting == null)
                    {
                        await Common.Instance.UpdateConfigSettingsAsync();
                    }   // end if App.Config.Setting = null

                    // The four lookups are awaited one after another; an exception in any of them
                    // skips the rest and lands in the catch, which hides the loading dialog.
                    await Common.Instance.GetStateListAsync(false);
                    await Common.Instance.GetTimeZoneAsync(true);
                    await Common.Instance.GetRegionAsync(true);
                    await Common.Instance.GetReturnReasonsAsync(true);

                    UserDialogs.Instance.HideLoading();
                }
                else
                {
                    UserDialogs.Instance.HideLoading();

                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.MsgCheckInternet, AppResources.Ok);
                }
                if (_isConstructorCalled)
                {
                    _isConstructorCalled = false;
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Closes the process's main window on the UI thread and returns true, so the default back
        /// navigation never runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            try
            {
                Device.BeginInvokeOnMainThread(() => {
                    Process currentProc = Process.GetCurrentProcess();
                    currentProc.CloseMainWindow();
                });
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);

            }

            return true;
        }
        #endregion

        #region Private Events
        /// <summary>
        /// Xamarin.Forms.TapGestureRecognizer.Tapped Event.
        /// This method is used to Register to dranozo - driver page
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private async void TxtSignUp_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (EssentialHelper.Instance.IsNetworkAvailable())
                {
                    UserDialogs.Instance.ShowLoading(AppResources.MsgLoading);

                    // Waits 500 ms after showing the loading dialog before the config work starts.
                    await Task.Delay(500);
                    if (App.AppConfigSetting == null)
                    {
                        await Common.Instance.UpdateConfigSettingsAsync();
                    }   // end if App.Config.Setting = null
                    // The popup push is queued on the main thread and not awaited, so HideLoading
                    // below can run before the popup is shown. Exceptions inside this lambda never
                    // reach the outer catch, so it has its own try/catch.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            // Reads MobileSignUpUrl from AppConfigSetting; if the update above
                            // left it null, this throws and the inner catch reports it.
                            await PopupNavigation.Instance.PushAsync(new ViewPages.SignUpWebView(App.AppConfigSetting.MobileSignUpUrl), true);
                        }
                        catch (Exception innerEx)
                        {
                            Common.Instance.SendExceptionMail(_strModuleName, innerEx);
                        }
                    });
                    UserDialogs.Instance.HideLoading();
                }
                else
                {
                    // No loading dialog was shown on this branch, so there is nothing to hide
                    // before the alert.
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.MsgCheckInternet, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Xamarin.Forms.TapGestureRecognizer.Tapped Event.
        /// This method is used to Forgot password
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private async void TxtFogetPassword_Tapped(object sender, EventArgs e)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "TxtFogetPassword_Tapped", "Forget password button Tapped");

                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);

                // Pushes onto the navigation stack of Application.Current.MainPage rather than
                // this page's own Navigation property.
                await Application.Current.MainPage.Navigation.PushAsync(new ForgotPasswordPage(), true);
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        #endregion
    }
}
