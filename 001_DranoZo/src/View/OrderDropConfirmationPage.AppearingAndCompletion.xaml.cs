/*
 * Fills a delivery confirmation page from the current order and handles two of its actions. On the
 * first appearance after construction it sets the age-verification date, layout heights,
 * cold-chain timer visibility, title, slide labels and customer details. Every appearance shows
 * loading, logs, resubscribes messages, restarts the disable-button timer and reloads config
 * settings if none are held. Slide_CompleteOrder saves the ongoing delivery, may show an earnings
 * popup, marks the job delivered, stores it, stops the tracking timers and replaces the app's root
 * page. BtnReturnOrder_Clicked checks location permission and asks for a yes before opening the
 * return reason page.
 */
using Acr.UserDialogs;
using ImageCircle.Forms.Plugin.Abstractions;
using Newtonsoft.Json;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Services;
using SignaturePad.Forms;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.Services;
using DranoZo.ViewModels;
using DranoZo.ViewPages;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.View
{
    public partial class OrderDropConfirmationPage : ContentPage
    {
        #region Overridden Method  
        protected override async void OnAppearing()
        {
            try
            {
                // Both the success path and the catch block hide this loading indicator, so an
                // exception anywhere below still clears it.
                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "OnAppearing", "OnAppearing event called", "");
                base.OnAppearing();
                SubscribeMessage();
                _disableButtonTimer?.Start();
                // This one-time setup runs only while the flag is true; it is cleared at the end
                // of the block, so later appearances skip it.
                if (_isConstructorCall)
                {
                    // The legal age is negated to go back in time: with an age of 21 the offset is
                    // -21, and the label shows the date exactly 21 years before now, such as the
                    // month name, a two-digit day and a four-digit year.
                    int ageOffset = _legaldrinkingAge * -1;
                    DateTime dt = DateTime.Now.AddYears(ageOffset);
                    string strDate = dt.ToString("MMMM dd, yyyy");
                    textAgeVerificationDate.Text = strDate;
                    // Heights scale with screen width: a width of 400 gives 188 for the comment
                    // area and 180 for the signature pad.
                    CommentStack.HeightRequest = _screenWidth * 0.47;
                    signaturepadStack.HeightRequest = _screenWidth * 0.45;
                    SetAlcoholCheckView();
                    LoadSignatureImage(_signImageByte);
                    if (_currentOrder != null)
                    {
                        if (_jobViewModel.IsColdComplianceActive(_jobViewModel))
                        {                              
                          // The timer shows only when cold compliance is active and the order's
                          // flag equals "yes" in any letter case; a null or empty flag hides it.
                          TimerStack.IsVisible = !string.IsNullOrEmpty(_currentOrder.ColdChainCompliance) && _currentOrder.ColdChainCompliance.ToLower().Equals("yes");
                        }
                        else
                        {
                            TimerStack.IsVisible = false;
                        }
                        if (!string.IsNullOrEmpty(_currentOrder.DeliveryWindowEndtAt))
                        {
                            DateTime orderdeliverytime = Convert.ToDateTime(_currentOrder.DeliveryWindowEndtAt);
                            string strdelevrytime = orderdeliverytime.ToString("hh:mm tt");
                        }

                        // A null order list compares as false here, so it falls through to the
                        // single-order title without the order index.
                        if (_orderList?.Count > 1)
                        {
                            Title = string.Format("{0} {1} {2} {3}", AppResources.TitleDeliverOrder, orderIndex, AppResources.LblBy, _currentOrder.LblDeliveryWindowEndtAt);
                        }
                        else
                        {
                            Title = AppResources.TitleDeliverOrder + " " + AppResources.LblBy + " " + _currentOrder.LblDeliveryWindowEndtAt;
                        }
                        label_SlideToCompleteOrder.Text = AppResources.OrderDropConfirmationSlideToComplete + " " + _currentOrder.OrderWithoutPartnerID;
                        label_SlideToReturnOrder.Text = AppResources.SlideToReturnOrder;
                        label_SlideToCloseOrder.Text = AppResources.ProblemWithOrder;

                        Color customerNameTextColor = (Color)Application.Current.Resources["TextGrayColor"];
                        double customerAddressFontSize = textCustomerAddress.FontSize;

                        textCustomerName.Text = _currentOrder.CustomeName_LastInitialName;
                        textCustomerAddress.Text = _currentOrder.DeliveryAddress;
                        textCustomerAddress.BindingContext = _currentOrder;
                        LoadDeliveryNotes();
                        App.EventTrackereventTracker.SendScreenName(this.Title, _strModuleName);
                    }
                    // A resumed pending delivery has its back button removed, so the driver cannot
                    // navigate back from this page.
                    if (IsResumePendingDelivery)
                    {
                        NavigationPage.SetHasBackButton(this, false);
                        NavigationPage.SetBackButtonTitle(this, string.Empty);
                    }
                    _isConstructorCall = false;
                }
                // This check sits outside the one-time block, so missing settings are fetched on
                // any appearance.
                if (App.AppConfigSetting == null)
                {
                    await Common.Instance.UpdateConfigSettingsAsync();
                }
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex, "");
            }
        }
        #endregion

        private async Task Slide_CompleteOrder(JobViewModel jvm, ResponseViewModel<JobEventResponseViewModel> eventResponse)
        {
            // The delivery is saved once before the fees lookup and again after the status becomes
            // "delivered".
            await Common.Instance.SetOngoingDeliveryDetails(jvm, "ThankYouPage", jvm.ListOfOrders, true, true, true, false, -1, "", "", "", "", "");

            bool isContractor = App.CurrentDriver != null && App.CurrentDriver.IsContractorDriver;
            DriverFees driverFees = await Common.Instance.LoadDeliveryFees(eventResponse, jvm.JobId);

            bool canShowPopUp = driverFees != null;
            // Zero counts as a valid fee, so the popup shows for a fee of 0. It is not shown for
            // contractor drivers or when no fees are returned.
            if (!isContractor && canShowPopUp && driverFees.DeliveryFee >= 0)
            {
                // The popup push is queued on the main thread and not awaited, so completion
                // continues at once.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var pg = new DeliveryEarningsPage(driverFees);
                    await PopupNavigation.Instance.PushAsync(pg, false);
                });
            }

            jvm.JobStatus = "delivered";
            await Common.Instance.SetOngoingDeliveryDetails(jvm, "ThankYouPage", jvm.ListOfOrders, true, true, true, false, -1, "", "", "", "", "");
            Models.Job job = App.Database.Job.ConvertJobToJobViewModel(jvm);
            // Blocking on Result waits for the local insert to finish before the beacon data is
            // updated; the returned value is discarded.
            _ = App.Database.Job.InsertAsync(job).Result;
            UpdateDriverLocationBeconTimer.Instance.UpdatedOrderEventStatusData(jvm);

            // Both timers are stopped only after the final order status data has been handed to
            // the beacon timer.
            UpdateDriverLocationBeconTimer.Instance.StopLocationBeconTimer();
            DeliveryTimeWindow.Instance.StopDeliveryWindowTimer();

            NavigationPage rootPage = new NavigationPage(new MenuPage())
            {
                BarBackgroundColor = Color.FromHex("#1B75BC"),
                BarTextColor = Color.FromHex("#FFFFFF")
            };
            // Assigning a new root page discards the current navigation stack, including this
            // page.
            Application.Current.MainPage = rootPage;
        }


        private async void BtnReturnOrder_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Without location permission, the action stops after the alert and no
                // confirmation is asked.
                if (App.IslocationPermissionAllow == false)
                {
                    var msg = Common.Instance.GetLocationPermissionMessage();
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, msg, AppResources.Ok);
                    return;
                }
                var result = await DisplayAlert(AppResources.TitleAlert, AppResources.ReturnOrderConfirmMessage, AppResources.FlagYes, AppResources.FlagNo);
                if (result)
                {
                    // The page is pushed on the main page's navigation, with the current job and
                    // order ID passed in.
                    await Application.Current.MainPage.Navigation.PushAsync(new OrderReturnReasonPage(_jobViewModel, _currentOrder.OrderID, false, "", ""));
                }
            }
            catch (Exception ex)
            {
                // The error is reported by exception mail and not rethrown, so the click ends
                // silently.
                Common.Instance.SendExceptionMail(_strModuleName, ex, "");
            }
        }
    }
}
