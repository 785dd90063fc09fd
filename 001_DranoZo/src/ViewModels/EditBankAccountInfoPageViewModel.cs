/*
 * Backs the screen where a driver edits the bank account held in their Stripe details. The
 * constructor prefills the fields from the stored bank details, with the account number masked by
 * a leading run of X characters. SubmitCommand runs BankAccountSubmit, which checks connectivity,
 * calls ValidateFields to refresh two private flags, and then reads those flags to choose between
 * an alert and the save path. The save path turns the entered details into a Stripe bank token and
 * posts the details and token through RestService. On success it reloads the driver's Stripe
 * account details and pushes a fresh AccountInfo page with them.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Acr.UserDialogs;
using DranoZo.Models;
using Stripe;
using DranoZo.Resx;
using DranoZo.Services;
using DranoZo.Validation;
using DranoZo.ViewPages;
using DranoZo.Helper;

namespace DranoZo.ViewModels
{
    public class EditBankAccountInfoPageViewModel : ValidatableBase
    {
        /// <summary>
        /// Set by ValidateFields to whether AccountNumber equals CnfrmAccountNumber. It only
        /// reflects the current fields after ValidateFields has returned true in the same submit.
        /// </summary>
        private bool IsAccNumberValidated;
        /// <summary>
        /// Passed as the module label with every exception report sent from this class.
        /// </summary>
        private static readonly string _strModuleName = "EditBankAccountInfoPageViewModel";
        ///// Properties
        private string accountHolderName;
        private string bankName;
        private string routingNumber;
        private string accountNumber;

        private string cnfrmAccountNumber;
        private bool isShowBankName;
        /// <summary>
        /// Kept from the constructor so the save path can read StripeAccountId. It stays null if
        /// the constructor received null.
        /// </summary>
        private DriverStripeNotification _driverStripeNotification;
        /// <summary>
        /// True when the routing or account number still holds an "X". The masked account number
        /// from the constructor contains one, so it stays true until the driver retypes it.
        /// </summary>
        private bool IsContainsEncodedValue;

        /// <summary>
        /// Each read of the getter builds a new Command around BankAccountSubmit. Exceptions inside
        /// that method are caught there, so the async lambda does not surface them.
        /// </summary>
        public ICommand SubmitCommand
        {
            get
            {
                return new Command(async () => await BankAccountSubmit());
            }
        }

        public string AccountHolderName
        {
            get
            {
                return accountHolderName;
            }
            set
            {
                SetProperty(ref accountHolderName, value);
            }
        }

        public string BankName
        {
            get
            {
                return bankName;
            }
            set
            {
                SetProperty(ref bankName, value);
            }
        }


        public string RoutingNumber
        {
            get
            {
                return routingNumber;
            }
            set
            {
                SetProperty(ref routingNumber, value);
            }
        }


        public string AccountNumber
        {
            get
            {
                return accountNumber;
            }
            set
            {
                SetProperty(ref accountNumber, value);
            }
        }

        public string CnfrmAccountNumber
        {
            get
            {
                return cnfrmAccountNumber;
            }
            set
            {
                SetProperty(ref cnfrmAccountNumber, value);
            }
        }


        /// <summary>
        /// The getter derives visibility from BankName alone, so any non-empty name yields true.
        /// The value stored through the setter does not affect what the getter returns.
        /// </summary>
        public bool IsShowBankName
        {
            get
            {
                if (!string.IsNullOrEmpty(BankName))
                    return true;
                else
                    return false;
            }
            set
            {
                SetProperty(ref isShowBankName, value);
            }
        }

        /// <summary>
        /// With a null notification or null bank details, every field stays null. Both account
        /// fields get the same masked text, so a stored value of 1234 becomes XXXXXXXX1234 in each.
        /// They therefore match on submit, but the X marks them as not retyped.
        /// </summary>
        public EditBankAccountInfoPageViewModel(DriverStripeNotification driverStripeNotification, StripeAccountResponse stripeAccountResponse = null)
        {
            try
            {
                if (driverStripeNotification != null)
                {
                    _driverStripeNotification = driverStripeNotification;
                    if (_driverStripeNotification.StripeBankDetails != null)
                    {
                        AccountHolderName = _driverStripeNotification.StripeBankDetails.AccountHolderName;
                        BankName = _driverStripeNotification.StripeBankDetails.BankName;
                        RoutingNumber = _driverStripeNotification.StripeBankDetails.RoutingNumber;
                        AccountNumber = "XXXXXXXX" + _driverStripeNotification.StripeBankDetails.AccountNumber;
                        CnfrmAccountNumber = "XXXXXXXX" + _driverStripeNotification.StripeBankDetails.AccountNumber;
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception while copying the details is reported and swallowed, and the fields
                // not yet assigned stay unset.
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Each branch that ends the flow hides the loading dialog before showing its alert, so the
        /// spinner never covers the alert. The catch block reports the exception and also hides
        /// the spinner.
        /// </summary>
        private async Task BankAccountSubmit()
        {
            try
            {
                ResponseViewModel<DriverStripeNotification> responseViewModel = null;
                // Connectivity is checked before the spinner is shown. When offline, the flow
                // drops to the final else and only shows the internet alert.
                if (EssentialHelper.Instance.IsNetworkAvailable())
                {
                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);

                    // ValidateFields must run before the two flags are read, because it is the
                    // only place that refreshes them for the current field values.
                    if (ValidateFields())
                    {

                        // Example: after prefill, AccountNumber is XXXXXXXX1234. If only the
                        // routing number is changed, the X keeps this flag true, and the driver
                        // gets EnterCorrectValueError instead of a token request.
                        if (IsContainsEncodedValue == false)
                        {

                            if (IsAccNumberValidated)
                            {
                                StripeTokenHelper stripeTokenHelper = new StripeTokenHelper();
                                // The Stripe token is requested before anything is sent to
                                // RestService. Both the raw numbers and the token id then go into
                                // BankInfo.
                                Token bankToken = await stripeTokenHelper.CreateBankToken(App.CurrentDriver, AccountHolderName, RoutingNumber, AccountNumber);
                                // A null token, or one without an Id, skips the save entirely. The
                                // only effect is that the spinner is hidden after this block, with
                                // no alert.
                                if (bankToken != null && !string.IsNullOrEmpty(bankToken.Id))
                                {
                                    BankInfo bankInfo = new BankInfo();
                                    bankInfo.AccountHolderName = AccountHolderName;
                                    bankInfo.RoutingNumber = RoutingNumber;
                                    bankInfo.AccountNumber = AccountNumber;
                                    bankInfo.ConfirmAccountNumber = CnfrmAccountNumber;
                                    bankInfo.BankId = string.Empty;
                                    bankInfo.BankToken = bankToken.Id;
                                    // This dereferences the stored notification. If the
                                    // constructor got null, it throws here and the catch block
                                    // reports it.
                                    bankInfo.AcccountId = _driverStripeNotification.StripeAccountId;//Account ID
                                    responseViewModel = await RestService.Instance.AddBankDetails(bankInfo);
                                    // A null response is handled like a connectivity failure and
                                    // shows the check-internet message.
                                    if (responseViewModel != null)
                                    {
                                        if (responseViewModel.Status == true)
                                        {
                                            UserDialogs.Instance.HideLoading();
                                            // The success alert is awaited, so the driver
                                            // dismisses it before the page stack changes.
                                            await App.Current.MainPage.DisplayAlert(AppResources.TitleAlert, responseViewModel.Message, AppResources.Ok);
                                      
                                            // This runs before the refreshed account details are
                                            // fetched and a new AccountInfo page is pushed.
                                            Common.Instance.RemovePage("AccountInfo");
                                            // A second request reloads the Stripe account details.
                                            // A null result from it ends the flow with no further
                                            // alert.
                                            var serviceProviderRegisterResponseViewModel = await RestService.Instance.GetDriverStripeAccountDetails();
                                            if (serviceProviderRegisterResponseViewModel != null)
                                            {
                                                string strMsg = string.Empty;
                                                // Status true with a null Result also ends the flow
                                                // without an alert or navigation.
                                                if (serviceProviderRegisterResponseViewModel.Status == true)
                                                {
                                                    if (serviceProviderRegisterResponseViewModel.Result != null)
                                                    {
                                                        UserDialogs.Instance.HideLoading();
                                                        await App.Current.MainPage.Navigation.PushAsync(new AccountInfo(serviceProviderRegisterResponseViewModel.Result, null, "EditBankAccountInfo"));  // For Edit Account Info Page also
                                                    }
                                                }
                                                else if (serviceProviderRegisterResponseViewModel.StatusCode == AppConfig.Statuscode_InvalidAppVersion)
                                                {
                                                    // An outdated app version shows the update alert,
                                                    // then asks listeners on MasterDetailPageMessage to
                                                    // refresh through MessagingCenter.
                                                    UserDialogs.Instance.HideLoading();
                                                    await Common.Instance.ApplicationUpdateAlert(serviceProviderRegisterResponseViewModel.Message);
                                                    MessagingCenter.Send(new ServiceMessages.IntentMessage
                                                    {
                                                        Result = "RefreshList"
                                                    }, "MasterDetailPageMessage");
                                                }
                                                else
                                                {
                                                    // The message is chosen by priority: field errors
                                                    // first, then key messages, then the plain Message.
                                                    // If the chosen text is empty, the alert below falls
                                                    // back to cannotConnectToServer.
                                                    if(serviceProviderRegisterResponseViewModel.Errors != null && serviceProviderRegisterResponseViewModel.Errors.Count > 0){
                                                        strMsg = Common.Instance.GetValueFromKeyError(serviceProviderRegisterResponseViewModel.Errors);
                                                    }
                                                    else if(serviceProviderRegisterResponseViewModel.KeyMessage != null && serviceProviderRegisterResponseViewModel.KeyMessage.Count > 0)
                                                    {
                                                        strMsg = Common.Instance.GetValueFromKeyMessage(serviceProviderRegisterResponseViewModel.KeyMessage);
                                                    }
                                                    else
                                                    {
                                                        strMsg = serviceProviderRegisterResponseViewModel.Message;
                                                    }
                                                    UserDialogs.Instance.HideLoading();
                                                    // The refresh message is sent before the alert is
                                                    // awaited, so subscribers run before the driver sees
                                                    // the error.
                                                    MessagingCenter.Send(new ServiceMessages.IntentMessage
                                                    {
                                                        Result = "RefreshList"
                                                    }, "MasterDetailPageMessage");
                                                    if (!string.IsNullOrEmpty(strMsg))
                                                    {
                                                        await App.Current.MainPage.DisplayAlert(AppResources.TitleAlert, strMsg, AppResources.Ok);
                                                    }
                                                    else
                                                    {
                                                        await App.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.cannotConnectToServer, AppResources.Ok);
                                                    }
                                                }
                                            }
                                        }
                                        else if (responseViewModel.StatusCode == AppConfig.Statuscode_InvalidAppVersion)
                                        {
                                            // The add call reported an outdated app version.
                                            // Unlike the same case after the reload, no refresh
                                            // message is sent here.
                                            UserDialogs.Instance.HideLoading();
                                            await Common.Instance.ApplicationUpdateAlert(responseViewModel.Message);
                                        }
                                        else if (responseViewModel.Status == false)
                                        {
                                            UserDialogs.Instance.HideLoading();
                                            // Any other failure from the add call shows the
                                            // server's Message as it was returned.
                                            await App.Current.MainPage.DisplayAlert(AppResources.TitleAlert, responseViewModel.Message, AppResources.Ok);
                                        }
                                    }
                                    else
                                    {
                                        UserDialogs.Instance.HideLoading();
                                        await App.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.MsgCheckInternet, AppResources.Ok);
                                    }
                                }
                                // This is reached after every outcome of the token step, including
                                // the null-token case.
                                UserDialogs.Instance.HideLoading();
                            }
                            else
                            {
                                UserDialogs.Instance.HideLoading();
                                // This is reached when the confirm field differs from the account
                                // number. For example, the driver retyped the account number but
                                // left the masked confirm value in place.
                                await App.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.AccountAndConfirmAccountError, AppResources.Ok);
                            }
                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                            await App.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.EnterCorrectValueError, AppResources.Ok);
                        }
                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                        // ValidateFields returned false, meaning a required field is empty or
                        // validation threw.
                        await App.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.FillMandatoryFields, AppResources.Ok);
                    }
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    await App.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.MsgCheckInternet, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                // Any exception in the flow, including from the network or token calls, is
                // reported. The spinner is hidden so the screen is not left blocked.
                Common.Instance.SendExceptionMail(_strModuleName, ex);
                UserDialogs.Instance.HideLoading();
            }
        }
        /// <summary>
        /// Returns true only when holder name, routing number and account number are all non-empty.
        /// The confirm field is not required here, but it must equal the account number for
        /// IsAccNumberValidated. When it returns false, both flags keep their values from the
        /// previous call.
        /// </summary>
        private bool ValidateFields()
        {
            bool Status = false;
            try
            {
                if (!string.IsNullOrEmpty(AccountHolderName) && !string.IsNullOrEmpty(RoutingNumber) && !string.IsNullOrEmpty(AccountNumber))
                {
                    // This is plain ordinal string equality, so a difference only in spaces or
                    // letter case counts as a mismatch.
                    if (AccountNumber == CnfrmAccountNumber) IsAccNumberValidated = true;
                    else IsAccNumberValidated = false;

                    // Only an uppercase "X" counts, since Contains is case-sensitive. The holder
                    // name is not checked, so a real name with a capital X is accepted.
                    if (RoutingNumber.Contains("X") || AccountNumber.Contains("X"))
                        IsContainsEncodedValue = true;
                    else
                        IsContainsEncodedValue = false;

                    Status = true;
                }
            }
            catch (Exception ex)
            {
                // An exception leaves Status false, so the caller shows the mandatory-fields
                // alert.
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return Status;
        }
    }
}
