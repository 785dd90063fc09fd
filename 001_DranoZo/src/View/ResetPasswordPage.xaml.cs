/*
 * Page for setting a new password once the email is verified. The constructor fills the labels
 * from resources, hides the navigation back button and keeps the user name. Submit passes the
 * bound view model and that name to ResetSubmit. Hardware back is blocked with an alert. The eye
 * button toggles masking through the shared Helper.AppConfig.IsPassword flag.
 */
using System;
using DranoZo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ResetPasswordPage : ContentPage
    {
        /// <summary>
        /// Also set as BindingContext, and submit reads the view model back from there.
        /// </summary>
        private ResetPasswordViewModel _viewModel;
        readonly string _strModuleName = "ResetPasswordPage";
        /// <summary>
        /// Kept only to be passed to ResetSubmit on submit.
        /// </summary>
        string _userName = "";
        public ResetPasswordPage(string userName)
        {
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "ResetPasswordPage", "ResetPasswordPage Contructor loading", "", false);
            InitializeComponent();
            _viewModel = new ResetPasswordViewModel();
            BindingContext = _viewModel;
            textPassword.Text = Resx.AppResources.SignPassword;
            textConfirmPassword.Text = Resx.AppResources.SignConfirmPassword;
            textPasswordMgs.Text = Resx.AppResources.ResetPasswordErrorMsg;
            btnSubmit.Text = Resx.AppResources.Submit;
            textForgotPassword.Text = Resx.AppResources.ResetPasswordEmailVerified;
            Title = Resx.AppResources.ResetYourPassword;
            // Together with OnBackButtonPressed returning true, the user cannot back out of this
            // page.
            NavigationPage.SetHasBackButton(this, false);
             NavigationPage.SetBackButtonTitle(this, string.Empty);
            _userName = userName;
            App.EventTrackereventTracker.SendScreenName(Title, _strModuleName);  
        }
        /// <summary>
        /// Click event for submitting the new password.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        async void btnSubmit_Clicked(object sender, EventArgs e)
        {
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "btnSubmit_Clicked", "Submit button Clicked", "", false);
            // The cast yields null if BindingContext holds another type, and then the click does
            // nothing.
            var _objResetPasswordViewModel = BindingContext as ResetPasswordViewModel;
            if (_objResetPasswordViewModel != null)
            {
                // Swaps the guidance label for the error label before the submit is awaited.
                textPasswordMgs.IsVisible = false;
                textPasswordError.IsVisible = true;
                await _objResetPasswordViewModel.ResetSubmit(_objResetPasswordViewModel, _userName);
               
            }
        }
		protected override bool OnBackButtonPressed()
		{
			// DisplayAlert is async but this override must return at once, so the alert is posted
			// to the main thread.
			Xamarin.Forms.Device.BeginInvokeOnMainThread(async () =>
		   {
			   await DisplayAlert(Resx.AppResources.TitleAlert, Resx.AppResources.ResetPasswordCompleteProcess, Resx.AppResources.Ok);
		   });
			// True marks the press as handled, so the page is not popped.
			return true;
		}
        /// <summary>
        /// Password show hide bullet.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        void PasswordButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "PasswordButton_Clicked", "Password button Clicked", "", false);
                // Follows the shared flag, not the entry's own IsPassword. When the flag is false,
                // a tap masks the entry and sets it to true, and the next tap reverses this.
                if (!Helper.AppConfig.IsPassword)
                {
                    imginvisible.Source = "visibility.png";
                    entryPassword.IsPassword = true;
                    Helper.AppConfig.IsPassword = true;
                }
                else
                {
                    imginvisible.Source = "invisible.png";
                    entryPassword.IsPassword = false;
                    Helper.AppConfig.IsPassword = false;
                }

            }
            catch (Exception ex)
            {
                // Errors are mailed and not rethrown.
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex, "");
            }
        }
    }
}
