/*
 * Shows a popup that asks for a parking slot. It sizes its buttons and padding from the height and
 * width passed in, and fills its labels with localized text. Each button closes the top popup if
 * one is open, then sends an IntentMessage under "GetParkingSlotInfo". Confirm sends the entry's
 * text and cancel sends an empty string.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParkingSlotPopupPage : PopupPage
    {
        #region Private Variables
        private const string _strModuleName = "ParkingSlotPopupPage";
        private Int32 _pageWidth;
        private Int32 _pageHeight;
        #endregion

        public ParkingSlotPopupPage(int H, int W)
        {
            try
            {
                InitializeComponent();

                // Both values are stored before LoadUI runs because LoadUI reads these fields.
                _pageHeight = H;
                _pageWidth = W;

                // This must follow InitializeComponent because LoadUI uses the named controls.
                LoadUI();

                lblTitle.Text = DranoZo.Resx.AppResources.ParkingSlotTitle;
                btnConfirm.Text = DranoZo.Resx.AppResources.LabelConfirm;
                btnCancel.Text = DranoZo.Resx.AppResources.LabelCancel;
                
                App.EventTrackereventTracker.SendScreenName(lblTitle.Text, _strModuleName);
            }
            catch (Exception ex)
            {
                // The error is mailed and then dropped, so the page can still open with some
                // labels unset.
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private void LoadUI()
        {
            try
            {
                // This is integer division, so a width of 400 gives 133 for each button.
                btnConfirm.WidthRequest = (_pageWidth) / 3;
                btnCancel.WidthRequest = (_pageWidth) / 3;

                double widthParentStack = _pageWidth * 0.9;
                double left = (_pageWidth - widthParentStack) / 2;
                // Top padding uses the stack's width, not its height. For W=400 and H=800, the
                // stack is 360 wide, left is 20 and top is (800-360)/2=220.
                double top = (_pageHeight - widthParentStack) / 2;
                ParentStackLayout.Padding = new Thickness(left, top, left, top);
            }
            catch (Exception)
            {

            }
        }

        private async void BtnConfirm_Clicked(object sender, EventArgs e)
        {
            ServiceMessages.IntentMessage message = new ServiceMessages.IntentMessage();
            message.Result = entryParkingSlot.Text;

            // PopAsync is only called when the popup stack is non-empty.
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack != null && Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
            }

            // The message is sent after the popup is closed, so subscribers handle it once the
            // popup is gone.
            MessagingCenter.Send<ServiceMessages.IntentMessage>(message, "GetParkingSlotInfo");
        }

        private async void BtnCancel_Clicked(object sender, EventArgs e)
        {
            ServiceMessages.IntentMessage message = new ServiceMessages.IntentMessage();
            message.Result = string.Empty;

            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack != null && Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
            }

            MessagingCenter.Send<ServiceMessages.IntentMessage>(message, "GetParkingSlotInfo");
        }
    }
}
