/*
 * Shows a driver's delivery earnings as a popup: the constructor fills its labels with localized
 * text, binds a view model built from the given fees, and reports the screen to the event tracker,
 * while tapping the info image opens a note popup.
 */
using System;
using DranoZo.Controls;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AppResources = DranoZo.Resx.AppResources;

namespace DranoZo.ViewPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryEarningsPage : Rg.Plugins.Popup.Pages.PopupPage
    {
        const string _strModuleName = "EarningsPage";
        DriverEarningPageViewModel _vm;

        public DeliveryEarningsPage(DriverFees driverFees)
        {
            try
            {
                // Must run before the label assignments, because it creates the named controls
                // they set.
                InitializeComponent();

                lblYouEarned.Text = AppResources.YouEarned;
                lblDeliveryEarnings.Text = AppResources.EarningsDeliveryEarnings;
                lblCustomerTip.Text = AppResources.CustomerTip;
                lblExtras.Text = AppResources.EarningsExtras;
                btnContinue.Text = AppResources.LabelContinue;
                lblHowDoCalculate.Text = AppResources.EarningsHowToCalculateLabel;

                _vm = new DriverEarningPageViewModel(driverFees);
                this.BindingContext = _vm;
                
                // The screen name is the localized "you earned" text, so the name sent depends on
                // the app language.
                App.EventTrackereventTracker.SendScreenName(lblYouEarned.Text, _strModuleName);

            }
            catch (Exception ex)
            {
                // Failures are mailed rather than rethrown, so the constructor returns with
                // whatever was set before the error.
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex, "");
            }
        }

        #region events

        private async void imgInfo_Tapped(object sender, EventArgs e)
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new EarningNotePopup(), true);
        }
        #endregion
    }
}
