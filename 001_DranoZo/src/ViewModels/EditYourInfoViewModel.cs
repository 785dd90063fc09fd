/*
 * Backs a screen where a driver edits the personal and address details of a Stripe payout account
 * and submits them. The constructor copies the current values from a DriverStripeNotification,
 * masks the stored tax number and starts loading the state list. NextCommand runs NextSubmit,
 * which checks the network, lets ValidateFields set the validation flags, and stops with an alert
 * at the first check that fails. When a change flag is set, it asks StripeTokenHelper for an
 * account token and posts a StripeAccount through RestService.AddAccount. On success it writes the
 * new values back into the notification, reloads the account details and opens an AccountInfo
 * page.
 */
using Acr.UserDialogs;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Resx;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using DranoZo.Attributes;
using DranoZo.Validation;
using Stripe;
using Application = Xamarin.Forms.Application;
using DranoZo.ViewPages;
using DranoZo.Services;
using DranoZo.View;

namespace DranoZo.ViewModels
{
    public class EditYourInfoViewModel : ValidatableBase
    {
        /// <summary>
        /// Module name sent with each exception mail raised in this class.
        /// </summary>
        private static readonly string _strModuleName = "EditYourInfoViewModel";


        public ICommand NextCommand
        {
            get
            {
                // Each read of the property creates a new Command, and running it awaits
                // NextSubmit, which handles its own exceptions.
                return new Command(async () => await NextSubmit());
            }
        }
        string selectedDOB;
        public string SelectedDOB
        {
            get
            {
                return this.selectedDOB;
            }
            set
            {
                SetProperty(ref selectedDOB, value);
            }
        }
        /// <summary>
        /// Nullable so that an unset date is kept apart from a real one; ValidateFields treats null
        /// as a failed date check.
        /// </summary>
        DateTime? dateofbirth;
        public DateTime? DateOfBirth
        {
            get
            {
                return this.dateofbirth;
            }
            set
            {
                SetProperty(ref dateofbirth, value);
            }
        }
        string zip;
        public string Zip
        {
            get
            {
                return this.zip;
            }
            set
            {
                SetProperty(ref zip, value);
            }
        }
        string ssn;
        public string SSN
        {
            get
            {
                return this.ssn;
            }
            set
            {
                SetProperty(ref ssn, value);
            }
        }
        State selectedState;
        /// <summary>
        /// The state picked from LstState. Its code from Common.GetStateCode is what gets sent, and
        /// a null selection fails IsSelectedStateValidated.
        /// </summary>
        public State SelectedState
        {
            get
            {
                return this.selectedState;
            }
            set
            {
                SetProperty(ref selectedState, value);
            }
        }

        /// <summary>
        /// Stays null until GetStatePickerData gets a non-empty list.
        /// </summary>
        List<State> lstState;
        public List<State> LstState
        {
            get
            {
                return this.lstState;
            }
            set
            {
                SetProperty(ref lstState, value);
            }
        }

        string state;
        public string State
        {
            get
            {
                return this.state;
            }
            set
            {
                SetProperty(ref state, value);
            }
        }
        string city;
        public string City
        {
            get
            {
                return this.city;
            }
            set
            {
                SetProperty(ref city, value);
            }
        }
        string addressLine1;
        public string AddressLine1
        {
            get
            {
                return this.addressLine1;
            }
            set
            {
                SetProperty(ref addressLine1, value);
            }
        }

        string firstName;
        public string FirstName
        {
            get
            {
                return this.firstName;
            }
            set
            {
                SetProperty(ref firstName, value);
            }
        }

        string lastName;
        public string LastName
        {
            get
            {
                return this.lastName;
            }
            set
            {
                SetProperty(ref lastName, value);
            }
        }

