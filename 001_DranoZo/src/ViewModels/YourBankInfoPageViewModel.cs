/*
 * Collects a driver's personal details for a Stripe account, validates them and registers the
 * account with the server before moving on to bank account entry. The constructor starts loading
 * the state picker list and sets the terms checkbox image to unchecked; tapping the checkbox
 * toggles both the image name and IsTermsAndConditionsChecked. NextCommand runs its checks in a
 * fixed order (network, mandatory fields, SSN, date of birth, state, terms) and shows a specific
 * alert for the first one that fails. It then creates a Stripe account token, posts a
 * StripeAccount built from the token id and the form, and on success pushes AddBankAccountPage.
 * ValidateFields writes the validation flags that YourInfoNextCommand reads next.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.Services;
using DranoZo.ViewPages;
using DranoZo.Validation;
using Stripe;
using Application = Xamarin.Forms.Application;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace DranoZo.ViewModels
{
    public class YourBankInfoPageViewModel : ValidatableBase
    {
        /// <summary>
        /// Module name
        /// </summary>
        private static readonly string _strModuleName = "YourBankInfoPageViewModel";
        #region KeyRelatedMembers
        /// <summary>
        /// IsDOBValidated, IsSelectedStateValidated and IsSSNValidated are recomputed by
        /// ValidateFields only when all mandatory text fields are filled.
        /// IsTermsAndConditionsChecked changes only through the checkbox tap.
        /// </summary>
        bool IsDOBValidated;
        bool IsSelectedStateValidated;
        bool IsTermsAndConditionsChecked;
        bool IsSSNValidated;
        string firstName;
        string lastName;
        string selectedDOB;
        DateTime? dateofbirth;
        string address;
        string city;
        State selectedState;
        string postalCode;
        string ssn;
        List<State> lstState;
        /// <summary>
        /// Holds the checkbox image file name, "unchecked.png" or "groupCheck.png"; the tap handler
        /// tests this value to decide the new state.
        /// </summary>
        string imgSourceTermsAndCondition;

        #endregion
        #region Command
        /// <summary>
        /// Gets the next command.
        /// For Next
        /// </summary>
        /// <value>The next command.</value>
        public ICommand NextCommand => new Command(async () => await YourInfoNextCommand());

        /// <summary>
        /// Gets the terms and condition tap command.
        /// For Tap Command for terms and conditions
        /// </summary>
        /// <value>The terms and condition tap command.</value>
        public ICommand TermsAndConditionTapCommand => new Command(() =>
        {
            // Toggles the checkbox, whose state lives in ImgSourceTermsAndCondition and
            // IsTermsAndConditionsChecked together.
            ImgSourceTermsAndConditionTapped();
        });
        #endregion
        #region PublicMembers
        /// <summary>
        /// Gets or sets the first name.
        /// For First name
        /// </summary>
        /// <value>The first name.</value>
        public string FirstName { get => firstName; set => SetProperty(ref firstName, value, "FirstName"); }

        /// <summary>
        /// Gets or sets the last name.
        /// For Last Name
        /// </summary>
        /// <value>The last name.</value>
        public string LastName { get => lastName; set => SetProperty(ref lastName, value, "LastName"); }

        /// <summary>
        /// Gets or sets the selected dob.
        /// For DOB
        /// </summary>
        /// <value>The selected dob.</value>
        public string SelectedDOB { get => selectedDOB; set => SetProperty(ref selectedDOB, value, "SelectedDOB"); }

        /// <summary>
        /// Gets or sets the date of birth.
        /// For date of Birth
        /// </summary>
        /// <value>The date of birth.</value>
        public DateTime? DateOfBirth { get => dateofbirth; set => SetProperty(ref dateofbirth, value, "DateOfBirth"); }

        /// <summary>
        /// Gets or sets the address.
        /// For Address
        /// </summary>
        /// <value>The address.</value>
        public string Address { get => address; set => SetProperty(ref address, value, "Address"); }

        /// <summary>
        /// Gets or sets the city.
        /// For City
        /// </summary>
        /// <value>The city.</value>
        public string City { get => city; set => SetProperty(ref city, value, "City"); }

        /// <summary>
        /// Gets or sets the selected state.
        /// For state
        /// </summary>
        /// <value>The selected state.</value>
        public State SelectedState { get => selectedState; set => SetProperty(ref selectedState, value, "SelectedState"); }

        /// <summary>
        /// Gets or sets the postal code.
        /// For Postal Code
        /// </summary>
        /// <value>The postal code.</value>
        public string PostalCode { get => postalCode; set => SetProperty(ref postalCode, value, "PostalCode"); }

        /// <summary>
        /// Gets or sets the ssn.
        /// For SSN Number
        /// </summary>
        /// <value>The ssn.</value>
        public string SSN { get => ssn; set => SetProperty(ref ssn, value, "SSN"); }
        /// <summary>
        /// State Picker List 
        /// </summary>
        public List<State> LstState { get => lstState; set => SetProperty(ref lstState, value, "LstState"); }
        /// <summary>
        /// Gets or sets the img source term and condition.
        /// </summary>
        /// <value>The img source term and condition.</value>
        public string ImgSourceTermsAndCondition { get => imgSourceTermsAndCondition; set => SetProperty(ref imgSourceTermsAndCondition, value, "ImgSourceTermsAndCondition"); }
        #endregion
        #region ConstructorMethods
        /// <summary>
        /// Initializes a new instance of the<see cref="T:DranoZo.ViewModels.YourBankInfoPageViewModel"/> class.
        /// Constructor with driver stripe notification as parameter
        /// </summary>
        /// <param name="driverStripeNotification">Driver stripe notification.</param>
        public YourBankInfoPageViewModel(DriverStripeNotification driverStripeNotification)
        {
            // The state list load is started but not awaited, so LstState is filled after the
            // constructor returns. Errors from that load are handled inside GetStatePickerData,
            // not by this catch.
            try
            {
              
                GetStatePickerData().GetAwaiter();
                // The checkbox starts unchecked, matching IsTermsAndConditionsChecked's default of
                // false.
                ImgSourceTermsAndCondition = "unchecked.png";
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex, "", "D:\\NorlelixData\\Projects\\Dranozo_2017\\DranoZo\\DranoZo\\ViewModels\\YourBankInfoPageViewModel.cs", ".ctor", 109);
            }
        }
        #endregion
        #region CommandMethods
        /// <summary>
        /// Yours the info next command.
        /// For YourInfoNextCommand   
        /// </summary>
        /// <returns>The info next command.</returns>
        async Task YourInfoNextCommand()
        {
            try
            {

                ResponseViewModel<string> dicResponse = null;
                if (EssentialHelper.Instance.IsNetworkAvailable())
                {
                    // The loading dialog is shown before validation, so each failing branch below
                    // hides it before showing its alert.
                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading, default);
                    // True here only means the six text fields are filled. The SSN, date of birth
                    // and state results are then read from the flags ValidateFields just set, in
                    // that order, followed by the terms flag.
                    if (ValidateFields())
                    {
                        if (IsSSNValidated)
                        {
                            if (IsDOBValidated)
                            {
                                if (IsSelectedStateValidated)
                                {
                                    if (IsTermsAndConditionsChecked)
                                    {
                                        // Input for stripe account
                                        string last4SSn = SSN.Length > 3 ? SSN.Substring(SSN.Length - 4, 4) : SSN;
                                        // The last four characters of the SSN are kept: a
                                        // validated nine-character value ending in 6789 yields
                                        // 6789. The selected State is turned into a code by
                                        // GetStateCode, and that code, not the State object, goes
                                        // into both the token and the StripeAccount.
                                        string state = Common.Instance.GetStateCode(SelectedState);
                                        StripeTokenHelper objstripetokenhelper = new StripeTokenHelper();
                                        // The token is created from the form, including the full
                                        // SSN and its last four. The StripeAccount posted to the
                                        // server carries the token id and only the last four, not
                                        // the full SSN.
                                        Token token = await objstripetokenhelper.CreateAccountToken(App.CurrentDriver,
                                            FirstName,
                                            LastName,
                                            last4SSn,
                                            SSN,
                                            Address,
                                            DateOfBirth,
                                            City,
                                            state,
                                            PostalCode);
                                            
                                        // A null token, or one without an id, ends in the same
                                        // check-internet alert as a null server response, and no
                                        // account is posted.
                                        if (token != null && !string.IsNullOrEmpty(token.Id))
                                        {
                                            // The account holder name is first and last name
                                            // joined by one space, so "First" and "Last" give
                                            // "First Last". AddressLine2 is always empty, and
                                            // IpAddress comes from GetIPAddress.
                                            StripeAccount objStripeAccount = new StripeAccount();
                                            objStripeAccount.AccounToken = token.Id;
                                            objStripeAccount.DriverId =Convert.ToString(App.CurrentDriver.Driverid);
                                            objStripeAccount.DateOfBirth = DateOfBirth;
                                            objStripeAccount.City = City;
                                            objStripeAccount.State = state;
                                            objStripeAccount.Zip = PostalCode;
                                            objStripeAccount.IpAddress =Common.Instance.GetIPAddress();
                                            objStripeAccount.SSNLast4 = last4SSn;
                                            objStripeAccount.AddressLine1 = Address;
                                            objStripeAccount.AddressLine2 =string.Empty;
                                            objStripeAccount.AccountHolderName = FirstName + " " + LastName;
                                            dicResponse = await RestService.Instance.AddAccount(objStripeAccount);
                                            if (dicResponse != null)
                                            {
                                                if (dicResponse.Status)
                                                {
                                                    // On success the server's message is shown first,
                                                    // and navigation waits for that alert to close.
                                                    // AddBankAccountPage receives the token id and the
                                                    // strings "YourBankInfo" and "PaymentSetUpPage".
                                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, dicResponse.Message, AppResources.Ok);
                                                    await Application.Current.MainPage.Navigation.PushAsync(new AddBankAccountPage(token.Id, "YourBankInfo", "PaymentSetUpPage"));
                                                }
                                                else
                                                {
                                                    // An invalid app version status hides the loader and
                                                    // hands the server message to ApplicationUpdateAlert
                                                    // instead of the plain alert.
                                                    if (dicResponse.StatusCode == AppConfig.Statuscode_InvalidAppVersion)
                                                    {
                                                        UserDialogs.Instance.HideLoading();
                                                         await Common.Instance.ApplicationUpdateAlert(dicResponse.Message);
                                                    }
                                                    else
                                                    {
                                                        // Any other failure shows the server's message, or a
                                                        // generic try-again text when that message is null
                                                        // or empty.
                                                        string message = dicResponse.Message;
                                                        if (string.IsNullOrEmpty(message))
                                                        {
                                                            message = AppResources.SomethingWentWrongPleaseTryAgain;
                                                        }
                                                        UserDialogs.Instance.HideLoading();
                                                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, message, AppResources.Ok);
                                                    }
                                                    
                                                }
                                            }
                                            else
                                            {
                                                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.MsgCheckInternet, AppResources.Ok);
                                            }
                                        }
                                        else {
                                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.MsgCheckInternet, AppResources.Ok);
                                        }
                                        // Reached after every outcome of the token branch, so the
                                        // loader is also hidden on the success path after
                                        // navigation.
                                        UserDialogs.Instance.HideLoading();
                                    }
                                    else
                                    {
                                        UserDialogs.Instance.HideLoading();
                                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.AcceptTermsAndConditionsError, AppResources.Ok);
                                    }
                                }
                                else
                                {
                                    UserDialogs.Instance.HideLoading();
                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.SelectedStateError, AppResources.Ok);
                                }
                            }
                            else
                            {
                                UserDialogs.Instance.HideLoading();
                                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.DateOfBirthError, AppResources.Ok);
                            }
                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.SSNError, AppResources.Ok);
                        }
                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.FillMandatoryFields, AppResources.Ok);
                    }
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.MsgCheckInternet, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                // Any exception in the flow is mailed, the loader is hidden and a generic
                // try-again alert is shown; the exception is not rethrown to the command.
                Common.Instance.SendExceptionMail(_strModuleName, ex, "", "D:\\NorlelixData\\Projects\\Dranozo_2017\\DranoZo\\DranoZo\\ViewModels\\YourBankInfoPageViewModel.cs", nameof(YourInfoNextCommand), 230);
                UserDialogs.Instance.HideLoading();
                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.SomethingWentWrongPleaseTryAgain, AppResources.Ok);
            }
        }

        /// <summary>
        /// Loads the state list for the picker. A null or empty result leaves LstState unchanged,
        /// and exceptions are mailed, not rethrown.
        /// </summary>
        async Task GetStatePickerData()
        {
            try
            {
                var arrstatelist = await Common.Instance.GetStateListAsync();
                if (arrstatelist?.Count > 0)
                {
                    LstState = arrstatelist;
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex, "", "D:\\NorlelixData\\Projects\\Dranozo_2017\\DranoZo\\DranoZo\\ViewModels\\YourBankInfoPageViewModel.cs", nameof(GetStatePickerData), 245);
            }
           
        }

        /// <summary>
        /// Imgs the source term and condition tapped.
        /// For Image payment Option Tap
        /// </summary>
        void ImgSourceTermsAndConditionTapped()
        {
            // Only the exact name "unchecked.png" switches to checked; any other value, not just
            // "groupCheck.png", switches to unchecked.
            if (ImgSourceTermsAndCondition == "unchecked.png")
            {
                ImgSourceTermsAndCondition = "groupCheck.png";
                IsTermsAndConditionsChecked = true;
            }
            else
            {
                ImgSourceTermsAndCondition = "unchecked.png";
                IsTermsAndConditionsChecked = false;
            }
        }
        #endregion
        #region OtherControlMethods
        /// <summary>
        /// Validates the fields.
        /// check for mandatory fields
        /// </summary>
        /// <returns><c>true</c>, if fields was validated, <c>false</c> otherwise.</returns>
        bool ValidateFields()
        {
            // Returns true only when Address, City, PostalCode, FirstName, LastName and SSN are
            // all non-empty, and only then refreshes the date of birth, state and SSN flags. When
            // it returns false or throws, the flags keep their previous values.
            try
            {
                if (!string.IsNullOrEmpty(Address) &&
                    !string.IsNullOrEmpty(City) &&
                    !string.IsNullOrEmpty(PostalCode) &&
                    !string.IsNullOrEmpty(FirstName) &&
                    !string.IsNullOrEmpty(LastName) &&
                    !string.IsNullOrEmpty(SSN))
                {
                    // Date of birth must be set and strictly earlier than the current local time,
                    // including the time of day.
                    IsDOBValidated = (DateOfBirth != null && DateOfBirth < DateTime.Now) ? true : false;
                    IsSelectedStateValidated = SelectedState != null ? true : false;
                    // The SSN check counts characters only: exactly nine passes, while eight or
                    // ten fail.
                    IsSSNValidated = SSN.Length == 9 ? true : false;
                    return true;
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex, "", "D:\\NorlelixData\\Projects\\Dranozo_2017\\DranoZo\\DranoZo\\ViewModels\\YourBankInfoPageViewModel.cs", nameof(ValidateFields), 291);
            }
            return false;
        }
        #endregion
    }
}
