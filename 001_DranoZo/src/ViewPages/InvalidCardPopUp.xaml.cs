/*
 * Shows a popup that tells the user a card is invalid, showing the caller's error message and a
 * dismiss button that closes it. The constructor sizes the dialog by padding the root layout from
 * the page dimensions passed in, fills the texts from localized resources and reports the screen
 * to the event tracker. Exceptions in either path are mailed rather than rethrown.
 */
using System;
using Rg.Plugins.Popup.Services;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.ViewPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InvalidCardPopUp : Rg.Plugins.Popup.Pages.PopupPage
    {
        private int _pageWidth;
        private int _pageHeight;
        private readonly string _strModuleName = "InvalidCardPopUp";

        public InvalidCardPopUp(int pageWidth, int pageHeight, string errorMsg)
        {
            try
            {
                InitializeComponent();
                _pageWidth = pageWidth;
                _pageHeight = pageHeight;
                // Example: width 400 gives a 352-wide dialog and 24 padding on each side.
                double dialogWidth = _pageWidth * 0.88;
                double w = (_pageWidth - dialogWidth) / 2;

                double dialogHeight = _pageHeight * 0.4;
                // Top and bottom padding are each 20% of page height, so 800 gives 160 apiece.
                double h = (dialogHeight / 2);

                ParentLayout.Padding = new Thickness(w, h, w, h);

                lblTitle.Text = DranoZo.Resx.AppResources.InvalidCard;
                lblInfo.Text = errorMsg;
                btnDissmiss.Text = DranoZo.Resx.AppResources.ConfirmPayoutDissmiss;
                App.EventTrackereventTracker.SendScreenName(lblTitle.Text, _strModuleName);

            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        async void BtnDissmiss_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                // Pops the topmost popup on the shared stack, with animation.
                await PopupNavigation.Instance.PopAsync(true);
            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
    }
}
