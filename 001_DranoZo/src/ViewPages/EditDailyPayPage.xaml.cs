/*
 * Lets a user edit debit card details for instant pay. The constructor fills the labels with
 * localized texts and builds a view model from the notification and optional datum. It binds the
 * page to that view model and reports the screen name. When the card number or security code entry
 * gains focus, its text is cleared if the matching view model value contains an "X".
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DranoZo.Models;
namespace DranoZo.ViewPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditDailyPayPage : ContentPage
	{
		DranoZo.ViewModels.EditDailyPayPageViewModel vm;
		readonly string _strModuleName = "EditDailyPayPage";
		public EditDailyPayPage(DriverStripeNotification driverStripeNotification, Datum datum = null)
		{
			try
			{
				InitializeComponent();
				Title = Resx.AppResources.AddDebitDetails;

				txtDailyPayTitle.Text = Resx.AppResources.InstantPay;
				txtDailyPayInstruction.Text = Resx.AppResources.InstantPayInstruction;
				lblDebitCard.Text = Resx.AppResources.DebitCard;
				lblNameOnCard.Text = Resx.AppResources.NameOnCard;
				lblExpirationDate.Text = Resx.AppResources.DebitExpirationDate;
				lblSecurityCode.Text = Resx.AppResources.SecurityCode;
                lblDebitCardType.Text = Resx.AppResources.DebitCardType;
                // These handlers read vm, which is assigned further down in this constructor.
                entCardNumber.Focused += EntCardNumber_Focused;
                entSecurityCode.Focused += EntSecurityCode_Focused;
                btnSubmit.Text = Resx.AppResources.EditCard;
                txtDebitCardCharge.Text = Resx.AppResources.DebitCardChargesNote;

				// datum stays null when the caller omits it and is passed on unchanged.
				vm = new ViewModels.EditDailyPayPageViewModel(driverStripeNotification,datum);
				BindingContext = vm;
				App.EventTrackereventTracker.SendScreenName(Title, _strModuleName);
			}
			catch (Exception ex)
			{
				// The exception is reported here and not rethrown to the page's creator.
				Helper.Common.Instance.SendExceptionMail(_strModuleName, ex, "", "EditDailyPayPage.xaml.cs", ".ctor");
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}

        void EntCardNumber_Focused(object sender, FocusEventArgs e)
        {
            // The view model value is checked, not the entry text: "XX34" clears the field, while
            // "1234" or an empty value leaves it unchanged.
            if (!string.IsNullOrEmpty(vm.CardNumber) && vm.CardNumber.Contains("X"))
            {
                entCardNumber.Text = string.Empty;
            }
        }

        void EntSecurityCode_Focused(object sender, FocusEventArgs e)
        {
            // Same rule as the card number handler, applied to the security code.
            if (!string.IsNullOrEmpty(vm.SecurityCode) && vm.SecurityCode.Contains("X"))
            {
                entSecurityCode.Text = string.Empty;
            }
        }
	}
}
