/*
 * Shows a countdown to the job's start time after a contactless delivery proof has been captured,
 * then posts the current order as delivered once that time is reached. The constructor stores the
 * proof data, records the ongoing-delivery state and starts a shared one-second timer kept in
 * App.EarlyDeliveryTimer, whose tick (UpdateRemaningTime) refreshes the label and calls
 * OrderAutoDeliveredAction when the start time arrives. The same action is also reached from
 * OnAppearing, from the iOS resume handler and from the retry button, and the _isBusy flag makes
 * an overlapping call return at once. After the server accepts the "delivered" event, the order is
 * saved, the proof image is uploaded in the background, and control moves to the next order or to
 * completing the whole job. Cancelled jobs and orders are routed to their own handlers.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DranoZo.Helper;
using DranoZo.ViewModels;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using Plugin.Permissions;
using Acr.UserDialogs;
using System.Collections.ObjectModel;
using System.Linq;
using DranoZo.Models;
using DranoZo.ViewPages;
using System.IO;
using System.Collections.Generic;
using DranoZo.DependencyServices;
using DranoZo.DependencyServices.Devices;

namespace DranoZo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EarlyDeliveryCountdownPage : ContentPage
    {
        /// <summary>
        /// Job being delivered; its JobStartDateTime drives the countdown and every check of
        /// whether the order is due.
        /// </summary>
        JobViewModel _jobViewModel;
        ObservableCollection<Orders> _orderList;
        /// <summary>
        /// Proof image bytes, uploaded after a successful delivered event only when not null.
        /// </summary>
        byte[] _imageByte;
        /// <summary>
        /// Module name passed to every exception mail and driver action log written from this page.
        /// </summary>
        string _strModuleName = "EarlyDeliveryCountdownPopup";
        Orders _currentOrder;
        /// <summary>
        /// Comment, rating and exceptional event come from the constructor; the first two go with
        /// the proof upload and the third with the delivered event.
        /// </summary>
        string _edtComment = "";
        string _textRatingCount = "";
        string _exceptionalEvant = string.Empty;
        /// <summary>
        /// Coordinates kept as strings, defaulting to "0" until the constructor replaces them; they
        /// are sent with the delivered event.
        /// </summary>
        string _lat = "0";
        string _lon = "0";
        /// <summary>
        /// Set at the start of OrderAutoDeliveredAction; cleared by each caller after that call
        /// returns, or by its catch block, so a later attempt can post again.
        /// </summary>
        bool _isBusy = false;
        /// <summary>
        /// Set at the end of the constructor and cleared on the first OnAppearing.
        /// </summary>
        bool _isConstructorCall = false;
        /// <summary>
        /// Recomputed before each attempt: true when the job's start time of day is earlier than
        /// the current time of day plus one second.
        /// </summary>
        bool _doAutoDelivered { get; set; }
        int _earlyDeliveryBufferTime = 1;
        /// <summary>
        /// DateTime.MinValue means no delivery attempt yet. The first attempt stamps it with
        /// UtcNow; later attempts keep that stamp, so a retried post reports the time of the first
        /// attempt.
        /// </summary>
        DateTime orderDel_utcDateTime = DateTime.MinValue;
        /// <summary>
        /// Stores the delivery data, shows the first countdown value and starts the timer. For
        /// example, a start of 14:30:00 and a current time of 14:05:30 show 00:24:30. Any failure
        /// is mailed as an exception rather than thrown out of page creation.
        /// </summary>
        public EarlyDeliveryCountdownPage(JobViewModel jvm, ObservableCollection<Orders> orderList, string edtComment,string ratingCount, Stream signaturePadimageStream, Orders currentOrder, string exceptionalEvant, string lat, string lon,byte[] imageByte)
        {

            try
            {
                InitializeComponent();
                NavigationPage.SetHasBackButton(this, false);
                NavigationPage.SetBackButtonTitle(this, string.Empty);
                this.Instruction_1.Text = Resx.AppResources.EarlyDeliveryCountDownInstruction_1;
                this.Instruction_2.Text = Resx.AppResources.EarlyDeliveryCountDownInstruction_2;
                this.LabelTitle.Text = Resx.AppResources.EarlyDeliveryCountDownTitle;

                _jobViewModel = jvm;
                // The "hh" format shows only the hours component, so a difference of a day or more
                // loses its days part.
                TimeSpan diff = _jobViewModel.JobStartDateTime - DateTime.Now;
                var hms = diff.ToString(@"hh\:mm\:ss");
                CountDownText.Text = hms;

                _orderList = orderList;
                _edtComment = edtComment;
                _textRatingCount = ratingCount;
                _currentOrder = currentOrder;
                _exceptionalEvant = exceptionalEvant;
                _lat = lat;
                _lon = lon;

                LabelError.Text = Resx.AppResources.EarlyDeliveryCountDownErrormessage;
                btnSubmit.Text = Resx.AppResources.EarlyDeliveryCountDownSubmitteLabel;
                // Bytes read from a signature stream take priority over the imageByte argument.
                if (signaturePadimageStream == null)
                {
                    _imageByte = imageByte;
                }
                else
                {
                    _imageByte = _jobViewModel.GetByteFromStream(signaturePadimageStream);
                }
				// Saves the in-progress step as "OrderProofPage" along with the order id,
				// coordinates, comment, rating and proof bytes. The returned task is discarded, so
				// the constructor does not wait for it to finish.
				_ = Common.Instance.SetOngoingDeliveryDetails(_jobViewModel, "OrderProofPage", _jobViewModel.ListOfOrders, false, false, true, false, _currentOrder.OrderID, _lat, _lon, edtComment,ratingCount, exceptionalEvant, _imageByte, new DateTime(),"");
                _isConstructorCall = true;

                // If the start time has already passed, no timer is started. _doAutoDelivered is
                // set instead, and OnAppearing then posts the delivery.
                StartDeliveryWindowTimer(_jobViewModel);

                App.eventTracker.SendScreenName("Early Delivery Countdown", _strModuleName);
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        /// <summary>
        /// Subscribes to app resume and shows a loading dialog. If the order is due and the network
        /// is up, it posts the delivery right away. When offline, it shows the retry buttons if the
        /// order is due, or an alert if it is not. The loading dialog is hidden at the end.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                ((App)Application.Current).OnResumeHandler += Handle_OnResumeHandler;
                UserDialogs.Instance.ShowLoading(Resx.AppResources.MsgPbLoading);
                if (_isConstructorCall)
                {
                    _isConstructorCall = false;
                }
                // Only time of day is compared. For example, a start of 14:30:00 and a current
                // time of 14:29:59.5 give 14:30:00.5, which is later than the start, so the order
                // counts as due.
                _doAutoDelivered = _jobViewModel.JobStartDateTime.TimeOfDay < DateTime.Now.AddSeconds(1).TimeOfDay;
                if (EssentialHelper.Instance.IsNetworkAvailable())
                {
                    // The retry buttons are hidden while online because the post goes ahead
                    // without them.
                    this.ButtonStack.IsVisible = false;
                    if (_doAutoDelivered)
                    {
                        bool IsApponForeground = !DranoZo.DependencyServices.Devices.DevicesHelper.Instance.IsApplicationInBackground();
                        // After the attempt, the shared timer is stopped and both flags are
                        // cleared so the tick cannot post again on its own.
                        await OrderAutoDeliveredAction(IsApponForeground, false);
                        StopDeliveryWindowTimer();
                        _isBusy = false;
                        _doAutoDelivered = false;
                    }
                }
                else
                {
                    if (_doAutoDelivered)
                    {
                        this.ButtonStack.IsVisible = true;
                    }
                    else
                    {
                       
                        await Application.Current.MainPage.DisplayAlert(Resx.AppResources.TitleAlert, Resx.AppResources.InterneterrorMsg, Resx.AppResources.Ok);
                    }
                }
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Runs only on iOS. It repeats the OnAppearing check when the app resumes, so a start time
        /// that passed while the app was away is acted on without waiting for a timer tick.
        /// Exceptions here only hide the loading dialog.
        /// </summary>
        async void Handle_OnResumeHandler(object sender, EventArgs e)
        {
            try
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    
                    _doAutoDelivered = _jobViewModel.JobStartDateTime.TimeOfDay < DateTime.Now.AddSeconds(1).TimeOfDay;
                    if (EssentialHelper.Instance.IsNetworkAvailable())
                    {
                        this.ButtonStack.IsVisible = false;
                        if (_doAutoDelivered)
                        {
                            bool IsApponForeground = !DranoZo.DependencyServices.Devices.DevicesHelper.Instance.IsApplicationInBackground();
                            await OrderAutoDeliveredAction(IsApponForeground, false);
                            StopDeliveryWindowTimer();
                            _isBusy = false;
                            _doAutoDelivered = false;
                        }
                    }
                    else
                    {
                        if (_doAutoDelivered)
                        {
                            this.ButtonStack.IsVisible = true;
                        }
                    }

                }

            }
            catch (Exception)
            {
                UserDialogs.Instance.HideLoading();
            }
        }
        protected override void OnDisappearing()
        {
            try
            {
                // Unsubscribing here pairs with the subscription added in OnAppearing.
                base.OnDisappearing();
                ((App)Application.Current).OnResumeHandler -= Handle_OnResumeHandler;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Returning true consumes the hardware back button, so the driver cannot leave the
        /// countdown this way.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
        /// <summary>
        /// Posts the "delivered" event for the current order and then follows the server's answer.
        /// The isAutoDelivered argument is overwritten with true whenever the delivery time was
        /// already stamped. For example, a first call at 10:00:00 UTC while offline stamps that
        /// time. A retry at 10:03 then sends 10:00:00 as the delivery time, the proof upload uses
        /// 10:00:05 and the job completion uses 10:00:10.
        /// </summary>
        async Task OrderAutoDeliveredAction(bool IsApponForground, bool isAutoDelivered = false)
        {
            try
            {
                // An overlapping call leaves without touching _isBusy; the first caller clears it
                // after its own await.
                if (_isBusy)
                {
                    return;
                }
                _isBusy = true;
                if (IsApponForground)
                {
                    // The loading dialog is shown only when the app is in the foreground.
                    UserDialogs.Instance.ShowLoading(Resx.AppResources.MsgPbLoading);
                }
                if (EssentialHelper.Instance.IsNetworkAvailable())
                {
                    if (orderDel_utcDateTime == DateTime.MinValue)
                    {
                        orderDel_utcDateTime = DateTime.UtcNow;
                    }
                    else
                    {
                        isAutoDelivered = true;
                    }
                    // The contactless proof upload is started without being awaited, so it runs
                    // alongside the event post.
                    _jobViewModel.UploadContactLessDeliveryProof("contactlessdeliveryproof", _currentOrder, _jobViewModel);
                    string strDelDate = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(orderDel_utcDateTime);
                   
                    // Sends the job, driver and order ids, the exceptional event, the stamped
                    // delivery time, the driver token and the coordinates.
                    ResponseViewModel<JobEventResponseViewModel> eventResponse = await Services.RestService.Instance.JobEvents_ResponseAsync("delivered", _currentOrder.JobID, App.CurrentDriver.Driverid, _currentOrder.OrderID, _exceptionalEvant, strDelDate, App.CurrentDriver.DriverToken, _lat, _lon, "", "", "", _currentOrder, _jobViewModel);
                    if (eventResponse != null && eventResponse.Status)
                    {
                        if (eventResponse.Status)
                        {
                            // Steps run in a fixed order: the order is marked delivered locally
                            // first, then the proof upload starts, then navigation moves to the
                            // next order or job completion.
                            await OrderDeliveredDone(eventResponse, _jobViewModel);
                            if (_imageByte != null)
                            {
                                UploadOrderProof(_imageByte, isAutoDelivered);
                            }
                            await StartNextOrderAction(_jobViewModel, _lat, _lon, isAutoDelivered);
                        }
                        // Cancellation in the result is checked after the success steps, so the
                        // cancel handlers can run even after navigation has already happened.
                        if (eventResponse.Result != null)
                        {
                            if (eventResponse.Result.JobStatus == "cancelled")
                            {
                                await JobCancelAction(eventResponse, _jobViewModel);
                            }
                            else if (eventResponse.Result.OrderStatus == "cancelled")
                            {
                                await OrderCancelAction(eventResponse, _jobViewModel);
                            }
                        }
                    }
                }
                else
                {
                    // Offline, the first attempt's time is still stamped so a later retry reports
                    // it.
                    if (orderDel_utcDateTime == DateTime.MinValue)
                    {
                        orderDel_utcDateTime = DateTime.UtcNow;
                    }
                    // The timer stops after this attempt, so the retry button is shown.
                    this.ButtonStack.IsVisible = true;
                    if (IsApponForground)
                    {
                        UserDialogs.Instance.HideLoading();
                    }
                }
            }
            catch (Exception ex)
            {
                // Clearing the flag here lets the next entry try again after a failure.
                _isBusy = false;
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        /// <summary>
        /// Handles a job cancelled by the server. It alerts the driver, records the job as finished
        /// and cancelled, saves it to the database, clears the ongoing order and AppConfig delay
        /// settings, and navigates to a return page or the menu.
        /// </summary>
        async Task JobCancelAction(ResponseViewModel<JobEventResponseViewModel> response, JobViewModel jvm)
        {
            await Application.Current.MainPage.DisplayAlert(Resx.AppResources.TitleAlert, Resx.AppResources.DeliveryCancelMsg, Resx.AppResources.Ok);
            await Common.Instance.SetOngoingDeliveryDetails(jvm, "OrderProofPage", _jobViewModel.ListOfOrders, true, true, true, false, -1, "", "", "", "", "", null, new DateTime(),"");
            jvm.JobStatus = "cancelled";
            Job obj = App.Database.Job.ConvertJobToJobViewModel(jvm);
            // .Result blocks until the database update finishes. A count of 1 means the job row
            // was updated, and that is logged.
            int read = App.Database.Job.UpdateAsync(obj).Result;
            if (read == 1)
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, Resx.AppResources.OrderDropCompleteActionLog, "Job Updated");
            }
			Common.Instance.WriteDriverActionLog(_strModuleName, Resx.AppResources.OrderDropCompleteActionLog, response.Message);
            App.OnGoingOrder = null;
			Common.Instance.WriteDriverActionLog(_strModuleName, Resx.AppResources.OrderDropCompleteActionLog, response.Message);
            // Resets every delay, weather, emergency and exceptional-event setting so the next job
            // starts without them.
            AppConfig.Is10mintDelay = false;
            AppConfig.Is20mintDelay = false;
            AppConfig.Is30mintDelay = false;
            AppConfig.Is40mintDelay = false;
            AppConfig.IsBadWeather = false;
            AppConfig.IsEmergency = false;
            AppConfig.IsTrafficDelay = false;
            AppConfig.IsStartOrderEnable = false;
            AppConfig.DelyTime = null;
            AppConfig.DelyReason = null;
            AppConfig.ExceptionalEvent = null;
            AppConfig.DelyTimeFlag = false;
            AppConfig.DelyReasonFlag = false;
           
            UserDialogs.Instance.HideLoading();
            
			if (jvm.ListOfOrders != null && jvm.ListOfOrders.Count > 0)
			{
				// After a job cancellation, orders still in progress must be returned. The return
				// page is opened with the first order that is still in progress.
				List<Orders> notFullfilledOrder = jvm.ListOfOrders.Where(x => x.Status == "order_Ongoing" || x.Status == "confirmed" || x.Status == "out_for_delivery").ToList();
				if (notFullfilledOrder != null && notFullfilledOrder.Count > 0)
				{
					await Application.Current.MainPage.Navigation.PushAsync(new OrderReturnReasonPage(jvm, notFullfilledOrder[0].OrderID,false,"",""));
					return;
				}
			}
			// Reached when the job has no orders or none are still in progress.
			await Application.Current.MainPage.Navigation.PushAsync(new MenuPage());

        }
        /// <summary>
        /// Handles an order cancelled by the server by fetching the refreshed order list. When the
        /// fetch returns a list, it replaces the job's orders and the local collection, updates the
        /// stored items and records the ongoing step as "PickUpPackagePage". A null result leaves
        /// everything unchanged.
        /// </summary>
        async Task OrderCancelAction(ResponseViewModel<JobEventResponseViewModel> response, JobViewModel jvm)
        {
            var neworders = await Common.Instance.fetcheNewOrder(jvm, true, true, Resx.AppResources.DeliveryCancelMsg, false);
            if (neworders != null)
            {
                jvm.ListOfOrders = neworders;
                _orderList = new ObservableCollection<Orders>(neworders);
                if (_orderList == null)
                {
                    _orderList = new ObservableCollection<Orders>();
                    await Application.Current.MainPage.DisplayAlert(Resx.AppResources.TitleAlert, Resx.AppResources.JobPickUpPageOrderNotAvailable, Resx.AppResources.Ok);
                }
                Common.Instance.UpdateOrderItem(jvm.ListOfOrders);
                await Common.Instance.SetOngoingDeliveryDetails(jvm, "PickUpPackagePage", jvm.ListOfOrders, false, false, true, false, -1, "", "", "", "", "", null, new DateTime(),"");
            }
        }
        /// <summary>
        /// Marks every order in the job whose id matches the current order as delivered, both in
        /// the list and through the view model. It then pushes the new statuses to the location
        /// beacon timer, records the ongoing state, saves the current order to the database and
        /// writes logs.
        /// </summary>
        async Task OrderDeliveredDone(ResponseViewModel<JobEventResponseViewModel> response, JobViewModel jvm)
        {

            foreach (var order in jvm.ListOfOrders)
            {
                if (order.OrderID == _currentOrder.OrderID)
                {
                    order.Status = "delivered";
                    _currentOrder.Status = "delivered";
                    jvm.updateOrderStatus(jvm, order.OrderID, "delivered");
                }
            }
            DranoZo.Services.UpdateDriverLocationBeconTimer.Instance.UpdatedOrderEventStatusData(jvm);
            await Common.Instance.SetOngoingDeliveryDetails(jvm, "OrderProofPage", jvm.ListOfOrders, true, false, true, false, -1, "", "", "", "", "", null, new DateTime(),"");

            _currentOrder.Status = "delivered";
            // .Result blocks until the insert finishes; a positive count is logged as an order
            // update.
            int read = App.Database.Order.InsertAsync(_currentOrder).Result;
            if (read > 0)
            {
				Common.Instance.WriteDriverActionLog(_strModuleName, Resx.AppResources.OrderDropCompleteActionLog, "Order Updated");
            }
			Common.Instance.WriteDriverActionLog(_strModuleName, Resx.AppResources.OrderDropCompleteActionLog, response.Message);
        }

        /// <summary>
        /// Copies the comment and rating into locals, then starts a background task that uploads
        /// the signature proof for the current order. The task is not awaited, so the caller
        /// continues straight on to navigation.
        /// </summary>
        void UploadOrderProof(byte[] imageByte, bool isAutoDelivered = false)
        {
            DateTime now = DateTime.UtcNow;
            // For an auto-delivered order the time is the stamp plus 5 seconds; for example,
            // 10:00:00 becomes 10:00:05.
            if (isAutoDelivered)
            {
                now = orderDel_utcDateTime.AddSeconds(5);
            }
            string strDelTime = Common.Instance.ConvertUtcWithTimeZoneFormat(now);
            var strRemark = _edtComment;
            var strRating = _textRatingCount;
            Task.Run(async () =>
            {
                return await _jobViewModel.UploadOrderSignatureProofImages(imageByte, _currentOrder, strRemark, strRating);
            });
        }
        /// <summary>
        /// If any order is still "picked", "order_Ongoing" or "ReturnOrder", it opens ThankYouPage.
        /// Otherwise it completes the whole job. A null or empty order list does nothing.
        /// </summary>
        async Task StartNextOrderAction(JobViewModel jvm, string latitude, string longitude, bool isAutoDelivered)
        {
            if (jvm.ListOfOrders != null && jvm.ListOfOrders.Count > 0)
            {
                List<Orders> notFullfilledOrder = jvm.ListOfOrders.Where(x => x.Status == "picked" || x.Status == "order_Ongoing" || x.Status == "ReturnOrder").ToList();
                if (notFullfilledOrder != null && notFullfilledOrder.Count > 0)
                {

                    await Application.Current.MainPage.Navigation.PushAsync(new ThankYouPage(jvm, false));

                }
                else
                {
                    await CompleteDelivery(latitude, longitude, isAutoDelivered);
                }
            }
        }
        /// <summary>
        /// Posts a job-level "delivered" event, sending order id 0, then handles either success or
        /// a cancelled job. For an auto-delivered job the time is the stamp plus 10 seconds; for
        /// example, 10:00:00 is sent as 10:00:10 in the millisecond format. Both outcomes log the
        /// response, and exceptions are mailed rather than thrown.
        /// </summary>
        async Task CompleteDelivery(string latitude, string longitude, bool isAutoDelivered)
        {
            try
            {
                DateTime now = DateTime.UtcNow;
                if (isAutoDelivered)
                {
                    now = orderDel_utcDateTime.AddSeconds(10);
                }
                string strDelTime = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(now);
                // The request fields are joined without separators for the log. A missing order is
                // written as 0, and a missing location as "0" for each coordinate.
                string log = "delivered" + _jobViewModel.JobIdInt + App.CurrentDriver.Driverid + (_currentOrder == null ? 0 : _currentOrder.OrderID) + "" + strDelTime + (App.UserCurrentLocation == null ? "0" : App.UserCurrentLocation.Latitude.ToString())
                        + (App.UserCurrentLocation == null ? "0" : App.UserCurrentLocation.Longitude.ToString());
                Common.Instance.WriteDriverActionLog(_strModuleName, "UpdateJobCompleteEvent", "baseUrl/Event", "requestparams:" + log);
                ResponseViewModel<JobEventResponseViewModel> eventResponse = await Services.RestService.Instance.JobEvents_ResponseAsync("delivered", _jobViewModel.JobIdInt, App.CurrentDriver.Driverid, 0, "", strDelTime, App.CurrentDriver.DriverToken, latitude, longitude, "", "", "", _currentOrder, _jobViewModel);


                if (eventResponse != null)
                {
                    if (eventResponse.Status)
                    {
                        // On success the job is recorded as delivered, and the ongoing step is
                        // saved as "ThankYouPage" with its finished flags set.
                        _jobViewModel.JobStatus = "delivered";
                        await Common.Instance.SetOngoingDeliveryDetails(_jobViewModel, "ThankYouPage", _jobViewModel.ListOfOrders, true, true, true, false, -1, "", "", "", "", "", null, new DateTime(),"");
                        bool isContractorDriver = App.CurrentDriver != null && App.CurrentDriver.IsContractorDriver;
                        DriverFees driverFees = await Common.Instance.LoadDeliveryFees(eventResponse, _jobViewModel.JobId);
                        bool hasDeliveryFee = driverFees != null ? true : false;
                        // A non-contractor driver with a fee record sees the earnings popup only
                        // when DeliveryFee is above 0. In that case the top popup is replaced
                        // first. Contractors, and cases with no fee record, have all popups closed
                        // instead.
                        if (!isContractorDriver && hasDeliveryFee)
                        {
                            if (driverFees.DeliveryFee > 0)
                            {
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack != null && Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                                    {
                                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(false);
                                    }
                                    DeliveryEarningsPage driverEarningPopup = new DeliveryEarningsPage(driverFees);
                                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(driverEarningPopup, false);
                                });
                            }
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack != null && Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                                {
                                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(false);
                                }
                            });

                        }
                        // Saves the job, sends its final statuses to the beacon timer and stops
                        // both the beacon and delivery-window timers before returning to the menu.
                        Job obj = App.Database.Job.ConvertJobToJobViewModel(_jobViewModel);
                        int read = App.Database.Job.InsertAsync(obj).Result;
                        DranoZo.Services.UpdateDriverLocationBeconTimer.Instance.UpdatedOrderEventStatusData(_jobViewModel);
                        DranoZo.Services.UpdateDriverLocationBeconTimer.Instance.StopLocationBeconTimer();
                        DranoZo.Services.DeliveryTimeWindow.Instance.StopDeliveryWindowTimer();
                        await Application.Current.MainPage.Navigation.PushAsync(new MenuPage());
                   }
                    else if (eventResponse.Result != null && eventResponse.Result.JobStatus == "cancelled")
                    {
                        UserDialogs.Instance.HideLoading();
                        await Application.Current.MainPage.DisplayAlert(Resx.AppResources.TitleAlert, Resx.AppResources.DeliveryCancelMsg, Resx.AppResources.Ok);
                        await Common.Instance.SetOngoingDeliveryDetails(_jobViewModel, "ThankYouPage", _jobViewModel.ListOfOrders, true, true, true, false, -1, "", "", "", "", "", null, new DateTime(),"");

                        _jobViewModel.JobStatus = "cancelled";
                        Job obj = App.Database.Job.ConvertJobToJobViewModel(_jobViewModel);
                        int read = App.Database.Job.UpdateAsync(obj).Result;
                        if (read == 1)
                        {
							Common.Instance.WriteDriverActionLog(_strModuleName, Resx.AppResources.OrderDropCompleteActionLog, "Job Updated");
                        }
						Common.Instance.WriteDriverActionLog(_strModuleName, Resx.AppResources.OrderDropCompleteActionLog, eventResponse.Message);
                        App.OnGoingOrder = null;
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Application.Current.MainPage.Navigation.PushAsync(new MenuPage());
                        });
                    }
                    string log1 = "Status:" + eventResponse.Status + ":: " + "Result:" + eventResponse.Result + "Message:" + eventResponse.Message;
                    Common.Instance.WriteDriverActionLog(_strModuleName, "UpdateJobCompleteEvent", "baseUrl/Event", log1);
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }

        }

        /// <summary>
        /// Pops the top popup on the main thread if the popup stack has any entries. Exceptions are
        /// ignored.
        /// </summary>
        void ClosePopup()
        {
            try
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack != null && Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                    {
                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(false);
                    }
                });
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Starts a one-second timer that calls UpdateRemaningTime, but only while the start time
        /// of day is still ahead and no active timer is held in App.EarlyDeliveryTimer. An active
        /// timer is left running and no new one is created. If the start time has passed, it only
        /// sets _doAutoDelivered.
        /// </summary>
        void StartDeliveryWindowTimer(JobViewModel jobviewmodel)
        {
            try
            {
                _jobViewModel = jobviewmodel;
                if (_jobViewModel.JobStartDateTime.TimeOfDay > DateTime.Now.TimeOfDay)
                {
                   
                    if (App.EarlyDeliveryTimer==null || !App.EarlyDeliveryTimer.IsTimerActive)
                    {
                        App.EarlyDeliveryTimer = new AlaramHelper(TimeSpan.FromSeconds(1), UpdateRemaningTime, true, false);
                        App.EarlyDeliveryTimer.Start();
                    }
                   
                }
                else
                {
                    _doAutoDelivered = true;
                }    

            }

            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        /// <summary>
        /// Stops the shared timer and clears it to null, so a later StartDeliveryWindowTimer
        /// creates a fresh one.
        /// </summary>
        void StopDeliveryWindowTimer()
        {
            try
            {
                if (App.EarlyDeliveryTimer != null)
                {
                    App.EarlyDeliveryTimer.Stop();
                    App.EarlyDeliveryTimer = null;
                    
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Runs on each timer tick. While the start time is still ahead, it shows the remaining
        /// time and posts once the display reads "00:00:00". Once the start time has passed, it
        /// posts directly. After posting, it stops the timer and clears _isBusy.
        /// </summary>
        async void UpdateRemaningTime()
        {
            try
            {
                if (_jobViewModel != null)
                {
                    bool IsApponForeground = !DranoZo.DependencyServices.Devices.DevicesHelper.Instance.IsApplicationInBackground();
                    if (_jobViewModel.JobStartDateTime.TimeOfDay > DateTime.Now.TimeOfDay)
                    {
                        _jobViewModel.JobStartDateTime.AddMinutes(_earlyDeliveryBufferTime);
                        TimeSpan diff = _jobViewModel.JobStartDateTime - DateTime.Now;
                        var hms = diff.ToString(@"hh\:mm\:ss");
                        CountDownText.Text = hms;
                        // The format drops fractions of a second, so the last sub-second before
                        // the start shows zeros and triggers the post. For example, 14:29:59.4
                        // against a 14:30:00 start leaves 0.6 seconds, which displays as 00:00:00.
                        if (!string.IsNullOrEmpty(hms) && hms.Equals("00:00:00"))
                        {
                            CountDownText.Text = hms;
                            await OrderAutoDeliveredAction(IsApponForeground, false);
                            StopDeliveryWindowTimer();
                            _isBusy = false;

                        }
                    }
                    else
                    {
                        // This also covers a tick that fires after the start time without having
                        // shown zeros.
                        await OrderAutoDeliveredAction(IsApponForeground, false);
                        StopDeliveryWindowTimer();
                        _isBusy = false;
                    }
                }

            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Retry button. It recomputes whether the order is due. If the network is up and the order
        /// is due, it posts the delivery. If the network is up but the order is not yet due, it
        /// only hides the loading dialog. Offline, it alerts about the connection. The loading
        /// dialog is hidden on every path, including failures.
        /// </summary>
        async void BtnSubmit_Clicked(object sender, EventArgs e)
        {
            try
            {
                UserDialogs.Instance.ShowLoading(Resx.AppResources.MsgPbLoading);
                _doAutoDelivered = _jobViewModel.JobStartDateTime.TimeOfDay < DateTime.Now.AddSeconds(1).TimeOfDay;
                if (EssentialHelper.Instance.IsNetworkAvailable())
                {
                    if (_doAutoDelivered)
                    {
                        bool IsApponForeground = !DranoZo.DependencyServices.Devices.DevicesHelper.Instance.IsApplicationInBackground();
                        await OrderAutoDeliveredAction(IsApponForeground, false);
                        StopDeliveryWindowTimer();
                        _isBusy = false;
                        _doAutoDelivered = false;
                        UserDialogs.Instance.HideLoading();
                    }
                    UserDialogs.Instance.HideLoading();

                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    await Application.Current.MainPage.DisplayAlert(Resx.AppResources.TitleAlert, Resx.AppResources.InterneterrorMsg, Resx.AppResources.Ok);
                }
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }


    }
}