        /// <summary>
        /// Kept from the constructor. NextSubmit reads its StripeAccountId and writes the saved
        /// values back into its StripeAccountDetails, so a null constructor argument leaves it
        /// unset.
        /// </summary>
        DriverStripeNotification _driverStripeNotification;
        /// <summary>
        /// Holds the stored value from before masking, and NextSubmit sends it in place of SSN when
        /// IsSSNChanged is false.
        /// </summary>
        string _storedSSNLast4;
        /// <summary>
        /// Set by ValidateFields on each run and read by NextSubmit right after it.
        /// </summary>
        bool IsDOBValidated = false;
        bool IsSelectedStateValidated = false;
        /// <summary>
        /// Public change flags, all false at start. NextSubmit requests a token only if at least
        /// one is true, and it passes each flag on to CreateUpdatedAccountToken.
        /// </summary>
        public bool IsAddessChanged = false;
        public bool IsDOBChanged = false;
        public bool IsSSNChanged = false;
        public bool IsNameChanged = false;
        /// <summary>
        /// Public like the change flags, but ValidateFields overwrites it: it is true only when SSN
        /// is exactly nine characters.
        /// </summary>
        public bool IsSSNValidated = false;

        /// <summary>
        /// Errors here, including a non-null argument whose StripeAccountDetails is null, are
        /// mailed and swallowed, and the remaining fields stay unset.
        /// </summary>
        public EditYourInfoViewModel(DriverStripeNotification driverStripeNotification)
        {
            try
            {
                // The result of GetAwaiter is not used, so the constructor does not wait for the
                // load. LstState is filled later, when the load finishes, and load errors are
                // handled inside GetStatePickerData.
                GetStatePickerData().GetAwaiter();
                if (driverStripeNotification != null)
                {
                    _driverStripeNotification = driverStripeNotification;
                    this.FirstName = _driverStripeNotification.StripeAccountDetails.FirstName;
                    this.LastName = _driverStripeNotification.StripeAccountDetails.LastName;
                    // The stored tax number is kept aside, then overwritten with a nine-character
                    // mask before being copied into SSN, so the field starts at the nine characters
                    // the length check expects.
                    _storedSSNLast4 = _driverStripeNotification.StripeAccountDetails.SSNLast4;
                    _driverStripeNotification.StripeAccountDetails.SSNLast4 = "XXXXXXXXX";
                    this.City = _driverStripeNotification.StripeAccountDetails.City;
                    this.Zip = _driverStripeNotification.StripeAccountDetails.Zip;
                    this.AddressLine1 = _driverStripeNotification.StripeAccountDetails.AddressLine1;
                    this.SSN = _driverStripeNotification.StripeAccountDetails.SSNLast4;
                    this.DateOfBirth = driverStripeNotification.StripeAccountDetails.DateOfBirth;
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex, "", "");
            }
        }

        /// <summary>
        /// Shows the loading indicator before validation and hides it on each exit path. The final
        /// HideLoading after the change block also covers runs that send nothing.
        /// </summary>
        async Task NextSubmit()
        {
            try
            {
                ResponseViewModel<string> responseViewModel = null;
                if (EssentialHelper.Instance.IsNetworkAvailable())
                {
                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                    // A false result means a required text field is empty, or validation threw. It
                    // is reported as missing mandatory fields before any flag is checked.
                    if (!ValidateFields())
                    {
                        UserDialogs.Instance.HideLoading();
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.FillMandatoryFields, AppResources.Ok);
                        return;
                    }
                    // The flags are checked in a fixed order: SSN, then date of birth, then state,
                    // so only the first failure is shown. For example, a nine-character SSN with a
                    // past date and a null SelectedState passes the first two checks and stops at
                    // the state alert.
                    if (!IsSSNValidated)
                    {
                        UserDialogs.Instance.HideLoading();
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.SSNError, AppResources.Ok);
                        return;
                    }
                    else if (!IsDOBValidated)
                    {
                        UserDialogs.Instance.HideLoading();
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.DateOfBirthError, AppResources.Ok);
                        return;
                    }
                    else if (!IsSelectedStateValidated)
                    {
                        UserDialogs.Instance.HideLoading();
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.SelectedStateError, AppResources.Ok);
                        return;
                    }
                    // When the number was changed, takes the last four characters; for example a
                    // nine-character "123456789" gives "6789". Input of three or fewer characters
                    // is passed through whole. Otherwise the stored last four are kept.
                    var last4SSn = IsSSNChanged ? (SSN.Length > 3 ? SSN.Substring(SSN.Length - 4, 4) : SSN) : _storedSSNLast4;
                    // SelectedState is non-null here because IsSelectedStateValidated has passed.
                    var state = Common.Instance.GetStateCode(SelectedState);
                    StripeTokenHelper stripeTokenHelper = new StripeTokenHelper();

