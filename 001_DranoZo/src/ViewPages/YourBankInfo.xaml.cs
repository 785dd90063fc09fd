/*
 * Collects bank-account holder details: address, state, postal code, SSN, name and date of birth.
 * The constructor localizes every label and placeholder and binds the page to a view model built
 * from the given notification. An underlined "here" span opens the bank terms URL in the system
 * browser, but only for absolute http or https addresses. Date of birth arrives through
 * MessagingCenter: tapping the date field toggles a date popup, and that popup's "DatePickerDate"
 * message writes the date into the view model and the label. Most handlers report exceptions
 * through Common.Instance.SendExceptionMail instead of rethrowing.
 */
using System;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Resx;
using System.Windows.Input;
using DranoZo.ViewModels;
using Rg.Plugins.Popup.Services;
using Acr.UserDialogs;
using DranoZo.ServiceMessages;

namespace DranoZo.ViewPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class YourBankInfo : ContentPage
    {
        /// <summary>
        /// Assigned only when the constructor receives a non-null notification.
        /// </summary>
        private YourBankInfoPageViewModel vm;
        /// <summary>
        /// Tag sent with every exception report and with screen tracking; it is static so the field
        /// initializer below can use it.
        /// </summary>
        private static readonly string _strModuleName = "YourBankInfo";

        /// <summary>
        /// Runs the same terms-link launch as Here_Tapped, wrapped as a command. It uses only
        /// static members, which a field initializer requires.
        /// </summary>
        private readonly ICommand _navigationCommand = new Command(() =>
        {
            try
            {
                Uri linkUri;
                string linkUrl = Common.Instance.GetBankTermsAndConditionsUrl();
                // UriKind.Absolute rejects relative or malformed strings before the scheme is
                // checked.
                if (Uri.TryCreate(linkUrl, UriKind.Absolute, out linkUri))
                {
                    // Only web links are launched, so a scheme such as file or mailto is ignored.
                    if (linkUri.Scheme == Uri.UriSchemeHttp || linkUri.Scheme == Uri.UriSchemeHttps)
                    {
                        // The returned task is not awaited, so the command returns at once.
                        Launcher.OpenAsync(new Uri(linkUrl));
                    }
                }
            }
            catch (Exception e)
            {
                Common.Instance.SendExceptionMail(_strModuleName, e);
            }
        });

        public YourBankInfo(DriverStripeNotification driverStripeNotification)
        {
            try
            {
                InitializeComponent();
                // Registered before the view model exists; the date handler reads vm only when a
                // message arrives.
                SubscribeMessage();
                Title = AppResources.AddBankDetails;
                txtYourInfo.Text = AppResources.YourInfo;
                entAddress.Placeholder = AppResources.YourAddress;
                entCity.Placeholder = AppResources.YourCity;
                pkrState.Title = AppResources.YourState;
                entPostalCode.Placeholder = AppResources.YourPostalCode;
                entSSN.Placeholder = AppResources.FullSSN;
                entFirstName.Placeholder = AppResources.SignFirstName;
                entLastName.Placeholder = AppResources.SignLastName;
                btnNext.Text = AppResources.Next;
                // Kept as its own span after the terms text so that only the word "here" is
                // underlined.
                Span Here = new Span()
                {
                    Text = AppResources.Here,
                    TextDecorations = TextDecorations.Underline
                };
                FormattedString formattedString = new FormattedString();
                formattedString.Spans.Add(new Span() { Text = AppResources.AddBankAccountTermsAndConditions });
                formattedString.Spans.Add(Here);
                lblTermsandCondition.FormattedText = formattedString;
                // With a null notification, no view model is created and BindingContext is left
                // unset.
                if (driverStripeNotification != null)
                {
                    vm = new YourBankInfoPageViewModel(driverStripeNotification);
                    BindingContext = vm;
                }
                // Runs after Title is set, so the localized title is what gets tracked.
                App.EventTrackereventTracker.SendScreenName(Title, _strModuleName);
            }
            catch (Exception e)
            {
                Common.Instance.SendExceptionMail(_strModuleName, e);
            }
        }

        private void Here_Tapped(object sender, EventArgs e)
        {
            try
            {
                Uri linkUri;
                string linkUrl = Common.Instance.GetBankTermsAndConditionsUrl();
                if (Uri.TryCreate(linkUrl, UriKind.Absolute, out linkUri))
                {
                    if (linkUri.Scheme == Uri.UriSchemeHttp || linkUri.Scheme == Uri.UriSchemeHttps)
                    {
                        Launcher.OpenAsync(new Uri(linkUrl));
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        #region Subscribe Unsubscribe Workflow        
        private void SubscribeMessage()
        {
            // Removing any earlier registration first means repeated calls leave one handler for
            // this page, not several.
            UnsubscribeMessage();
            MessagingCenter.Subscribe<IntentMessage>(this, "DatePickerDate", (message) =>
            {
                try
                {
                    if (message != null)
                    {
                        DateTime date = (DateTime)message.Result;
                        // DateTime.MinValue means no date was chosen and leaves the view model and
                        // label unchanged.
                        if (date != DateTime.MinValue)
                        {
                            vm.DateOfBirth = date.Date;
                            lblDOB.TextColor = Color.Black;
                            // 5 March 1990 shows as "03/05/1990"; "/" is replaced by the current
                            // culture's date separator.
                            lblDOB.Text = date.Date.ToString("MM/dd/yyyy");
                        }
                    }
                }
                catch (Exception)
                {

                }
            });
        }

        private void UnsubscribeMessage()
        {
            MessagingCenter.Unsubscribe<IntentMessage>(this, "DatePickerDate");
        }

        private void PkrDateOfBirth_DateSelected(object sender, DateChangedEventArgs e)
        {
        }

        private void PkrState_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Nothing is copied while the selection is cleared.
                if (pkrState.SelectedItem != null)
                {
                    // Overwrites the user's pick with the view model's SelectedState.
                    pkrState.SelectedItem = vm.SelectedState;
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        private async void DatePicker_Tapped(object sender, EventArgs e)
        {
            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                // The cast truncates the page size in device-independent units, so 411.4 becomes
                // 411; the popup receives these values.
                int width = (int)Application.Current.MainPage.Width;
                int height = (int)Application.Current.MainPage.Height;
                
                // A null stack counts as empty. If any popup is open, the top one is closed;
                // otherwise a new date popup is pushed.
                if ((PopupNavigation.Instance.PopupStack == null ? 0 : PopupNavigation.Instance.PopupStack.Count) > 0)
                {
                    await PopupNavigation.Instance.PopAsync(true);
                }
                else
                {
                    await PopupNavigation.Instance.PushAsync(new DateDropDownPickerPopUp(width, height), true);
                }
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                // Hidden here as well, so a failed push or pop does not leave the loading
                // indicator on screen.
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        #endregion
    }
}
