/*
 * A Xamarin.Forms page for editing bank account details. The constructor fills the labels from
 * localized resources and hooks focus handlers on three entries. It then binds a view model built
 * from the Stripe notification and the optional account response, and reports the screen name to
 * the event tracker. When an entry gains focus, its text is cleared if the matching view-model
 * value holds an uppercase X.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using DranoZo.ViewModels;
using DranoZo.Helper;
using DranoZo.Models;

namespace DranoZo.ViewPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditBankAccountInfo : ContentPage
    {
        EditBankAccountInfoPageViewModel vm; 
        /// <summary>
        /// Tag passed both to the screen-name tracker and to exception mails.
        /// </summary>
        private static readonly string _strModuleName = "EditYourInfoViewModel";

        public EditBankAccountInfo(DriverStripeNotification driverStripeNotification, StripeAccountResponse stripeAccountResponse = null)
        {
            // An exception anywhere in setup is mailed with this tag and then swallowed, so later
            // steps such as binding may not run.
            try 
            {            
                InitializeComponent();

                Title = Resx.AppResources.RetunToInfo;
                txtBankAccount.Text = Resx.AppResources.BankAccount;
                lblAccountHolder.Text = Resx.AppResources.YourInfoAccountHolder;
                lblAccountNumber.Text = Resx.AppResources.YourInfoAccountNumber;
                lblBankName.Text = Resx.AppResources.YourInfoBankName;
                lblRoutingNumber.Text = Resx.AppResources.YourInfoRoutingNumber;
                lblConfrmAccountNumber.Text = Resx.AppResources.YourInfoCnfrmAccountNumber;

                // These handlers read vm only when focus happens, after the constructor has
                // assigned it.
                entAccountNumber.Focused += EntAccountNumber_Focused;
                entCnfrmAccountNumber.Focused += EntCnfrmAccountNumber_Focused; 
                entRoutingNumber.Focused += EntRoutingNumber_Focused; 

                btnSubmit.Text = Resx.AppResources.Submit;

                // stripeAccountResponse is null when the caller omits it, and is passed on
                // unchanged.
                vm = new EditBankAccountInfoPageViewModel(driverStripeNotification, stripeAccountResponse);
                BindingContext = vm;

                App.EventTrackereventTracker.SendScreenName(this.Title, _strModuleName);

            }catch(Exception ex) { Common.Instance.SendExceptionMail(_strModuleName, ex, ""); }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Checks vm.RoutingNumber but clears the entry's Text. For example, "XXXXX6789" is
        /// cleared, while "123456789", an empty value or a lowercase x is left as is.
        /// </summary>
        private void EntRoutingNumber_Focused(object sender, FocusEventArgs e)
        {
            if (!string.IsNullOrEmpty(vm.RoutingNumber))
            {
                if (vm.RoutingNumber.Contains("X"))
                {
                    entRoutingNumber.Text = string.Empty;
                }
            }
        }
         

        /// <summary>
        /// Same rule for the confirmation entry, keyed on vm.CnfrmAccountNumber.
        /// </summary>
        private void EntCnfrmAccountNumber_Focused(object sender, FocusEventArgs e)
        {
            if (!string.IsNullOrEmpty(vm.CnfrmAccountNumber))
            {
                if (vm.CnfrmAccountNumber.Contains("X"))
                {
                    entCnfrmAccountNumber.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Same rule for the account number entry, keyed on vm.AccountNumber.
        /// </summary>
        private void EntAccountNumber_Focused(object sender, FocusEventArgs e)
        {
            if (!string.IsNullOrEmpty(vm.AccountNumber))
            { 
                if (vm.AccountNumber.Contains("X"))
                {
                    entAccountNumber.Text = string.Empty;
                }
            }
        }
    }
}
