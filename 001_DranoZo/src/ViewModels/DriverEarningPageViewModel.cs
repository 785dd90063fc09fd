/*
 * Shows a driver's earnings breakdown in a popup and closes that popup when the driver continues.
 * The constructor copies the four amount strings from DriverFees as given. ContinueCommand pops
 * the top popup from the Rg.Plugins.Popup stack.
 */
using DranoZo.Models;
using DranoZo.Validation;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace DranoZo.ViewModels
{
    public class DriverEarningPageViewModel : ValidatableBase
    {
        const string _strModuleName = "DriverEarningPageViewModel";

        public ICommand ContinueCommand
        {
            // A new Command is created on each read of this property.
            get
            { return new Command(async () => await ContinueCommandExecute()); }
        }

        private string earnedAmount;
        public string EarnedAmount { get { return earnedAmount; } set { SetProperty(ref earnedAmount, value); } }

        private string deliveryEarningsAmount;
        public string DeliveryEarningsAmount { get { return deliveryEarningsAmount; } set { SetProperty(ref deliveryEarningsAmount, value); } }

        private string customerTipAmount;
        public string CustomerTipAmount { get { return customerTipAmount; } set { SetProperty(ref customerTipAmount, value); } }

        private string extrasAmount;
        public string ExtrasAmount { get { return extrasAmount; } set { SetProperty(ref extrasAmount, value); } }

        public DriverEarningPageViewModel(DriverFees driverFees)
        {
            try
            {
                // With null fees, all four amounts stay null.
                if (driverFees != null)
                {
                    EarnedAmount = driverFees.TotalAmount;
                    DeliveryEarningsAmount = driverFees.MobileDeliveryEarning;
                    CustomerTipAmount = driverFees.MobileTips;
                    ExtrasAmount = driverFees.MobileExtras;
                }
            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }


        async Task ContinueCommandExecute()
        {
            try
            {
                // Pops only when at least one popup is open, so running the command with an empty
                // stack does nothing. Passing false turns off the closing animation.
                if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack != null && Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(false);
            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
    }
}