                    // With no change flag set, nothing is sent, and control falls through to hide
                    // the loading indicator without an alert.
                    if (IsAddessChanged || IsDOBChanged || IsSSNChanged || IsNameChanged)
                    {
                        Token token = await stripeTokenHelper.CreateUpdatedAccountToken(App.CurrentDriver, this.FirstName,
 this.LastName, last4SSn, this.SSN, AddressLine1, this.DateOfBirth, City,
                   state, zip, IsAddessChanged, IsDOBChanged, IsSSNChanged, IsNameChanged);
                        // A null token or an empty id skips the server call with no alert, and the
                        // indicator is hidden at the end of the method.
                        if (token != null && !string.IsNullOrEmpty(token.Id))
                        {
                            // AddressLine2 is always sent empty. The holder name is the first and
                            // last names joined by a space, e.g. "First" and "Last" give "First
                            // Last".
                            StripeAccount stripeAccount = new StripeAccount();
                            stripeAccount.AccounId = _driverStripeNotification.StripeAccountId;
                            stripeAccount.AccounToken = token.Id;
                            stripeAccount.DriverId = Convert.ToString(App.CurrentDriver.Driverid);
                            stripeAccount.DateOfBirth = DateOfBirth;
                            stripeAccount.City = City;
                            stripeAccount.State = state;
                            stripeAccount.Zip = Zip;
                            stripeAccount.IpAddress = Common.Instance.GetIPAddress();
                            stripeAccount.SSNLast4 = last4SSn;
                            stripeAccount.AddressLine1 = AddressLine1;
                            stripeAccount.AddressLine2 = string.Empty;
                            stripeAccount.AccountHolderName = FirstName + " " + LastName;

                            // A null reply is reported with the check-internet message.
                            responseViewModel = await RestService.Instance.AddAccount(stripeAccount);
                            if (responseViewModel != null)
                            {
                                if (responseViewModel.Status)
                                {
                                    // Writes the submitted values back into the shared
                                    // notification object so that holders of it see the edit, with
                                    // the state stored as its code.
                                    _driverStripeNotification.StripeAccountDetails.SSNLast4 = SSN;
                                    _driverStripeNotification.StripeAccountDetails.DateOfBirth = DateOfBirth;
                                    _driverStripeNotification.StripeAccountDetails.AddressLine1 = AddressLine1;
                                    _driverStripeNotification.StripeAccountDetails.City = City;
                                    _driverStripeNotification.StripeAccountDetails.Zip = Zip;
                                    _driverStripeNotification.StripeAccountDetails.State = Common.Instance.GetStateCode(SelectedState);
                                    // Runs before the new AccountInfo page is pushed, and the
                                    // account details for that page are fetched again from the
                                    // server rather than taken from the values just sent.
                                    Common.Instance.RemovePage("AccountInfo");
                                    var response = await RestService.Instance.GetDriverStripeAccountDetails();
                                    if (response != null)
                                    {
                                        string msg = string.Empty;
                                        if (response.Status)
                                        {
                                            // If the reload succeeds but Result is null, no page
                                            // is pushed and the indicator is hidden at the end of
                                            // the method.
                                            if (response.Result != null)
                                            {
                                                UserDialogs.Instance.HideLoading();
                                                await Application.Current.MainPage.Navigation.PushAsync(new AccountInfo(response.Result, null, "EditYourInfo"));
                                            }
                                        }
                                        else
                                        {
                                            // An outdated app version gets the update prompt and a
                                            // RefreshList message to the master-detail page
                                            // instead of an error alert.
                                            if (response.StatusCode == AppConfig.Statuscode_InvalidAppVersion)
                                            {
                                                UserDialogs.Instance.HideLoading();
                                                await Common.Instance.ApplicationUpdateAlert(response.Message);
                                                MessagingCenter.Send(new ServiceMessages.IntentMessage() { Result = "RefreshList" }, "MasterDetailPageMessage");
                                            }
                                            else
                                            {
                                                // The message is chosen in this order: keyed errors
                                                // first, then key messages, then the plain Message.
                                                // An empty result falls back to the generic server
                                                // error text.
                                                if (response.Errors != null && response.Errors.Count > 0)
                                                    msg = Common.Instance.GetValueFromKeyError(response.Errors);
                                                else if (response.KeyMessage != null && response.KeyMessage.Count > 0)
                                                    msg = Common.Instance.GetValueFromKeyMessage(response.KeyMessage);
                                                else
                                                    msg = response.Message;
                                                UserDialogs.Instance.HideLoading();
                                                MessagingCenter.Send(new ServiceMessages.IntentMessage() { Result = "RefreshList" }, "MasterDetailPageMessage");
                                                if (!string.IsNullOrEmpty(msg))
                                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, msg, AppResources.Ok);
                                                else
                                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.cannotConnectToServer, AppResources.Ok);
                                            }
                                        }
                                    }

                                }
                                else
                                {
                                    // A failed save shows either the update prompt or the server's
                                    // own Message.
                                    if (responseViewModel.StatusCode == AppConfig.Statuscode_InvalidAppVersion)
                                    {
                                        UserDialogs.Instance.HideLoading();
                                        await Common.Instance.ApplicationUpdateAlert(responseViewModel.Message);
                                    }
                                    else
                                    {
                                        UserDialogs.Instance.HideLoading();
                                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, responseViewModel.Message, AppResources.Ok);
                                    }
                                }
                            }
                            else
                            {
                                UserDialogs.Instance.HideLoading();
                                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.MsgCheckInternet, AppResources.Ok);
                            }
                        }
                    }
                    UserDialogs.Instance.HideLoading();
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.MsgCheckInternet, AppResources.Ok);
                }
            }
            catch (Exception exp)
            {
                // Any exception is mailed and shown as a generic server error after the indicator
                // is hidden.
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, exp, "", "");
                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.cannotConnectToServer, AppResources.Ok);
            }
        }

        /// <summary>
        /// Returns true when all six text fields are non-empty, and only then refreshes the three
        /// validation flags; otherwise it returns false and leaves the flags from the previous run.
        /// For example, a date one day before now passes, while a null or future date fails. SSN
        /// "12345" fails the nine-character test but still returns true here.
        /// </summary>
        private bool ValidateFields()
        {
            try
            {
                if (!string.IsNullOrEmpty(AddressLine1) && !string.IsNullOrEmpty(City) && !string.IsNullOrEmpty(Zip) && !string.IsNullOrEmpty(FirstName) && !string.IsNullOrEmpty(LastName) && !string.IsNullOrEmpty(SSN))
                {
                    if (DateOfBirth != null)
                        IsDOBValidated = DateOfBirth < DateTime.Now ? true : false;
                    else
                        IsDOBValidated = false;
                    IsSelectedStateValidated = SelectedState == null ? false : true;
                    IsSSNValidated = SSN.Length == 9;
                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex, "", "");
            }
            return false;
        }

        /// <summary>
        /// A null or empty list leaves LstState as it was, and exceptions are mailed, not rethrown.
        /// </summary>
        private async Task GetStatePickerData()
        {
            try
            {
                var listItem = await Common.Instance.GetStateListAsync();
                if (listItem?.Count > 0)
                {
                    this.LstState = listItem;
                }
            }
            catch (Exception exp)
            {
                Common.Instance.SendExceptionMail(_strModuleName, exp, "", "");
            }
        }
    }
}
