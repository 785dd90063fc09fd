/*
 * Shows the orders of one job before the driver accepts it, and sends the acceptance to the
 * server. The constructor copies the job view model's ListOfOrders into the order collection,
 * fills each order's display text and binds the collection to the list view.
 * AcceptDelivery_Clicked reads the same collection. It checks the catering flag, location
 * permission, the accept-enable time, the network and a GPS fix, then posts a "confirmed" job
 * event. On success it saves the job and its orders locally and pushes the route page; on failure
 * it branches on the status code and shows a message. App.UserBusyFlag is raised for the duration
 * of the request and lowered on the exit paths, on disappearing and on the iOS sleep event.
 */
using DranoZo.Helper;
using DranoZo.Helper.Geolocalisation;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.Services;
using DranoZo.ViewModels;
using DranoZo.ViewPages;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;

namespace DranoZo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderListPage : ContentPage
    {
        /// <summary>
        /// Built and bound to orderlist.ItemsSource only in the constructor. The accept handler
        /// reads its first item and may replace it with a new collection after confirmation; that
        /// replacement is not re-bound to the list view here.
        /// </summary>
        ObservableCollection<Orders> order;
        /// <summary>
        /// The job shown on this page. When it is null the constructor skips all setup, so order
        /// stays null and the accept handler does nothing.
        /// </summary>
        JobViewModel _jobViewModel;
        /// <summary>
        /// Set true at the end of construction and reset to false on the first OnAppearing.
        /// </summary>
        private bool _isConstructorCall = false;
        /// <summary>
        /// Passed as the module argument to every action-log and exception-mail call in this page.
        /// </summary>
        private readonly string _strModuleName = "OrderListPage";
        TapGestureRecognizer tapGestureRecognizer;
        /// <summary>
        /// isGranted is not used for layout; it is only forwarded to the location beacon timer
        /// started near the end of the constructor.
        /// </summary>
        public OrderListPage(JobViewModel viewModel, bool isGranted)
        {
            try
            {
                // Must run first, because labelStoreName, orderlist and btnstartpickup are named
                // elements created by the XAML load and are used below.
                InitializeComponent();
                // The whole view model is serialized into the log entry, so the entry grows with
                // the number of orders.
                Common.Instance.WriteDriverActionLog(_strModuleName, "OrderListPage", "OrderList Page loading with JobViewModel : " + JsonConvert.SerializeObject(viewModel), "");

                _jobViewModel = viewModel;
                _isConstructorCall = true;

                if (_jobViewModel != null)
                {
                    // Raised whenever a non-null job is shown, before any of the order setup that
                    // follows can throw.
                    App.IsSyncJobList = true;
                    // The store name defaults to the pickup point's name and is replaced by the
                    // first order's brand name only when that is non-empty. For example, pickup
                    // point "Central" with brand "Burger Co" shows "Burger Co"; an empty brand
                    // keeps "Central".
                    labelStoreName.Text = _jobViewModel.DeliveryPickPoint.name;
                    // With ?., a null Orders list gives null > 0, which is false, so the brand
                    // lookup is skipped rather than throwing.
                    if (_jobViewModel.Orders?.Count > 0)
                    {
                        if (!string.IsNullOrEmpty(_jobViewModel.Orders[0].Brand_name))
                        {
                            labelStoreName.Text = _jobViewModel.Orders[0].Brand_name;
                        }

                    }
                    //Udate delivery accept time for checking whether driver agreed the delivery after enable accept delivery time
                    _jobViewModel.UpdateDeliveryAcceptTime(_jobViewModel);
                    // An empty back-button title is set so that the page pushed on top of this one
                    // shows no text beside its back arrow.
                    NavigationPage.SetBackButtonTitle(this, string.Empty);
                    // ListOfOrders is read without a null check, so the view model must always
                    // carry a list here, even an empty one.
                    if (viewModel.ListOfOrders.Count > 0)
                    {
                        // The collection holds references to the view model's Orders objects. The
                        // label and time fields written in the loop below therefore also appear on
                        // viewModel.ListOfOrders.
                        order = new ObservableCollection<Orders>(viewModel.ListOfOrders);
                    }
                    else
                    {
                        // An empty collection is still assigned, so the loop is skipped and the
                        // list binds with no rows. The alert is not awaited, so construction
                        // carries on while it is shown.
                        order = new ObservableCollection<Orders>();
                        // display alert 
                        Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.JobPickUpPageOrderNotAvailable, AppResources.Ok);
                    }

                    // With JobId 42, the title becomes AppConfig.DeliveryId, then
                    // AppResources.Details, then " [42]". The screen name sent for tracking below
                    // uses this title.
                    this.Title = AppConfig.DeliveryId + AppResources.Details + " [" + viewModel.JobId + "]";
                    // Gives each order a 1-based position label and its display text. Every field
                    // is set on every pass, so the rows never depend on values left over from
                    // earlier data.
                    for (var index = 0; index < order.Count; index++)
                    {
                        var _partnerOrderId = order[index].PartnerOrderId;
                        // For index 0, Order text "Order " and PartnerOrderId 9876, this gives
                        // "Order 1 [Pid 9876]". The next lines give OrderPid "[Pid 9876]" and
                        // OrderWithoutPartnerID "Order 1".
                        order[index].OrderIndex = string.Format("{0}{1}", AppResources.Order, index + 1) + " [Pid " + _partnerOrderId + "]";
                        order[index].LabelOrderIndex = AppResources.LabelOrderPartnerId;
                        order[index].OrderPid = "[Pid " + _partnerOrderId + "]";
                        order[index].OrderWithoutPartnerID = string.Format("{0}{1}", AppResources.Order, index + 1);

                        // When these window values are strings, Convert.ToDateTime parses them
                        // with the current culture. A null string gives DateTime.MinValue, while
                        // unparseable text throws. The throw lands in the constructor's catch, so
                        // the list is never bound.
                        var dtOrderStartTime = Convert.ToDateTime(order[index].DeliveryWindowStartAt);
                        var dtOrderEndTime = Convert.ToDateTime(order[index].DeliveryWindowEndtAt);
                        // "hh:mm tt" is 12-hour time with an AM/PM designator, so 14:05 becomes
                        // "02:05 PM" under an English culture.
                        order[index].OrderStartTime = dtOrderStartTime.ToString("hh:mm tt");
                        order[index].OrderEndTime = dtOrderEndTime.ToString("hh:mm tt");


                        // Every row shows the job-level start and end, not the order's own window
                        // parsed above.
                        order[index].LblDeliveryWindowStartAt = viewModel.JobStart;
                        order[index].LblDeliveryWindowEndtAt = viewModel.JobEnd;
                        order[index].LblStartTime = AppResources.TitlePickupBy;
                        order[index].LblEndTime = AppResources.TitleDropOff;
                        order[index].LblCustomerAddress = AppResources.LabelPickupAddress;
                        order[index].LblStoreAddress = AppResources.JobPickUpJourneyStoreAddress;
                        order[index].LblPeakHourBonus = AppResources.DeliveryListPeakHourBonus;
                        order[index].LblDropOffAddress = AppResources.DeliveryListCustomerAddress;
                        order[index].LblEarningEstimate = AppResources.DeliveryListEarningEstimate;
                        order[index].LblPickUpAddress = AppResources.JobListPickupAddress;
                        // The partner type always comes from the first order of viewModel.Orders
                        // and is copied to every row. If Orders is empty, indexing [0] throws into
                        // the constructor's catch. For example, "Express" becomes "Express "
                        // followed by AppResources.Delivery.
                        order[index].OrderPartnerType = viewModel.Orders[0].OrderPartnerType + " " + AppResources.Delivery;
                        // The partner type is shown only when the first order's OrderPartnerType
                        // is non-empty, the same source used on the line above.
                        order[index].IsShowOrderPartnerType = string.IsNullOrEmpty(_jobViewModel.Orders[0].OrderPartnerType) ? false : true;

                    }
                    // The beacon timer is started with this job and the permission flag each time
                    // the page is constructed with a job.
                    UpdateDriverLocationBeconTimer.Instance.StartLocationBeconTimer(_jobViewModel, isGranted);

                    // Sent after Title is set, so the tracked screen name includes the job id.
                    App.EventTrackereventTracker.SendScreenName(Title, _strModuleName);
                }
                // Runs even when the view model was null. In that case order is still null, the
                // list binds to nothing, and the button text is set anyway.
                orderlist.ItemsSource = order;
                btnstartpickup.Text = AppResources.OrderListStartPickup;
            }
            catch (Exception ex)
            {
                // Any exception during construction is mailed and swallowed, so the page can still
                // be shown with only part of its setup done.
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Declared async void, so callers do not wait for the location fetch. Exceptions from the
        /// awaited fetch are caught and mailed here.
        /// </summary>
        protected async override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                // Requests the driver's current location with true as the argument each time the
                // page appears; the returned location is not used here.
                await GeoEssentials.Instance.GetDriverCurrentLocation(true);


                // The handler is attached only on iOS, and on every appearance.
                // Handle_OnSleepHandler only clears App.UserBusyFlag, so running it more than once
                // per event has the same effect.
                if (Device.RuntimePlatform == "iOS")
                {
                    (Application.Current as App).OnSleepHandler += Handle_OnSleepHandler;
                }


                // Clears the constructor marker on the first appearance only; later appearances
                // find it already false.
                if (_isConstructorCall)
                {
                    _isConstructorCall = false;
                }

            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Clears App.UserBusyFlag whenever the page is hidden, regardless of how far the accept
        /// flow got.
        /// </summary>
        protected override void OnDisappearing()
        {

            base.OnDisappearing();
            GC.Collect();

            // Lowers the busy flag on every hide, matching the flag raised in
            // AcceptDelivery_Clicked.
            App.UserBusyFlag = false;
        }

        /// <summary>
        /// Raised through App's OnSleepHandler on iOS (see OnAppearing). It lowers the busy flag so
        /// a request cut short by that event does not leave it raised.
        /// </summary>
        private void Handle_OnSleepHandler(object sender, EventArgs e)
        {
            App.UserBusyFlag = false;

        }

        /// <summary>
        /// Sends the delivery_ignore event for this job before the default back handling. Returning
        /// base's result keeps the normal back behaviour.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Common.Instance.SendMultipleEventToFirebase(_jobViewModel, "delivery_ignore");
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Applies on Android only, where it maps the platform's Small label font size to a list
        /// row height. For example, size 14 gives 650, size 20 gives 950, size 28 gives 1100 and
        /// size 9 gives 500.
        /// </summary>
        void SetRowHeight()
        {
            try
            {
                if (Device.RuntimePlatform == "Android")
                {
                    int newHeight = 500;
                    var size_factor = Device.GetNamedSize(NamedSize.Small, typeof(Label));

                    if (size_factor < 11)
                    {
                        newHeight = 500;
                    }
                    else if (11 < size_factor && size_factor < 18)
                    {
                        newHeight = 650;
                    }

                    if (18 < size_factor && size_factor < 25)
                        newHeight = 950;
                    else if (25 < size_factor && size_factor < 32)
                        newHeight = 1100;
                    // The height is written even when no range matched, in which case the starting
                    // value of 500 is used.
                    orderlist.RowHeight = newHeight;
                }
            }
            catch (Exception ex)
            {

            }
        }
        // adrress clipboard code
        async void ClipboardGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Any failure in this handler, including a sender that is not a Label, is swallowed
            // without logging.
            try
            {
                var lblSelected = (Label)sender;
                // The pickup address is the default. Only a label whose ClassId is exactly
                // "ClassId_DeliveryAddress" switches to the drop-off address.
                bool isPickupAdress = true;
                string strAddressText = "";
                if (lblSelected != null)
                {
                    if (!string.IsNullOrEmpty(lblSelected.ClassId) && lblSelected.ClassId.Equals("ClassId_DeliveryAddress"))
                    {
                        isPickupAdress = false;
                    }
                    // The row's binding context is expected to be an Orders item. If it is not,
                    // strAddressText stays "" but the helper below is still called with the label
                    // and the flag.
                    var orderdetails = lblSelected.BindingContext as DranoZo.Models.Orders;
                    if (orderdetails != null)
                    {
                        if (isPickupAdress)
                        {
                            // The navigation form of the address is copied, not the display text,
                            // for both pickup and drop-off.
                            strAddressText = orderdetails.PickupAddressNavigation;

                        }
                        else
                        {
                            strAddressText = orderdetails.DropoffAddressNavigation;
                        }
                    }
                    // The label, the chosen address text and the pickup flag are passed to the
                    // shared clipboard handler.
                    await Common.Instance.HandellipboardGestureRecognizer(lblSelected, strAddressText, isPickupAdress);
                }
            }
            catch (Exception ex)
            {

            }

        }
        /// <summary>
        /// Clearing SelectedItem after each tap leaves no row highlighted.
        /// </summary>
        private void orderlst_Tapped(object sender, EventArgs e)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "orderlst_Tapped", "Order List Item Tapped", "");
                ((ListView)sender).SelectedItem = null;
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Every branch ends either in a message, a navigation or a silent exit. Exceptions reset
        /// the busy flag and loading dialog in the catch at the end.
        /// </summary>
        async void AcceptDelivery_Clicked(object sender, EventArgs e)
        {
            try
            {
                // A null or empty order collection makes the button do nothing, with no message.
                if (order?.Count > 0)
                {
                    // For only Catering delivery open only page and end here.
                    if(order[0].ShowCateringOrderPopup)
                    {
                        // The popup is sized from the main page's current width and height,
                        // truncated to whole units. The handler then returns, so no job event is
                        // posted for catering jobs on this path.
                        int deviceWidth = (int)Application.Current.MainPage.Width;
                        int deviceHeight = (int)Application.Current.MainPage.Height;
                        CateringDeliveryPopUp cateringPopup = new CateringDeliveryPopUp(_jobViewModel, deviceWidth, deviceHeight);
                        await PopupNavigation.Instance.PushAsync(cateringPopup, false);

                        return;
                    }
                    Common.Instance.WriteDriverActionLog(_strModuleName, "AcceptDelivery_Clicked", "Accept Delivery button clicked", "");
                    // Stored journey ETA records are deleted before the permission and time
                    // checks, so they are cleared even when accepting stops at one of those
                    // checks.
                    await App.Database.JourneyEtaDetails.DeleteJourneyEtaDetailsRecord();
                    var btn = (Button)sender;
                    // The permission result is stored on App as well as used here, so other code
                    // sees the latest status.
                    App.IslocationPermissionAllow = await GeoEssentials.Instance.GetLocationWhileUsingAppPermissionStatus();
                    if (App.IslocationPermissionAllow)
                    {
                        // Accepting is allowed only once DeliveryAcceptEnableTime is earlier than
                        // now. Otherwise the else branch shows that time.
                        if (_jobViewModel.DeliveryAcceptEnableTime < DateTime.Now)
                        {
                            if (EssentialHelper.Instance.IsNetworkAvailable())
                            {
                                // Raised before the server call. It is lowered at the end of the
                                // GPS branches, in the catch, or by OnDisappearing; the successful
                                // navigation path returns before the lowering lines.
                                App.UserBusyFlag = true;
                                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                                // The local status is set to confirmed before the request. Only
                                // the cancelled branch below changes it again.
                                _jobViewModel.JobStatus = "confirmed";
                                //Start
                                var location = await GeoEssentials.Instance.GetDriverCurrentLocation(false);
                                // A missing location gives "0". Convert.ToString uses the current
                                // culture, so a latitude of 1.3521 may become "1,3521" on a
                                // comma-decimal device.
                                string strLat = location == null ? "0" : Convert.ToString(location.Latitude);
                                string strLong = location == null ? "0" : Convert.ToString(location.Longitude);
                                // Either coordinate exactly "0" counts as no GPS fix and goes to
                                // the GpsNotDetectMessage branch.
                                if (!strLat.Equals("0") && !strLong.Equals("0"))
                                {

                                    var eventDateTime = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);

                                    // Built only for the log line below, with no separators. Job
                                    // "42", driver 7, latitude 1.3521 and longitude 103.8198 give
                                    // "confirmed4270" followed by the event time and
                                    // "1.3521103.8198".
                                    string strParams = "confirmed" +
                                    Common.Instance.ConvertStringToInt(_jobViewModel.JobId) +
                                    App.CurrentDriver.Driverid +
                                    0 +
                                    "" + eventDateTime +
                                    strLat + strLong;

                                    Common.Instance.WriteDriverActionLog(_strModuleName, "StartOrder_Clicked", "baseUrl/Event", "requestparams:" + strParams);

                                    // Posts the confirmed event with the numeric job id, driver
                                    // id, a zero, the UTC event time, the driver token, the
                                    // coordinates and the view model. The empty strings and null
                                    // fill the remaining parameters.
                                    var eventResponse = await RestService.Instance.JobEvents_ResponseAsync("confirmed",
                                    Common.Instance.ConvertStringToInt(_jobViewModel.JobId),
                                    App.CurrentDriver.Driverid,
                                    0,
                                    "", eventDateTime, App.CurrentDriver.DriverToken, strLat, strLong,
                                    "", "", "", null, _jobViewModel);

                                    // A null response shows no message. The handler only lowers
                                    // the busy flag and hides the loading dialog further down.
                                    if (eventResponse != null)
                                    {
                                        Common.Instance.WriteDriverActionLog(_strModuleName, "StartOrder_Clicked", "baseUrl/Event", "eventResponse:" + JsonConvert.SerializeObject(eventResponse));
                                        if (eventResponse.Status)
                                        {
                                            Common.Instance.SendMultipleEventToFirebase(_jobViewModel, "delivery_accept");
                                            var result = eventResponse.Result;

                                            if (result != null)
                                            {
                                                // Customer mask numbers are applied to the job only
                                                // when the response carries a result.
                                                Common.Instance.GetCustomerMaskNumber(result.CustomerMaskNumbers, _jobViewModel);
                                            }

                                            // Convert.ToInt32 of a null value gives 0, so a
                                            // missing result is treated as an order count of zero.
                                            var iOrderCount = Convert.ToInt32(result?.OrderCount);

                                            // A non-null list replaces both the view model's
                                            // orders and the order field. A null list keeps the
                                            // orders already loaded.
                                            var listOfOrders = await Common.Instance.IsNewOrderAvailable(_jobViewModel, iOrderCount);

                                            if (listOfOrders != null)
                                            {
                                                _jobViewModel.ListOfOrders = listOfOrders;
                                                order = new ObservableCollection<Orders>(listOfOrders);
                                            }


                                            // The converted job is discarded here; the call is
                                            // made only for its effect on _jobViewModel.
                                            App.Database.Job.ConvertJobToJobViewModel(_jobViewModel);

                                            // A positive return is only logged; zero rows written
                                            // does not stop the flow.
                                            if (await _jobViewModel.SortAndInsertAcceptedJobDetailsInLocalDb(_jobViewModel) > 0)
                                            {
                                                Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.StartJobActionLog, "Job Updated", "");
                                            }

                                            if (_jobViewModel.ListOfOrders != null && _jobViewModel.ListOfOrders.Count > 0)
                                            {
                                                // The Select lambda sets Status on each order object
                                                // in place, and ToList forces it to run. The same
                                                // objects are in order when it was rebuilt above.
                                                _jobViewModel.ListOfOrders = _jobViewModel.ListOfOrders.Select(c => { c.Status = "confirmed"; return c; }).ToList();

                                                // A positive insert count is only logged; a zero
                                                // count does not stop navigation.
                                                if (App.Database.Order.InsertEntitiesAsync(_jobViewModel.ListOfOrders).Result > 0)
                                                {
                                                    Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.StartJobActionLog, "Job Orders Updated", "");
                                                }
                                            }

                                            // Records the ongoing delivery with StoreRoutePage as
                                            // its page name before the next page is pushed.
                                            await Common.Instance.SetOngoingDeliveryDetails(_jobViewModel, "StoreRoutePage", _jobViewModel.ListOfOrders);

                                            if (order.Count > 0)
                                            {

                                                UserDialogs.Instance.HideLoading();
                                                // The pickup address text is used unless both pickup
                                                // coordinates are non-zero. In that case the
                                                // invariant-culture pair such as "1.3521,103.8198"
                                                // is used, whatever the device culture.
                                                string pickupDestination = order[0].PickupAddress;
                                                if (order[0].PickupLatitude != 0 && order[0].PickupLongitude != 0)
                                                {
                                                    pickupDestination = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1}", order[0].PickupLatitude, order[0].PickupLongitude);
                                                }

                                                Page storeRoutePage = null;
                                                // Drivers allowed to edit vehicle details first get
                                                // ConfirmVehicleDetailsPage; the others go straight
                                                // to StoreRoutePage. Both receive the job, the
                                                // pickup destination and false.
                                                if (App.CurrentDriver != null && App.CurrentDriver.IsAllowEditVehicleDetails)
                                                {
                                                    //ConfirmVehicleDetailsPage Open after Accepted Deliveries
                                                    storeRoutePage = new ConfirmVehicleDetailsPage(_jobViewModel, pickupDestination, false);
                                                }
                                                else
                                                {
                                                    storeRoutePage = new StoreRoutePage(_jobViewModel, pickupDestination, false);
                                                }

                                                await Application.Current.MainPage.Navigation.PushAsync(storeRoutePage);

                                                // Stored job events are deleted after navigation.
                                                // The return then skips the response log and the
                                                // busy-flag lines below.
                                                var res = App.Database.JobEvent.DeleteEventsRecord().Result;
                                                return;
                                            }
                                            else
                                            {
                                                // Success with no orders left shows the
                                                // not-available alert and logs the server message.
                                                // The busy flag is then lowered further down.
                                                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.JobPickUpPageOrderNotAvailable, AppResources.Ok);
                                                Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.StartJobActionLog, eventResponse.Message, "");

                                            }
                                        }
                                        else
                                        {
                                            // An expectation-failed status offers a retry dialog.
                                            // The choice, coordinates and job are passed to
                                            // AcceptDeliveryNotSuccessCallback, and the return
                                            // skips the lines below.
                                            if(eventResponse.StatusCode == AppConfig.Statuscode_ExpectationFailed)
                                            {
                                                UserDialogs.Instance.HideLoading();
                                                Common.Instance.SendEventToFirebase("server_timeout", "AcceptDelivery_Clicked");
                                                bool isRetry = await UserDialogs.Instance.ConfirmAsync(AppResources.cannotConnectToServerTryAgain, AppResources.TitleAlert, AppResources.lblTryAgain, AppResources.LabelCancel);
                                                await AcceptDeliveryNotSuccessCallback(isRetry, strLat, strLong, _jobViewModel);
                                                return;
                                            }
                                            //Check if application is not updated.
                                            else if (eventResponse.StatusCode == AppConfig.Statuscode_InvalidAppVersion)
                                            {
                                                // The server message is shown through the update
                                                // alert; its result is not used here.
                                                UserDialogs.Instance.HideLoading();
                                                var appInfo = await Common.Instance.ApplicationUpdateAlert(eventResponse.Message);
                                            }
                                            else if (eventResponse.StatusCode == AppConfig.Statuscode_UnauthorizedUser)
                                            {
                                                // An unauthorized status shows the token-expired
                                                // alert and logs the driver out. The loading dialog
                                                // is hidden only at the end of the network branch.
                                                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.TokenExpiredMessage, AppResources.Ok);
                                                await Common.Instance.LogOutUserAfterTokenChanged();
                                            }
                                            else if (eventResponse.Result != null)
                                            {
                                                // The cancellation text depends on CancelledBy.
                                                // "partner_cancelled" and "dranozo_cancelled" each
                                                // pick their own message; any other or empty value
                                                // shows the alert with empty text.
                                                if (string.Equals(eventResponse.Result.JobStatus, "cancelled"))
                                                {
                                                    //Cancel Delivery 
                                                    UserDialogs.Instance.HideLoading();
                                                    var deliveryCancelMessage = string.Empty;
                                                    if (!string.IsNullOrEmpty(eventResponse.Result.CancelledBy))
                                                    {
                                                        if (eventResponse.Result.CancelledBy.Equals("partner_cancelled"))
                                                        {
                                                            deliveryCancelMessage = AppResources.DeliveryCancelByPartnerMessage;
                                                        }
                                                        else if (eventResponse.Result.CancelledBy.Equals("dranozo_cancelled"))
                                                        {
                                                            deliveryCancelMessage = AppResources.DeliveryCancelBeforePickupMessage;
                                                        }
                                                    }
                                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, deliveryCancelMessage, AppResources.Ok);

                                                    // Records the ongoing delivery under OrderProofPage
                                                    // with both extra flags true, before the job is
                                                    // stored as cancelled.
                                                    await Common.Instance.SetOngoingDeliveryDetails(
                                                        _jobViewModel, "OrderProofPage",
                                                        _jobViewModel.ListOfOrders,
                                                        true,
                                                        true);

                                                    //Update job status as cancelled, so when user start the job to go offline, it should not be part of Availble Jobs
                                                    _jobViewModel.JobStatus = "cancelled";
                                                    // The job is converted after its status is set to
                                                    // cancelled, so the stored row carries that status.
                                                    // Only an insert result of 1 is logged.
                                                    var job = App.Database.Job.ConvertJobToJobViewModel(_jobViewModel);

                                                    if (App.Database.Job.InsertAsync(job).Result == 1)
                                                    {
                                                        Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.OrderDropCompleteActionLog, "Job Updated", "");
                                                    }
                                                    
                                                    Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.OrderDropCompleteActionLog, eventResponse.Message, "");
                                                    // The ongoing order is cleared before the menu page
                                                    // is pushed.
                                                    App.OnGoingOrder = null;
                                                    UserDialogs.Instance.HideLoading();
                                                    await Application.Current.MainPage.Navigation.PushAsync(new MenuPage());

                                                }
                                                else
                                                {
                                                    // The message is taken first from Errors, then from
                                                    // KeyMessage, then from Message. A KeyMessage
                                                    // template "{0} min" with parameter "5" gives "5
                                                    // min"; a missing parameter gives "-1 min". An empty
                                                    // result falls back to the cannot-connect text.
                                                    string message = string.Empty;

                                                    if (eventResponse.Errors != null && eventResponse.Errors.Count > 0)
                                                    {
                                                        message = Common.Instance.GetValueFromKeyError(eventResponse.Errors);
                                                    }
                                                    else if (eventResponse.KeyMessage != null && eventResponse.KeyMessage.Count > 0)
                                                    {
                                                        var parameterValue = string.IsNullOrEmpty(eventResponse.KeyMessage[0].Parameter) ? "-1" : eventResponse.KeyMessage[0].Parameter;
                                                        message = string.Format(Common.Instance.GetValueFromKeyMessage(eventResponse.KeyMessage), parameterValue);
                                                    }
                                                    else
                                                    {
                                                        message = eventResponse.Message;
                                                    }
                                                    UserDialogs.Instance.HideLoading();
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
                                            else
                                            {
                                                // With no result in the response, the same priority
                                                // applies: Errors, then KeyMessage formatted with
                                                // its first parameter or "-1", then Message, then
                                                // the cannot-connect text.
                                                string message = string.Empty;

                                                if (eventResponse.Errors != null && eventResponse.Errors.Count > 0)
                                                {
                                                    message = Common.Instance.GetValueFromKeyError(eventResponse.Errors);
                                                }
                                                else if (eventResponse.KeyMessage != null && eventResponse.KeyMessage.Count > 0)
                                                {
                                                    var parameterValue = string.IsNullOrEmpty(eventResponse.KeyMessage[0].Parameter) ? "-1" : eventResponse.KeyMessage[0].Parameter;
                                                    message = string.Format(Common.Instance.GetValueFromKeyMessage(eventResponse.KeyMessage), parameterValue);
                                                }
                                                else
                                                {
                                                    message = eventResponse.Message;
                                                }
                                                UserDialogs.Instance.HideLoading();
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

                                        // Logged for every non-null response that did not return
                                        // early, with the status, result and message joined into
                                        // one line.
                                        var log = "Status:" + eventResponse.Status + ":: " + "Result:" + eventResponse.Result + "Message:" + eventResponse.Message;
                                        Common.Instance.WriteDriverActionLog(_strModuleName, "LoadTodaySlots", "baseUrl/DriverBooking/GetDriversAllotedSlots/+ Date+/+DriverId", log);
                                    }

                                    // Lowered for any response outcome that reaches this point,
                                    // including a null response.
                                    App.UserBusyFlag = false;
                                }
                                //END
                                else
                                {
                                    // Without a GPS fix, no event is sent and the GPS message is
                                    // shown.
                                    UserDialogs.Instance.HideLoading();
                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.GpsNotDetectMessage, AppResources.Ok);
                                }
                                // Also covers the no-GPS branch, so the flag raised before the
                                // location check is lowered on both paths.
                                App.UserBusyFlag = false;
                            }
                            else
                            {
                                // Without a network the busy flag was never raised, so only the
                                // alert and the loading dialog are handled.
                                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                                UserDialogs.Instance.HideLoading();
                            }
                            // Hides the loading dialog after every network-path outcome that did
                            // not return early.
                            UserDialogs.Instance.HideLoading();
                        }
                        else
                        {
                            // With an enable time of 14:30, the message ends with two spaces and
                            // "02:30 PM".
                            string msg = AppResources.DeliveryAcceptEnableTimeMessage + "  " + _jobViewModel.DeliveryAcceptEnableTime.ToString("hh:mm tt");
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, msg, AppResources.Ok);
                            UserDialogs.Instance.HideLoading();
                        }
                    }
                    else
                    {
                        // The Android instruction text is the default, and iOS replaces it. No
                        // permission request is made here; the driver is only told what to do.
                        string strmessageinstruction = AppResources.LocationpermissionInstructionMessageForAndroid;
                        if (Device.RuntimePlatform == "iOS")
                        {
                            strmessageinstruction = AppResources.LocationpermissionInstructionMessageForiOS;
                        }
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, strmessageinstruction, AppResources.Ok);
                    }

                }
            }
            catch (Exception ex)
            {
                // Lowers the busy flag and hides the loading dialog, so a failure anywhere in the
                // flow does not leave the screen blocked.
                App.UserBusyFlag = false;
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        void ChatIcon_Clicked(object sender, EventArgs e)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "ChatIcon_Clicked", "Chat Icon Clicked", "");
                // The chat opens only when the tap comes from an Image, and null is passed as its
                // argument.
                if (sender is Image)
                {
                    Common.Instance.OpenChat(null);
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        void SupportIcon_Clicked(object sender, EventArgs e)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "SupportIcon_Clicked", "Support Icon Clicked", "");

                // The support event carries the page title, which includes the job id.
                Common.Instance.SendEventToFirebase("support_clicked", "support_screen: " + Title);

                var url = Common.Instance.GetSupportUrl();

                // Only absolute http or https addresses are opened; any other value is ignored
                // silently.
                if (Uri.TryCreate(url, UriKind.Absolute, out Uri uriResult) && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps))
                {
                    // OpenAsync is not awaited, so the handler returns at once.
                    Launcher.OpenAsync(new Uri(url));
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
    }
}
