/*
 * Edits a driver's personal details (legal name, SSN last four, date of birth, street address,
 * city, state and postal code) taken from a notification's account details. The constructor
 * localizes labels, attaches change handlers and binds a view model built from the notification;
 * OnAppearing then runs Init, which selects the state, shows the birth date and locks fields the
 * details mark as not editable. Each text handler compares new text with the stored detail and
 * sets a flag on the view model (IsNameChanged, IsSSNChanged or IsAddessChanged). The date comes
 * back from a popup through the "DatePickerDate" message, which updates vm.DateOfBirth, sets
 * IsDOBChanged and refreshes the label.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


using DranoZo.Helper;
using DranoZo.ViewModels;
using DranoZo.ServiceMessages;
using DranoZo.Models;
using DranoZo.Resx;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;

namespace DranoZo.ViewPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditYourInfo : ContentPage
    {
        /// <summary>
        /// Created in the constructor from the notification; it stays null when the constructor
        /// receives null.
        /// </summary>
        public EditYourInfoViewModel vm;
        /// <summary>
        /// Module name sent with every exception report and with the screen tracking call.
        /// </summary>
        readonly string  _strModuleName = "EditYourInfo";
        /// <summary>
        /// Supplies the view model and the original values the text handlers compare against.
        /// </summary>
        DriverStripeNotification _driverStripeNotification;
        public EditYourInfo(DriverStripeNotification driverStripeNotification)
        {
            try
            {
                InitializeComponent();
                // The subscription is made before the null check, so the date handler is
                // registered even when no notification is given.
                SubscribeMessage();
                // Localization, handler wiring and binding only happen for a non-null
                // notification; otherwise the page keeps its XAML defaults.
                if (driverStripeNotification != null)
                {
                    Title = AppResources.RetunToBanking;
                    _driverStripeNotification = driverStripeNotification;
                    //Load language Setting on page load
                    txtYourInfo.Text = AppResources.YourInfo;
                    lblFirstName.Text = AppResources.SignFirstName;
                    lblLastName.Text = AppResources.SignLastName;
                    lblSSN.Text = AppResources.YourInfoSSN;
                    lblDOB.Text = AppResources.YourInfoDOB;
                    lblAddress.Text = AppResources.YourInfoAddress;
                    lblCity.Text = AppResources.YourInfoCity;
                    lblState.Text = AppResources.YourInfoState;
                    lblPostalCode.Text = AppResources.PostalCode;
                    btnNext.Text = AppResources.Submit;

                    // Handlers are attached before BindingContext is set, so any text the binding
                    // puts into the entries also passes through them; text equal to the stored
                    // detail leaves the flag unset.
                    entFirstName.TextChanged += EntFirstName_TextChanged;
                    entLastName.TextChanged += EntLastName_TextChanged;
                    entSSN.Focused += EntSSN_Focused;
                    entSSN.TextChanged += EntSSN_TextChanged;
                    entPostalCode.TextChanged += EntPostalCode_TextChanged;
                    entCity.TextChanged += EntCity_TextChanged;

                    vm = new EditYourInfoViewModel(_driverStripeNotification);
                    BindingContext = vm;
                    //Track Class Name
                    App.EventTrackereventTracker.SendScreenName(Title, _strModuleName);
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The null-conditional passes null when there is no notification, and Init then does
            // nothing; Init runs each time the page appears.
            await Init(_driverStripeNotification?.StripeAccountDetails);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

        }

        private async Task Init(PersonalInfo personalInfo)
        {
            try
            {
                if (personalInfo != null)
                {
                    // The state index is looked up asynchronously from the stored state name.
                    pkrState.SelectedIndex = await Common.Instance.GetSelectedStateIndex(personalInfo.State);
                    // Shown as month/day/year, e.g. 7 March 1990 becomes "03/07/1990"; a null date
                    // leaves the label text null.
                    lblEditInfoDOB.Text = vm.DateOfBirth?.ToString("MM/dd/yyyy");
                    if (!personalInfo.IsDateOfBirthEdittable)
                    {
                        stkDatePkr.IsEnabled = false;
                        stkDatePkr.InputTransparent = false;
                    }
                    // Assigned directly from the flags, so SSN and name fields are made writable
                    // as well as read-only, while the address block below is only ever locked.
                    entSSN.IsReadOnly = !personalInfo.IsSSNLast4Edittable;
                    entFirstName.IsReadOnly = !personalInfo.IsLegalNameEdittable;
                    entLastName.IsReadOnly = !personalInfo.IsLegalNameEdittable;
                    // One flag governs the address, city, state picker and postal code together.
                    if (!personalInfo.IsAddressEdittable)
                    {
                        entAddress.IsReadOnly = true;
                        entCity.IsReadOnly = true;
                        pkrState.IsEnabled = false;
                        entPostalCode.IsReadOnly = true;
                    }
                }

            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        void SubscribeMessage()
        {
            // Unsubscribing first keeps a single subscription for this page if SubscribeMessage
            // runs again.
            UnsubscribeMessage();

            MessagingCenter.Subscribe<IntentMessage>(this, "DatePickerDate", message =>
            {
                try
                {
                    var ActivityIntent = message;
                    if (ActivityIntent != null)
                    {
                        // A message whose Result is not a DateTime throws here, and the catch
                        // below discards it.
                        DateTime dateTime = (DateTime)ActivityIntent.Result;
                        // DateTime.MinValue is treated as no date picked and leaves the birth date
                        // unchanged.
                        if (dateTime != DateTime.MinValue)
                        {
                            // The time part is dropped before comparing, so picking the same day
                            // again does not set IsDOBChanged; once set, the flag is not cleared
                            // here.
                            if (vm.DateOfBirth != dateTime.Date)
                            {
                                vm.IsDOBChanged = true;
                            }
                            vm.DateOfBirth = dateTime.Date;
                            lblEditInfoDOB.Text = dateTime.Date.ToString("MM/dd/yyyy");
                        }
                    }
                }
                catch (Exception)
                {

                }
            });
        }
        void UnsubscribeMessage()
        {
            MessagingCenter.Unsubscribe<IntentMessage>(this, "DatePickerDate");
        }
        private void PkrDateOfBirth_DateSelected(object sender, DateChangedEventArgs e)
        {
        }
        /// <summary>
        /// Works as a toggle: if any popup is open, the top one is closed, otherwise the date popup
        /// is pushed; the loading indicator is hidden on both the success and exception paths.
        /// </summary>
        private async void DatePicker_Tapped(object sender, EventArgs e)
        {
            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                int popViewHeight = (int)Application.Current.MainPage.Width;
                int popViewWidth = (int)Application.Current.MainPage.Height;

                if (PopupNavigation.Instance.PopupStack?.Count > 0)
                {
                    await PopupNavigation.Instance.PopAsync();
                }
                else
                {
                    var popUpDatePickerPage = new DateDropDownPickerPopUp(popViewHeight, popViewWidth);
                    await PopupNavigation.Instance.PushAsync(popUpDatePickerPage);
                }

                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        private void PkrState_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Any non-null selection sets the address flag, after the selected item is
                // replaced by vm.SelectedState.
                if (pkrState.SelectedItem != null)
                {
                    pkrState.SelectedItem = vm.SelectedState;
                    vm.IsAddessChanged = true;
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        private void EntCity_TextChanged(object sender, TextChangedEventArgs e)
        {
            // City and postal code feed the same address flag as the state picker; flags are only
            // set, never reset, so typing back the original value still counts as changed.
            if (_driverStripeNotification.StripeAccountDetails != null && _driverStripeNotification.StripeAccountDetails.City != e.NewTextValue)
            {
                vm.IsAddessChanged = true;
            }
        }

        private void EntPostalCode_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_driverStripeNotification.StripeAccountDetails != null && _driverStripeNotification.StripeAccountDetails.Zip != e.NewTextValue)
            {
                vm.IsAddessChanged = true;
            }
        }

        private void EntSSN_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Compared against the stored last four SSN digits.
            if (_driverStripeNotification.StripeAccountDetails != null && _driverStripeNotification.StripeAccountDetails.SSNLast4 != e.NewTextValue)
            {
                vm.IsSSNChanged = true;
            }
        }

        private void EntSSN_Focused(object sender, FocusEventArgs e)
        {
            // When the view model's SSN contains an uppercase X, focusing clears the entry so the
            // user types the digits anew; that clear also raises EntSSN_TextChanged, which sets
            // IsSSNChanged unless the stored value is the empty string.
            if (!string.IsNullOrEmpty(vm.SSN) && vm.SSN.Contains("X"))
            {
                entSSN.Text = string.Empty;
            }
        }

        private void EntFirstName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // First and last name share IsNameChanged, so editing either one marks the legal name
            // as changed.
            if (_driverStripeNotification.StripeAccountDetails != null && _driverStripeNotification.StripeAccountDetails.FirstName != e.NewTextValue)
            {
                vm.IsNameChanged = true;
            }
        }

        private void EntLastName_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_driverStripeNotification.StripeAccountDetails != null && _driverStripeNotification.StripeAccountDetails.LastName != e.NewTextValue)
            {
                vm.IsNameChanged = true;
            }
        }
    }
}
