/*
 * Code-behind for the forgot-password screen: the constructor binds a new ForgotPasswordViewModel
 * and fills label and button texts from localized resources, OnAppearing sets the title and
 * reports it as the screen name, and the submit click passes the bound view model to its own
 * Submit. Each handler writes a driver action log entry first.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ForgotPasswordPage : ContentPage
    {
        private ViewModels.ForgotPasswordViewModel _viewModel;
        /// <summary>
        /// Passed as the module argument to every log call and to the screen-name tracker.
        /// </summary>
        private readonly string _strModuleName = "ForgotPasswordPage";

        public ForgotPasswordPage()
        {
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "ForgotPasswordPage", $" ForgotPasswordPage Contructor loading", "", false);
            InitializeComponent();
            _viewModel = new ViewModels.ForgotPasswordViewModel();
            this.BindingContext = _viewModel;
            textForgotPassword.Text = Resx.AppResources.ForgetPasswordInstruction;
            textEmail.Text = Resx.AppResources.LoginUserName; //used as user name (email) only
            btnSubmit.Text = Resx.AppResources.Submit;

        }

        protected override void OnAppearing()
        {
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "OnAppearing", $"OnAppearing event called", "", false);
            base.OnAppearing();
            this.Title = Resx.AppResources.ForgotPasswordTitle;
            // An empty title leaves the back button on pages pushed from here without text.
            NavigationPage.SetBackButtonTitle(this, string.Empty);
            // Uses the title set just above, so the tracked screen name follows the current
            // language.
            App.EventTrackereventTracker.SendScreenName(this.Title, _strModuleName);
        }

        private async void btnSubmit_Clicked(object sender, EventArgs e)
        {
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "btnSubmit_Clicked", $"Button Submit Clicked event called", "", false);
            // If BindingContext is not a ForgotPasswordViewModel, the click does nothing.
            if (BindingContext is ViewModels.ForgotPasswordViewModel viewMode)
            {
                await viewMode.Submit(viewMode);
            }
        }
    }
}
