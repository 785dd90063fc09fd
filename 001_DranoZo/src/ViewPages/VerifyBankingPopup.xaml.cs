/*
 * Shows a popup asking a driver to verify banking, sized from the page dimensions passed in. Its
 * button closes the popup, sends a navigation message, and pushes a StripeVerificationProofPage
 * carrying the Stripe account id. It then captures a proof image and hands it to that page.
 * Exceptions are reported through Common.Instance.SendExceptionMail and not rethrown.
 */
using System;
using System.Linq;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.ServiceMessages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.ViewPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VerifyBankingPopup : PopupPage
    {
        int _pageWidth;
        int _pageHeight;
        readonly string _strModuleName = "VerifyBankingPopup";
        /// <summary>
        /// Stays empty unless the notification carries a non-empty account id, in which case the
        /// proof page receives an empty string.
        /// </summary>
        string _accountId = "";

        public VerifyBankingPopup(DriverStripeNotification driverStripeNotification, int pageWidth, int pageHeight)
        {
            InitializeComponent();
            _pageHeight = pageHeight;
            _pageWidth = pageWidth;
            if (driverStripeNotification != null && !string.IsNullOrEmpty(driverStripeNotification.StripeAccountId))
            {
                _accountId = driverStripeNotification.StripeAccountId;
            }
            // LoadUI reads _pageWidth and _pageHeight, so both must be assigned before this call.
            LoadUI();
            App.EventTrackereventTracker.SendScreenName("Verify Banking Pop up", _strModuleName);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        void LoadUI()
        {
            try
            {
                btnScanCard.WidthRequest = _pageWidth;

                double popupWidth = _pageWidth * 0.88;
                double popupLeftRightPadding = (_pageWidth - popupWidth) / 2;
                // Vertical padding uses popupWidth, which keeps the content area roughly square: a
                // 400x800 page gives popupWidth 352, side padding 24 and top/bottom padding 224.
                double popupTopBottomPadding = (_pageHeight - popupWidth) / 2;
                ParentLayout.Padding = new Thickness(popupLeftRightPadding, popupTopBottomPadding, popupLeftRightPadding, popupTopBottomPadding);
         
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        async void btnScanCard_Clicked(object sender, EventArgs e)
        {
            try
            {
                // With a null or empty popup stack the click does nothing at all.
                if (PopupNavigation.Instance.PopupStack?.Count > 0)
                {
                    if (PopupNavigation.Instance.PopupStack.Any(p => p.ClassId == "VerifyBankingPopup"))
                    {
                        // Pops the top popup, and only when a popup with this ClassId is on the
                        // stack.
                        await PopupNavigation.Instance.PopAsync(true);
                    }

                    MessagingCenter.Send<IntentMessage>(new IntentMessage(), "MasterDetailPageMessage");
                    // The page is pushed before the capture so the image can be set on the page
                    // already shown.
                    StripeVerificationProofPage page = new StripeVerificationProofPage(null, _accountId);
                    await Application.Current.MainPage.Navigation.PushAsync(page);

                    // Driver 42 gives "42_StripeProof"; with no current driver it is
                    // "0_StripeProof".
                    string filename = (App.CurrentDriver == null ? "0" : Convert.ToString(App.CurrentDriver.Driverid)) + "_StripeProof";
                    // A 400-wide page gives a 280x160 crop.
                    int imageCropWidth = (int)(_pageWidth * 0.7);
                    int imageCropHeight = (int)(_pageWidth * 0.4);
                    ImageSource proofImage = await Common.Instance.CatchProofImageAsync(filename, imageCropWidth, imageCropHeight);
                    if (proofImage != null)
                    {
                        page.SetProofImage(proofImage);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are mailed and swallowed, since an async void handler cannot pass them to
                // a caller.
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
    }
}
