/*
 * Drives the driver's last step of a return trip. The constructor picks the job's orders with
 * status "ReturnOrder" into _orderList and _currentOrder, shows the return reason and notes, and
 * lets the driver switch between a signature pad, an order list and a camera photo. Confirming
 * uploads one signature for all return orders when the pad is enabled, then posts a
 * "return_delivered" event for each order. Each successful response goes to OrderDeliveredAction,
 * which hands over to StartNextOrderAction: it either opens ThankYouPage or posts the job-level
 * "delivered" event through CompleteReturnDeliveryToStore. Both a cancelled job and a finished
 * delivery reset App state and replace the main page with a fresh menu NavigationPage.
 */
using Acr.UserDialogs;
using Plugin.Permissions.Abstractions;
using DranoZo.Controls;
using DranoZo.Helper;
using DranoZo.Helper.Geolocalisation;
using DranoZo.Resx;
using DranoZo.Services;
using DranoZo.ViewPages;
using DranoZo.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.View
{
    /// <summary>
    /// Page for Order Return to Store Page. This page is designed to capture signature proof during the return delivery process
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderReturnToStorePage : ContentPage
    {
        /// <summary>
        /// Module name passed to every driver action log and exception mail sent from this page.
        /// </summary>
        private readonly string _strModuleName;
        /// <summary>
        /// First order with status "ReturnOrder", chosen in the constructor; null when there is
        /// none. The notes display, event calls, request logs and photo log read it.
        /// </summary>
        private DranoZo.Models.Orders _currentOrder;
        /// <summary>
        /// The job's orders filtered to status "ReturnOrder". It is empty when the job has no
        /// orders, and the confirm handler loops over it to post one event per order.
        /// </summary>
        private ObservableCollection<Models.Orders> _orderList;
        private ViewModels.JobViewModel _jobViewModel;
        /// <summary>
        /// Copied from the main page in the constructor and used only to size the signature, photo
        /// and order panels.
        /// </summary>
        private double _width, _height;
        /// <summary>
        /// Taken from isDisplayNavigationBack. When it is true, OnAppearing hides the navigation
        /// back button again.
        /// </summary>
        private bool IsResumePendingDelivery;
        /// <summary>
        /// True only between the constructor and the first OnAppearing. The sign tab highlight is
        /// applied once, so later appearances keep whichever tab the driver last chose.
        /// </summary>
        private bool _isConstructorCall = false;
        /// <summary>
        /// Set by LoadSignaturepadView from the job settings. It decides whether confirming needs
        /// and uploads a signature, and whether the proof-upload event is sent after each
        /// successful order event.
        /// </summary>
        public bool _isSignaturePadVisibale { get; set; }

        public OrderReturnToStorePageViewModel _viewModel;
        /// <summary>
        /// Count of 1, so only one photo capture runs at a time. PhotoClick_Clicked calls Wait(0),
        /// which returns false at once instead of blocking while the slot is held, so repeated taps
        /// are ignored.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Builds the page from the job view model. Visibility, return reason, notes, panel sizes
        /// and the order list are filled here, before the page first appears. Any exception is
        /// mailed rather than thrown, so the page can open partly filled.
        /// </summary>
        public OrderReturnToStorePage(DranoZo.ViewModels.JobViewModel viewModel, bool isDisplayNavigationBack = false)
        {
            _strModuleName = "OrderReturnToStorePage";
            try
            {
                // The log entry carries the whole view model serialized to JSON, together with the
                // back-navigation flag.
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "OrderReturnToStorePage", "OrderReturnToStorePage Contructor loading JobViewModel :" + Newtonsoft.Json.JsonConvert.SerializeObject(viewModel) + "IsDisplayNavigationBack : " + isDisplayNavigationBack.ToString());
                InitializeComponent();
                // Hiding the back button and clearing its title keeps the driver from leaving
                // through the navigation bar. OnBackButtonPressed blocks the hardware back button.
                NavigationPage.SetHasBackButton(this, false);
                NavigationPage.SetBackButtonTitle(this, string.Empty);
                _isConstructorCall = true;
                Title = AppResources.OrderReturntoStoreTitle;
                _viewModel = new OrderReturnToStorePageViewModel();
                BindingContext = _viewModel;
                IsResumePendingDelivery = isDisplayNavigationBack;
                // Fields start at 0, so at construction the page always takes the main page's
                // size. For example, a height of 800 gives each of the three panels a height of
                // 200 below.
                if (_width < 1)
                {
                    _width = Application.Current.MainPage.Width;
                    _height = Application.Current.MainPage.Height;
                }
                _jobViewModel = viewModel;

                if (_jobViewModel != null)
                {
                    // Decides which panels and tab buttons are visible. It reads
                    // _jobViewModel.Settings, which is why it runs inside the null check.
                    LoadSignaturepadView();

                    textReturnReason.Text = AppResources.OrderReturnJourneyDetailsPageReturnReason + _jobViewModel.ReturnReason;
                    // Records the ongoing delivery under the page key "OrderReturnProofPage",
                    // together with the job's full order list.
                    Helper.Common.Instance.SetOngoingDeliveryDetails(_jobViewModel, "OrderReturnProofPage", _jobViewModel.ListOfOrders);

                    if (_jobViewModel.ListOfOrders.Count > 0)
                    {
                        // Only orders whose status is exactly "ReturnOrder" are shown and
                        // confirmed here. Orders in other states stay in ListOfOrders and are
                        // counted later by StartNextOrderAction.
                        var orderList = _jobViewModel.ListOfOrders.Where(x => x.Status == "ReturnOrder").ToList();
                        _orderList = new ObservableCollection<Models.Orders>(orderList);
                        _currentOrder = _orderList.FirstOrDefault();
                    }
                    else
                    {
                        _orderList = new ObservableCollection<Models.Orders>();
                        Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.JobPickUpPageOrderNotAvailable, AppResources.Ok);

                    }

                    // Notes are shown only for the first return order, and only when its
                    // ReturnNotes is non-empty.
                    if (_currentOrder != null && !string.IsNullOrEmpty(_currentOrder.ReturnNotes))
                    {
                        var fgColor = (Color)Application.Current.Resources["TextGrayColor"];
                        // GetNotes turns the ReturnNotes string into key/value pairs. The parsing
                        // rules live in OrderViewModel.
                        List<ViewModels.OrderViewModel.Notes> noteList = new ViewModels.OrderViewModel().GetNotes(_currentOrder.ReturnNotes);

                        FormattedString fs = new FormattedString();
                        // x counts every note, including the ones skipped for an empty key. A
                        // newline span is added before a keyed note only when some note came
                        // before it.
                        var x = 0;
                        foreach (var note in noteList)
                        {
                            var key = string.IsNullOrEmpty(note.key) ? "" : note.key;

                            // A note with an empty key is dropped along with its value. For
                            // example, notes (A,1), (empty,x), (B,empty) give the spans "A: " in
                            // bold, "1", a newline, then "B: " in bold.
                            if (!string.IsNullOrEmpty(key))
                            {
                                if (x > 0)
                                    fs.Spans.Add(new Span { Text = Environment.NewLine, ForegroundColor = fgColor, FontAttributes = FontAttributes.None });
                                fs.Spans.Add(new Span { Text = key + ": ", ForegroundColor = fgColor, FontAttributes = FontAttributes.Bold });

                                var value = string.IsNullOrEmpty(note.value) ? "" : note.value;
                                if (!string.IsNullOrEmpty(value))
                                    fs.Spans.Add(new Span { Text = value, ForegroundColor = fgColor, FontAttributes = FontAttributes.None });
                            }
                            x++;
                        }

                        ReturnNote.FormattedText = fs;
                    }

                }
                // The signature pad, photo and order details share the same slot, each a quarter
                // of the page height. The photo also spans the full page width.
                signaturepadStack.HeightRequest = _height / 4;
                photoImage.HeightRequest = _height / 4;
                OrderDetailsLayout.HeightRequest = _height / 4;
                photoImage.WidthRequest = _width;
                btnOrderInfo.Text = AppResources.LabelOrderInfo;
                btnSign.Text = AppResources.LabelSign;
                signaturepadView.CaptionText = AppResources.SignAboveTheLine;
                signaturepadView.ClearText = AppResources.Clear;

                // Adds the order rows to OrderDetailsLayout from _orderList, so it must run after
                // the list is built above.
                LoadDeliveryAndOrderDetails();
                App.EventTrackereventTracker.SendScreenName(Title, _strModuleName);
            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        protected override void OnAppearing()
        {
            try
            {
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "OnAppearing", "OnAppearing event called");
                // The loading spinner covers the label and button-colour setup and is hidden
                // before the method returns.
                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                base.OnAppearing();

                if (IsResumePendingDelivery)
                {
                    NavigationPage.SetHasBackButton(this, false);
                    NavigationPage.SetBackButtonTitle(this, string.Empty);
                }
                label_SlideToReturnOrder.Text = AppResources.SlideToReturnComplete;
                textStorelocation.Text = AppResources.OrderReturnArrivedAtStoreLocation;
                // Shows the signature tab as selected (blue sign button, grey order-info button)
                // on the first appearance only.
                if (_isConstructorCall)
                {
                    btnSign.BackgroundColor = (Color)Application.Current.Resources["BlueColor"];
                    btnSign.TextColor = (Color.White);
                    btnOrderInfo.BackgroundColor = Color.FromHex("#e5e5e5");
                    btnOrderInfo.TextColor = (Color)Application.Current.Resources["DarkGreyColor"];
                    _isConstructorCall = false;
                }
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        /// <summary>
        /// Clears the captured photo from the image view and removes the "StartCountDown"
        /// subscription, so messages stop reaching the page while it is not shown.
        /// </summary>
        protected override void OnDisappearing()
        {
            UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
            base.OnDisappearing();
            photoImage.Source = null;
            UserDialogs.Instance.HideLoading();
            UnsubscribeMessage();

        }
        /// <summary>
        /// Returning true marks the hardware back press as handled, so Xamarin.Forms does not pop
        /// this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
        /// <summary>
        /// Reports an "abnormaltermination" event for the given delivery and order, then deletes
        /// the local ongoing delivery record. The record is deleted whether or not the server
        /// replied; exceptions are mailed.
        /// </summary>
        private async Task TerminatePendingDelivery(int DeliveryId, int OrderId)
        {
            try
            {
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "TerminatePendingDelivery", "DeliveryId" + DeliveryId + " OrderId : " + OrderId);
                var utcDateTime = Helper.Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);
                // With no known location, latitude and longitude are both sent as the string "0".
                var Lat = App.UserCurrentLocation == null ? "0" : Convert.ToString(App.UserCurrentLocation.Latitude);
                var Long = App.UserCurrentLocation == null ? "0" : Convert.ToString(App.UserCurrentLocation.Longitude);

                var eventResponse = await Services.RestService.Instance.JobEvents_ResponseAsync(
                    "abnormaltermination", DeliveryId, App.CurrentDriver.Driverid,
                    OrderId, "", utcDateTime, App.CurrentDriver.DriverToken,
                    Lat, Long, "", "", "",
                    _currentOrder, _jobViewModel);

                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "BtnAtStore_Clicked",
                    "baseUrl/Event",
                    "Parameters as Arrived at Store : " +
                        "arrived_at_store" + "JobID : " + _jobViewModel.JobIdInt +
                        "DriverID : " + App.CurrentDriver.Driverid +
                        "OrderId : " + OrderId +
                        "ExceptionalEvent : " +
                        " DateTime : " + utcDateTime +
                        "Lattitude : " + Lat +
                        "Longitude : " + Long);

                if (eventResponse != null)
                {
                    Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "BtnAtStore_Clicked",
                        "baseUrl/Event",
                        "eventResponse : " + Newtonsoft.Json.JsonConvert.SerializeObject(eventResponse));
                }
                // Runs even when eventResponse is null, so the local ongoing record is always
                // removed once the call returns.
                await App.Database.OngoingDeliveryRepository.DeleteOngoingDeliveryRecord();
            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex, "");
            }
        }
        //load default order details
        private void LoadDeliveryAndOrderDetails()
        {
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "LoadDeliveryAndOrderDetails", "Load Delivery And OrderDetails");
            try
            {
                if (_orderList.Count > 0)
                {
                    var orderListCount = _orderList == null ? 0 : _orderList.Count;
                    Label labelForDeliveryId = new Label { HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Style = (Style)Application.Current.Resources["MediumTextStyle"] };
                    labelForDeliveryId.HorizontalTextAlignment = TextAlignment.Center;
                    labelForDeliveryId.VerticalTextAlignment = TextAlignment.Center;
                    OrderDetailsLayout.Margin = new Thickness(10, 10, 10, 10);
                    labelForDeliveryId.Text = AppResources.OrderReturnJourneyDetailsPageDeliveryIdSmall + " = " + _jobViewModel.JobId;

                    OrderDetailsLayout.Children.Add(labelForDeliveryId);
                    // Rows are numbered from 1. Two orders with partner ids P1 and P2 become "1.
                    // …P1" and "2. …P2", each row text being the number, the resource label and
                    // the partner order id.
                    for (int i = 0; i < orderListCount; i++)
                    {
                        Models.Orders orderVm = _orderList[i];
                        StackLayout orderLabelDetails = null;
                        orderLabelDetails = GetLabelLayout(i + 1, orderVm);

                        if (orderLabelDetails != null)
                            OrderDetailsLayout.Children.Add(orderLabelDetails);
                    }

                }
            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Returns a horizontal StackLayout holding one centred label made of the number i, the
        /// partner-order resource text and PartnerOrderId. It returns null when orderVm is null,
        /// and the caller skips null results.
        /// </summary>
        private StackLayout GetLabelLayout(int i, Models.Orders orderVm = null)
        {
            StackLayout stackLayout = null;
            if (orderVm != null)
            {
                stackLayout = new StackLayout { HorizontalOptions = LayoutOptions.StartAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Horizontal, Margin = new Thickness(0, 5, 5, 5) };

                var label_name = new Label { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Style = (Style)Application.Current.Resources["MediumTextStyle"], Margin = new Thickness(5, 0, 0, 0), HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
                if (orderVm != null)
                {
                    label_name.Text = i + ". " + AppResources.OrderReturnToStorePageorderReturnPartnerOrderId + orderVm.PartnerOrderId;
                }
                stackLayout.Children.Add(label_name);

            }
            return stackLayout;
        }

        /// <summary>
        /// Unsubscribes first, so the "StartCountDown" handler is registered at most once for this
        /// page. Each message's Result is cast to a TimeSpan and formatted as minutes:seconds with
        /// two digits each (2 min 5 s gives "02:05"). That text is then passed to
        /// MoveToReturnReasonPage with the current order.
        /// </summary>
        private void SubscribeMessage()
        {
            UnsubscribeMessage();
            MessagingCenter.Subscribe<ServiceMessages.IntentMessage>(this, "StartCountDown",
                async message =>
                {
                    TimeSpan span = (TimeSpan)message.Result;
                    string countdownMsg = span.Minutes.ToString("D2") + ":" + span.Seconds.ToString("D2");
                    await _jobViewModel.MoveToReturnReasonPage(countdownMsg, _jobViewModel, _currentOrder, true);
                });
        }

        /// <summary>
        /// Removes only this page's "StartCountDown" subscription for IntentMessage.
        /// </summary>
        private void UnsubscribeMessage()
        {
            MessagingCenter.Unsubscribe<ServiceMessages.IntentMessage>(this, "StartCountDown");
        }

        /// <summary>
        /// Handles one order whose "return_delivered" event succeeded. It saves the ongoing
        /// delivery state and sets the order to "delivered" both on the order object and in the job
        /// view model. It then pushes the new statuses to the location timer and inserts the order
        /// into the local database. Being async void, the caller's loop does not wait for it, and
        /// exceptions are mailed here.
        /// </summary>
        private async void OrderDeliveredAction(ViewModels.ResponseViewModel<ViewModels.JobEventResponseViewModel> response, Models.Orders _orders)
        {
            try
            {
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "OrderDeliveredAction", "response : " + Newtonsoft.Json.JsonConvert.SerializeObject(response) + " orders: " + Newtonsoft.Json.JsonConvert.SerializeObject(_orders));
                await Helper.Common.Instance.SetOngoingDeliveryDetails(_jobViewModel, "OrderReturnProofPage", _jobViewModel.ListOfOrders, true, false, true);


                var eventResponseData = response.Result;
                _orders.Status = "delivered";
                _jobViewModel.updateOrderStatus(_jobViewModel, _orders.OrderID, "delivered");

                UpdateDriverLocationBeconTimer.Instance.UpdatedOrderEventStatusData(_jobViewModel);

                // .Result blocks until the insert finishes; a positive row count is logged as an
                // update.
                var insertOrder = App.Database.Order.InsertAsync(_orders).Result;
                if (insertOrder > 0)
                {
                    Helper.Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.OrderDropCompleteActionLog, "Order Updated");

                }
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.OrderDropCompleteActionLog, response.Message);


                // Only the handler that finds no return order left continues to the next page or
                // completes the job, depending on what is left in ListOfOrders.
                if (_orderList == null || !_orderList.Any(x => x.Status == "ReturnOrder"))
                    await StartNextOrderAction(_jobViewModel);

            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Handles a failed "return_delivered" response that still carries a Result. When the
        /// server reports the job as "cancelled", it alerts the driver and marks the ongoing
        /// delivery and the local job as cancelled. It then clears App.OnGoingOrder and every
        /// AppConfig delay or exception setting and restarts at the menu. Any other status shows
        /// the server message, or an empty one, in an alert.
        /// </summary>
        private async void OrderCancelledAction(ViewModels.ResponseViewModel<ViewModels.JobEventResponseViewModel> response, Models.Orders _orders)
        {
            try
            {
                if (response.Result != null && response.Result.JobStatus == "cancelled")
                {
                    if (!string.IsNullOrEmpty(response.Message))
                    {
                        var cancelMessage = response.Message;
                    }
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.DeliveryCancelMsg, AppResources.Ok);

                    await Helper.Common.Instance.SetOngoingDeliveryDetails(_jobViewModel, "OrderReturnProofPage", _jobViewModel.ListOfOrders, true, true);
                    _jobViewModel.JobStatus = "cancelled";
                    // The job view model is converted to a database row and updated; an update
                    // count of 1 is logged.
                    Models.Job UpdatedJob = App.Database.Job.ConvertJobToJobViewModel(_jobViewModel);

                    if (App.Database.Job.UpdateAsync(UpdatedJob).Result == 1)
                    {
                        Helper.Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.OrderDropCompleteActionLog, "Job Updated");
                    }
                    Helper.Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.OrderDropCompleteActionLog, response.Message);
                    App.OnGoingOrder = null;

                    Helper.Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.OrderDropCompleteActionLog, response.Message);
                    // Clears the delay, weather, emergency and traffic flags and reasons, so the
                    // next job starts without state left over from this one.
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
                    // Assigning a new MainPage discards the whole navigation stack, this page
                    // included.
                    var mainPage = new NavigationPage(new MenuPage())
                    {
                        BarBackgroundColor = Color.FromHex("#1B75BC"),
                        BarTextColor = Color.FromHex("#FFFFFF")
                    };
                    Application.Current.MainPage = mainPage;
                }
                else
                {
                    var message = string.IsNullOrEmpty(response.Message) ? "" : response.Message;
                    Helper.Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.StartJobActionLog, message);
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, message, AppResources.Ok);

                }


            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();

                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            // The loading spinner is hidden on every path that does not throw, including after
            // navigation.
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// If any order in the job still has status "picked", "order_Ongoing" or "ReturnOrder",
        /// ThankYouPage is pushed; otherwise the whole job is completed. For example, statuses
        /// [delivered, picked] open ThankYouPage, while [delivered, delivered] call
        /// CompleteReturnDeliveryToStore. A null or empty ListOfOrders does nothing.
        /// </summary>
        private async Task StartNextOrderAction(ViewModels.JobViewModel jvm)
        {
            if (jvm.ListOfOrders != null && jvm.ListOfOrders.Count > 0)
            {
                var ongoing_ordersList = jvm.ListOfOrders.Where(x => x.Status == "picked" || x.Status == "order_Ongoing" || x.Status == "ReturnOrder").ToList();
                if (ongoing_ordersList != null && ongoing_ordersList.Count > 0)
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new ThankYouPage(jvm, false));

                }
                else
                {
                    await CompleteReturnDeliveryToStore(jvm);
                }
            }
        }

        /// <summary>
        /// Posts the job-level "delivered" event and routes the response. Success goes to
        /// DeliveryDeliveredEventSuccessResponseAction. A failure with a Result is handled by its
        /// JobStatus. A failure without one shows an error text, and a null response only hides the
        /// spinner.
        /// </summary>
        private async Task CompleteReturnDeliveryToStore(DranoZo.ViewModels.JobViewModel jvm)
        {
            try
            {
                var utcDateTime = Helper.Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);
                var Lat = App.UserCurrentLocation == null ? "0" : Convert.ToString(App.UserCurrentLocation.Latitude);
                var Long = App.UserCurrentLocation == null ? "0" : Convert.ToString(App.UserCurrentLocation.Longitude);
                // The concatenated string is built only for the log entry below; the event call
                // takes its values separately.
                var requestParams = "delivered" + _jobViewModel.JobIdInt +
                    App.CurrentDriver.Driverid +
                    (_currentOrder == null ? 0 : _currentOrder.OrderID) +
                    "" +
                    utcDateTime +
                    Lat +
                    Long;
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "UpdateJobCompleteEvent", "baseUrl/Event", "requestparams:" + requestParams);
                // Order id 0 is sent because the event covers the whole job, identified by
                // jvm.JobIdInt.
                var eventResponse = await Services.RestService.Instance.JobEvents_ResponseAsync(
                        "delivered", (jvm.JobIdInt), App.CurrentDriver.Driverid,
                        0, "",
                        utcDateTime, App.CurrentDriver.DriverToken,
                        Lat, Long,
                        "", "", "",
                        _currentOrder, _jobViewModel);
                if (eventResponse != null)
                {
                    if (eventResponse.Status)
                    {
                        await DeliveryDeliveredEventSuccessResponseAction(eventResponse, _jobViewModel);
                    }
                    else if (eventResponse.Result != null)
                    {
                        var obj = eventResponse.Result;
                        // The cancelled path matches OrderCancelledAction, but records the ongoing
                        // delivery under the page key "ThankYouPage".
                        if (obj.JobStatus == "cancelled")
                        {
                            UserDialogs.Instance.HideLoading();
                            string cancel_message = "";
                            if (!string.IsNullOrEmpty(eventResponse.Message))
                            {
                                cancel_message = eventResponse.Message;
                            }
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.DeliveryCancelMsg, AppResources.Ok);

                            await Helper.Common.Instance.SetOngoingDeliveryDetails(jvm, "ThankYouPage", jvm.ListOfOrders, true, true);
                            jvm.JobStatus = "cancelled";
                            Models.Job UpdatedJob = App.Database.Job.ConvertJobToJobViewModel(jvm);

                            if (App.Database.Job.UpdateAsync(UpdatedJob).Result == 1)
                            {
                                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.OrderDropCompleteActionLog, "Job Updated");
                            }
                            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.OrderDropCompleteActionLog, eventResponse.Message);
                            App.OnGoingOrder = null;

                            UserDialogs.Instance.HideLoading();

                            var mainPage = new NavigationPage(new MenuPage())
                            {
                                BarBackgroundColor = Color.FromHex("#1B75BC"),
                                BarTextColor = Color.FromHex("#FFFFFF")
                            };
                            Application.Current.MainPage = mainPage;
                        }
                        // A Result whose JobStatus is "delivered" is treated like a success and
                        // finishes the job.
                        if (obj.JobStatus == "delivered")
                        {
                            await DeliveryDeliveredEventSuccessResponseAction(eventResponse, _jobViewModel);
                        }
                        else
                        {
                            string cancel_message = string.IsNullOrEmpty(eventResponse.Message) ? "" : eventResponse.Message;
                            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.StartJobActionLog, cancel_message);
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, cancel_message, AppResources.Ok);
                            UserDialogs.Instance.HideLoading();
                        }
                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();

                        var alertMessage = "";
                        // Error text comes first from the Errors list. KeyMessage is used only
                        // when that yields nothing, and no alert appears if both are empty.
                        if (eventResponse.Errors != null && eventResponse.Errors.Count > 0)
                        {
                            alertMessage = Helper.Common.Instance.GetValueFromKeyError(eventResponse.Errors);
                        }
                        if (string.IsNullOrEmpty(alertMessage))
                        {
                            alertMessage = Helper.Common.Instance.GetValueFromKeyMessage(eventResponse.KeyMessage);
                        }
                        if (!string.IsNullOrEmpty(alertMessage))
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, alertMessage, AppResources.Ok);
                        }
                    }
                    // Status, Result and Message are logged for every non-null response, whatever
                    // branch ran.
                    var obj1 = "Status:" + eventResponse.Status + ":: " + "Result:" + eventResponse.Result + "Message:" + eventResponse.Message;
                    Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "CompleteReturnDeliveryToStore", "baseUrl/Event", obj1);
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                }
            }



            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        /// <summary>
        /// Finishes a delivered job. A non-contractor driver with known fees sees an earnings popup
        /// when the fee is above 0. The job is then stored as delivered, the location beacon timer
        /// is updated and stopped, and the app restarts at the menu. Exceptions are mailed.
        /// </summary>
        private async Task DeliveryDeliveredEventSuccessResponseAction(ViewModels.ResponseViewModel<ViewModels.JobEventResponseViewModel> eventResponse, ViewModels.JobViewModel jvm)
        {
            try
            {
                var driverFees = await Helper.Common.Instance.LoadDeliveryFees(eventResponse, jvm.JobId);
                // A null CurrentDriver counts as not being a contractor, so the fee popup can
                // still show.
                var isDriverContractor = (App.CurrentDriver == null ? false : App.CurrentDriver.IsContractorDriver);
                if (isDriverContractor == false && driverFees != null)
                {
                    UserDialogs.Instance.HideLoading();
                    await Helper.Common.Instance.SetOngoingDeliveryDetails(jvm, "OrderReturnProofPage", jvm.ListOfOrders, true, true);
                    if (driverFees.DeliveryFee > 0)
                    {
                        // The popup push is queued on the main thread, and this method carries on
                        // without waiting for it.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            DranoZo.ViewPages.DeliveryEarningsPage deliveryEarningsPage = new DranoZo.ViewPages.DeliveryEarningsPage(driverFees);
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(deliveryEarningsPage, false);
                        });
                    }

                    // The spinner is shown again to cover saving the job and replacing the main
                    // page.
                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                }
                await Helper.Common.Instance.SetOngoingDeliveryDetails(jvm, "OrderReturnProofPage", jvm.ListOfOrders, true, true);
                jvm.JobStatus = "delivered";
                Models.Job UpdatedJob = App.Database.Job.ConvertJobToJobViewModel(jvm);
                // The job row is written with InsertAsync; .Result blocks until it finishes.
                var insertJob = App.Database.Job.InsertAsync(UpdatedJob).Result;

                UpdateDriverLocationBeconTimer.Instance.UpdatedOrderEventStatusData(jvm);
                // The timer receives the final order statuses before it is stopped.
                UpdateDriverLocationBeconTimer.Instance.StopLocationBeconTimer();
                var mainPage = new NavigationPage(new MenuPage())
                {
                    BarBackgroundColor = Color.FromHex("#1B75BC"),
                    BarTextColor = Color.FromHex("#FFFFFF")
                };
                Application.Current.MainPage = mainPage;
            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        /// <summary>
        /// When ShowSignaturePanelonReturnScreen is above 0, it shows the sign and order-info
        /// buttons and the signature pad. Otherwise it hides them and leaves the order details as
        /// the only visible panel.
        /// </summary>
        private void LoadSignaturepadView()
        {
            try
            {
                // With ?. a null Settings gives null, and null > 0 is false, so missing settings
                // hide the signature pad.
                if (_jobViewModel.Settings?.ShowSignaturePanelonReturnScreen > 0)
                {
                    _isSignaturePadVisibale = true;
                    btnSign.IsVisible = true;
                    signaturepadStack.IsVisible = true;
                    btnOrderInfo.IsVisible = true;
                }
                else
                {
                    _isSignaturePadVisibale = false;
                    btnSign.IsVisible = false;
                    signaturepadStack.IsVisible = false;
                    btnOrderInfo.IsVisible = false;
                    OrderDetailsLayout.IsVisible = true;
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Takes a proof photo after checking the platform permission: storage on Android, camera
        /// on iOS. While a capture is in progress, other taps return at once through the semaphore,
        /// which the finally block releases.
        /// </summary>
        private async void PhotoClick_Clicked(object sender, EventArgs e)
        {
            if (!_semaphoreSlim.Wait(0))
                return;
            try
            {
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "PhotoClick_Clicked", "Photo click Tapped");

                // Starts as Disabled, so on any other platform no permission is asked and the
                // alert shows the generic message.
                var status = PermissionStatus.Disabled;
                if (Device.RuntimePlatform == Device.Android)
                {
                    status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync<Plugin.Permissions.StoragePermission>();

                    if (status != PermissionStatus.Granted)
                    {
                        // A permission is requested only when the check did not already return
                        // Granted.
                        status = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionAsync<Plugin.Permissions.StoragePermission>();
                    }
                }


                if (Device.RuntimePlatform == Device.iOS)
                {
                    status = await Plugin.Permissions.CrossPermissions.Current.CheckPermissionStatusAsync<Plugin.Permissions.CameraPermission>();

                    if (status != PermissionStatus.Granted)
                    {
                        status = await Plugin.Permissions.CrossPermissions.Current.RequestPermissionAsync<Plugin.Permissions.CameraPermission>();
                    }
                }


                if (status == PermissionStatus.Granted)
                {
                    // The photo panel becomes the only visible panel, and both tab buttons turn
                    // grey because neither tab is selected.
                    photoImage.IsVisible = true;
                    OrderDetailsLayout.IsVisible = false;
                    signaturepadStack.IsVisible = false;
                    btnSign.BackgroundColor = Color.FromHex("#e5e5e5");
                    btnOrderInfo.BackgroundColor = Color.FromHex("#e5e5e5");
                    var Id = _jobViewModel == null ? "0" : _jobViewModel.JobId;
                    // The capture key is "OrderReturnPhotoproof_" plus the job id. For example,
                    // JobId "123" gives "OrderReturnPhotoproof_123", and a null view model gives
                    // "…_0".
                    string str = "OrderReturnPhotoproof" + "_" + Id;
                    // The camera call must run on the main thread. It runs directly when already
                    // there and is otherwise queued with BeginInvokeOnMainThread.
                    if (Xamarin.Essentials.MainThread.IsMainThread)
                    {
                        var photo = await _jobViewModel.ContactLessProofFromCameraAsync(str);
                        // A null result, such as a cancelled capture, leaves the image view
                        // unchanged.
                        if (photo != null)
                        {
                            photoImage.Source = photo;
                        }
                        Helper.Common.Instance.WriteDriverActionLog("", AppResources.OrderConfirmationPhotoActionLog, AppResources.OrderReturnToStorePageorderReturnOrderId + "=" + (_currentOrder == null ? "0" : _currentOrder.OrderID.ToString()));
                    }
                    else
                    {
                        Xamarin.Essentials.MainThread.BeginInvokeOnMainThread(async () =>
                        {
                            var photo = await _jobViewModel.ContactLessProofFromCameraAsync(str);
                            if (photo != null)
                            {
                                photoImage.Source = photo;
                            }
                            Helper.Common.Instance.WriteDriverActionLog("", AppResources.OrderConfirmationPhotoActionLog, AppResources.OrderReturnToStorePageorderReturnOrderId + "=" + (_currentOrder == null ? "0" : _currentOrder.OrderID.ToString()));
                        });
                    }
                }
                else
                {
                    string permissionMessage = AppResources.CheckPermissionStatus;
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        permissionMessage = AppResources.NeedStoragePermissionMessage;
                    }
                    else if (Device.RuntimePlatform == Device.iOS)
                    {
                        permissionMessage = AppResources.AllowCameraPermissionMessage;
                    }
                    await Application.Current.MainPage.DisplayAlert(AppResources.CheckPermissionTitle, permissionMessage, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            finally
            {
                _semaphoreSlim.Release();
            }
        }
        /// <summary>
        /// Makes the signature pad the only visible panel and marks the sign button as the selected
        /// tab.
        /// </summary>
        private void SignatureClick_Clicked(object sender, EventArgs e)
        {
            try
            {
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "SignatureClick_Clicked", "Signature Tapped");
                OrderDetailsLayout.IsVisible = false;
                signaturepadStack.IsVisible = true;
                photoImage.IsVisible = false;
                btnSign.BackgroundColor = (Color)Application.Current.Resources["BlueColor"];
                btnSign.TextColor = (Color.White);
                btnOrderInfo.BackgroundColor = Color.FromHex("#e5e5e5");
                btnOrderInfo.TextColor = (Color)Application.Current.Resources["DarkGreyColor"];
            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        /// <summary>
        /// Makes the order list the only visible panel and marks the order-info button as the
        /// selected tab.
        /// </summary>
        private void OrderDetails_Clicked(object sender, EventArgs e)
        {
            try
            {
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "OrderDetails_Clicked", " Order Details Button Clicked");
                OrderDetailsLayout.IsVisible = true;
                signaturepadStack.IsVisible = false;
                photoImage.IsVisible = false;
                btnSign.BackgroundColor = Color.FromHex("#e5e5e5");
                btnSign.TextColor = (Color)Application.Current.Resources["DarkGreyColor"];
                btnOrderInfo.BackgroundColor = (Color)Application.Current.Resources["BlueColor"];
                btnOrderInfo.TextColor = (Color.White);
            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        /// <summary>
        /// Confirms the return to store. It checks location permission and, when the pad is shown,
        /// requires a signature. With the network available, it uploads the signature once for all
        /// return orders and then posts "return_delivered" for each order in _orderList. Each
        /// response is routed to OrderDeliveredAction, logout, OrderCancelledAction or an error
        /// alert.
        /// </summary>
        private async void OrderReturnToStoreButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                    // The permission result is also stored in App.IslocationPermissionAllow;
                    // nothing else runs without it.
                    App.IslocationPermissionAllow = await GeoEssentials.Instance.GetLocationWhileUsingAppPermissionStatus();
                    if (App.IslocationPermissionAllow)
                    {
                        Stream signatureFromTheSignaturePadStream = null;
                        bool isSignavailable = true;
                        if (_isSignaturePadVisibale)
                        {
                            // Reads the pad as a cropped PNG stream. A null stream counts as no
                            // signature and leads to the signature alert below.
                            signatureFromTheSignaturePadStream = await signaturepadView.GetImageStreamAsync(SignaturePad.Forms.SignatureImageFormat.Png, true, true);
                            if (signatureFromTheSignaturePadStream == null)
                            {
                                isSignavailable = false;
                            }
                        }

                        Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "OrderReturnToStoreButton_Clicked", " Order Details Button Clicked");
                        if (isSignavailable == true)
                        {
                            if (EssentialHelper.Instance.IsNetworkAvailable())
                            {
                                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);

                                bool isImageUploadSucceed = true;
                                string orderids = "0";
                                int firstOrderId = 0;
                                if (_isSignaturePadVisibale)
                                {
                                    if (_orderList != null && _orderList.Count > 0)
                                    {
                                        firstOrderId = _orderList[0].OrderID;

                                        // Order ids are joined with commas. For example, orders 11
                                        // and 12 give "11,12", and firstOrderId is 11. With no
                                        // orders these stay "0" and 0.
                                        orderids = String.Join(",", _orderList.Select(x => x.OrderID).ToList());
                                    }
                                    // One upload covers every return order. If it fails, no order
                                    // event is sent and an error alert is shown.
                                    isImageUploadSucceed = await _jobViewModel.UploadOrderReturnSignatureProofImages(signatureFromTheSignaturePadStream, _jobViewModel, orderids, firstOrderId);
                                }
                                if (isImageUploadSucceed)
                                {
                                    foreach (var item in _orderList)
                                    {
                                        // Marks each order as arrived at the customer location in
                                        // the location timer before its event is posted.
                                        UpdateDriverLocationBeconTimer.Instance.UpdateOrderArrivedatCustomerLocation(_jobViewModel, item.OrderID);
                                        var utcDateTime = Helper.Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);
                                        var requestParams = "delivered" +
                                            _currentOrder.JobID +
                                            App.CurrentDriver.Driverid +
                                            item.OrderID +
                                            "" +
                                            utcDateTime +
                                            (App.UserCurrentLocation == null ? "0" : App.UserCurrentLocation.Latitude.ToString()) +
                                            (App.UserCurrentLocation == null ? "0" : App.UserCurrentLocation.Longitude.ToString());
                                        Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "OrderReturnToStoreButton_Clicked", "baseUrl/Event", "requestparams:" + requestParams);

                                        var Latitude = App.UserCurrentLocation == null ? "0" : Convert.ToString(App.UserCurrentLocation.Latitude);
                                        var Longitude = App.UserCurrentLocation == null ? "0" : Convert.ToString(App.UserCurrentLocation.Longitude);
                                        // The event notes hold the return reason label followed by
                                        // the job's ReturnReason.
                                        var NotesString = AppResources.OrderReturnJourneyDetailsPageReturnReason + _jobViewModel.ReturnReason;
                                        var eventResponse = await Services.RestService.Instance.JobEvents_ResponseAsync(
                                            "return_delivered", item.JobID, App.CurrentDriver.Driverid,
                                            item.OrderID, NotesString, utcDateTime, App.CurrentDriver.DriverToken,
                                            Latitude, Longitude, "", "", "",
                                            _currentOrder, _jobViewModel);
                                        if (eventResponse != null)
                                        {
                                            if (eventResponse.Status)
                                            {
                                                if (_isSignaturePadVisibale)
                                                {
                                                    // The proof-upload event always names firstOrderId,
                                                    // whichever order's event succeeded.
                                                    await _jobViewModel.ProofUploadEvent("delivery_proof_uploaded", _jobViewModel.JobIdInt, firstOrderId
                                                        , _jobViewModel, _currentOrder);
                                                }
                                                // Not awaited. The loop moves on to the next order
                                                // while this one is saved, and the handler that
                                                // finds no "ReturnOrder" left continues the flow.
                                                OrderDeliveredAction(eventResponse, item);
                                            }
                                            else if (eventResponse.StatusCode == AppConfig.Statuscode_UnauthorizedUser)
                                            {
                                                UserDialogs.Instance.HideLoading();

                                                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.TokenExpiredMessage, AppResources.Ok);
                                                await Helper.Common.Instance.LogOutUserAfterTokenChanged();
                                            }
                                            else if (eventResponse.Result != null)//Result is not null then actions based on job status
                                            {
                                                OrderCancelledAction(eventResponse, item);
                                            }
                                            else
                                            {
                                                UserDialogs.Instance.HideLoading();

                                                var alertMessage = "";
                                                if (eventResponse.Errors != null && eventResponse.Errors.Count > 0)
                                                {
                                                    alertMessage = Helper.Common.Instance.GetValueFromKeyError(eventResponse.Errors);
                                                }
                                                if (string.IsNullOrEmpty(alertMessage))
                                                {
                                                    alertMessage = Helper.Common.Instance.GetValueFromKeyMessage(eventResponse.KeyMessage);
                                                }
                                                if (!string.IsNullOrEmpty(alertMessage))
                                                {
                                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, alertMessage, AppResources.Ok);
                                                }
                                            }

                                            var obj = "Status:" + eventResponse.Status + ":: " + "Result:" + eventResponse.Result + "Message:" + eventResponse.Message;
                                            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "Event: return_delivered", "baseUrl/Event", obj);
                                        }
                                    }
                                }
                                else //IsImageUploadSucceed
                                {
                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.ReturnOrderProofErrorMassage, AppResources.Ok);
                                    UserDialogs.Instance.HideLoading();
                                }
                            }
                            else
                            {
                                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                                UserDialogs.Instance.HideLoading();
                            }
                        }
                        else // isSignAvailable
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.OrderConfirmationSignatureAlert, AppResources.Ok);
                        }
                        // Runs after both the signature-present and signature-missing paths, but
                        // not when location permission is denied.
                        Helper.Common.Instance.ReleaseBitmapAndMapMemoery();
                    }
                    else
                    {
                        // The permission text comes from the shared helper, so it matches the
                        // platform's location prompt wording used elsewhere.
                        string permissionMessage = Helper.Common.Instance.GetLocationPermissionMessage();

                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, permissionMessage, AppResources.Ok);
                    }

            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        /// <summary>
        /// Opens the chat only when the tap came from an Image; any other sender only writes the
        /// log entry.
        /// </summary>
        private void ChatIcon_Clicked(object sender, EventArgs e)
        {
            try
            {
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "ChatIcon_Clicked", "Chat Icon Clicked");
                if (sender is Image)
                {
                    Helper.Common.Instance.OpenChat(null);
                }
            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        /// <summary>
        /// Logs the tap, sends a "support_clicked" Firebase event naming this screen's title, and
        /// opens the support URL in the system launcher. The URL opens only when it parses as an
        /// absolute URI with an http or https scheme; anything else is ignored without a message.
        /// </summary>
        private void SupportIcon_Clicked(object sender, EventArgs e)
        {
            try
            {
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "SupportIcon_Clicked", "Support Icon Clicked");
                Helper.Common.Instance.SendEventToFirebase("support_clicked", "support_screen: " + Title);
                string url = Helper.Common.Instance.GetSupportUrl();
                if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
                {
                    var supportUrl = uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps;
                    if (supportUrl)
                    {
                        Xamarin.Essentials.Launcher.OpenAsync(new Uri(url));
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
    }
}
