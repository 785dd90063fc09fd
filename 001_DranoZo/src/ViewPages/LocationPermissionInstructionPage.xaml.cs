/*
 * Shows a popup that explains how to grant location permission. It offers a settings button that
 * sends a MessagingCenter request, an OK button that closes the popup, and a tappable "don't show
 * again" checkbox. The constructor fills in the localized texts, sets the layout's side padding
 * from the width passed in, and reports the screen name. Tapping the checkbox flips its image and
 * the current driver's permission-alert flag together, then saves the driver.
 */
using System;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

using DranoZo.Resx;
using DranoZo.ServiceMessages;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.ViewPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationPermissionInstructionPage : PopupPage
    {
        private const string _strModuleName = "LocationPermissionInstructionPage";

        private int _pageWidth;
        private int _pageHeight;
      
        #region Constructor
        public LocationPermissionInstructionPage(int pageWidth, int pageHeight)
        {
            InitializeComponent();

            _pageWidth = pageWidth;
            _pageHeight = pageHeight;

            lblTitle.Text = AppResources.lblPermissionInstructions;
            lblInfo.Text = AppResources.LocationMessageAndroid_10;
            btnSetting.Text = AppResources.lblAppSetting;
            btnOk.Text = AppResources.Ok;
            imgDontShowAgain.Source = "unchecked.png";
            lblDontShowAgain.Text = AppResources.InstructionSlidePageDontShowAgain;

            LoadUI();
            App.EventTrackereventTracker.SendScreenName(lblTitle.Text, _strModuleName);
        }
        #endregion

        #region User Defined Methods
        private void LoadUI()
        {
            try
            {
                double width = _pageWidth * 0.88;

                btnOk.WidthRequest = _pageWidth;
                btnSetting.WidthRequest = _pageWidth;

                // Each side gets half of the remaining 12%. With a page width of 400, the content
                // width is 352 and each side's padding is 24.
                double w = (_pageWidth - width) / 2;

                this.ParentLayout.Padding = new Thickness(w, 0, w, 0);
            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region Event Handlers
        private void btnSetting_Clicked(object sender, EventArgs e)
        {
            // The "OpenPermissionSetting" key must match the subscriber's key exactly, or nothing
            // receives the message.
            MessagingCenter.Send<IntentMessage>(new IntentMessage(), "OpenPermissionSetting");
        }

        private async void btnOk_Clicked(object sender, EventArgs e)
        {
            await PopupNavigation.Instance.PopAsync(true);
        }

        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // If the sender is not an Image, this falls back to the checkbox image field.
            Image img = sender as Image ?? imgDontShowAgain;
            if (img != null)
            {
                // The checked state is read only from the image source's string form, so the two
                // file names also serve as the state.
                if (Convert.ToString(img.Source).Contains("unchecked.png"))
                {
                    img.Source = "groupCheck.png";
                    App.CurrentDriver.IsShowPermissionAlert = false;
                }
                else
                {
                    img.Source = "unchecked.png";
                    App.CurrentDriver.IsShowPermissionAlert = true;
                }

                // The insert is started without being awaited, so the handler returns before the
                // save finishes.
                App.Database.Driver.InsertAsync(App.CurrentDriver);
            }
        }
        #endregion
    }
}
