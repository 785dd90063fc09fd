/*
 * Collects debit card details (name, number, month, two-digit year, security code) and, on submit,
 * exchanges them for a Stripe card token in USD, then posts only the name and token id to the
 * server. AddSubmitCommand runs AddDebitCardInfoSubmit, which calls ValidateFields; that call sets
 * IsContainsEncodedValue and IsExpirydatevalidated, and through ValidateExpiryDate also
 * IsMonthvalidated, so the three flags reflect the current input only after it returns true. The
 * submit path then checks them in a fixed order, number, month, expiry, and shows the first
 * matching error. A failed response whose first key message has the code
 * "cardnotallowedinstantpay" opens InvalidCardPopUp sized to the main page.
 */
using Acr.UserDialogs;
using Rg.Plugins.Popup.Services;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.Services;
using DranoZo.Validation;
using DranoZo.ViewPages;
using Stripe;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using static DranoZo.Helper.ResourceFilesHelper;

namespace DranoZo.ViewModels
{
    /// <summary>
    /// AddDebitDetailsPageViewModel - This is viewmodel class for adding debit card details
    /// </summary>
    public class AddDebitDetailsPageViewModel : ValidatableBase
    {
        #region Bindable Properties

        public ICommand AddSubmitCommand
        {
            get
            {
                // Each read builds a fresh Command; the lambda awaits the submit, so its
                // exceptions land in that method's own catch.
                return new Command(async () => await AddDebitCardInfoSubmit());
            }
        }

        // NameOnCard is private member of the AddDebitCardInfo form.
        private string nameOnCard;
        public string NameOnCard
        {
            get
            {
                return nameOnCard;
            }
            set
            {
                SetProperty(ref nameOnCard, value);
            }
        }
        // CardNumber is private member of the AddDebitCardInfo form.
        private string cardNumber;
        public string CardNumber
        {
            get
            {
                return cardNumber;
            }
            set
            {
                SetProperty(ref cardNumber, value);
            }
        }
        /// <summary>
        /// True when CardNumber holds no capital 'X', so a masked value such as "XXXX4242" fails
        /// while a lowercase 'x' is not caught by this test.
        /// </summary>
        bool IsContainsEncodedValue = false;

