/*
 * Builds a Xamarin.Forms page for entering bank details. The constructor hands two optional page
 * names to Common.Instance.RemovePage, sets localized texts, attaches focus handlers, binds a view
 * model built from the account token and logs the screen name. The focus handlers read that view
 * model to decide whether to clear an entry.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DranoZo.Models;
using DranoZo.Helper;

namespace DranoZo.ViewPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddBankAccountPage : ContentPage
    {
        ViewModels.AddBankAccountPageViewModel vm;
        BankInfo _bankInfo;
        public System.Windows.Input.ICommand NavigateCommand { get; private set; }
        readonly string _strModuleName = "AddBankAccountPage";
        public AddBankAccountPage(string accountTokenID, string removePagename1 = "", string removePagename2 = "")
        {
            try
            {
                InitializeComponent();

                Title = Resx.AppResources.AddBankDetails;

                Common.Instance.RemovePage(removePagename1);
                Common.Instance.RemovePage(removePagename2);



                txtBankAccountTitle.Text = Resx.AppResources.BankAccount;
                entName.Placeholder = Resx.AppResources.AccountHolderName;
                entRoutingNumber.Placeholder = Resx.AppResources.RoutingNumberPlaceholder;
                entRoutingNumber.Focused += EntRoutingNumber_Focused;
                entAccountNumber.Placeholder = Resx.AppResources.AccountNumberPlaceholder;
                entAccountNumber.Focused += EntAccountNumber_Focused;
                entCnfrmAccountNumber.Placeholder = Resx.AppResources.ConfirmAccountPlaceholder;
                entCnfrmAccountNumber.Focused += EntCnfrmAccountNumber_Focused;
                btnSubmit.Text = Resx.AppResources.Submit;

                vm = new ViewModels.AddBankAccountPageViewModel(accountTokenID);
                BindingContext = vm;

                App.EventTrackereventTracker.SendScreenName(Title, _strModuleName);
            }
            catch (Exception ex)
            {
                // The exception is passed to the mail helper and swallowed, so the page still
                // opens, possibly half set up.
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the hardware back button does not
            // leave this page.
            return true;
        }

        private void EntRoutingNumber_Focused(object sender, FocusEventArgs e)
        {
            // An entry is emptied on focus only when its bound value contains an uppercase "X".
            // For example, "XXXXX6789" becomes empty so the user retypes the number, while
            // "123456789" is kept.
            if (!string.IsNullOrEmpty(vm.RoutingNumber) && vm.RoutingNumber.Contains("X"))
                entRoutingNumber.Text = string.Empty;
        }

        private void EntCnfrmAccountNumber_Focused(object sender, FocusEventArgs e)
        {
            if (!string.IsNullOrEmpty(vm.CnfrmAccountNumber) && vm.CnfrmAccountNumber.Contains("X"))
                entCnfrmAccountNumber.Text = string.Empty;
        }

        private void EntAccountNumber_Focused(object sender, FocusEventArgs e)
        {
            if (!string.IsNullOrEmpty(vm.AccountNumber) && vm.AccountNumber.Contains("X"))
                entAccountNumber.Text = string.Empty;
        }
    }
}
