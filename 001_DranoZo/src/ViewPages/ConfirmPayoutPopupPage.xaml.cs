/*
 * Shows a popup that asks the driver to confirm a cash-out and reports the outcome to listeners
 * through MessagingCenter under "CashOutProcessResponse". Dismissing sends an IntentMessage whose
 * Result is false. Confirming calls RestService's CashOutDriverPayment, shows the server's
 * message, then sends a CashOutResponse built from the reply and closes the popup. A missing
 * network or a null reply shows an alert and leaves the popup open.
 */
using Acr.UserDialogs;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.Services;
using DranoZo.ServiceMessages;
using DranoZo.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.ViewPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmPayoutPopupPage : PopupPage
    {
        private const string _strModuleName = "ConfirmPayoutPopupPage";

        int _pageWidth = 0;
        int _pageHeight = 0;

        public String _orderTipIds = "";

        public ConfirmPayoutPopupPage(WeekEarnings ThisWeekEarning, int pageWidth, int pageHeight)
        {
            InitializeComponent();
            this._pageWidth = pageWidth;
            this._pageHeight = pageHeight;

            // LoadUI must run after InitializeComponent, because it sets properties on the named
            // controls that call creates.
            LoadUI();

            this.btnCashOut.Text = AppResources.EarninigsCashOut;
            this.btnDissmiss.Text = AppResources.ConfirmPayoutDissmiss;
            this.lblTitle.Text = AppResources.ConfirmCashout;
            this.lblInfo.Text = AppResources.ConfirmPayoutInstruction;
            this.lblTip.Text = AppResources.ConfirmPayoutTip;
            // Reports the screen by the localized title, so it has to come after lblTitle.Text is
            // assigned.
            App.EventTrackereventTracker.SendScreenName(lblTitle.Text, _strModuleName);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        private void LoadUI()
        {
            try
            {
                this.btnCashOut.WidthRequest = _pageWidth;
                this.btnDissmiss.WidthRequest = _pageWidth;

                // The popup content takes 88% of the page width, and the remaining 12% is split
                // evenly into left and right padding. For a width of 400 this gives a content
                // width of 352 and a gap of 24 on each side.
                double popWidth = _pageWidth * 0.88;

                double hGap = (_pageWidth - popWidth) / 2;

                this.ParentLayout.Padding = new Thickness(hGap, 0, hGap, 0);
            }
            catch (Exception)
            {
            }
        }

        async private void BtnDissmiss_Clicked(object sender, EventArgs e)
        {
            IntentMessage dataReceivedFromService = new IntentMessage()
            {
                Result = false
            };

            // The message is sent before the popup closes, so listeners learn that no cash-out was
            // made.
            MessagingCenter.Send(dataReceivedFromService, "CashOutProcessResponse");
            await PopupNavigation.Instance.PopAsync();
        }

        async private void BtnCashOut_Clicked(object sender, EventArgs e)
        {
            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);

                if (EssentialHelper.Instance.IsNetworkAvailable())
                {
                    var cashoutResponse = await RestService.Instance.CashOutDriverPayment();

                    if (cashoutResponse != null)
                    {
                        var result = new CashOutResponse();

                        result.Payout = cashoutResponse.Result;
                        // A null or empty server message is stored as an empty string in the
                        // result.
                        result.Message = string.IsNullOrEmpty(cashoutResponse.Message) ? "" : cashoutResponse.Message;
                        result.RequestSuccessStatus = cashoutResponse.Status;

                        IntentMessage dataReceivedFromService = new IntentMessage()
                        {
                            Result = result
                        };

                        // The loading indicator is hidden so the alert can be seen. It is shown
                        // again while the result is sent and the popup closes, and this method
                        // does not hide it again on that path.
                        UserDialogs.Instance.HideLoading();
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, cashoutResponse.Message, AppResources.Ok);

                        UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                        MessagingCenter.Send(dataReceivedFromService, "CashOutProcessResponse");
                        await PopupNavigation.Instance.PopAsync();
                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.cannotConnectToServer, AppResources.Ok);
                    }

                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                }
            }
            catch (Exception)
            {
                // An exception only clears the loading indicator. No message is sent and the popup
                // stays open.
                UserDialogs.Instance.HideLoading();
            }
        }
    }
}
