/*
 * Handles the user actions on an order drop-off confirmation page: calling or texting the
 * customer's masked number, capturing a signature, taking or removing a contactless-delivery proof
 * photo, reporting a delay, copying an address and sliding to close the order. The handlers share
 * page state such as _currentOrder, _jobViewModel, the signature stream and bytes, and
 * _semaphoreSlim. Whether a proof photo is present is shown by switching BtnTakePhoto and
 * ImgContainer visibility as a pair, and the close and remove handlers read that pair back.
 * Delivery events ("delivered", "abnormaltermination") go through
 * RestService.JobEvents_ResponseAsync with a UTC timestamp and the driver's token.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using SignaturePad.Forms;
using DranoZo.DependencyServices.Devices;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.Services;
using DranoZo.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.View
{
    public partial class OrderDropConfirmationPage : ContentPage
    {
        /// <summary>
        /// Only "+" is stripped from the masked number before the all-digits check, so "+4912345"
        /// becomes "4912345" and is dialled, while "+49 123" still holds a space and shows the
        /// not-available alert. A null order and an empty number show that same alert.
        /// </summary>
        private void OnCallButtonTapped(object sender, EventArgs e)
        {
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "OnCallButtonTapped", "On Call Button Tapped", "");
            try
            {
                if (_currentOrder != null)
                {
                    var customerNumber = _currentOrder.CustomerMaskPhoneNumber;
                    if (!string.IsNullOrEmpty(customerNumber))
                    {
                        customerNumber = customerNumber.Replace("+", "");
                        if (customerNumber.All(c => char.IsDigit(c)))
                            DevicesHelper.Instance.CallPhone(customerNumber);
                        else
                            Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.OrderDetailsAlertCustomerNumberNotAvailable, AppResources.Ok);
                    }
                    else
                        Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.OrderDetailsAlertCustomerNumberNotAvailable, AppResources.Ok);
                }
                else
                    Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.OrderDetailsAlertCustomerNumberNotAvailable, AppResources.Ok);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Each finished stroke re-renders the whole pad as a PNG, so the stored bytes hold every
        /// stroke made so far. The view model turns the stream into bytes, and those bytes are
        /// saved into the ongoing delivery details so they stay in step with the pad.
        /// </summary>
        private async void SignaturepadView_StrokeCompleted(object sender, EventArgs e)
        {
            try
            {
                _signImageStream = await signaturepadView.GetImageStreamAsync(SignatureImageFormat.Png);
                _signImageByte = _jobViewModel.GetByteFromStream(_signImageStream);
                Common.Instance.SetOngoingDeliveryDetails(_signImageByte);
            }
            catch (Exception ex) { Common.Instance.SendExceptionMail(_strModuleName, ex); }
        }

        /// <summary>
        /// Both fields are cleared and null is pushed into the ongoing delivery details, so a
        /// cleared pad leaves no earlier signature stored.
        /// </summary>
        private void SignaturepadView_Cleared(object sender, EventArgs e)
        {
            try
            {
                _signImageStream = null;
                _signImageByte = null;
                Common.Instance.SetOngoingDeliveryDetails(_signImageByte);
                GC.Collect();
            }
            catch (Exception ex) { Common.Instance.SendExceptionMail(_strModuleName, ex); }
        }
        /// <summary>
        /// A shown proof photo is recognised by the take-photo button being hidden while the image
        /// container is visible. That photo is deleted before the page moves on to the
        /// return-reason page.
        /// </summary>
        private async void SlideToCloseOrder_ActionDone(object sender, EventArgs e)
        {
            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                if (!BtnTakePhoto.IsVisible && ImgContainer.IsVisible && _jobViewModel != null && _currentOrder != null)
                {
                    var isdeleted = await _jobViewModel.DeleteContactLessDeliveryProof("contactlessdeliveryproof", _currentOrder);
                    // The photo UI is reset only when the delete reports success; navigation below
                    // happens either way.
                    if (isdeleted)
                    {
                        ImgDeliveryProof.Source = null;
                        ImgContainer.IsVisible = false;
                        BtnTakePhoto.IsVisible = true;
                    }
                }

                // The false argument is passed on to CloseOrderReturnReason together with the
                // shared view model and order. The loading overlay is hidden after the push
                // completes, or in the catch if anything throws.
                await Application.Current.MainPage.Navigation.PushAsync(new CloseOrderReturnReason(_jobViewModel, _currentOrder, false));
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex) { UserDialogs.Instance.HideLoading(); Common.Instance.SendExceptionMail(_strModuleName, ex); }

        }

        private async void ReportDealy_Clicked(object sender, EventArgs e)
        {
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "ReportDealy_Clicked", "Report Delay Clicked");
            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                // When exactly one of DelyReasonFlag and DelyTimeFlag is set, every delay-time and
                // delay-reason choice is reset before the delay page opens. When both or neither
                // are set, the earlier choices are kept.
                if (AppConfig.DelyReasonFlag && !AppConfig.DelyTimeFlag)
                {
                    AppConfig.Is10mintDelay = false;
                    AppConfig.Is20mintDelay = false;
                    AppConfig.Is30mintDelay = false;
                    AppConfig.Is40mintDelay = false;
                    AppConfig.IsTrafficDelay = false;
                    AppConfig.IsBadWeather = false;
                    AppConfig.IsEmergency = false;
                }
                else if (!AppConfig.DelyReasonFlag && AppConfig.DelyTimeFlag)
                {
                    AppConfig.Is10mintDelay = false;
                    AppConfig.Is20mintDelay = false;
                    AppConfig.Is30mintDelay = false;
                    AppConfig.Is40mintDelay = false;
                    AppConfig.IsTrafficDelay = false;
                    AppConfig.IsBadWeather = false;
                    AppConfig.IsEmergency = false;
                }

                Common.Instance.WriteDriverActionLog(_strModuleName, "Report Dealy", "Move on Order ReportDealyNotifiction Page.");
                // The loading overlay is hidden before either await, so it is not left over the
                // delay page or behind the alert.
                if (_currentOrder != null)
                {
                    UserDialogs.Instance.HideLoading();
                    await Application.Current.MainPage.Navigation.PushAsync(new DelayNotificationPage(_jobViewModel, _currentOrder));
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, "Order not available", AppResources.Ok);
                }
            }
            catch (Exception ex) { Helper.Common.Instance.SendExceptionMail(_strModuleName, ex); }
        }
        /// <summary>
        /// Reports an abnormal termination for the given delivery and order, then deletes the local
        /// ongoing-delivery record. The API response is only logged, so the record is removed
        /// whether or not the server accepts the event, unless an exception is thrown first.
        /// </summary>
        private async Task TerminatePendingDelivery(int DeliveryId, int OrderId)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "TerminatePendingDelivery", "baseUrl/Event", "DeliveryId :" + DeliveryId + "OrderId" + OrderId);
                var Timestamp = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);
                // Without a known location the event is sent with "0" for both latitude and
                // longitude.
                string latitude = App.UserCurrentLocation == null ? "0" : Convert.ToString(App.UserCurrentLocation.Latitude);
                string longitude = App.UserCurrentLocation == null ? "0" : Convert.ToString(App.UserCurrentLocation.Longitude);

                var apiRep = await RestService.Instance.JobEvents_ResponseAsync("abnormaltermination", DeliveryId, App.CurrentDriver.Driverid, OrderId, "", Timestamp, App.CurrentDriver.DriverToken, latitude, longitude, "", "", "", _currentOrder, _jobViewModel);
                if (apiRep != null)
                {
                    Common.Instance.WriteDriverActionLog(_strModuleName, "TerminatePendingDelivery", "baseUrl/Event", "EventResponse :" + JsonConvert.SerializeObject(apiRep));
                    var IsSucces = apiRep.Status;
                }
                await App.Database.OngoingDeliveryRepository.DeleteOngoingDeliveryRecord();
            }
            catch (Exception ex) { Helper.Common.Instance.SendExceptionMail(_strModuleName, ex); }
        }

        /// <summary>
        /// The semaphore makes taps take turns, so a second tap waits until the first has released
        /// it. The button is also disabled for the same span.
        /// </summary>
        private async void BtnTakePhoto_Clicked(object sender, EventArgs e)
        {
            await _semaphoreSlim.WaitAsync();
            try
            {
                BtnTakePhoto.IsEnabled = false;
                ImageSource res = null;
                // The proof image name joins the order id and a fixed suffix; order 512 gives
                // "512_contactlessdeliveryproof". The delete calls elsewhere on this page use that
                // same suffix.
                var proofImageName = string.Format("{0}_{1}", _currentOrder.OrderID, "contactlessdeliveryproof");
                if (MainThread.IsMainThread)
                {
                    // The camera call is awaited before the loading overlay is shown, so the
                    // overlay covers only the UI update that follows.
                    ImageSource result = await _jobViewModel.ContactLessProofFromCameraAsync(proofImageName, _currentOrder.JobID, Convert.ToString(_currentOrder.OrderID));
                    res = result;
                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                    if (res != null)
                    {
                        ImgDeliveryProof.Source = res;
                        ImgContainer.IsVisible = true;
                        BtnTakePhoto.IsVisible = false;
                    }
                    UserDialogs.Instance.HideLoading();
                }
                else
                {
                    // On a non-UI thread the capture is queued to the main thread as a callback
                    // that this method does not await. The finally block therefore can run before
                    // that callback has finished.
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        res = await _jobViewModel.ContactLessProofFromCameraAsync(proofImageName, _currentOrder.JobID, Convert.ToString(_currentOrder.OrderID));
                        UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                        if (res != null)
                        {
                            ImgDeliveryProof.Source = res;
                            ImgContainer.IsVisible = true;
                            BtnTakePhoto.IsVisible = false;
                        }
                        UserDialogs.Instance.HideLoading();
                    });
                }
            }
            catch (Exception ex) { Common.Instance.SendExceptionMail(_strModuleName + ":: Event-BtnTakePhoto_Clicked", ex); }
            finally
            {
                BtnTakePhoto.IsEnabled = true;
                _semaphoreSlim.Release();
            }
        }
        /// <summary>
        /// Sends the "delivered" event with the order's JobID in the delivery-id slot.
        /// OrderDeliveredDone runs only when a response arrives with Status true. There is no
        /// try/catch here, so any exception passes to the caller.
        /// </summary>
        private async Task ConfirmOrderDeliverdAction(string lat, string lon, JobViewModel jvm)
        {
            var Timestamp = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);

            var apiRes = await RestService.Instance.JobEvents_ResponseAsync("delivered", _currentOrder.JobID, App.CurrentDriver.Driverid, _currentOrder.OrderID, "delivered", Timestamp, App.CurrentDriver.DriverToken, lat, lon, "", "", "", _currentOrder, _jobViewModel);
            if (apiRes != null && apiRes.Status)
            {
                await OrderDeliveredDone(apiRes, jvm);
            }
        }

        /// <summary>
        /// Tapping the proof image removes the photo. Unlike the slide-to-close path, the UI is
        /// reset whether or not the delete succeeds, and it is reset even when the order or view
        /// model is null.
        /// </summary>
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                if (_jobViewModel != null && _currentOrder != null)
                {
                    await _jobViewModel.DeleteContactLessDeliveryProof("contactlessdeliveryproof", _currentOrder);
                }
                ImgDeliveryProof.Source = null;
                ImgContainer.IsVisible = false;
                BtnTakePhoto.IsVisible = true;
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception) { UserDialogs.Instance.HideLoading(); }
        }

        /// <summary>
        /// Builds the label as three spans: "Customer", then a green "is" or red "is not" depending
        /// on IsApproverd, then "of legal age". The result replaces any text the label had.
        /// </summary>
        private void SetMessageAlcoholLegalAge(Label ll, bool IsApproverd)
        {
            var actualFormatedText = new FormattedString();
            actualFormatedText.Spans.Add(new Span { Text = AppResources.OrderDropConfirmartonCustomer + " " }); //Customer
            if (IsApproverd)
                actualFormatedText.Spans.Add(new Span { Text = AppResources.OrderDropConfirmartonIs + " ", ForegroundColor = Color.Green });//is
            else
                actualFormatedText.Spans.Add(new Span { Text = AppResources.OrderDropConfirmartonIsNot + " ", ForegroundColor = Color.Red });//is not
            actualFormatedText.Spans.Add(new Span { Text = AppResources.OrderDropConfirmartonOfLegalAge });//of legalAge
            ll.FormattedText = actualFormatedText;
        }
        /// <summary>
        /// A null image does nothing. Otherwise the image is converted to bytes and uploaded as
        /// order proof with an empty value in the slot after the remarks. Only a successful
        /// response marks the ongoing delivery details with that status.
        /// </summary>
        private async Task UploadIdScaneddetails(ImageSource scanFullDocumentImage, string FileName, string OrderId, string JobId, string ImageType, string ImageDetailsRemarks, string UserToken)
        {
            try
            {
                if (scanFullDocumentImage != null)
                {
                    byte[] ImageResultBytes = await Common.Instance.ConvertImageSourceToByteArray(scanFullDocumentImage);
                    var apiResponse = await RestService.Instance.UploadOrderProofImageAsync(FileName, ImageResultBytes, OrderId, JobId, ImageType, ImageDetailsRemarks, string.Empty, UserToken);
                    if (apiResponse != null && apiResponse.Status)
                    {
                        Common.Instance.SetOngoingDeliveryDetails(apiResponse.Status);
                    }
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Picks the text to copy in this order: an Orders binding context gives
        /// DropoffAddressNavigation, otherwise the label's Text with the customer-address caption
        /// removed, otherwise a span of its FormattedText.
        /// </summary>
        private async void ClipboardGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {

                var lbl = (Label)sender;
                string MethodParameter = "";
                var tbinding = lbl.BindingContext as Orders;
                if (tbinding != null)
                {
                    MethodParameter = tbinding.DropoffAddressNavigation;
                }
                else
                {


                    MethodParameter = lbl.Text;
                    if (string.IsNullOrEmpty(MethodParameter))
                    {
                        var formattedString = lbl.FormattedText;
                        if (formattedString.Spans?.Count > 0)
                        {
                            // Takes the second span, the one following the leading caption span in
                            // the label's formatted text.
                            MethodParameter = formattedString.Spans[1].Text;
                        }
                    }
                    else
                        MethodParameter = MethodParameter.Replace(AppResources.DeliveryListCustomerAddress, "");
                }
                // A null result is turned into "" so the helper always receives a string.
                if (string.IsNullOrEmpty(MethodParameter))
                {
                    MethodParameter = "";
                }
                // Passing false asks the helper for the full address rather than the short form.
                var shortAddress = false;
                await Common.Instance.HandellipboardGestureRecognizer(lbl, MethodParameter, shortAddress);
            }
            catch (Exception) { }
        }

        private void OnSmsButtonTapped(object sender, EventArgs e)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "OnSmsButtonTapped", "On Sms Button Tapped");
                if (_currentOrder != null)
                {
                    var customerNumber = _currentOrder.CustomerMaskPhoneNumber;
                    if (!string.IsNullOrEmpty(customerNumber))
                    {
                        // Unlike the call handler, dashes, parentheses, "+" and spaces are all
                        // removed here. For example, "+1 (555) 123-4567" becomes "15551234567",
                        // which passes the all-digits check and is sent to the SMS helper.
                        customerNumber = String.Concat(customerNumber.Where(i => !"-()+".Contains(i)));
                        customerNumber = customerNumber.Replace(" ", "");
                        if (customerNumber.All(c => char.IsDigit(c)))
                            DevicesHelper.Instance.CallSms(customerNumber);
                        else
                            Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.OrderDetailsAlertCustomerNumberNotAvailable, AppResources.Ok);
                    }
                    else
                        Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.OrderDetailsAlertCustomerNumberNotAvailable, AppResources.Ok);
                }
                else
                    Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.OrderDetailsAlertCustomerNumberNotAvailable, AppResources.Ok);
            }
            catch (Exception ex) { Common.Instance.SendExceptionMail(_strModuleName, ex); }
        }
        /// <summary>
        /// "1" maps to "M" and any other non-empty value maps to "F". Null or empty input returns
        /// an empty string.
        /// </summary>
        private string GetReceiversGender(string gender)
        {
            string ReceiversGender = string.Empty;
            if (!string.IsNullOrEmpty(gender))
            {
                ReceiversGender = gender == "1" ? "M" : "F";
            }
            return ReceiversGender;
        }
    }
}
