/*
 * Collects a bank account holder name, routing number and account number (typed twice) from a
 * bound form and, on submit, turns them into a Stripe bank token that is posted to the server.
 * SubmitCommand runs AddBankAccountSubmit, which checks the network, shows a loading dialog and
 * then calls ValidateFields. That call both reports whether all four fields are filled and sets
 * IsAccNumberValidated, which the submit path reads right after it, so the two must stay in that
 * order. The entered routing and account numbers go only to CreateBankToken; the record sent to
 * RestService carries the holder name, a fixed masked string and the token id. On success an alert
 * is shown and PaymentSetUpPage is pushed with the server result.
 */
using System;
using System.Windows.Input;
using Acr.UserDialogs;
using DranoZo.Validation;
using DranoZo.Models;
using Xamarin.Forms;
using DranoZo.Services;
using DranoZo.Helper;
using Stripe;
using DranoZo.ViewPages;
using DranoZo.Resx;
using System.Threading.Tasks;
using static DranoZo.Helper.ResourceFilesHelper;

namespace DranoZo.ViewModels
{
    public class AddBankAccountPageViewModel : ValidatableBase
    {
        #region Bindable Properties

        public ICommand SubmitCommand
        {
            get
            {
                // Each read builds a fresh Command around AddBankAccountSubmit; the lambda awaits
                // it, so any exception is handled by that method's own try/catch.
                return new Command(async () => await AddBankAccountSubmit());
            }
        }

        // AccountHolderName is private member of the AddBankAccount form.
        private string accountHolderName;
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
        // RoutingNumber is private member of the AddBankAccount form.
        private string routingNumber;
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
        // AccountNumber is private member of the AddBankAccount form.
        private string accountNumber;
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

        /// <summary>
        /// Set only by ValidateFields, to whether AccountNumber and CnfrmAccountNumber are equal
        /// under case-sensitive string ==. It keeps its old value when ValidateFields returns
        /// false, but the submit path reads it only after a true return, which has just refreshed
        /// it.
        /// </summary>
        bool IsAccNumberValidated = false;
        // CnfrmAccountNumber is private member of the AddBankAccount form.
        private string cnfrmAccountNumber;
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
        #endregion

        private string _accountToken = "";
        /// <summary>
        /// Stores the caller's token id in _accountToken and does nothing else, so the four form
        /// fields start null and ValidateFields returns false until all of them are entered.
        /// </summary>
        public AddBankAccountPageViewModel(string accountTokenID)
        {
            _accountToken = accountTokenID;
        }

        /// <summary>
        /// Passed with every exception report so that reports from this view model can be told
        /// apart.
        /// </summary>
        private static string _strModuleName = "AddBankAccountPageViewModel";

        #region Private Methods

        /// <summary>
        /// Ends in one alert per outcome: no network, empty fields, mismatched account numbers, a
        /// failed server status, a null server response (shown as a connectivity message) or
        /// success. A null token, or one with an empty id, skips the server call and only hides the
        /// loading dialog.
        /// </summary>
        private async Task AddBankAccountSubmit()
        {
            try
            {
                ResponseViewModel<DriverStripeNotification> response = null;

                bool isNetwork = EssentialHelper.Instance.IsNetworkAvailable();
                if (isNetwork)
                {
                    UserDialogs.Instance.ShowLoading(ResourceFilesHelper.GetStringResourceByName("MsgPbLoading"));

                    #region Api Calling
                    // Must run before IsAccNumberValidated is read below, because this call is
                    // what sets that flag for the current input.
                    bool validfield = ValidateFields();
                    if (validfield)
                    {

                        if (IsAccNumberValidated)
                        {
                            StripeTokenHelper _stripeHelper = new StripeTokenHelper();
                            // App.CurrentDriver is passed along with the holder name and the two
                            // entered numbers; this is the only call that receives the real
                            // routing and account numbers.
                            Token token = await _stripeHelper.CreateBankToken(App.CurrentDriver, AccountHolderName, RoutingNumber, AccountNumber);

                            if (token != null && !string.IsNullOrEmpty(token.Id))
                            {
                                BankInfo bankInfo = new BankInfo();
                                bankInfo.AccountHolderName = AccountHolderName;
                                // The server record gets the same masked string for routing,
                                // account and confirm fields; the bank details themselves reach
                                // the server only through BankToken.
                                bankInfo.RoutingNumber = "XXXXXXXXX";
                                bankInfo.AccountNumber = "XXXXXXXXX";
                                bankInfo.ConfirmAccountNumber = "XXXXXXXXX";
                                // An empty BankId is sent together with the new token.
                                bankInfo.BankId = string.Empty;
                                bankInfo.BankToken = token.Id;

                                response = await RestService.Instance.AddBankDetails(bankInfo);
                                if (response != null)
                                {
                                    // Status is tested first, so the invalid-version status code
                                    // is only looked at when Status is not true.
                                    if (response.Status == true)
                                    {
                                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(GetStringResourceByName("TitleAlert"), response.Message, GetStringResourceByName("Ok"));
                                        // An empty string is passed as the second PaymentSetUpPage
                                        // argument, where the debit flow passes
                                        // "AddDebitDetailsPage".
                                        await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new PaymentSetUpPage(response.Result, ""));
                                    }
                                    else if (response.StatusCode == AppConfig.Statuscode_InvalidAppVersion)
                                    {
                                        // Hidden before the update alert so the loading dialog
                                        // does not stay over it.
                                        UserDialogs.Instance.HideLoading();
                                        await Common.Instance.ApplicationUpdateAlert(response.Message);
                                    }
                                    else
                                    {
                                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(GetStringResourceByName("TitleAlert"), response.Message, GetStringResourceByName("Ok"));
                                    }
                                }
                                else
                                {
                                    // A null response from AddBankDetails is reported with the
                                    // same message as having no network.
                                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(GetStringResourceByName("TitleAlert"), GetStringResourceByName("MsgCheckInternet"), GetStringResourceByName("Ok"));
                                }
                            }
                            // Reached after every token outcome, including a null token, which
                            // therefore ends with no alert at all.
                            UserDialogs.Instance.HideLoading();
                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(GetStringResourceByName("TitleAlert"), GetStringResourceByName("AccountAndConfirmAccountError"), GetStringResourceByName("Ok"));

                        }
                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(GetStringResourceByName("TitleAlert"), GetStringResourceByName("FillMandatoryFields"), GetStringResourceByName("Ok"));

                    }

                    #endregion
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    await App.Current.MainPage.DisplayAlert(GetStringResourceByName("TitleAlert"), GetStringResourceByName("MsgCheckInternet"), GetStringResourceByName("Ok"));

                }

            }
            catch (Exception ex)
            {
                // Exceptions are reported, and the loading dialog is hidden so a throw after
                // ShowLoading does not leave the spinner showing.
                Common.Instance.SendExceptionMail(_strModuleName, ex);
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Returns true only when all four fields are non-empty and, as a side effect, sets
        /// IsAccNumberValidated; an exception is reported and yields false. Example: "123" and "123
        /// " are both non-empty, so this returns true, but the trailing space makes the flag false
        /// and the mismatch alert is shown.
        /// </summary>
        private bool ValidateFields()
        {
            try
            {
                if (!string.IsNullOrEmpty(AccountHolderName) && !string.IsNullOrEmpty(RoutingNumber) && !string.IsNullOrEmpty(AccountNumber) && !string.IsNullOrEmpty(CnfrmAccountNumber))
                {
                    IsAccNumberValidated = AccountNumber == CnfrmAccountNumber ? true : false;
                    return true;

                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return false;
        }

        #endregion
    }
}
