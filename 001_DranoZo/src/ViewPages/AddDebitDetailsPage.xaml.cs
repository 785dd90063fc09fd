/*
 * Builds the debit card entry page: its labels and entry placeholders come from localized
 * resources, a new view model becomes the binding context, and the screen name is reported to the
 * event tracker. When the card number entry gains focus, a masked number is cleared so the user
 * types the full number again.
 */
using System;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.ViewPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddDebitDetailsPage : ContentPage
    {
        private readonly string _strModuleName = "AddDebitDetailsPage";
        AddDebitDetailsPageViewModel vm;
        DebitCardInfo _debitCardInfo = null;
        public AddDebitDetailsPage()
        {
            try
            {
                InitializeComponent();
                Title = Resx.AppResources.AddDebitDetails;

                txtInstantPayTitle.Text = Resx.AppResources.InstantPay;
                txtInstantPayInstruction.Text = Resx.AppResources.InstantPayInstruction;
                entNameOnCard.Placeholder = Resx.AppResources.NameOnCard;
                entCardNumber.Placeholder = Resx.AppResources.CardNumber;
                entCardNumber.Focused += EntCardNumber_Focused;
                entSecurityCode.Placeholder = Resx.AppResources.SecurityCode;
                entMonth.Placeholder = Resx.AppResources.ExpirationMM;
                entYear.Placeholder = Resx.AppResources.ExpirationYY;
                btnSubmit.Text = Resx.AppResources.Submit;
                txtDebitCardCharge.Text = Resx.AppResources.DebitCardChargesNote;

                vm = new AddDebitDetailsPageViewModel();
                BindingContext = vm;
                // The localized Title set above is the screen name reported here.
                App.EventTrackereventTracker.SendScreenName(Title, _strModuleName);
            }
            catch (Exception ex)
            {

                // Setup errors are mailed rather than rethrown, so the page can still open with
                // only part of its setup done.
                Common.Instance.SendExceptionMail("AddDebitDetailsPage", ex);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        private void EntCardNumber_Focused(object sender, FocusEventArgs e)
        {
            // A null or empty card number leaves the entry as it is.
            if (!string.IsNullOrEmpty(vm.CardNumber))
            {
                // The check is case-sensitive: "XXXX XXXX XXXX 1234" is cleared, while a lowercase
                // "x" is not.
                if (vm.CardNumber.Contains("X"))
                {
                    entCardNumber.Text = string.Empty;
                }
            }
        }
    }
}
