/*
 * Shows a driver's saved personal and bank payout details as read-only fields, filled from the
 * DriverStripeNotification handed to the constructor, and offers two ways to edit them. The
 * constructor removes up to two named pages from navigation, sets localized captions, fills the
 * fields and sends the screen name for tracking. Edit info passes the same notification object on
 * to EditYourInfo. Edit bank instead fetches fresh details from the server before opening
 * EditBankAccountInfo, and on failure shows an alert and sends a "RefreshList" message. Exceptions
 * in any step are reported through SendExceptionMail rather than shown to the user.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DranoZo.Resx;
using DranoZo.Helper;
using Acr.UserDialogs;
using System.Net;
using DranoZo.Services;
using DranoZo.Models;
using DranoZo.ViewModels;
using DranoZo.ServiceMessages;

namespace DranoZo.ViewPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AccountInfo : ContentPage
    {
        /// <summary>
        /// Holds the object received by the constructor so the edit-info handler can pass it on; it
        /// stays null when the constructor receives null.
        /// </summary>
        private DriverStripeNotification _driverStripeNotification;
        /// <summary>
        /// Used both as the screen-tracking module name and as the source tag in exception reports.
        /// </summary>
        readonly string _strModuleName = "AccountInfo";

        /// <summary>
        /// removPageName1 and removPageName2 go to Common.Instance.RemovePage before anything is
        /// shown; both default to empty strings.
        /// </summary>
        public AccountInfo(DriverStripeNotification driverStripeNotification, StripeAccountResponse stripeAccountResponse = null, string removPageName1 ="",string removPageName2 = "")
        {
            try
            {
                // Must run first, because every label and field used below is created by the XAML.
                InitializeComponent();
                Common.Instance.RemovePage(removPageName1);
                Common.Instance.RemovePage(removPageName2);
                Title = AppResources.RetunToBanking;

                // With a null notification only the title is set; captions keep their XAML
                // defaults and no screen name is tracked.
                if (driverStripeNotification != null)
                {
                    _driverStripeNotification = driverStripeNotification;

                    txtYourInfo.Text = AppResources.AccountInfo;
                    lblFirstName.Text = AppResources.SignFirstName;
                    lblLastName.Text = AppResources.SignLastName;
                    lblSSN.Text = AppResources.YourInfoSSN;
                    lblDOB.Text = AppResources.YourInfoDOB;
                    lblAddress.Text = AppResources.YourInfoAddress;
                    lblCity.Text = AppResources.YourCity;
                    lblState.Text = AppResources.YourInfoState;
                    lblPostalCode.Text = AppResources.YourInfoPostalCode;

                    lblAccountHolder.Text = AppResources.YourInfoAccountHolder;
                    lblBankName.Text = AppResources.YourInfoBankName;
                    lblAccountNumber.Text = AppResources.YourInfoAccountNumber;
                    lblRoutingNumber.Text = AppResources.YourInfoRoutingNumber;
                    btnEditInfo.Text = AppResources.EditInfo;
                    // The bank and account blocks are checked separately, so either half of the
                    // screen can be filled while the other stays blank.
                    if (_driverStripeNotification.StripeBankDetails != null)
                    {
                        txtAccountHolder.Text = _driverStripeNotification.StripeBankDetails.AccountHolderName;
                        txtBankName.Text = _driverStripeNotification.StripeBankDetails.BankName;
                        // The stored number is appended after a fixed eight-X prefix, e.g.
                        // AccountNumber "6789" displays as "XXXXXXXX6789".
                        txtAccountNumber.Text = "XXXXXXXX" + _driverStripeNotification.StripeBankDetails.AccountNumber;
                        txtRoutingNumber.Text = _driverStripeNotification.StripeBankDetails.RoutingNumber;
                    }
                    if (driverStripeNotification.StripeAccountDetails != null)
                    {
                        // Only the field shows the fixed mask; the stored SSNLast4 stays on the
                        // shared object for EditYourInfo.
                        txtFirstName.Text = _driverStripeNotification.StripeAccountDetails.FirstName;
                        txtLastName.Text = _driverStripeNotification.StripeAccountDetails.LastName;
                        txtSSN.Text = "XXX-XX-XXXX";
                        // DateOfBirth can be missing, and the null-conditional then leaves the
                        // field empty; 5 March 1990 shows as "03/05/1990", with "/" taken from the
                        // current culture's date separator.
                        txtDOB.Text = _driverStripeNotification.StripeAccountDetails.DateOfBirth?.ToString("MM/dd/yyyy");
                        txtAddress.Text = _driverStripeNotification.StripeAccountDetails.AddressLine1;
                        txtCity.Text = _driverStripeNotification.StripeAccountDetails.City;
                        txtState.Text = _driverStripeNotification.StripeAccountDetails.State;
                        txtPostalCode.Text = _driverStripeNotification.StripeAccountDetails.Zip;
                    }
                    btnEditBank.Text = AppResources.EditBank;

                    App.EventTrackereventTracker.SendScreenName(Title, _strModuleName);
                }
            }
            catch (Exception ex)
            {
                // A failure partway through leaves the page built with whichever fields were
                // already set.
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        async void btnEditInfo_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The loading indicator covers the push and is hidden once the new page is on the
                // stack.
                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                await Application.Current.MainPage.Navigation.PushAsync(new EditYourInfo(_driverStripeNotification));

                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        async void btnEditBank_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Connectivity is checked before any request; offline, only the MsgCheckInternet
                // alert appears, with no loading indicator.
                if (EssentialHelper.Instance.IsNetworkAvailable())
                {
                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);

                    // Requests current details from the server instead of reusing
                    // _driverStripeNotification, so the bank edit page starts from what the server
                    // holds now.
                    ResponseViewModel<DriverStripeNotification> driverStripeResponse = await RestService.Instance.GetDriverStripeAccountDetails();

                    if (driverStripeResponse != null)
                    {
                        var message = string.Empty;

                        // A successful status with a null Result opens nothing; the user stays
                        // here and the indicator is hidden further down.
                        if (driverStripeResponse.Status)
                        {
                            if (driverStripeResponse.Result != null)
                            {
                                // Hidden before the push so the indicator does not sit over the
                                // new page.
                                UserDialogs.Instance.HideLoading();
                                await Application.Current.MainPage.Navigation.PushAsync(new EditBankAccountInfo(driverStripeResponse.Result));
                            }
                        }
                        else
                        {
                            // HTTP 406 is handled apart from other failures: the server's message
                            // goes to ApplicationUpdateAlert, and the master-detail page is told
                            // to refresh.
                            if (driverStripeResponse.StatusCode == (int)HttpStatusCode.NotAcceptable)
                            {
                                UserDialogs.Instance.HideLoading();
                                await Common.Instance.ApplicationUpdateAlert(driverStripeResponse.Message);
                                MessagingCenter.Send(new IntentMessage { Result = "RefreshList" }, "MasterDetailPageMessage");
                            }
                            else
                            {
                                // Message priority is the Errors list first, then KeyMessage, then
                                // the plain Message text.
                                if (driverStripeResponse.Errors != null && driverStripeResponse.Errors.Count > 0)
                                {
                                    message = Common.Instance.GetValueFromKeyError(driverStripeResponse.Errors);
                                }
                                else if (driverStripeResponse.KeyMessage != null && driverStripeResponse.KeyMessage.Count > 0)
                                {
                                    message = Common.Instance.GetValueFromKeyMessage(driverStripeResponse.KeyMessage);
                                }
                                else
                                {
                                    message = driverStripeResponse.Message;
                                }
                                UserDialogs.Instance.HideLoading();
                                MessagingCenter.Send(new IntentMessage { Result = "RefreshList" }, "MasterDetailPageMessage");

                                // When all three sources give an empty message, the generic
                                // cannotConnectToServer text is shown instead.
                                if (!string.IsNullOrEmpty(message))
                                {
                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, message, AppResources.Ok);
                                }
                                else
                                {
                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.cannotConnectToServer, AppResources.Ok);
                                }
                            }
                        }
                    }
                    // Also covers the paths that hid nothing earlier, namely a null response or a
                    // success with a null Result.
                    UserDialogs.Instance.HideLoading();
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.MsgCheckInternet, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                // Also catches failures from the request, the alerts and the navigation push,
                // which are reported instead of surfacing.
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
    }
}
