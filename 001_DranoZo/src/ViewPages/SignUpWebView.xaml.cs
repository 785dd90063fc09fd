/*
 * Hosts a sign-up web page in a popup, loading the given URL or a fixed fallback when it is null
 * or empty. Navigating starts the activity indicator and Navigated stops it, so it runs for each
 * page load. The back button is swallowed, so the popup closes only through the close-image tap
 * handler. Errors in setup and closing are reported by mail.
 */
using Acr.UserDialogs;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using DranoZo.Helper;
using DranoZo.Resx;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.ViewPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SignUpWebView : PopupPage
    {
        #region Global Variable
        readonly string _strModuleName = "SignUpWebView";
        #endregion

        #region Constructor
        public SignUpWebView(string url)
        {
            try
            {
                InitializeComponent();
                // Handlers are attached before Source is set so they are in place when the first
                // load starts.
                WebSignUp.Navigating += WebSignUp_Navigating;
                WebSignUp.Navigated += WebSignUp_Navigated;
                // A non-empty but malformed url makes the Uri constructor throw, and the catch
                // below reports it, leaving the web view without a source.
                if (!string.IsNullOrEmpty(url))
                {
                    WebSignUp.Source = new Uri(url);
                }
                else
                {
                    WebSignUp.Source = new Uri("https://driver-portal.example/drivers");
                }
                App.EventTrackereventTracker.SendScreenName("Sign Up", _strModuleName);
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        #endregion

        #region Private Methods

        private void WebSignUp_Navigated(object sender, WebNavigatedEventArgs e)
        {
            activityIndicator.IsRunning = false;
        }

        private void WebSignUp_Navigating(object sender, WebNavigatingEventArgs e)
        {
            activityIndicator.IsRunning = true;
        }

        #endregion

        #region PopUp Callback Methods

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the popup stays open.
            return true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Being async void, this handler catches its own exceptions because no caller awaits it.
        /// </summary>
        private async void ImgClose_Tapped(object sender, EventArgs e)
        {
            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.MsgLoading);
                await Task.Delay(500);
                await PopupNavigation.Instance.PopAsync();
                // If PopAsync throws, this line is skipped and the catch hides the loading dialog
                // and mails the error.
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                // Hides the loading dialog so a failed close does not leave it on screen.
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        #endregion
    }
}
