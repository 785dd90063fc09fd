/*
 * Code-behind for a Xamarin.Forms change-password page. The constructor logs the load, builds a
 * ChangePasswordViewModel as the binding context, fills the labels and title from resources, and
 * reports the screen name. The submit handler shows the message and error labels, then awaits the
 * view model's Submit. Two toggle handlers switch masking on the old and new password entries, and
 * keep the current state in Helper.AppConfig flags rather than in the page.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ChangePasswordViewPage : ContentPage
	{
        /// <summary>
        /// Created in the constructor and used as the BindingContext; btnSubmit_Clicked reads it
        /// back through a local of the same name.
        /// </summary>
        private ViewModels.ChangePasswordViewModel _viewModel;
        readonly string _strModuleName = "ChangePasswordViewPage";
        public ChangePasswordViewPage ()
		{
            // Logged before InitializeComponent, so no XAML control exists yet at this point.
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "ChangePasswordViewPage Page Load", "ChangePasswordViewPage Page loading", "", false);
            InitializeComponent();
            _viewModel = new ViewModels.ChangePasswordViewModel();
            this.BindingContext = _viewModel;
            // Label and button text is set here from resources, replacing whatever the XAML gave
            // them.
            textPassword.Text = Resx.AppResources.ChangePasswordOldPassword;         
            this.Title = Resx.AppResources.ChangePasswordChangePassword;
            btnSubmit.Text = Resx.AppResources.Submit;
            textNewPasswordMgs.Text = Resx.AppResources.ResetPasswordErrorMsg;
            textNewPassword.Text = Resx.AppResources.ChangePasswordNewPassword;
            textConfirmNewPassword.Text = Resx.AppResources.ChangePasswordConfirmNewPassword;
            this.textNewPasswordMgs.IsVisible = true;
            this.textNewPasswordError.IsVisible = true;

            App.eventTracker.SendScreenName(this.Title, _strModuleName);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
        private async  void btnSubmit_Clicked(object sender, System.EventArgs e)
        {
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "Button Submit Clicked", "btnSubmit_Clicked", "", false);
            // If BindingContext has been replaced with another type, the cast yields null and the
            // click does nothing.
            var _viewModel = this.BindingContext as ViewModels.ChangePasswordViewModel;
            if (_viewModel != null)
            {
                // The labels are shown before awaiting Submit, which receives the same view model
                // as its argument.
                this.textNewPasswordMgs.IsVisible = true;
                this.textNewPasswordError.IsVisible = true;
                this.textPasswordError.IsVisible = true;
                    await _viewModel.Submit(_viewModel);
            }
          
        }

        private void PasswordButton_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "Password Button Clicked", "PasswordButton_Clicked", "", false);
                // The flag is static app state, so it persists across page instances; false means
                // the entry is unmasked, and a click masks it and shows visibility.png.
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
            catch (System.Exception ex)
            {
                // The exception is reported and swallowed, so the tap leaves the entry as it was.
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        private void NewPasswordButton_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "NewPassword Button Clicked", "NewPasswordButton_Clicked", "", false);
                // Separate flag, so this toggles independently of the old password entry.
                if (!Helper.AppConfig.IsNewPassword)
                {
                    imgnewinvisible.Source = "visibility.png";
                    entryNewPassword.IsPassword = true;
                    Helper.AppConfig.IsNewPassword = true;
                }
                else
                {
                    imgnewinvisible.Source = "invisible.png";
                    entryNewPassword.IsPassword = false;
                    Helper.AppConfig.IsNewPassword = false;
                }
            }
            catch (System.Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
    }
}
