/*
 * Backs a screen that shows a driver's stored debit card from their Stripe details in masked form.
 * The constructor copies the card details out of the notification. It prefixes the card number
 * with X characters, sets the security code to XXX and joins month and year into one expiry
 * string. SubmitCommand does not send any of these values. It only pushes AddDebitDetailsPage.
 */
using System;
using System.Windows.Input;
using System.Threading.Tasks;
using Xamarin.Forms;
using Acr.UserDialogs;
using DranoZo.Helper;
using DranoZo.Models;
using Stripe;
using DranoZo.Resx;
using DranoZo.Services;
using DranoZo.ServiceMessages;
using DranoZo.ViewModels;
using DranoZo.Validation;
using DranoZo.ViewPages;

namespace DranoZo.ViewModels
{
    public class EditDailyPayPageViewModel : ValidatableBase
    {

        private string nameOnCard;
        private string debitCardType;
        private string cardNumber;
        private string month;
        private string year;
        private string securityCode;
        private string expirationDate;
        private bool IsContainsEncodedValue;
        private bool IsExpirydatevalidated;
        private bool IsMonthvalidated;

        /// <summary>
        /// Passed as the module label in every exception report from this class.
        /// </summary>
        private readonly string _strModuleName = "EditDailyPayPageViewModel";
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

        public string DebitCardType
        {
            get
            {
                return debitCardType;
            }
            set
            {
                SetProperty(ref debitCardType, value);
            }
        }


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
        public string ExpirationDate
        {
            get
            {
                return expirationDate;
            }
            set
            {
                SetProperty(ref expirationDate, value);
            }
        }

        private DriverStripeNotification _driverStripeNotification;

        /// <summary>
        /// Each read builds a new Command that runs DebitCardSubmit.
        /// </summary>
        public ICommand SubmitCommand
        {
            get
            {
                return new Command(async () => await DebitCardSubmit());
            }
        }

        /// <summary>
        /// With a null notification, every field stays null. A null StripeCardDetails throws on the
        /// first access, and the catch reports it, leaving all fields unset.
        /// </summary>
        public EditDailyPayPageViewModel(DriverStripeNotification driverStripeNotification, Datum datum)
        {
            try
            {
                if (driverStripeNotification != null)
                {
                    _driverStripeNotification = driverStripeNotification;
                    // This writes the mask into the caller's card details object itself, so any
                    // other holder of that notification also sees XXX afterwards.
                    driverStripeNotification.StripeCardDetails.SecurityCode = "XXX";
                    NameOnCard = driverStripeNotification.StripeCardDetails.NameOnCard;
                    DebitCardType = driverStripeNotification.StripeCardDetails.CardType;
                    // Example: a stored card number of 4242 shows as XXXXXXXXXXX4242.
                    CardNumber = "XXXXXXXXXXX" + driverStripeNotification.StripeCardDetails.CardNumber;
                    SecurityCode = driverStripeNotification.StripeCardDetails.SecurityCode;
                    // Month and year are joined with a slash, so 7 and 2026 give 7/2026. No zero
                    // padding is added.
                    ExpirationDate = driverStripeNotification.StripeCardDetails.Month + "/" + driverStripeNotification.StripeCardDetails.Year;
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }


        /// <summary>
        /// Pushes a new AddDebitDetailsPage without passing any of the shown values. A navigation
        /// failure is reported and swallowed.
        /// </summary>
        private async Task DebitCardSubmit()
        {
            try
            {
                await App.Current.MainPage.Navigation.PushAsync(new AddDebitDetailsPage());

            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
    }


}
