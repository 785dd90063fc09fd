/*
 * Shows one delivery drop-off screen for a driver. The constructor takes the first order whose
 * status is "picked" or "order_Ongoing" as the view model's CurrentOrder, records it as the
 * ongoing delivery, and fills the title, pickup item list and note labels. OnAppearing subscribes
 * to the countdown and cancellation messages, geocodes the address if needed and builds a
 * platform-specific map once; OnDisappearing drops those subscriptions. Sliding to drop-off posts
 * an "at_dropoff" job event and, on success, opens the drop confirmation page. The
 * IsAtDropoffEventBusy flag makes the cancellation message wait its turn: a store cancellation
 * arriving while the drop-off request runs is ignored.
 */
using Acr.UserDialogs;

using DranoZo.Controls;
using DranoZo.DependencyServices.Devices;
using DranoZo.Helper;
using DranoZo.Helper.Geolocalisation;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.ServiceMessages;
using DranoZo.Services;
using DranoZo.ViewModels;
using Newtonsoft.Json;

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderDetailsPage : ContentPage
    {
        #region "Initialisation Page - Start"
        /// <summary>
        /// Module name passed as the first argument to every action log and exception mail from
        /// this page, so entries can be grouped by screen.
        /// </summary>
        readonly string _strModuleName = "OrderDetailsPage";
        /// <summary>
        /// Ongoing orders of the job, filtered in the constructor; its count decides whether the
        /// title carries an order number.
        /// </summary>
        private ObservableCollection<Orders> order;
        JobViewModel _jobViewModel;
        /// <summary>
        /// Bound as the page's BindingContext; holds CurrentOrder plus the Distance, Duration, ETA
        /// and countdown texts that the bindings show.
        /// </summary>
        OrderDetailsPageViewModel _OrderDetailsViewModel;
        /// <summary>
        /// Stored from the constructor argument; nothing else in this class reads it.
        /// </summary>
        private bool IsResumePendingDelivery;
        /// <summary>
        /// True only while AtDropOff_SlideComplete runs; the "JobCancelOrUpdate" subscriber checks
        /// it and skips store cancellation while a drop-off request is in flight.
        /// </summary>
        private bool IsAtDropoffEventBusy;
        /// <summary>
        /// Pickup items of the current order, used as the list view's item source.
        /// </summary>
        private ObservableCollection<PickupItem> itemList;

        /// <summary>
        /// Builds the page for the given job. Any exception is mailed, not rethrown, so the page
        /// still gets created, possibly with no current order; OnAppearing then sends the driver to
        /// MenuPage.
        /// </summary>
        public OrderDetailsPage(JobViewModel jobViewModel, bool IsResumePendingDelivery = false)
        {
            try
            {
                // Default order number for the title; it is replaced by FindIndex when an ongoing
                // order exists.
                int index = 1;
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "OrderDetailsPage", "OrderDetails Page loading having JobViewModel : " + JsonConvert.SerializeObject(jobViewModel) + " IsResumePendingDelivery : " + IsResumePendingDelivery.ToString());

                // Must run before any named XAML element such as ListViewPickupItems, StackMap or
                // MapFrame is touched below.
                InitializeComponent();
                this.IsResumePendingDelivery = IsResumePendingDelivery;
                // The view model is created and bound before the job is processed, so the bindings
                // are in place even when the job is null and the rest is skipped.
                _OrderDetailsViewModel = new OrderDetailsPageViewModel();
                _OrderDetailsViewModel.FeachingDistanceLabel = AppResources.LabelFetchingDistance;
                BindingContext = _OrderDetailsViewModel;

                this._jobViewModel = jobViewModel;

                // With a null job nothing else runs: no timer, no current order and no screen-name
                // event.
                if (_jobViewModel != null)
                {
                    // Starts the delivery-window timer for this job as soon as the page is built,
                    // before the current order is chosen.
                    DeliveryTimeWindow.Instance.StartDeliveryWindowTimer(_jobViewModel);
                    Helper.Common.Instance.SetOngoingDeliveryDetails(_jobViewModel, "OrderDetailsPage", _jobViewModel.ListOfOrders);

                    //Remove back arrow on header
                    NavigationPage.SetBackButtonTitle(this, string.Empty);

                    // These two locals carry the chosen order from the selection step to the later
                    // steps; -1 means no order was chosen.
                    bool isCurrentOrderSet = false;
                    int currentOrderId = -1;
                    if (_jobViewModel.ListOfOrders.Count > 0)
                    {
                        // Only orders in state "picked" or "order_Ongoing" count as deliverable
                        // here; other statuses in the job are left out of the page's list.
                        var listOnGoingOrder = _jobViewModel.ListOfOrders.Where(x => x.Status == "picked" || x.Status == "order_Ongoing").ToList();
                        order = new ObservableCollection<Orders>(listOnGoingOrder);
                        // The first matching order, in job-list order, becomes the one this page
                        // delivers.
                        _OrderDetailsViewModel.CurrentOrder = order.FirstOrDefault();
                        currentOrderId = _OrderDetailsViewModel.CurrentOrder.OrderID;
                        // FindIndex returns the zero-based position in the full job list, not in
                        // the filtered list. For example, if the current order is the third order
                        // of the job, index becomes 2, and that number goes into the title.
                        index = _jobViewModel.ListOfOrders.FindIndex(a => a.OrderID == currentOrderId);
                        isCurrentOrderSet = true;
                    }
                    else
                    {
                        order = new ObservableCollection<Orders>();
                        // Not awaited, so construction carries on while the alert shows, and the
                        // page opens with an empty order list.
                        Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.JobPickUpPageOrderNotAvailable, AppResources.Ok);
                    }

                    // Called a second time, now with currentOrderId, so the stored ongoing
                    // delivery points at the chosen order, or at -1 when none was found.
                    Helper.Common.Instance.SetOngoingDeliveryDetails(_jobViewModel, "OrderDetailsPage", _jobViewModel.ListOfOrders, currentOrderId: currentOrderId);

                    // Passes the job to the location beacon timer so the order event state it
                    // sends matches this job.
                    UpdateDriverLocationBeconTimer.Instance.UpdatedOrderEventStatusData(_jobViewModel);

                    if (isCurrentOrderSet)
                    {
                        // The null-conditional count is null, and so not greater than 0, when
                        // PickupItemsList is null; in that case the list view is hidden just as
                        // for an empty list.
                        if (_OrderDetailsViewModel.CurrentOrder.PickupItemsList?.Count > 0)
                        {
                            itemList = new ObservableCollection<PickupItem>(_OrderDetailsViewModel.CurrentOrder.PickupItemsList);
                            ListViewPickupItems.ItemsSource = itemList;
                        }
                        else
                        {
                            ListViewPickupItems.IsVisible = false;
                        }

                        // The global ongoing-order record is created on first use and then only
                        // has its job and order ids overwritten.
                        if (App.OnGoingOrder == null)
                        {
                            App.OnGoingOrder = new OnGoingOrderViewModel();
                        }
                        App.OnGoingOrder.JobId = _OrderDetailsViewModel.CurrentOrder.JobID;
                        App.OnGoingOrder.OrderId = _OrderDetailsViewModel.CurrentOrder.OrderID;

                        // Global label for the current leg, the order's OrderIndex followed by "
                        // Drop"; an OrderIndex of 2 gives "2 Drop".
                        AppConfig.OrderId = _OrderDetailsViewModel.CurrentOrder.OrderIndex + " Drop";

                        if (!string.IsNullOrEmpty(_OrderDetailsViewModel.CurrentOrder.DeliveryWindowEndtAt))
                        {
                            var displayTime = Convert.ToDateTime(_OrderDetailsViewModel.CurrentOrder.DeliveryWindowEndtAt).ToString("hh:mm tt");
                        }
                        // With two or more ongoing orders the title reads deliver order, number,
                        // by, end time; with one it leaves out the number.
                        if (order?.Count > 1)
                        {
                            Title = $"{AppResources.TitleDeliverOrder} {index} {AppResources.LblBy} {_OrderDetailsViewModel.CurrentOrder.LblDeliveryWindowEndtAt}";
                        }
                        else
                        {
                            Title = AppResources.TitleDeliverOrder + " " + AppResources.LblBy + " " + _OrderDetailsViewModel.CurrentOrder.LblDeliveryWindowEndtAt;
                        }

                        // Fills the address, name, order-complete label and delivery notes from
                        // the chosen order.
                        SetOrderDetails(_OrderDetailsViewModel.CurrentOrder);
                        StackMap.BackgroundColor = Color.FromHex("#adadad");
                        // Map frame takes a fixed share of the main page height. A 700-unit-tall
                        // page gives 700 / 3.5 = 200 units.
                        MapFrame.HeightRequest = Application.Current.MainPage.Height / 3.5;
                    }

                    // Runs whenever the job is non-null, even with no current order, in which case
                    // Title is whatever it was before.
                    App.EventTrackereventTracker.SendScreenName(Title, _strModuleName);
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        #endregion
        #region Overriden Methods

        //Initialiser 
        protected override async void OnAppearing()
        {
            // Runs each time the page becomes visible, including when the driver comes back from a
            // page pushed on top of it.
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "OnAppearing", "OnAppearing event called");
                // The loading overlay is hidden at the end of the try block, after the awaited
                // geocoding and location lookups.
                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                base.OnAppearing();

                // Message subscriptions are made here and removed in OnDisappearing, so the
                // countdown and cancellation handlers only act while this page is on screen.
                SubscribeMessage();

                if (_OrderDetailsViewModel.CurrentOrder != null)
                {
                    var orderViewModel = new OrderViewModel();

                    // A latitude of exactly 0 is read as "no coordinates yet". The address is
                    // geocoded only when there is an address to resolve.
                    if (!string.IsNullOrEmpty(_OrderDetailsViewModel.CurrentOrder.DeliveryMapAddress) && _OrderDetailsViewModel.CurrentOrder.DeliveryLatitude == 0)
                    {
                        await orderViewModel.SetOrderDeliveryAddressPosition(_OrderDetailsViewModel.CurrentOrder);
                    }
                }

                // Fetches the driver's position before the map is built if none is cached on the
                // app yet.
                if (App.UserCurrentLocation == null)
                {
                    await Helper.Geolocalisation.GeoEssentials.Instance.GetDriverCurrentLocation();
                }

                // The map is built only when StackMap is empty. The handlers that push other pages
                // clear StackMap, so the map is rebuilt on return instead of being added twice.
                if (StackMap.Children.Count < 1 && _OrderDetailsViewModel.CurrentOrder != null)
                {
                    var strDestination = _OrderDetailsViewModel.CurrentOrder.DeliveryMapAddress;
                    // Coordinates are used only when both are non-zero, formatted as "lat,lon";
                    // otherwise the raw delivery address string is the destination.
                    if (_OrderDetailsViewModel.CurrentOrder.DeliveryLatitude != 0 && _OrderDetailsViewModel.CurrentOrder.DeliveryLongitude != 0)
                    {
                        strDestination = $"{ _OrderDetailsViewModel.CurrentOrder.DeliveryLatitude},{ _OrderDetailsViewModel.CurrentOrder.DeliveryLongitude}";
                    }
                    SetGoogleMap(StackMap, strDestination);
                }

                // Hides the navigation bar back arrow; together with OnBackButtonPressed, the
                // driver cannot leave this page by going back.
                NavigationPage.SetHasBackButton(this, false);

                // Without a current order the page has nothing to deliver, so the countdown is
                // hidden and MenuPage is pushed on top of it.
                if (_OrderDetailsViewModel.CurrentOrder == null)
                {
                    CountDownTimeStack.IsVisible = false;
                    await Application.Current.MainPage.Navigation.PushAsync(new MenuPage());
                }
                else if (_jobViewModel.IsColdComplianceActive(_jobViewModel))
                {
                    // When cold compliance is active for the job, the countdown shows only for
                    // orders whose ColdChainCompliance equals "yes" in any letter case; null,
                    // empty or other values hide it.
                    var IsVisible = (!string.IsNullOrEmpty(_OrderDetailsViewModel.CurrentOrder.ColdChainCompliance) && _OrderDetailsViewModel.CurrentOrder.ColdChainCompliance.ToLower().Equals("yes"));
                    CountDownTimeStack.IsVisible = IsVisible;
                }
                else
                {
                    CountDownTimeStack.IsVisible = false;
                }

                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Returning true tells Xamarin.Forms the hardware back press is handled, so the page stays
        /// and the driver only sees an alert to finish the delivery.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            // The alert is queued on the main thread because this override must return its bool at
            // once and cannot await the dialog.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await DisplayAlert(AppResources.TitleAlert, AppResources.CompleteDeliveryMessage, AppResources.Ok);
            });
            return true;
        }

        /// <summary>
        /// Runs when another page is pushed over this one as well as when it is removed.
        /// </summary>
        protected override void OnDisappearing()
        {
            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);

                base.OnDisappearing();
                UserDialogs.Instance.HideLoading();

                // Dropping the subscriptions here matches SubscribeMessage in OnAppearing, so a
                // countdown or cancellation message arriving while another page is shown does not
                // run this page's handlers.
                UnsubscribeMessage();

                // Also asks the view model to drop its own service-message hooks; it is
                // null-checked here although the constructor always assigns it.
                if (_OrderDetailsViewModel != null)
                {
                    _OrderDetailsViewModel.UnWiredUpServiceMessage();
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Only defers to the base layout; no size-dependent work is done here.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }
        #endregion
        #region "Events Region - Start"
        /// <summary>
        /// Handles the slide-to-drop-off gesture. Order: location permission, network check,
        /// current position, "at_dropoff" event post, then either the confirmation page, a store
        /// cancellation, or a server message the driver may confirm to retry once. The finally
        /// block clears the busy flag on every path, including early returns and exceptions.
        /// </summary>
        private async void AtDropOff_SlideComplete(object sender, EventArgs e)
        {
            try
            {
                // Set before the first await so a "JobCancelOrUpdate" message arriving during the
                // permission check or the event post is already ignored.
                IsAtDropoffEventBusy = true;
                // The result is written to the app-wide flag, so other screens see the latest
                // permission state too.
                App.IslocationPermissionAllow = await Helper.Geolocalisation.GeoEssentials.Instance.GetLocationWhileUsingAppPermissionStatus();
                if (App.IslocationPermissionAllow)
                {
                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);

                    // Without a network the event is not sent; the driver gets an internet error
                    // alert and the slide has no effect.
                    if (EssentialHelper.Instance.IsNetworkAvailable())
                    {
                        Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "OrderComplete_Clicked", "Order Complete Clicked");
                        // When no position can be obtained the event is still sent, with "0" for
                        // latitude and longitude.
                        var loc = await Helper.Geolocalisation.GeoEssentials.Instance.GetDriverCurrentLocation();
                        var lat = loc == null ? "0" : loc.Latitude.ToString();
                        var lon = loc == null ? "0" : loc.Longitude.ToString();
                        var timestamp = Helper.Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);
                        // First drop-off attempt; the fifth argument is an empty string here,
                        // while the retry below passes "at_dropoff" in that position.
                        var eventResponse = await RestService.Instance.JobEvents_ResponseAsync("at_dropoff", _OrderDetailsViewModel.CurrentOrder.JobID, App.CurrentDriver.Driverid,
                            _OrderDetailsViewModel.CurrentOrder.OrderID, "", timestamp, App.CurrentDriver.DriverToken, lat, lon, "", "", "", _OrderDetailsViewModel.CurrentOrder, _jobViewModel);

                        Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "OrderComplete_Clicked - JobEventsAsync", "eventResponse :" + JsonConvert.SerializeObject(eventResponse));

                        // A null response only hides the loader; the driver stays on this page and
                        // can slide again.
                        if (eventResponse != null)
                        {
                            // On success the ongoing-delivery record is saved before moving on,
                            // and the map view is removed so OnAppearing builds a fresh one if the
                            // driver returns.
                            if (eventResponse.Status)
                            {
                                await Helper.Common.Instance.SetOngoingDeliveryDetails(_jobViewModel, "OrderDetailsPage", _jobViewModel.ListOfOrders);
                                await App.Current.MainPage.Navigation.PushAsync(new OrderDropConfirmationPage(_jobViewModel, false));
                                Helper.Common.Instance.RemoveChildViewFromStackLayout(StackMap);

                                UserDialogs.Instance.HideLoading();
                                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "Order Complete Event", "Move on Order confirmation Page.");
                            }
                            else
                            {
                                // A failed response with an OrderStatus of "cancelled", in any
                                // letter case, means the store cancelled the order; that path
                                // takes precedence over any message in the response.
                                var isOrderCanceled = false;
                                if (eventResponse.Result != null && !string.IsNullOrEmpty(eventResponse.Result.OrderStatus) && eventResponse.Result.OrderStatus.ToLower().Equals("cancelled"))
                                {
                                    isOrderCanceled = true;
                                }

                                if (isOrderCanceled)
                                {
                                    UserDialogs.Instance.HideLoading();
                                    if (eventResponse.Result != null)
                                    {
                                        // Store cancellation is handled by the job view model;
                                        // this is the same call the "JobCancelOrUpdate" message
                                        // makes when no drop-off is running.
                                        await _jobViewModel.CancelDeliveryByStore(eventResponse.Result, _jobViewModel);
                                    }
                                }
                                else if (!string.IsNullOrEmpty(eventResponse.Message))
                                {
                                    // KeyMessage is looked up to get the text shown to the driver;
                                    // a non-empty Message only decides that this branch runs, its
                                    // own text is not shown.
                                    var strAlertMessage = Helper.Common.Instance.GetValueFromKeyMessage(eventResponse.KeyMessage);

                                    var allowProceed = false;
                                    await Task.Delay(500);
                                    UserDialogs.Instance.HideLoading();
                                    if (!string.IsNullOrEmpty(strAlertMessage))
                                    {
                                        // The driver answers Yes or No; only Yes leads to the
                                        // second attempt.
                                        allowProceed = await UserDialogs.Instance.ConfirmAsync(strAlertMessage, AppResources.TitleAlert, AppResources.FlagYes, AppResources.FlagNo);
                                    }
                                    else
                                    {
                                        // With no text found for the key, a cannot-connect alert
                                        // is shown and no retry happens.
                                        allowProceed = false;
                                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.cannotConnectToServer, AppResources.Ok);
                                    }

                                    if (allowProceed)
                                    {
                                        UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);

                                        timestamp = Helper.Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);
                                        // Second attempt after the driver said Yes, using the same
                                        // position as the first call but a fresh timestamp.
                                        var eventResponse1 = await RestService.Instance.JobEvents_ResponseAsync("at_dropoff", _OrderDetailsViewModel.CurrentOrder.JobID,
                                            App.CurrentDriver.Driverid, _OrderDetailsViewModel.CurrentOrder.OrderID, "at_dropoff", timestamp,
                                            App.CurrentDriver.DriverToken, lat, lon, "", "", "", _OrderDetailsViewModel.CurrentOrder, _jobViewModel);

                                        // This overload takes an extra endpoint label and a
                                        // trailing false, unlike the other log calls in this file.
                                        Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "OrderComplete_Clicked", "baseUrl/Event", "OrderComplete_Clicked EventKey_AtDropoff: " + JsonConvert.SerializeObject(eventResponse1),false);

                                        if (eventResponse1 != null)
                                        {
                                            if (eventResponse1.Status)
                                            {
                                                await Helper.Common.Instance.SetOngoingDeliveryDetails(_jobViewModel, "OrderDetailsPage", _jobViewModel.ListOfOrders);
                                                await App.Current.MainPage.Navigation.PushAsync(new OrderDropConfirmationPage(_jobViewModel, false));
                                                Helper.Common.Instance.RemoveChildViewFromStackLayout(StackMap);

                                                UserDialogs.Instance.HideLoading();
                                                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "Order Complete Event", "Move on Order confirmation Page.");
                                            }
                                            else
                                            {
                                                UserDialogs.Instance.HideLoading();

                                                var strAlertMessage2 = string.Empty;

                                                // Error text from the response's Errors list is
                                                // preferred; the KeyMessage text is used only when
                                                // that gives nothing.
                                                if (eventResponse1.Errors?.Count > 0)
                                                {
                                                    strAlertMessage2 = Helper.Common.Instance.GetValueFromKeyError(eventResponse1.Errors);
                                                }
                                                if (string.IsNullOrEmpty(strAlertMessage2))
                                                {
                                                    strAlertMessage2 = Helper.Common.Instance.GetValueFromKeyMessage(eventResponse1.KeyMessage);
                                                }
                                                if (!string.IsNullOrEmpty(strAlertMessage2))
                                                {
                                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, strAlertMessage2, AppResources.Ok);
                                                    return;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            UserDialogs.Instance.HideLoading();
                                        }
                                    }
                                }
                                else
                                {
                                    // Failed response with neither a cancellation nor a message:
                                    // the loader is hidden and nothing is shown to the driver.
                                    UserDialogs.Instance.HideLoading();
                                    return;
                                }
                            }
                        }
                        else
                        {
                            // Null response from the first attempt: loader hidden, driver stays on
                            // the page.
                            UserDialogs.Instance.HideLoading();
                            return;
                        }
                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                        return;
                    }
                }
                else
                {
                    // Without location permission the event is never sent; the driver sees the
                    // permission message instead.
                    var strMessage = Helper.Common.Instance.GetLocationPermissionMessage();
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, strMessage, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            finally
            {
                // Cleared in finally so a failed or aborted drop-off never leaves store
                // cancellations blocked.
                IsAtDropoffEventBusy = false;
            }
        }

        /// <summary>
        /// Opens the delay notification page for the current order after resetting the global delay
        /// choices in some cases.
        /// </summary>
        private async void ReportDealy_Clicked(object sender, EventArgs e)
        {
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "ReportDealy_Clicked", "Report Delay Clicked");
            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                // The seven delay choices are cleared only when exactly one of DelyReasonFlag and
                // DelyTimeFlag is true; when both or neither are set they keep their previous
                // values.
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
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "Report Dealy", "Move on Order ReportDealyNotifiction Page.");

                // Without a current order the driver sees a fixed English alert instead of the
                // delay page.
                if (_OrderDetailsViewModel.CurrentOrder != null)
                {
                    UserDialogs.Instance.HideLoading();
                    await Application.Current.MainPage.Navigation.PushAsync(new DelayNotificationPage(_jobViewModel, _OrderDetailsViewModel.CurrentOrder));
                    // The map is removed after pushing so OnAppearing rebuilds it when the driver
                    // comes back.
                    Helper.Common.Instance.RemoveChildViewFromStackLayout(StackMap);
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, "Order not available", AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Calls the customer's masked number. Only "+" is stripped before the digit check, so a
        /// number with spaces, dashes or brackets gets the not-available alert.
        /// </summary>
        private void OnCallButtonTapped(object sender, EventArgs e) 
        {
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "OnCallButtonTapped", "On Call Button Tapped");
            try
            {
                if (_OrderDetailsViewModel != null && _OrderDetailsViewModel.CurrentOrder != null)
                {
                    string number = _OrderDetailsViewModel.CurrentOrder.CustomerMaskPhoneNumber;
                    if (!string.IsNullOrEmpty(number))
                    {
                        // Example: "+1234" becomes "1234" and passes; "+12 34" becomes "12 34",
                        // fails the digit check and shows the alert.
                        number = number.Replace("+", "");
                        // All returns true for an empty string, but emptiness has already been
                        // ruled out above.
                        if (number.All(c => char.IsDigit(c)))
                        {
                            DevicesHelper.Instance.CallPhone(number);
                        }
                        else
                        {
                            Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.OrderDetailsAlertCustomerNumberNotAvailable, AppResources.Ok);
                        }
                    }
                    else
                    {
                        Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.OrderDetailsAlertCustomerNumberNotAvailable, AppResources.Ok);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Texts the customer's masked number, after cleaning it more loosely than the call handler
        /// does.
        /// </summary>
        private void OnSmsButtonTapped(object sender, EventArgs e)
        {
            try
            {
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "OnSmsButtonTapped", "On Sms Button Tapped");
                if (_OrderDetailsViewModel != null && _OrderDetailsViewModel.CurrentOrder != null)
                {
                    string number = _OrderDetailsViewModel.CurrentOrder.CustomerMaskPhoneNumber;
                    if (!string.IsNullOrEmpty(number))
                    {
                        // Removes "-", "(", ")" and "+", then spaces, before the digit check. "+12
                        // (34)-5" becomes "12345", so a number the call handler rejects can still
                        // be texted.
                        number = new string(number.Where(i => !"-()+".Contains(i)).ToArray());
                        number = number.Replace(" ", "");
                        if (number.All(c => char.IsDigit(c)))
                        {
                            DevicesHelper.Instance.CallSms(number);
                        }
                        else
                        {
                            Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.OrderDetailsAlertCustomerNumberNotAvailable, AppResources.Ok);
                        }
                    }
                    else
                    {
                        Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.OrderDetailsAlertCustomerNumberNotAvailable, AppResources.Ok);
                    }
                }
                else
                {
                    Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.OrderDetailsAlertCustomerNumberNotAvailable, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Starts turn-by-turn navigation to the drop-off once location permission is granted;
        /// without permission it shows the permission message.
        /// </summary>
        private async void OnNavigationButtonTapped(object sender, EventArgs e)
        {
            App.IslocationPermissionAllow = await Helper.Geolocalisation.GeoEssentials.Instance.GetLocationWhileUsingAppPermissionStatus();
            if (App.IslocationPermissionAllow)
            {
                if (_OrderDetailsViewModel != null)
                {
                    // Navigation only starts when the order has a DeliveryMapAddress, even though
                    // that field is not the destination used below.
                    if (_OrderDetailsViewModel.CurrentOrder != null && !string.IsNullOrEmpty(_OrderDetailsViewModel.CurrentOrder.DeliveryMapAddress))
                    {
                        // DropoffAddressNavigation is preferred; the "lat,lon" fallback is used
                        // only when it is empty and both coordinates are non-zero.
                        string destination = _OrderDetailsViewModel.CurrentOrder.DropoffAddressNavigation;

                        // If both options are unavailable, destination stays null or empty and is
                        // still passed to the navigation helper.
                        if (string.IsNullOrEmpty(destination) && _OrderDetailsViewModel.CurrentOrder.DeliveryLatitude != 0 && _OrderDetailsViewModel.CurrentOrder.DeliveryLongitude != 0)
                        {
                            destination = $"{_OrderDetailsViewModel.CurrentOrder.DeliveryLatitude},{_OrderDetailsViewModel.CurrentOrder.DeliveryLongitude}";
                        }
                        Helper.Common.Instance.StartNavigationCurrentToDestination(destination);
                    }
                }
            }
            else
            {
                var strMessage = Helper.Common.Instance.GetLocationPermissionMessage();
                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, strMessage, AppResources.Ok);
            }
        }

        /// <summary>
        /// Opens the chat screen.
        /// </summary>
        void ChatIcon_Clicked(object sender, EventArgs e)
        {
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "ChatIcon_Clicked", "Chat Icon tapped");
            try
            {
                // Chat opens only when the sender is an Image; taps from any other element do
                // nothing.
                if (sender is Image)
                {
                    Common.Instance.OpenChat();
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }

        }

        /// <summary>
        /// Opens the support page in the system browser and reports the tap, with the current page
        /// title, as a "support_clicked" event.
        /// </summary>
        void SupportIcon_Clicked(object sender, EventArgs e)
        {
            try
            {
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "SupportIcon_Clicked", "Support Icon tapped");

                // The event is sent before the URL is checked, so it is recorded even when no page
                // opens.
                Helper.Common.Instance.SendEventToFirebase("support_clicked", "support_screen: " + base.Title);
                var strUrl = Helper.Common.Instance.GetSupportUrl();
                // Only an absolute http or https URL is opened; anything else is silently ignored.
                if (Uri.TryCreate(strUrl, UriKind.Absolute, out Uri uriResult) && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps))
                {
                    Launcher.OpenAsync(new Uri(strUrl));
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        //Copy Address To Clipboard
        async void ClipboardGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                // The cast assumes the gesture is attached to a Label; any other sender throws and
                // is swallowed by the empty catch.
                var label = (Label)sender;
                string strInstructionText = "";
                // The customer address label has the current order as its BindingContext (set in
                // SetOrderDetails), so for that label the navigation address is copied instead of
                // the displayed text.
                var order = label.BindingContext as Orders;
                if (order != null)
                {
                    strInstructionText = order.DropoffAddressNavigation;
                }
                else
                {
                    strInstructionText = label.Text;
                    if (string.IsNullOrEmpty(strInstructionText))
                    {
                        // A label with no plain Text uses FormattedText; the second span is taken
                        // as the value.
                        var fs = label.FormattedText;
                        if (fs.Spans?.Count > 0)
                        {
                            // Assumes the first span is a caption and the second holds the value.
                            strInstructionText = fs.Spans[1].Text;
                        }
                    }
                    else
                    {
                        strInstructionText = strInstructionText.Replace(AppResources.DeliveryListCustomerAddress, "");
                    }
                }

                // Guarantees a non-null string is passed on.
                if (string.IsNullOrEmpty(strInstructionText))
                {
                    strInstructionText = "";
                }

                var isPickedUp = false;

                // The shared helper handles the copy; isPickedUp is always false on this drop-off
                // page.
                await Helper.Common.Instance.HandellipboardGestureRecognizer(label, strInstructionText, isPickedUp);
            }
            catch (Exception ex)
            {
            }
        }

        //List View Events
        void lst_Tapped(object sender, ItemTappedEventArgs e)
        {
            // Keeps the list view from leaving a row highlighted after a tap.
            try
            {
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "orderlst_Tapped", "Order List Item Tapped");
                var lst = (ListView)sender;
                // Clearing SelectedItem removes the highlight so the same row can be tapped again.
                lst.SelectedItem = null;
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Places a call to the number shown in a label, if it is made of digits once "+" is
        /// removed.
        /// </summary>
        void TxtMobileNo_Tapped(object sender, EventArgs e)
        {
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "TxtMobileNo_Tapped", "Mobile Number Tapped");
            var label = sender as Label;
            if (label != null && !string.IsNullOrEmpty(label.Text))
            {
                // The "+" is removed only for the digit check; the call itself uses the label text
                // unchanged.
                string number = label.Text.Replace("+", "");
                if (number.All(c => char.IsDigit(c)))
                {
                    DevicesHelper.Instance.CallPhone(label.Text);
                }
            }
        }
        #endregion

        #region "Private Methods Region - Start"
        /// <summary>
        /// Sets the map view towards the destination.
        /// </summary>
        void SetGoogleMap(StackLayout StackMap, string strDestination)
        {
            // Builds a map from the driver's position to strDestination and adds it to StackMap;
            // only iOS and Android are handled, other platforms get no map.
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "SetGoogleMap", "Setting Google Map with Destination : " + strDestination);
            // The start point for both map controls comes from the shared helper, as a lat/long
            // string.
            var latitude = Helper.Common.Instance.GetLatLongAddressString();

            switch (Device.RuntimePlatform)
            {
                case Device.iOS:

                    // Sets the frame's requested height, but the size passed to the map is read
                    // from the frame's current Height and the stack's current Width, not from this
                    // request.
                    MapFrame.HeightRequest = Application.Current.MainPage.Height / 3.5;
                    double h = MapFrame.Height;
                    double w = StackMap.Width;

                    float height = (float)h;
                    float width = (float)w;

                    // On iOS the custom map also receives the width and height as floats.
                    var map = new CustomeGoogleMap(latitude, strDestination, height, width)
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        WidthRequest = w,
                        HeightRequest = h
                    };

                    StackMap.Children.Add(map);
                    StackMap.BackgroundColor = Color.FromHex("#adadad");

                    break;
                case Device.Android:

                    // Same height rule as iOS: page height divided by 3.5.
                    MapFrame.HeightRequest = Application.Current.MainPage.Height / 3.5;
                    double height1 = MapFrame.Height;
                    double width1 = StackMap.Width;

                    var map1 = new CustomMap(latitude, strDestination)
                    {
                        IsShowingUser = true,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        WidthRequest = width1,
                        HeightRequest = height1,
                        MapType = Xamarin.Forms.Maps.MapType.Street
                    };
                    // Android clears any existing map child before adding the new one; the iOS
                    // branch adds without clearing and relies on the empty check in OnAppearing.
                    Helper.Common.Instance.RemoveChildViewFromStackLayout(StackMap);
                    StackMap.Children.Add(map1);
                    StackMap.BackgroundColor = Color.FromHex("#adadad");

                    break;
            }
        }
        #endregion

        #region "Messaging Subscriber - Start"
        /// <summary>
        /// Registers this page for the two messages it reacts to; called from OnAppearing.
        /// </summary>
        private void SubscribeMessage()
        {
            try
            {
                // Unsubscribing first makes repeat calls safe: OnAppearing can run many times
                // without the same handler being registered twice.
                UnsubscribeMessage();
                // The countdown message advances the three placeholder animations one step, shows
                // the remaining time and hands it to the job view model.
                MessagingCenter.Subscribe<IntentMessage>(this, "StartCountDown", async (message) =>
                {
                    DistanceEmptyAnimation();
                    DurationEmptyAnimation();
                    ETAEmptyAnimation();
                    // The message payload must be a TimeSpan; any other type makes the cast throw
                    // inside the handler.
                    var span = (TimeSpan)message.Result;
                    // Only the Minutes and Seconds parts are used, each padded to two digits. A
                    // span of 1:05:07 shows "05:07", because hours are dropped.
                    var result = span.Minutes.ToString("D2") + ":" + span.Seconds.ToString("D2");
                    _OrderDetailsViewModel.CountDownTimeValue = result;
                    // Called on every countdown tick with the formatted time and the current
                    // order.
                    await _jobViewModel.MoveToReturnReasonPage(result, _jobViewModel, _OrderDetailsViewModel.CurrentOrder, true);
                });

                // The cancellation message carries a JobEventResponseViewModel; it is acted on
                // only while no drop-off request is running.
                MessagingCenter.Subscribe<IntentMessage>(this, "JobCancelOrUpdate", async (message) =>
                {
                    var eventResponse = (JobEventResponseViewModel)message.Result;
                    // While the slide handler is busy, the cancellation is dropped, not queued;
                    // the drop-off response then decides what happens.
                    if (!IsAtDropoffEventBusy)
                    {
                        await _jobViewModel.CancelDeliveryByStore(eventResponse, _jobViewModel);
                    }
                });
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Removes both subscriptions registered by SubscribeMessage; called before subscribing and
        /// again from OnDisappearing.
        /// </summary>
        private void UnsubscribeMessage()
        {
            MessagingCenter.Unsubscribe<IntentMessage>(this, "StartCountDown");
            MessagingCenter.Unsubscribe<IntentMessage>(this, "JobCancelOrUpdate");
        }
        #endregion

        #region "Set Order Details - Start"
        /// <summary>
        /// Fills the order-complete label, customer address and name, and the two delivery note
        /// labels from the given order; a null order leaves the view unchanged.
        /// </summary>
        void SetOrderDetails(Orders currentOrder)
        {
            try
            {
                if (currentOrder != null)
                {
                    // Zero-based position of the order in the full job list; for the third order
                    // this is 2.
                    var index = _jobViewModel.ListOfOrders.FindIndex(a => a.OrderID == currentOrder.OrderID);

                    Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "SetOrderDetails", "CurrentOrder : " + JsonConvert.SerializeObject(currentOrder));
                    // Here the count of all job orders decides whether the number is shown,
                    // whereas the title uses only the count of ongoing orders.
                    if (_jobViewModel.ListOfOrders?.Count > 1)
                    {
                        label_OrderCompleteReturn.Text = $"{AppResources.OrderComplete} {index}";
                    }
                    else
                    {
                        label_OrderCompleteReturn.Text = AppResources.OrderComplete ?? "";
                    }

                    // The address label gets both its text and, below, the order itself as
                    // BindingContext, which the clipboard handler reads.
                    textCustomerAddress.Text = currentOrder.DeliveryAddress;
                    textCustomerName.Text = currentOrder.CustomeName_LastInitialName;

                    textCustomerAddress.BindingContext = currentOrder;

                    // When DeliveryNotes is empty neither note label is touched, so both keep
                    // their XAML text and visibility.
                    if (!string.IsNullOrEmpty(currentOrder.DeliveryNotes))
                    {
                        string textDranozoDeliveryNoteText = "";
                        string textMerchantDeliveryNoteText = "";
                        ViewModels.OrderViewModel orderViewModel = new ViewModels.OrderViewModel();
                        // Notes are split into key/value pairs. Key "dranozodelnotes", in any
                        // letter case, goes to the first label and every other key to the merchant
                        // label. Several values under one label are joined with new lines, and
                        // pairs with an empty key or value are dropped.
                        var strDranoZoMerchantNoteArray = orderViewModel.GetNotes(currentOrder.DeliveryNotes);
                        foreach (var itemNote in strDranoZoMerchantNoteArray)
                        {
                            if (!string.IsNullOrEmpty(itemNote.key) && !string.IsNullOrEmpty(itemNote.value))
                            {
                                if (itemNote.key.ToLower().Equals("dranozodelnotes"))
                                {
                                    if (string.IsNullOrEmpty(textDranozoDeliveryNoteText))
                                    {
                                        textDranozoDeliveryNoteText = itemNote.value ?? "";
                                    }
                                    else
                                    {
                                        textDranozoDeliveryNoteText = textDranozoDeliveryNoteText + Environment.NewLine + itemNote.value;
                                    }
                                }
                                else
                                {
                                    if (string.IsNullOrEmpty(textMerchantDeliveryNoteText))
                                    {
                                        textMerchantDeliveryNoteText = itemNote.value ?? "";
                                    }
                                    else
                                    {
                                        textMerchantDeliveryNoteText = textMerchantDeliveryNoteText + Environment.NewLine + itemNote.value;
                                    }
                                }
                            }
                        }
                        // A label with no collected text is hidden, not left blank.
                        if (!string.IsNullOrEmpty(textDranozoDeliveryNoteText))
                        {
                            textDranozoDeliveryNote.Text = textDranozoDeliveryNoteText;
                        }
                        else
                        {
                            textDranozoDeliveryNote.IsVisible = false;
                        }
                        
                        // Merchant notes follow the same show-or-hide rule as the first label.
                        if (!string.IsNullOrEmpty(textMerchantDeliveryNoteText))
                        {
                            textMerchantDeliveryNote.Text = textMerchantDeliveryNoteText;
                        }
                        else
                        {
                            textMerchantDeliveryNote.IsVisible = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        #endregion

        #region Empty Data Animation - Start

        /// <summary>
        /// Steps a dot placeholder for Distance on each countdown tick: ".." to "...", then "....",
        /// then back to "..". An empty value starts at ".." and is moved to "..." in the same call;
        /// any real distance text matches no case and is left alone.
        /// </summary>
        void DistanceEmptyAnimation()
        {
            try
            {
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "DistanceEmptyAnimation", "Show Distance Empty Animation ");
                // Turns a missing value into the placeholder so the cycle below can start.
                if (string.IsNullOrEmpty(_OrderDetailsViewModel.Distance))
                {
                    _OrderDetailsViewModel.Distance = "..";
                }

                // Only the three placeholder strings are changed, so once a real value is set the
                // animation stops by itself.
                switch (_OrderDetailsViewModel.Distance)
                {
                    case "..":
                        _OrderDetailsViewModel.Distance = "...";
                        break;
                    case "...":
                        _OrderDetailsViewModel.Distance = "....";
                        break;
                    case "....":
                        _OrderDetailsViewModel.Distance = "..";
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {

                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Same three-step dot cycle as the distance placeholder, applied to Duration; real text is
        /// left as it is.
        /// </summary>
        void DurationEmptyAnimation()
        {
            try
            {
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "DurationEmptyAnimation", "Show Duration Empty Animation ");
                if (string.IsNullOrEmpty(_OrderDetailsViewModel.Duration))
                {
                    _OrderDetailsViewModel.Duration = "..";
                }

                switch (_OrderDetailsViewModel.Duration)
                {
                    case "..":
                        _OrderDetailsViewModel.Duration = "...";
                        break;
                    case "...":
                        _OrderDetailsViewModel.Duration = "....";
                        break;
                    case "....":
                        _OrderDetailsViewModel.Duration = "..";
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {

                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Same three-step dot cycle applied to ETA; an empty ETA becomes "..." after the first
        /// call.
        /// </summary>
        void ETAEmptyAnimation()
        {
            try
            {
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "ETAEmptyAnimation", "Show ETA Empty Animation ");
                if (string.IsNullOrEmpty(_OrderDetailsViewModel.ETA))
                {
                    _OrderDetailsViewModel.ETA = "..";
                }

                switch (_OrderDetailsViewModel.ETA)
                {
                    case "..":
                        _OrderDetailsViewModel.ETA = "...";
                        break;
                    case "...":
                        _OrderDetailsViewModel.ETA = "....";
                        break;
                    case "....":
                        _OrderDetailsViewModel.ETA = "..";
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {

                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        #endregion
    }
}
