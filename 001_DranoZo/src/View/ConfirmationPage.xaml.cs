/*
 * Code-behind for a confirmation page that holds a signature pad. The constructor logs its start,
 * builds the XAML controls, binds a new view model and fills the title, buttons and pad captions
 * with localized text before reporting the screen to the event tracker. Each button handler logs
 * the driver action first. The save, clear and close handlers then do their work inside a
 * try/catch that passes any exception to the shared exception-mail helper.
 */
using System;
using DranoZo.Resx;
using DranoZo.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmationPage : ContentPage
    {
        /// <summary>
        /// Created once in the constructor and used as the page's binding context.
        /// </summary>
        private ConfirmationPageViewModel _viewModel;

        /// <summary>
        /// Passed as the module argument to every log, exception-mail and screen-tracking call on
        /// this page.
        /// </summary>
        private readonly string _strModuleName = "ConfirmationPage";
        public ConfirmationPage()
        {
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "ConfirmationPage", "ConfirmationPage Contructor loading", "");
            // Must run before the named controls below are used, because they are created here.
            InitializeComponent();
            _viewModel = new ConfirmationPageViewModel();

            BindingContext = _viewModel;
            // Label texts come from AppResources, so they follow the current UI culture.
            textTitle.Text = AppResources.Confirmation;
            buttonSave.Text = AppResources.ConfirmationSave;
            buttonClear.Text = AppResources.ConfirmationClear;
            buttonClickPhoto.Text = AppResources.ConfirmationClickPhoto;
            signaturepadView.CaptionText = AppResources.SignAboveTheLine;
            signaturepadView.ClearText = AppResources.Clear;
            App.EventTrackereventTracker.SendScreenName(Title, _strModuleName);
        }
        
        /// <summary>
        /// This is async void because it is an event handler, so the catch below is the only place
        /// that sees a failure from the awaited call.
        /// </summary>
        private async void SaveSignature_Clicked(object sender, EventArgs e)
        {
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "SaveSignature_Clicked", "Save Signature Clicked", "");
            try
            {
                await signaturepadView.GetImageStreamAsync(SignaturePad.Forms.SignatureImageFormat.Jpeg);
            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        private void ClearSignature_Clicked(object sender, EventArgs e)
        {
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "ClearSignature_Clicked", "Clear Signature Clicked", "");
            try
            {
                signaturepadView.Clear();
            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        private async void CloseButton_Clicked(object sender, EventArgs e)
        {
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "CloseButton_Clicked", "Close Button Clicked", "");
            try
            {
                // Pushes a fresh HomePage onto the navigation stack, which leaves this page
                // beneath it.
                await Navigation.PushAsync(new HomePage());
            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Records the tap in the driver action log.
        /// </summary>
        private void PhotoClick_Clicked(object sender, EventArgs e)
        {
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "PhotoClick_Clicked", "Photo Clicked", "");
        }
    }
}