        bool IsExpirydatevalidated = false;
        /// <summary>
        /// Set inside ValidateExpiryDate: false for a month outside 1 to 12, true otherwise.
        /// </summary>
        bool IsMonthvalidated = false;
        // Month is private member of the AddDebitCardInfo form.
        private string month;
        public string Month
        {
            get
            {
                return month;
            }
            set
            {
                SetProperty(ref month, value);
            }
        }
        // Year is private member of the AddDebitCardInfo form.
        private string year;
        public string Year
        {
            get
            {
                return year;
            }
            set
            {
                SetProperty(ref year, value);
            }
        }
        // SecurityCode is private member of the AddDebitCardInfo form.
        private string securityCode;
        public string SecurityCode
        {
            get
            {
                return securityCode;
            }
            set
            {
                SetProperty(ref securityCode, value);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Passed with every exception report so that reports from this view model can be told
        /// apart.
        /// </summary>
        private static string _strModuleName = "AddDebitDetailsPageViewModel";

        /// <summary>
        /// Every failure branch hides the loading dialog before it shows its alert; the catch
        /// hides it too when an exception is thrown.
        /// </summary>
        private async Task AddDebitCardInfoSubmit()
        {
            try
            {
                ResponseViewModel<DriverStripeNotification> response = null;

                bool isNetwork = EssentialHelper.Instance.IsNetworkAvailable();
                if (isNetwork)
                {
                    UserDialogs.Instance.ShowLoading(ResourceFilesHelper.GetStringResourceByName("MsgPbLoading"));

                    #region Api Calling
                    // Refreshes all three flags read below; reading them before this call would
                    // give the results of the previous submit.
                    bool validfield = ValidateFields();
                    if (validfield)
                    {
                        // The order decides which error wins: a masked number is reported before
                        // any date problem, and month 13 shows the month error even though the
                        // expiry check failed too.
                        if (IsContainsEncodedValue)
                        {
                            if (IsMonthvalidated)
                            {
                                if (IsExpirydatevalidated)
                                {
                                    StripeTokenHelper _stripeHelper = new StripeTokenHelper();
                                    // Month and Year go in as the raw typed strings with the
                                    // currency fixed to "usd"; the card number and security code
                                    // are handed only to this call.
                                    Token token = await _stripeHelper.CreateDebitCardToken(CardNumber, Year, Month, SecurityCode, "usd");
                                    if (token != null && !string.IsNullOrEmpty(token.Id))
                                    {
                                        // The server receives the name and the token id, not the
                                        // card number.
                                        DebitCardInfo debitInfo = new DebitCardInfo();
                                        debitInfo.NameOnCard = NameOnCard;
                                        debitInfo.DebitCardToken = token.Id;

                                        response = await RestService.Instance.AddDebitCard(debitInfo);
                                        if (response != null)
                                        {
                                            if (response.Status == true)
                                            {
                                                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(GetStringResourceByName("TitleAlert"), response.Message, GetStringResourceByName("Ok"));
                                                // The page name passed here lets PaymentSetUpPage
                                                // know it was reached from the debit card form.
                                                await Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(new PaymentSetUpPage(response.Result, "AddDebitDetailsPage"));
                                            }
                                            else if (response.StatusCode == AppConfig.Statuscode_InvalidAppVersion)
                                            {
                                                UserDialogs.Instance.HideLoading();
                                                await Common.Instance.ApplicationUpdateAlert(response.Message);
                                            }
                                            else if (response.KeyMessage?.Count > 0)
                                            {
                                                if (response.KeyMessage[0].Code == "cardnotallowedinstantpay")
                                                {
                                                    // Page Width and Height are doubles, so these casts
                                                    // drop the fraction before the values go to the
                                                    // popup.
                                                    int screenWidth = (int)Xamarin.Forms.Application.Current.MainPage.Width;
                                                    int screenHeight = (int)Xamarin.Forms.Application.Current.MainPage.Height;
                                                    // The second argument asks PopupNavigation to
                                                    // animate the push.
                                                    await PopupNavigation.Instance.PushAsync(new InvalidCardPopUp(screenWidth, screenHeight, response.KeyMessage[0].Message), true);
                                                }
                                            }
                                            else
                                            {
                                                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(GetStringResourceByName("TitleAlert"), response.Message, GetStringResourceByName("Ok"));
                                            }
                                        }
                                        else
                                        {
                                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(GetStringResourceByName("TitleAlert"), GetStringResourceByName("MsgCheckInternet"), GetStringResourceByName("Ok"));
                                        }
                                    }
                                    // Reached after every token outcome, so a null token or empty
                                    // id hides the dialog without any alert.
                                    UserDialogs.Instance.HideLoading();
                                }
                                else
                                {
                                    UserDialogs.Instance.HideLoading();
                                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(GetStringResourceByName("TitleAlert"), GetStringResourceByName("ExpirationDateError"), GetStringResourceByName("Ok"));

                                }
                            }
                            else
                            {
                                UserDialogs.Instance.HideLoading();
                                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(GetStringResourceByName("TitleAlert"), GetStringResourceByName("ValidMonthError"), GetStringResourceByName("Ok"));

                            }
                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(GetStringResourceByName("TitleAlert"), GetStringResourceByName("EnterCorrectValueError"), GetStringResourceByName("Ok"));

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
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Returns true when all five fields are non-empty, whether or not the card checks pass;
        /// their results go into the flags instead. An exception, such as a non-numeric Month or
        /// Year that Convert.ToInt32 rejects inside ValidateExpiryDate, is reported and gives
        /// false, so the user sees the mandatory-fields alert.
        /// </summary>
        private bool ValidateFields()
        {
            try
            {
                if (!string.IsNullOrEmpty(NameOnCard) && !string.IsNullOrEmpty(CardNumber) && !string.IsNullOrEmpty(SecurityCode) && !string.IsNullOrEmpty(Month) && !string.IsNullOrEmpty(Year))
                {
                    // Contains is case-sensitive here, matching only capital 'X'.
                    IsContainsEncodedValue = CardNumber.Contains("X") ? false : true;

                    IsExpirydatevalidated = ValidateExpiryDate();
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

        /// <summary>
        /// Builds the expiry as the start of the day after the last day of the given month of 20YY.
        /// Example: the input "02"/"27" gives 1 Mar 2027. The card passes only while that moment is
        /// later than now.
        /// </summary>
        private bool ValidateExpiryDate()
        {
            if (!string.IsNullOrEmpty(Month) && !string.IsNullOrEmpty(Year))
            {
                // Stays DateTime.MinValue when the month is out of range, so the comparison below
                // fails and false is returned.
                DateTime dtExpiry = new DateTime();
                int month = Convert.ToInt32(Month);
                // The year is prefixed with "20", so "30" becomes 2030. A four-digit entry such as
                // "2030" becomes 202030, which DaysInMonth rejects with
                // ArgumentOutOfRangeException, caught and reported in ValidateFields.
                int year = Convert.ToInt32("20" + Year);
                if (month >= 1 && month <= 12)
                {
                    dtExpiry = new DateTime(year, month, DateTime.DaysInMonth(year, month)).AddDays(1);
                    IsMonthvalidated = true;
                }
                else
                    IsMonthvalidated = false;
                // DateTime.Now is local time, so a card stops passing at local midnight when the
                // day after its month's last day begins.
                if (dtExpiry > DateTime.Now)
                {
                    return true;
                }
            }
            // Also reached when Month or Year is empty, although ValidateFields only calls this
            // after checking both are filled.
            return false;
        }
        #endregion
    }
}
