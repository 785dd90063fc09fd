/*
 * Handles the last step of dropping an order at the customer. The loaders and tap handlers set up
 * the signature pad, contactless proof photo, age switch, notes and star rating, and all of these
 * feed into OrderDropCompleteClick_Clicked. That handler checks location permission, age and
 * signature, then decides whether an early drop is blocked, confirmed by the driver or sent
 * straight through. A blocked early drop hands everything collected to EarlyDeliveryCountdownPage.
 * Otherwise a "delivered" job event goes to RestService, and the response chooses between
 * finishing the order, cancelling the job or order, logging out on an expired token, or showing a
 * server message. After a drop the proof is uploaded, and StartNextOrderAction either opens
 * ThankYouPage while orders remain open or calls CompleteDelivery to close the whole job.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Diagnostics;
using DranoZo.Resx;
using DranoZo.Services;
using DranoZo.ViewModels;
using Acr.UserDialogs;
using System.Threading.Tasks;
using System.Drawing;
using System.IO;
using DranoZo.Models;
using DranoZo.Helper;
using static DranoZo.ViewModels.OrderViewModel;
using DranoZo.Helper.Geolocalisation;
using Xamarin.Essentials;
using System.Text;

namespace DranoZo.View
{
    public partial class OrderDropConfirmationPage : ContentPage
    {

        #region " PreventOrAllow Functions Methods "


        /// <summary>
        /// Decides from the job settings string, compared case-insensitively, whether an early drop
        /// is blocked. Only "show&amp;allow" returns false. "show&amp;prevent", a null Settings, an
        /// empty value, any other text or an exception all return true. So "Show&amp;Allow" allows
        /// the drop, while "Show" prevents it.
        /// </summary>
        private bool IsPreventEarlyDeliveredOrder(JobViewModel deliveryItem, Models.Orders orderItem)
        {
            try
            {
                if (deliveryItem.Settings != null && !string.IsNullOrEmpty(deliveryItem.Settings?.DetectEarlyDeliveriesPreventORAllow))
                {
                    if (deliveryItem.Settings.DetectEarlyDeliveriesPreventORAllow.ToLower().Equals("show&prevent"))
                    {
                        return true;
                    }
                    else if (deliveryItem.Settings.DetectEarlyDeliveriesPreventORAllow.ToLower().Equals("show&allow"))
                    {
                        return false;
                    }
                }
            }
            catch (Exception exp)
            {
                // The failure is reported, and control then falls through to the blocking default
                // below.
                Common.Instance.SendExceptionMail(_strModuleName, exp);
            }
            return true;
        }
        #endregion " PreventOrAllow Functions Methods "

        /// <summary>
        /// Chooses what follows a successful drop. Orders still in "picked", "order_Ongoing" or
        /// "ReturnOrder" status mean the job has more stops, so ThankYouPage opens with the job.
        /// When none are left, CompleteDelivery closes the whole job. A null or empty ListOfOrders
        /// does nothing, so the driver stays on this page.
        /// </summary>
        async Task StartNextOrderAction(JobViewModel jvm)
        {
            if (jvm.ListOfOrders != null && jvm.ListOfOrders.Count > 0)
            {
                // Status matching is exact and case-sensitive, so "Picked" would not count as an
                // open order.
                List<Models.Orders> NextOrderList = jvm.ListOfOrders.Where(x => x.Status == "picked" || x.Status == "order_Ongoing" || x.Status == "ReturnOrder").ToList();
                if (NextOrderList != null && NextOrderList.Count > 0)
                {
                    await App.Current.MainPage.Navigation.PushAsync(new ThankYouPage(jvm));
                }
                else
                {
                    await CompleteDelivery();
                }
            }
        }

        /// <summary>
        /// Sends a job-level "delivered" event with order id 0 and no exceptional text, to close
        /// the job after its last order. A true Status, or a false Status whose result still
        /// reports the job as delivered, goes to Slide_CompleteOrder. A cancelled job is saved
        /// locally as cancelled, clears App.OnGoingOrder and returns to MenuPage. A null response
        /// only hides the loading dialog.
        /// </summary>
        async Task CompleteDelivery()
        {
            // One timestamp string is used both in the logged request text and in the event call,
            // so both record the same moment.
            string OpenDeliveredTime = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);
            
            // This concatenation of event name, job, driver, order id, time and coordinates is
            // only written to the action log and is not sent to the server. A missing location is
            // written as "0".
            string strEvent = "delivered" + _jobViewModel.JobIdInt + App.CurrentDriver.Driverid + (_currentOrder == null ? 0 : _currentOrder.OrderID) + "" + OpenDeliveredTime + (App.UserCurrentLocation == null ? "0" : App.UserCurrentLocation.Latitude.ToString()) + (App.UserCurrentLocation == null ? "0" : App.UserCurrentLocation.Longitude.ToString());
            Common.Instance.WriteDriverActionLog(_strModuleName, "UpdateJobCompleteEvent", "baseUrl/Event", "requestparams:" + strEvent);

            // When App.UserCurrentLocation is null, the event is sent with lat "0" and lon "0".
            string lat = (App.UserCurrentLocation == null ? "0" : App.UserCurrentLocation.Latitude.ToString());
            string lon = (App.UserCurrentLocation == null ? "0" : App.UserCurrentLocation.Longitude.ToString());
            ResponseViewModel<JobEventResponseViewModel> eventResponse = await RestService.Instance.JobEvents_ResponseAsync("delivered", _jobViewModel.JobIdInt, App.CurrentDriver.Driverid, 0, "", OpenDeliveredTime, App.CurrentDriver.DriverToken, lat, lon, "", "", "", _currentOrder, _jobViewModel);

            if (eventResponse != null)
            {
                if (eventResponse.Status)
                {
                    await Slide_CompleteOrder(_jobViewModel, eventResponse);

                }
                else
                {
                    if (eventResponse.Result != null)
                    {
                        var OrderResult = eventResponse.Result;
                        if (OrderResult.JobStatus == "cancelled")
                        {
                            UserDialogs.Instance.HideLoading();
                            await App.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.DeliveryCancelMsg, AppResources.Ok);
                            // Ongoing delivery details for the job and its orders are updated
                            // before the local job row is rewritten.
                            await Common.Instance.SetOngoingDeliveryDetails(_jobViewModel, "ThankYouPage", _jobViewModel.ListOfOrders, true, true, true);
                            _jobViewModel.JobStatus = "cancelled";
                            // The local job row is rewritten with status "cancelled". UpdateAsync
                            // is waited on through Result, and a return of 1 is logged as a
                            // successful update.
                            Job data = App.Database.Job.ConvertJobToJobViewModel(_jobViewModel);
                            var currentJob = App.Database.Job.UpdateAsync(data);
                            if (currentJob.Result == 1)
                            {
                                Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.OrderDropCompleteActionLog, "Job Updated");
                            }
                            Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.OrderDropCompleteActionLog, eventResponse?.Message);
                            // Clearing App.OnGoingOrder before opening MenuPage drops the
                            // reference to the job the server reported as cancelled.
                            App.OnGoingOrder = null;
                            UserDialogs.Instance.HideLoading();
                            await App.Current.MainPage.Navigation.PushAsync(new MenuPage());
                        }
                        // A response with Status false but job status "delivered" still completes
                        // the job through Slide_CompleteOrder.
                        if (OrderResult.JobStatus == "delivered")
                        {
                            await Slide_CompleteOrder(_jobViewModel, eventResponse);
                        }
                        else
                        {
                            // For other job statuses the server message is logged and shown, as
                            // empty text when Message is null or empty.
                            string strMessageDetail = string.IsNullOrEmpty(eventResponse.Message) ? "" : eventResponse.Message;
                            Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.StartJobActionLog, strMessageDetail);
                            await App.Current.MainPage.DisplayAlert(AppResources.TitleAlert, strMessageDetail, AppResources.Ok);
                            UserDialogs.Instance.HideLoading();
                        }
                    }
                }
                // Logged for every non-null response, whether or not it succeeded, after any
                // navigation above has finished.
                string logContent = "Status:" + eventResponse.Status + ":: " + "Result:" + eventResponse.Result + "Message:" + eventResponse.Message;
                Common.Instance.WriteDriverActionLog(_strModuleName, "UpdateJobCompleteEvent", "baseUrl/Event", logContent);
            }
            else
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// A signature is required only when the order's CustomerSign is "yes" (any case) and the
        /// job setting ShowSignaturePanelonDeliveredScreen is above 0. Each of the following gives
        /// false: a null order, other CustomerSign text, missing Settings (the lifted comparison
        /// with null is false), or a setting of 0.
        /// </summary>
        bool GetSignatureMandatoryFlag(Models.Orders _order)
        {
            if (_order == null)
                return false;

            if (!string.IsNullOrEmpty(_order.CustomerSign) && _order.CustomerSign.ToLower().Equals("yes"))
            {
                // If On Gift Delivered screen on delivery screen setting is checked then Receiver signature is mandatory.
                if (_jobViewModel.Settings?.ShowSignaturePanelonDeliveredScreen > 0)
                    return true;
                else
                    return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Switches between a previously captured signature and the empty pad. With a non-null
        /// array the picture is shown and the pad hidden, which lets the complete handler accept
        /// the visible image in place of a new drawing. With null the pad is shown again.
        /// </summary>
        void LoadSignatureImage(byte[] imageData)
        {
            try
            {
                if (imageData != null)
                {
                    SignImage.IsVisible = true;
                    signaturepadView.IsVisible = false;
                    // The stream is built from the _signImageByte field each time the image source
                    // asks for it.
                    SignImage.Source = ImageSource.FromStream(() => new MemoryStream(_signImageByte));
                }
                else
                {
                    SignImage.IsVisible = false;
                    signaturepadView.IsVisible = true;
                }
            }
            catch (Exception exp)
            {

            }

        }

        /// <summary>
        /// Reports, without waiting, that an early drop was blocked and the countdown page is being
        /// shown. The request runs in a thread-pool task, so this method returns before it
        /// finishes. The catch below only covers scheduling the task, not failures inside the
        /// request.
        /// </summary>
        void FireEarlyDeliveryPreventedEvent(string lat, string lon, string exceptionalEvant)
        {
            try
            {
                Task.Run(async () =>
                {
                    // Job and order ids come from _currentOrder, and both are 0 when it is null.
                    int OrderId = _currentOrder == null ? 0 : _currentOrder.OrderID;
                    int JobId = _currentOrder == null ? 0 : _currentOrder.JobID;
                    string OpenEarlyDeliveryPreventedTime = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);
                    await RestService.Instance.JobEvents_ResponseAsync("early_delivery_prevented", JobId, App.CurrentDriver.Driverid, OrderId, exceptionalEvant, OpenEarlyDeliveryPreventedTime, App.CurrentDriver.DriverToken, lat, lon, "", "", "", _currentOrder, _jobViewModel);
                });
            }
            catch (Exception exp)
            {
                Common.Instance.SendExceptionMail(_strModuleName, exp);
            }
        }

        /// <summary>
        /// Uses the same fire-and-forget pattern as the prevented event, but sends
        /// "early_delivery_allowed" after the driver accepts the early-delivery warning.
        /// </summary>
        void FireEarlyDeliveryAllowEvent(string lat, string lon, string exceptionalEvant)
        {
            try
            {
                Task.Run(async () =>
                {
                    int OrderId = _currentOrder == null ? 0 : _currentOrder.OrderID;
                    int JobId = _currentOrder == null ? 0 : _currentOrder.JobID;
                    string OpenEarlyDeliveryAllowedTime = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);
                    await RestService.Instance.JobEvents_ResponseAsync("early_delivery_allowed", JobId, App.CurrentDriver.Driverid, OrderId, exceptionalEvant, OpenEarlyDeliveryAllowedTime, App.CurrentDriver.DriverToken, lat, lon, "", "", "", _currentOrder, _jobViewModel);
                });
            }
            catch (Exception exp)
            {
                Common.Instance.SendExceptionMail(_strModuleName, exp);
            }
        }

        /// <summary>
        /// Returns the job's legal drinking age, defaulting to 21 when the setting is 0 or below or
        /// when jvm is null. A null Settings on a non-null jvm throws inside the try, and the catch
        /// also yields 21. For example, a setting of 18 returns 18, while a setting of 0 returns
        /// 21.
        /// </summary>
        int GetLeagalDrinkingAge(JobViewModel jvm)
        {
            int LegalDrinkingAge = 21;
            try
            {
                if (jvm?.Settings.LegalDrinkingAge > 0)
                {
                    LegalDrinkingAge = jvm.Settings.LegalDrinkingAge;
                }
            }
            catch (Exception exp)
            {
                LegalDrinkingAge = 21;
            }
            return LegalDrinkingAge;
        }

        /// <summary>
        /// Hides the return slide button and shows the problem-with-delivery label in its place.
        /// </summary>
        void SetFoodDeliveryReturnButton(JobViewModel jvm)
        {
            try
            {
                OrderReturnSlideButton.IsVisible = false;
                label_SlideToCloseOrder.IsVisible = true;
            }
            catch (Exception exp)
            {

            }
        }

        /// <summary>
        /// Splits the delivery notes into driver notes (key "dranozodelnotes") and all other
        /// notes. Each group is joined with new lines. Only the second group is shown; if it is
        /// empty, the note label is hidden. Entries with an empty key or value are skipped.
        /// </summary>
        void LoadDeliveryNotes()
        {
            // _currentOrder must be set before this runs. When DeliveryNotes is null or empty, the
            // note label keeps its current text and visibility.
            if (!string.IsNullOrEmpty(_currentOrder.DeliveryNotes))
            {
                string DetailsDeNotes = "";
                string AtHomeNote = "";
                // Parses the raw DeliveryNotes string into key/value Notes through
                // OrderViewModel.GetNotes. Take entries dranozodelnotes="Leave at gate",
                // buzzer="Ring twice" and door="Blue". DetailsDeNotes becomes "Leave at gate",
                // AtHomeNote becomes "Ring twice" and "Blue" on separate lines, and only those
                // last two are shown.
                var customNotesLists = ((new OrderViewModel()).GetNotes(_currentOrder.DeliveryNotes));
                int _detailCount = 0;
                foreach (Notes ln in customNotesLists)
                {
                    if (!string.IsNullOrEmpty(ln.key) && !string.IsNullOrEmpty(ln.value))
                    {
                        // The key match is case-insensitive, so "DranozoDelNotes" also goes to the
                        // driver group.
                        if (ln.key.ToLower().Equals("dranozodelnotes"))
                        {
                            if (string.IsNullOrEmpty(DetailsDeNotes))
                                DetailsDeNotes = ln.value == null ? "" : ln.value;
                            else
                                DetailsDeNotes = DetailsDeNotes + Environment.NewLine + ln.value;
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(AtHomeNote))
                                AtHomeNote = ln.value == null ? "" : ln.value;
                            else
                                AtHomeNote = AtHomeNote + Environment.NewLine + ln.value;
                        }
                    }
                    _detailCount++;
                }
                if (!string.IsNullOrEmpty(AtHomeNote))
                    textnote.Text = AtHomeNote;
                else
                    textnote.IsVisible = false;
            }
        }

        #region" Rating View Methods"

        /// <summary>
        /// Logs the tap and stores the star number as text in _textRatingCount. That value is later
        /// passed to EarlyDeliveryCountdownPage when an early drop is blocked. A star value of 4
        /// stores "4".
        /// </summary>
        void UpdateRatingView(int clickStar)
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "UpdateRatingView", "ClickStar" + clickStar);
            _textRatingCount = clickStar.ToString();
        }

        #endregion

        #region" Acknowledgement Methods"

        /// <summary>
        /// Sets which acknowledgement section is visible. Contactless orders show the contactless
        /// note and hide the signature pad whatever the settings say. Other orders, and the case
        /// with no current order, show the pad only when ShowSignaturePanelonDeliveredScreen is
        /// above 0.
        /// </summary>
        void LoadSignaturepadView()
        {
            try
            {
                if (_currentOrder != null)
                {
                    // Hide signature panel if we have contact less order flname else display
                    if (_currentOrder.IsContactLessOrder)
                    {
                        lblContactlessNote.IsVisible = true;
                        signaturepadStack.IsVisible = false;
                    }
                    else
                    {
                        lblContactlessNote.IsVisible = false;
                        // If On Gift Delivered screen on delivery screen setting is checked then Receiver signature is mandatory.
                        if (_jobViewModel.Settings?.ShowSignaturePanelonDeliveredScreen > 0)
                            signaturepadStack.IsVisible = true;
                        else
                            signaturepadStack.IsVisible = false;
                    }
                }
                // If On Gift Delivered screen on delivery screen setting is checked then Receiver signature is mandatory.
                else
                {
                    // Without a current order the proof image container is hidden too. The
                    // complete handler's contactless upload step is then skipped unless something
                    // shows the container again.
                    lblContactlessNote.IsVisible = false;
                    ImgContainer.IsVisible = false;
                    if (_jobViewModel.Settings?.ShowSignaturePanelonDeliveredScreen > 0)
                        signaturepadStack.IsVisible = true;
                    else
                        signaturepadStack.IsVisible = false;
                }

            }
            catch (Exception exp)
            {

            }
        }

        #endregion

        /// <summary>
        /// Turns the label into a tap target that calls SlideToCloseOrder_ActionDone, and gives it
        /// the problem-with-delivery text. Each call adds another recognizer, so calling this twice
        /// would run the handler twice per tap.
        /// </summary>
        void SetUnderlineLabel()
        {
            var btnTap = new TapGestureRecognizer();
            label_SlideToCloseOrder.GestureRecognizers.Add(btnTap);
            btnTap.Tapped += SlideToCloseOrder_ActionDone;
            label_SlideToCloseOrder.Text = AppResources.ProblemWithDelivery;
        }

        #region " Contact Less Flow "
        /// <summary>
        /// Looks up a stored contactless proof photo for the current order by its system name. For
        /// order 1234 that name is "1234_contactlessdeliveryproof". The first match is read through
        /// the IImageResize service and shown, and the take-photo button is hidden. With no match
        /// the button is shown instead.
        /// </summary>
        void LoadContactLessProofImage()
        {
            try
            {
                if (_currentOrder != null)
                {
                    string ContactLessProofImageName = string.Format("{0}_{1}", _currentOrder.OrderID, "contactlessdeliveryproof");
                    // The photo table and the image bytes are read by blocking on Result, so this
                    // runs synchronously on the caller's thread.
                    var allPhotos = App.Database.Photo.GetDataAsync().Result;
                    byte[] ByteData = null;
                    foreach (var photoSingle in allPhotos)
                    {
                        if (photoSingle.System_Name == ContactLessProofImageName && photoSingle != null)
                        {
                            ByteData = DependencyService.Get<IImageResize>().GetBytes(photoSingle.ImagePath).Result;
                            break;
                        }
                    }
                    // The ImgContainer visibility set here is what later makes the complete
                    // handler upload the contactless proof.
                    if (ByteData != null)
                    {
                        ImgDeliveryProof.Source = ImageSource.FromStream(() => new MemoryStream(ByteData));
                        ImgContainer.IsVisible = true;
                        BtnTakePhoto.IsVisible = false;
                    }
                    else
                    {
                        BtnTakePhoto.IsVisible = true;
                        ImgContainer.IsVisible = false;
                    }
                }
                else
                {
                    BtnTakePhoto.IsVisible = true;
                    ImgDeliveryProof.IsVisible = false;
                }

            }
            catch (Exception Ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, Ex);
            }
        }

        #endregion

        #region" Button Click Event"

        /// <summary>
        /// Keeps the receiver-age switch state in IsAboveLegalAge and also stores it with the
        /// ongoing delivery details. The complete handler only blocks the drop on this value while
        /// the alcohol check section is visible.
        /// </summary>
        private void AgeSwitch_Toggled(object sender, ToggledEventArgs e)
        {
            try
            {

                if (sender is Xamarin.Forms.Switch switchAlcohol)
                {
                    IsAboveLegalAge = switchAlcohol.IsToggled;
                    Common.Instance.SetOngoingDeliveryDetails(IsAboveLegalAge);
                }
            }
            catch (Exception exp)
            {
                Common.Instance.SendExceptionMail(_strModuleName, exp);
            }
        }

        /// <summary>
        /// Events the button delivery complete
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        async void OrderDropCompleteClick_Clicked(System.Object sender, System.EventArgs e)
        {
            try
            {
                if (true)
                {
                    // Location permission is checked again on every press and cached in
                    // App.IslocationPermissionAllow. Without permission, only the permission
                    // message is shown.
                    App.IslocationPermissionAllow = await GeoEssentials.Instance.GetLocationWhileUsingAppPermissionStatus();
                    if (App.IslocationPermissionAllow)
                    {
                        // The drop is allowed by default and depends on the age switch only while
                        // the alcohol section is visible. If that section is hidden, the drop goes
                        // through with the switch off.
                        bool CanComplete = true;
                        if (stackAlcoholCheck.IsVisible)
                            CanComplete = IsAboveLegalAge;
                        if (CanComplete)
                        {
                            // The pad is read as a PNG stream before the signature rule is
                            // applied, so the stream is ready for upload or for the countdown
                            // page.
                            var imageStream = await signaturepadView.GetImageStreamAsync(SignaturePad.Forms.SignatureImageFormat.Png);
                            bool IsSignMandatory = GetSignatureMandatoryFlag(_currentOrder);

                            // Any one of three conditions lets the drop continue: a stream from
                            // the pad, a signature that is not mandatory, or a previously stored
                            // signature image already on screen.
                            if ((imageStream != null || !IsSignMandatory || SignImage.IsVisible))
                            {
                                ////Take latest location and send event from driver app
                                UpdateDriverLocationBeconTimer.Instance.UpdateOrderArrivedatCustomerLocation(_jobViewModel, _currentOrder.OrderID);

                                // The network is checked only after the location update call. An
                                // offline press shows the internet error and stops there.
                                if (EssentialHelper.Instance.IsNetworkAvailable())
                                {
                                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                                    // Coordinates fall back to "0" when no location is known. The
                                    // same strings go to the early-delivery events, the countdown
                                    // page and the delivered event.
                                    string lat = (App.UserCurrentLocation == null ? "0" : Convert.ToString(App.UserCurrentLocation.Latitude));
                                    string lon = (App.UserCurrentLocation == null ? "0" : Convert.ToString(App.UserCurrentLocation.Longitude));

                                    // An early drop has three possible outcomes. It is blocked
                                    // (prevented event, countdown page, return), or warned (the
                                    // driver answers Yes or No), or not early and proceeds at
                                    // once. The exceptional text set in these branches travels
                                    // with the delivered event.
                                    bool isEarlyOrder = EarlyDeliveredOrder(_jobViewModel, _currentOrder);
                                    bool CanProceedDelivery = false;
                                    string exceptionalEvant = string.Empty;
                                    bool isEarlyDeliveryWarningDisplay = false;
                                    if (isEarlyOrder)
                                    {
                                        // Prevent Early delivery in case of settings
                                        bool isPreventEarlyDeliveredOrder = IsPreventEarlyDeliveredOrder(_jobViewModel, _currentOrder);
                                        if (isPreventEarlyDeliveredOrder)
                                        {
                                            string earlyOrderDropComment = edtComment.Text;
                                            // The comment box's placeholder text counts as no
                                            // comment, so it is replaced with an empty string
                                            // before being passed on.
                                            if (!string.IsNullOrEmpty(earlyOrderDropComment) && (earlyOrderDropComment.Equals(AppResources.OrderDropConfirmationPageAddCommentPlaceholder)))
                                            {
                                                earlyOrderDropComment = string.Empty;
                                            }
                                            exceptionalEvant = "Early delivery count down page display";
                                            FireEarlyDeliveryPreventedEvent(lat, lon, exceptionalEvant);

                                            CanProceedDelivery = false;
                                            // The countdown page receives the comment, rating
                                            // text, pad stream, stored signature bytes,
                                            // coordinates and exceptional text collected on this
                                            // page.
                                            var earlyDeliveryCountdownPage = new EarlyDeliveryCountdownPage(_jobViewModel, _orderList, earlyOrderDropComment, _textRatingCount, imageStream, _currentOrder, exceptionalEvant, lat, lon, _signImageByte);
                                            await App.Current.MainPage.Navigation.PushAsync(earlyDeliveryCountdownPage);
                                            // Returning here skips the memory release after the
                                            // checks, but the finally block still hides the
                                            // loading dialog.
                                            return;                                                                
                                        }
                                        else
                                        {
                                            isEarlyDeliveryWarningDisplay = true;
                                            exceptionalEvant = "Early delivery Warning alert display";
                                            // prompt customer to ask confirmation for proceeding early delivery.
                                            CanProceedDelivery = await App.Current.MainPage.DisplayAlert(AppResources.TitleAlert,
                                                                                                          AppResources.EarlyDeliveriesinstruction,
                                                                                                          AppResources.FlagYes,
                                                                                                          AppResources.FlagNo);
                                        }
                                    }
                                    else
                                    {
                                        CanProceedDelivery = true;
                                    }

                                    // Cancel Delivery in case driver cancel.
                                    if (CanProceedDelivery)
                                    {
                                        // Fire exceptional event of Warning alert display
                                        if (isEarlyDeliveryWarningDisplay)
                                        {
                                            // The allowed event is sent only after the driver
                                            // accepts the warning. A No answer reaches the else
                                            // branch, which just hides loading.
                                            FireEarlyDeliveryAllowEvent(lat, lon, exceptionalEvant);
                                        }

                                        // Upload Contact less Image
                                        if (ImgContainer.IsVisible)
                                        {
                                            // The proof upload depends on the image container
                                            // being visible, which LoadContactLessProofImage sets
                                            // when a stored photo exists.
                                            _jobViewModel.UploadContactLessDeliveryProof("contactlessdeliveryproof", _currentOrder, _jobViewModel);
                                        }

                                        string OpenDeliveredTime = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);
                                        // Unlike CompleteDelivery, this event carries the current
                                        // order's job and order ids and the exceptional text,
                                        // rather than order id 0.
                                        ResponseViewModel<JobEventResponseViewModel> eventResponse = await RestService.Instance.JobEvents_ResponseAsync("delivered", _currentOrder.JobID, App.CurrentDriver.Driverid, _currentOrder.OrderID, exceptionalEvant, OpenDeliveredTime, App.CurrentDriver.DriverToken, lat, lon, "", "", "", _currentOrder, _jobViewModel);

                                        if (eventResponse != null)
                                        {
                                            if (eventResponse.Status)
                                            {
                                                // On success the steps run in order: analytics
                                                // event, OrderDeliveredDone, proof upload and then
                                                // the next-order decision. The upload prefers a
                                                // newly drawn signature stream over stored bytes.
                                                Common.Instance.SendMultipleEventToFirebase(_jobViewModel, "delivery_complete");
                                                await OrderDeliveredDone(eventResponse, _jobViewModel);
                                                if (imageStream != null)
                                                {
                                                    await UploadOrderProof(imageStream);
                                                }
                                                else if (_signImageByte != null)
                                                {
                                                    await UploadOrderProof(_signImageByte);
                                                }
                                                await StartNextOrderAction(_jobViewModel);
                                            }
                                            else
                                            {
                                                // An unauthorized HTTP status means the driver token
                                                // is no longer accepted, so the driver is alerted
                                                // and logged out.
                                                if (eventResponse.StatusCode == (int)System.Net.HttpStatusCode.Unauthorized)
                                                {
                                                    UserDialogs.Instance.HideLoading();
                                                    await App.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.TokenExpiredMessage, AppResources.Ok);
                                                    await Common.Instance.LogOutUserAfterTokenChanged();
                                                }
                                                else if (eventResponse.Result != null)
                                                {
                                                    if (eventResponse.Result.JobStatus == "cancelled")
                                                    {
                                                        await JobCancelAction(eventResponse, _jobViewModel);
                                                    }
                                                    else if (eventResponse.Result.OrderStatus == "cancelled")
                                                    {
                                                        await OrderCancelAction(eventResponse, _jobViewModel);
                                                    }
                                                    else if (eventResponse.Result.OrderStatus == "delivered")
                                                    {
                                                        // A failed call whose result says the order is
                                                        // already delivered is treated like success, but
                                                        // without the analytics event or OrderDeliveredDone.
                                                        if (imageStream != null)
                                                        {
                                                            await UploadOrderProof(imageStream);
                                                        }
                                                        else if (_signImageByte != null)
                                                        {
                                                            await UploadOrderProof(_signImageByte);
                                                        }
                                                        await StartNextOrderAction(_jobViewModel);
                                                    }
                                                    else
                                                    {
                                                        UserDialogs.Instance.HideLoading();
                                                        // The message is chosen in order: mapped errors
                                                        // first, then the key message, then the raw Message.
                                                        // If all are empty, no alert is shown.
                                                        string strUserMessage = "";
                                                        if (eventResponse.Errors != null && eventResponse.Errors.Count > 0)
                                                        {
                                                            strUserMessage = Common.Instance.GetValueFromKeyError(eventResponse.Errors);
                                                        }
                                                        if (string.IsNullOrEmpty(strUserMessage))
                                                        {
                                                            strUserMessage = Common.Instance.GetValueFromKeyMessage(eventResponse.KeyMessage);
                                                        }
                                                        if (string.IsNullOrEmpty(strUserMessage))
                                                        {
                                                            strUserMessage = eventResponse.Message;
                                                        }
                                                        if (!string.IsNullOrEmpty(strUserMessage))
                                                        {
                                                            await App.Current.MainPage.DisplayAlert(AppResources.TitleAlert, strUserMessage, AppResources.Ok);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // With no result the same order is used, but an
                                                    // empty outcome falls back to
                                                    // ServerUnreachableMessage, so an alert always
                                                    // appears.
                                                    string strUserMessage = "";
                                                    if (eventResponse.Errors != null && eventResponse.Errors.Count > 0)
                                                    {
                                                        strUserMessage = Common.Instance.GetValueFromKeyError(eventResponse.Errors);
                                                    }
                                                    if (string.IsNullOrEmpty(strUserMessage))
                                                    {
                                                        strUserMessage = Common.Instance.GetValueFromKeyMessage(eventResponse.KeyMessage);
                                                    }
                                                    if (string.IsNullOrEmpty(strUserMessage) && !string.IsNullOrEmpty(eventResponse.Message))
                                                    {
                                                        strUserMessage = eventResponse.Message;
                                                    }
                                                    else if (string.IsNullOrEmpty(strUserMessage))
                                                    {
                                                        strUserMessage = AppResources.ServerUnreachableMessage;
                                                    }
                                                    UserDialogs.Instance.HideLoading();
                                                    await App.Current.MainPage.DisplayAlert(AppResources.TitleAlert, strUserMessage, AppResources.Ok);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // A null response shows the not-responding alert, and
                                            // the finally block hides loading.
                                            await App.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.ServerNotResponding, AppResources.Ok);
                                        }
                                    }
                                    else
                                    {
                                        UserDialogs.Instance.HideLoading();
                                    }
                                }
                                else
                                {
                                    await App.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                                    UserDialogs.Instance.HideLoading();
                                }
                            }
                            else
                            {
                                await App.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.OrderConfirmationSignatureAlert, AppResources.Ok);
                            }
                        }
                        else
                        {
                            await App.Current.MainPage.DisplayAlert(AppResources.ReceieverAgeValidationMessageTitle, AppResources.ReceieverAgeValidationMessage, AppResources.Ok);
                        }
                        // Runs after every outcome inside the permission branch except the blocked
                        // early drop, which returned earlier.
                        Common.Instance.ReleaseBitmapAndMapMemoery();
                    }
                    else
                    {
                        string StateMessage = Common.Instance.GetLocationPermissionMessage();
                        await App.Current.MainPage.DisplayAlert(AppResources.TitleAlert, StateMessage, AppResources.Ok);
                    }
                }
                else
                {
                    await App.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.NeedDeliveryProofMessage, AppResources.Ok);
                }
            }
            catch (Exception exp)
            {
                // The exception is reported by mail. The finally block hides the loading dialog
                // again, so every exit path ends with it closed.
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, exp);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        private void buttonImgStarTapped(object sender, EventArgs e)
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "buttonImgStarTapped", "Button Image Star Tapped");
            if (e is Xamarin.Forms.TappedEventArgs)
            {
                // The star number comes from the tap recognizer's command parameter, converted to
                // a string and then to an int. An empty parameter is ignored, and a parameter of
                // "3" calls UpdateRatingView(3).
                string ClickStar = Convert.ToString(((e as Xamarin.Forms.TappedEventArgs)).Parameter);
                if (!string.IsNullOrEmpty(ClickStar))
                {
                    int clickStar = Common.Instance.ConvertStringToInt(ClickStar);
                    UpdateRatingView(clickStar);
                }
            }
        }

        private void ChatIcon_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "ChatIcon_Clicked", "Chat Icon Clicked");
                // Chat opens with a null argument, and only when the tap came from an Image.
                if (sender is Image)
                {
                    Common.Instance.OpenChat(null);
                }
            }
            catch (Exception exp)
            {
                Common.Instance.SendExceptionMail(_strModuleName, exp);
            }
        }
        private void SupportIcon_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "SupportIcon_Clicked", "Support Icon Clicked");
                // The analytics event names this page by its Title.
                Common.Instance.SendEventToFirebase("support_clicked", "support_screen: " + this.Title);
                string url = Common.Instance.GetSupportUrl();
                // Only an absolute http or https address is opened with the system launcher. Any
                // other value is silently ignored, and the launch call is not awaited.
                if (Uri.TryCreate(url, UriKind.Absolute, out Uri uriResult)
                 && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps))
                {
                    Launcher.OpenAsync(new Uri(url));
                }
            }
            catch (Exception exp)
            {
                Common.Instance.SendExceptionMail(_strModuleName, exp);
            }
        }

        private async void OnNavigationButtonTapped(object sender, System.EventArgs e)
        {
            // Permission is checked again on each tap. Without permission, the permission message
            // is shown and no navigation starts.
            App.IslocationPermissionAllow = await GeoEssentials.Instance.GetLocationWhileUsingAppPermissionStatus();
            if (App.IslocationPermissionAllow)
            {
                if (_currentOrder != null && !string.IsNullOrEmpty(_currentOrder.DropoffAddressNavigation))
                {
                    string _destinationAddress = _currentOrder.DropoffAddressNavigation;
                    if (string.IsNullOrEmpty(_destinationAddress) && _currentOrder.DeliveryLatitude != 0 && _currentOrder.DeliveryLongitude != 0)
                    {
                        _destinationAddress = string.Format("{0},{1}", _currentOrder.DeliveryLatitude, _currentOrder.DeliveryLongitude);
                    }
                    // The order's drop-off navigation address is handed to
                    // Common.Instance.StartNavigationCurrentToDestination. Nothing happens when
                    // there is no current order or the address is empty.
                    Common.Instance.StartNavigationCurrentToDestination(_destinationAddress);
                }
            }
            else
            {
                string StateMessage = Common.Instance.GetLocationPermissionMessage();
                await App.Current.MainPage.DisplayAlert(AppResources.TitleAlert, StateMessage, AppResources.Ok);
            }
        }

        #endregion


    }
}
