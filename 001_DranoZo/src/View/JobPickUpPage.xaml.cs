/*
 * Runs the driver's pickup screen for one job, from reaching the store to starting delivery. The
 * constructor prepares display data from the JobViewModel's orders, and OnAppearing draws the map
 * and merchant notes. Two sliders then send the arrived_at_store and out_for_delivery job events
 * through RestService.Instance.JobEvents_ResponseAsync. State is shared through fields:
 * _jobViewModel is the job, _order the orders kept for pickup, _currentOrder the first of them,
 * and parkingslot the slot text. When a slot is required, the arrival slide opens a popup, and
 * ActionArrivedAtStore runs only after a "GetParkingSlotInfo" message arrives. Messages are
 * subscribed in OnAppearing and removed in OnDisappearing; a "JobCancelOrUpdate" message is
 * ignored while _isArrivedAtPopupActive is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using DranoZo.Controls;
using DranoZo.DependencyServices.Devices;
using DranoZo.Helper;
using DranoZo.Helper.Geolocalisation;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.ServiceMessages;
using DranoZo.Services;
using DranoZo.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobPickUpPage : ContentPage
    {
        /// <summary>
        /// Module name passed as the first argument to every WriteDriverActionLog and
        /// SendExceptionMail call in this page, so log entries and error mails from this screen
        /// share one tag.
        /// </summary>
        readonly string _strModuleName = "JobPickUpPage";

        /// <summary>
        /// Becomes the page's BindingContext in the constructor; the only value this page sets on
        /// it is the fetching-distance label text.
        /// </summary>
        JobPickUpPageViewModel jobPickupViewModel;
        /// <summary>
        /// The job being picked up. The page reads its orders, Settings, pickup-enable time and
        /// IsArrivedAtStore flag, changes IsArrivedAtStore, JobStatus and ListOfOrders, and hands
        /// the same object to CancelOrderReasonPage and OrderDetailsPage.
        /// </summary>
        JobViewModel _jobViewModel;
        /// <summary>
        /// Orders kept for pickup. The constructor fills it from ListOfOrders with only confirmed,
        /// new or picked orders, and LoadUpdatedDeliveryInformation replaces it with the whole
        /// updated list without that filter. It is read by IsAllitemChecked, by the
        /// out_for_delivery event (job and order IDs from the entry at index 0) and by the order
        /// card.
        /// </summary>
        ObservableCollection<Orders> _order;
        /// <summary>
        /// First entry of _order at construction, or null when no order passed the status filter.
        /// It supplies the map destination, merchant note, phone numbers and the order argument of
        /// every job event. It is set only in the constructor.
        /// </summary>
        Orders _currentOrder;
        bool IsResumePendingDelivery;
        /// <summary>
        /// True from construction until the first OnAppearing that has a current order while the
        /// driver has not arrived. It makes the enroute_to_pickup event fire once per page instance
        /// rather than on every reappearance, for example after a pushed page is popped.
        /// </summary>
        bool _isConstructorCalled;
        /// <summary>
        /// Read by the "JobCancelOrUpdate" handler: while true, pushed cancel messages are dropped
        /// because this page is already processing a job event reply or showing a dialog.
        /// SlideAfterPickupComplete and ActionArrivedAtStore set it around their server calls and
        /// dialogs, and reset it in their finally blocks.
        /// </summary>
        bool _isArrivedAtPopupActive;

        /// <summary>
        /// Parking slot text received from the "GetParkingSlotInfo" message and sent as the parking
        /// argument of both arrived_at_store calls. It stays empty when the job's settings do not
        /// require a slot.
        /// </summary>
        string parkingslot="";

        /// <summary>
        /// Sets up the page from the job. Every step sits in one try, so an exception leaves the
        /// page partly set up and only mails the error instead of failing navigation. A null view
        /// model skips all job-specific setup.
        /// </summary>
        public JobPickUpPage(JobViewModel viewModel, bool IsResumePendingDelivery = false)
        {
            try
            {
                InitializeComponent();
                // Hides the navigation bar back button; OnBackButtonPressed blocks the hardware
                // back button as well, so the driver can leave only through the page's own
                // actions.
                NavigationPage.SetHasBackButton(this, false);
                NavigationPage.SetBackButtonTitle(this, string.Empty);
                // Arms the one-time enroute_to_pickup event that OnAppearing sends.
                _isConstructorCalled = true;
                this.IsResumePendingDelivery = IsResumePendingDelivery;
                _jobViewModel = viewModel;
                // Logs the whole incoming job serialized as JSON together with the resume flag.
                Common.Instance.WriteDriverActionLog(_strModuleName, "JobPickUpPage", "JobPickUpPage loading JobViewModel : "
                                                 + Common.Instance.JsonConvertSerializeObject(viewModel) + "IsResumePendingDelivery : " + Convert.ToString(IsResumePendingDelivery), "", false);
                if (_jobViewModel != null)
                {
                    // The title reads as the TitlePickupBy resource text, a space and JobStart. It
                    // is also the screen name sent to the event tracker below and the screen value
                    // sent when the support icon is tapped.
                    Title = AppResources.TitlePickupBy + " " + _jobViewModel.JobStart;
                    SlideAfterArrivalLable.Text = AppResources.SlideAfterArrival;
                    // Passes the job and its orders to Common with the page key
                    // "PickUpPackagePage"; SetArrivedAtStoreView repeats this after
                    // IsArrivedAtStore changes so the stored state follows the flag.
                    Common.Instance.SetOngoingDeliveryDetails(_jobViewModel, "PickUpPackagePage", _jobViewModel.ListOfOrders);
                    jobPickupViewModel = new JobPickUpPageViewModel();
                    jobPickupViewModel.FeachingDistanceLabel = AppResources.LabelFetchingDistance;
                    // Store name falls back to the pick point name, or empty text when there is no
                    // pick point; the first order's brand name replaces it below when present.
                    labelStoreName.Text = _jobViewModel.DeliveryPickPoint == null ? "" : _jobViewModel.DeliveryPickPoint.name;
                    // ListOfOrders is dereferenced without a null test; a null list throws here
                    // and ends in the catch below.
                    if (_jobViewModel.ListOfOrders.Count > 0)
                    {
                        if (!string.IsNullOrEmpty(_jobViewModel.ListOfOrders[0].BrandName))
                        {
                            labelStoreName.Text = _jobViewModel.ListOfOrders[0].BrandName;
                        }
                        // Fills display strings on every order of the full list before filtering,
                        // so the filtered _order shares those same objects and already has its
                        // labels, items and notes.
                        UpdateOrderItem(_jobViewModel.ListOfOrders);
                        // Keeps only orders whose status is exactly confirmed, new or picked. For
                        // example, orders with statuses [confirmed, cancelled, picked] give a
                        // two-entry _order; cancelled or other statuses are neither shown nor
                        // numbered.
                        var tempOrder = _jobViewModel.ListOfOrders.Where(x => x.Status == "confirmed" || x.Status == "new" || x.Status == "picked").ToList();
                        _order = new ObservableCollection<Orders>(tempOrder);
                        // Numbers the kept orders by their position in the filtered list and sets
                        // each one's pickup button label from its status.
                        SetPickupConfirmButtonLabel(_order);
                        // Null when the filter removed every order; later handlers test for this
                        // before using it.
                        _currentOrder = _order.FirstOrDefault();

                    }
                    else
                    {
                        // An empty collection keeps later Count checks working. The alert is
                        // started without being awaited, so the constructor carries on while it is
                        // shown.
                        _order = new ObservableCollection<Orders>();
                        Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.JobPickUpPageOrderNotAvailable, AppResources.Ok).GetAwaiter();
                    }
                    BindingContext = jobPickupViewModel;
                    SlideToStartLable.Text = AppResources.LabelSlideAfterPickup;
                    btnPickupCancel.Text = AppResources.JobPickUpPageCancelPickUp;
                    //Set label text for arrived at store and pickup enable time
                    SetPickupEnableView();
                    //arrvied at store enable view
                    if (_jobViewModel.IsArrivedAtStore)
                    {
                        // Resumed after arrival: SetArrivedAtStoreView switches to the
                        // start-delivery slider and draws the order card with pickup item
                        // checkboxes.
                        SetArrivedAtStoreView(AppResources.LabelArrivedAtStore);
                    }
                    else
                    {
                        //arrvied at store disable view
                        SetArrivedAtStoreView(AppResources.LabelAtStore);
                        // Not yet arrived: the card is drawn without item rows, and the first
                        // address row carries the navigation icon.
                        LoadOrderDetailView(_order);
                    }
                    // Hands the job and the event name enroute_to_pickup to the location beacon
                    // timer; MoveToNextScreen later changes it to enroute_to_delivery.
                    UpdateDriverLocationBeconTimer.Instance.ChangeAllOrderEventName(_jobViewModel, "enroute_to_pickup");
                    NavigationPage.SetBackButtonTitle(this, string.Empty);
                    // Map height is the main page height divided by 3.5, for example 700 gives
                    // 200. SetGoogleMap sets the same value again when it builds the map.
                    MapFrame.HeightRequest = Application.Current.MainPage.Height / 3.5;
                    App.EventTrackereventTracker.SendScreenName(Title, _strModuleName);
                }
            }
            catch (Exception ex)
            {
                // Errors are mailed and not rethrown, so the page is still shown.
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        /// <summary>
        /// Async void, so Xamarin does not await it. It shows the loading overlay, subscribes to
        /// messages, ensures a driver location exists, builds the map once, publishes the current
        /// order as App.OnGoingOrder, renders the merchant note and sends enroute_to_pickup once.
        /// Both SetGoogleMap and the last line hide the overlay.
        /// </summary>
        protected async override void OnAppearing()
        {
            try
            {
                // Gray text color from the app resources, used for every merchant note span built
                // below.
                Color dodgrayTextDarkColor = (Color)Application.Current.Resources["TextGrayColor"];
                Common.Instance.WriteDriverActionLog(_strModuleName, "OnAppearing", "OnAppearing event called", "", false);
                base.OnAppearing();
                NavigationPage.SetHasBackButton(this, false);
                NavigationPage.SetBackButtonTitle(this, string.Empty);
                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                // Subscribes before the first await, so cancel and parking messages are handled as
                // soon as the page shows. SubscribeMessage removes old subscriptions first, so
                // repeated appearances do not stack handlers.
                SubscribeMessage();
                // Fetches the driver location only while App.UserCurrentLocation is still null; a
                // value stored earlier is reused.
                if (App.UserCurrentLocation == null)
                {
                    await GeoEssentials.Instance.GetDriverCurrentLocation();
                }
                // The map is built only while StackMap has no children, so it is created on the
                // first appearance and kept on later ones.
                if (StackMap.Children.Count < 1)
                {
                    string destination = "";
                    // The destination is the pickup address text, replaced by "latitude,longitude"
                    // when both coordinates are non-zero; for example 1.3 and 103.8 give
                    // "1.3,103.8". With no current order it stays empty.
                    if (_currentOrder != null)
                    {
                        destination = _currentOrder.PickupAddress;
                        if (_currentOrder.PickupLatitude != 0 && _currentOrder.PickupLongitude != 0)
                            destination = string.Format("{0},{1}", _currentOrder.PickupLatitude, _currentOrder.PickupLongitude);
                    }
                    SetGoogleMap(StackMap, destination);
                }
                if (_currentOrder != null)
                {
                    // A fresh OnGoingOrder is created on each appearance, holding the job and
                    // order IDs of the current order.
                    App.OnGoingOrder = new ViewModels.OnGoingOrderViewModel();
                    App.OnGoingOrder.JobId = _currentOrder.JobID;
                    App.OnGoingOrder.OrderId = _currentOrder.OrderID;

                    // The merchant note is split into key/value pairs by OrderViewModel.GetNotes
                    // and rendered as formatted text. That text replaces the plain StoreNote.Text
                    // set in UpdateOrderItem.
                    if (!string.IsNullOrEmpty(_currentOrder.MerchantNote))
                    {
                        List<OrderViewModel.Notes> notes = new OrderViewModel().GetNotes(_currentOrder.MerchantNote);
                        FormattedString formatstrVal = new FormattedString();

                        // count advances for every note, including ones with an empty key, so a
                        // newline goes before each keyed note except when it is the very first
                        // note. For example, with notes [("", x), ("Gate", "3")], count is 1 when
                        // Gate is reached, so a newline span comes before "Gate: 3".
                        int count = 0;
                        double fontsize = StoreNote.FontSize;
                        foreach (var itemVal in notes)
                        {
                            string key = string.IsNullOrEmpty(itemVal.key) ? "" : itemVal.key;
                            if (!string.IsNullOrEmpty(key))
                            {
                                //Create format string to show alerttext dynamically
                                if (count > 0)
                                {
                                    formatstrVal.Spans.Add(new Span { Text = Environment.NewLine, ForegroundColor = dodgrayTextDarkColor, FontAttributes = FontAttributes.None });
                                }
                                // Keys are bold at the label's size plus one and values at the
                                // label's size. A note with an empty key is skipped entirely,
                                // value included.
                                formatstrVal.Spans.Add(new Span { Text = key + ": ", ForegroundColor = dodgrayTextDarkColor, FontAttributes = FontAttributes.Bold, FontSize = fontsize + 1 });
                                string value = string.IsNullOrEmpty(itemVal.value) ? "" : itemVal.value;
                                // An empty value leaves only the "key: " span for that note.
                                if (!string.IsNullOrEmpty(value))
                                    formatstrVal.Spans.Add(new Span { Text = value, ForegroundColor = dodgrayTextDarkColor, FontAttributes = FontAttributes.None, FontSize = fontsize });
                            }
                            count++;
                        }
                        StoreNote.FormattedText = formatstrVal;
                    }
                    // Sends enroute_to_pickup once per page instance and only before arrival. The
                    // flag is cleared before the await, so an appearance during the call does not
                    // send it twice.
                    if (_isConstructorCalled && !_jobViewModel.IsArrivedAtStore)
                    {
                        _isConstructorCalled = false;
                        await UpdateDriverLocationBeconTimer.Instance.FireEnrouteEvent("enroute_to_pickup", _currentOrder, _jobViewModel);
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
        /// Returning true cancels the back navigation. The alert runs through
        /// BeginInvokeOnMainThread because this override must return synchronously and cannot await
        /// the dialog.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await DisplayAlert(AppResources.TitleAlert, AppResources.CompleteDeliveryMessage, AppResources.Ok);
            });
            return true;
        }

        /// <summary>
        /// Removing the subscriptions stops a hidden page, for example one under OrderDetailsPage,
        /// from reacting to cancel or parking messages; OnAppearing adds them again.
        /// </summary>
        protected override void OnDisappearing()
        {
            try
            {
                base.OnDisappearing();
                UnsubscribeMessage();
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Tap handler on the address labels built in LoadOrderDetailView. It picks the address
        /// text for pickup or drop-off and passes it with the pickup flag to Common's
        /// HandellipboardGestureRecognizer. All exceptions are dropped silently.
        /// </summary>
        async void ClipboardGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Direct cast: a sender that is not a Label throws and ends in the empty catch.
                var item = (Label)sender;
                if (item != null)
                {
                    string adress = "";
                    var isPickupTapped = true;
                    // GetAddressForDisplay sets ClassId to "dropoffaddress" after arrival and
                    // "pickupaddress" before it; any ClassId other than dropoffaddress counts as a
                    // pickup tap.
                    if (!string.IsNullOrEmpty(item.ClassId) && item.ClassId.Equals("dropoffaddress"))
                    {
                        isPickupTapped = false;
                    }
                    // When the label's BindingContext, inherited from its list cell, is an Orders
                    // object, that order's navigation-form address is used instead of the
                    // displayed text.
                    var order = item.BindingContext as Orders;
                    if (order != null)
                    {
                        if (isPickupTapped)
                        {
                            adress = order.PickupAddressNavigation;
                        }
                        else
                        {
                            adress = order.DropoffAddressNavigation;
                        }
                    }
                    else
                    {
                        // Fallback to the shown text. Plain text has the customer-address caption
                        // removed. When Text is empty, the second span of FormattedText is taken,
                        // which GetAddressForDisplay fills with the address after the bold
                        // caption; spans ["<caption>: ", "<address>"] give "<address>".
                        adress = item.Text;
                        if(string.IsNullOrEmpty(adress))
                        {
                            FormattedString fs = item.FormattedText;
                            if (fs.Spans?.Count > 0)
                            {
                                adress = fs.Spans[1].Text;
                            }
                        }
                        else
                        {
                            adress = adress.Replace(AppResources.DeliveryListCustomerAddress, "");
                        }

                    }
                    // A null address becomes an empty string before it is handed on.
                    if (string.IsNullOrEmpty(adress))
                        adress = "";
                    await Helper.Common.Instance.HandellipboardGestureRecognizer(item, adress, isPickupTapped);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Attached to the single-row ListView built in LoadOrderDetailView; it only logs the tap
        /// and clears the selection.
        /// </summary>
        void ListViewOrders_ItemTapped(object sender, EventArgs e)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "ListViewOrders_ItemTapped",
                                                                 "Orders LIst Tapped", "", false);
                var listView = (ListView)sender;
                listView.SelectedItem = null;// set null on tap so that it does not appear selected
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        /// <summary>
        /// Arrival slider handler. It checks, in this order, that the store's pickup-enable time
        /// has passed, that location permission is granted and whether the job needs a parking
        /// slot. With a slot required it only opens the popup, and ActionArrivedAtStore runs later
        /// from the "GetParkingSlotInfo" message. Exceptions are dropped silently.
        /// </summary>
        async void SlideToArrivedAtStore(object sender, EventArgs e)
        {
            try
            {
                // Compared with local DateTime.Now; an unset enable time (DateTime.MinValue)
                // always passes. For example, with an enable time of 14:30 and a slide at 14:10,
                // the alert below is shown.
                if (_jobViewModel.OrderPickupEnableTimeAtStore < DateTime.Now)
                {
                    App.IslocationPermissionAllow = await GeoEssentials.Instance.GetLocationWhileUsingAppPermissionStatus();
                    if (App.IslocationPermissionAllow)
                    {
                        if (_jobViewModel.Settings.ParkingSlotRequired)
                        {
                            // A popup is pushed only when none is on the popup stack; a slide
                            // while one is already open pops it instead of pushing a second.
                            if (PopupNavigation.Instance.PopupStack == null || PopupNavigation.Instance.PopupStack.Count < 1)
                            {
                                // The popup gets the main page's size truncated to whole numbers.
                                int height = (int)Application.Current.MainPage.Height;
                                int width = (int)Application.Current.MainPage.Width;
                                ParkingSlotPopupPage popup = new ParkingSlotPopupPage(height, width);
                                await PopupNavigation.Instance.PushAsync(popup, false);
                            }
                            else
                            {
                                await RemoveParkingPopupIfAvailable();
                            }
                        }
                        else
                        {
                            await ActionArrivedAtStore();
                        }
                    }
                    else
                    {
                        string strMessage = Common.Instance.GetLocationPermissionMessage();
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, strMessage, AppResources.Ok);
                    }
                }
                else
                {
                    // "hh:mm tt" is a 12-hour clock with the AM/PM designator, so 14:30 shows as
                    // "02:30 PM".
                    string strAlertMessage = AppResources.OrderPickupTimeMessage + "  " + _jobViewModel.OrderPickupEnableTimeAtStore.ToString("hh:mm tt");
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, strAlertMessage, AppResources.Ok);
                    UserDialogs.Instance.HideLoading();
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Cancel button handler. Its current text picks the path: when SetArrivedAtStoreView set
        /// it to ProblemWithThisOrder, it pushes CancelOrderReasonPage for the current order;
        /// otherwise it calls _jobViewModel.CancelDelivery. The finally block hides the loader on
        /// every exit, including the early return.
        /// </summary>
        async void btnPickupCancel_Clicked(object sender, EventArgs e)
        {
            try
            {
                UserDialogs.Instance.ShowLoading(null);
                Common.Instance.WriteDriverActionLog(_strModuleName, "BtnPickupCancel_Clicked", "Button Pickup Cancel Clicked", "", false);
                if (EssentialHelper.Instance.IsNetworkAvailable())
                {
                    // Compares localized resource strings, so this branch follows whatever text
                    // SetArrivedAtStoreView last put on the button.
                    if (btnPickupCancel.Text == AppResources.ProblemWithThisOrder)
                    {
                        await Application.Current.MainPage.Navigation.PushAsync(new CancelOrderReasonPage(_jobViewModel, _currentOrder));
                    }
                    else
                    {
                        await _jobViewModel.CancelDelivery(_jobViewModel);
                    }
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                    return;
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }
    
        /// <summary>
        /// Tap handler for the navigation icon shown before arrival. The pick point's navigation
        /// address wins when the pick point has a pickupAddress; otherwise the current order's
        /// navigation address is used.
        /// </summary>
        async void btnStartNavigation_Clicked(object sender, EventArgs e)
        {
            try
            {
                App.IslocationPermissionAllow = await GeoEssentials.Instance.GetLocationWhileUsingAppPermissionStatus();
                if (App.IslocationPermissionAllow)
                {
                    string destinationAddress = "";
                    if (_jobViewModel != null)
                    {
                        // The test reads pickupAddress but the value taken is
                        // pickupAddressNavigation; when that field is empty the destination stays
                        // empty and nothing is launched.
                        if (_jobViewModel.DeliveryPickPoint != null && !string.IsNullOrEmpty(_jobViewModel.DeliveryPickPoint.pickupAddress))
                        {
                            destinationAddress = _jobViewModel.DeliveryPickPoint.pickupAddressNavigation;
                        }
                        else
                        {
                            destinationAddress = _currentOrder == null ? "" : _currentOrder.PickupAddressNavigation;
                        }
                        if (!string.IsNullOrEmpty(destinationAddress))
                        {
                            // The beacon timer receives the job before external navigation starts
                            // toward the destination.
                            UpdateDriverLocationBeconTimer.Instance.UpdatedOrderEventStatusData(_jobViewModel);
                            Common.Instance.StartNavigationCurrentToDestination(destinationAddress);
                        }
                    }
                }
                else
                {
                    string strMessage = Common.Instance.GetLocationPermissionMessage();
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, strMessage, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Start-delivery slider handler. It needs location permission, at least one order, network
        /// and every pickup item ticked. It then sends out_for_delivery with the driver position
        /// and branches on the reply: driver replaced, cancelled, already out for delivery, order
        /// count changed, or otherwise proceed.
        /// </summary>
        async void SlideAfterPickupComplete(object sender, EventArgs e)
        {
            // Set before the try, so the finally block always clears it. While it is set, pushed
            // cancel messages are ignored.
            _isArrivedAtPopupActive = true;
            Common.Instance.WriteDriverActionLog(_strModuleName, "SlideAfterPickupComplete", "Sliding To Start Delivery", "", false);
            try
            {
                if (_jobViewModel != null)
                {
                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                    App.IslocationPermissionAllow = await GeoEssentials.Instance.GetLocationWhileUsingAppPermissionStatus();
                    if (App.IslocationPermissionAllow)
                    {
                        if (_jobViewModel.ListOfOrders != null && _jobViewModel.ListOfOrders.Count > 0)
                        {
                            // Count of the full ListOfOrders, not of the filtered _order;
                            // IsOrderCountChange compares it with the server's count.
                            int OrderCount = _jobViewModel.ListOfOrders.Count;
                            if (EssentialHelper.Instance.IsNetworkAvailable())
                            {
                                // Start-delivery is blocked until every pickup item of every listed
                                // order is ticked. An order without item lines passes this check.
                                if (IsAllitemChecked())
                                {

                                    // Without a stored location, "0","0" is sent.
                                    // ActionArrivedAtStore instead refuses to send without a
                                    // position.
                                    string lat = App.UserCurrentLocation == null ? "0" : Convert.ToString(App.UserCurrentLocation.Latitude);
                                    string lon = App.UserCurrentLocation == null ? "0" : Convert.ToString(App.UserCurrentLocation.Longitude);
                                    var currentTime = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);

                                        // The job and order IDs come from _order[0], so this path
                                        // needs at least one order to have passed the
                                        // constructor's status filter.
                                        var responseAPI = await RestService.Instance.JobEvents_ResponseAsync("out_for_delivery", _order[0].JobID, App.CurrentDriver.Driverid, _order[0].OrderID,
                                                                                                                    "", currentTime, App.CurrentDriver.DriverToken, lat, lon, "","", "", _currentOrder, _jobViewModel);
                                        Common.Instance.WriteDriverActionLog(_strModuleName, "SlideToStartDeliveryActionCompleted", "baseUrl/Event/BeconEvents", "Response:" + JsonConvert.SerializeObject(responseAPI), false);
                                    if (responseAPI != null)
                                    {
                                        // A reply counts as handled when Status is true or a
                                        // Result is present, so a failing status that still
                                        // carries a result is classified by the checks below.
                                        if (responseAPI.Status || responseAPI.Result != null)
                                        {
                                            JobEventResponseViewModel response = responseAPI.Result;

                                            // All five checks run first, and each check except
                                            // IsOutForDelivery logs the reply. Precedence is then:
                                            // driver replaced, then job or order cancelled, then
                                            // out_for_delivery, then order count changed, and
                                            // otherwise the page still moves on.
                                            bool isDriverReplaced = IsDriverReplaced(response);
                                            bool isOutForDelivery = IsOutForDelivery(response);
                                            bool isOrderCountChange = IsOrderCountChange(response, _jobViewModel.ListOfOrders.Count);
                                            bool isDeliveryCancel = IsDeliveryCancel(response);
                                            bool isOrderCancel = IsOrderCancel(response);
                                            if (isDriverReplaced)
                                            {
                                                await ReplaceDriverAction(response.DriverReplaced, true);
                                                return;
                                            }
                                            // IsDeliveryCancel also treats job status "new" as
                                            // cancelled. A reply with JobStatus "new" therefore
                                            // ends here in CancelDeliveryByStore.
                                            if (isDeliveryCancel || isOrderCancel)
                                            {
                                                if (responseAPI.Result != null)
                                                {
                                                    await _jobViewModel.CancelDeliveryByStore(responseAPI.Result, _jobViewModel, true);
                                                    UserDialogs.Instance.HideLoading();
                                                    return;
                                                }
                                            }
                                            else if (isOutForDelivery)
                                            {
                                                UserDialogs.Instance.HideLoading();
                                                await MoveToNextScreen(responseAPI);
                                                return;
                                            }
                                            else if (isOrderCountChange)
                                            {
                                                // Example: two orders locally and a server count of
                                                // "3" reload the card and return, so the driver
                                                // stays on this page and must tick the new items and
                                                // slide again.
                                                int latestOrderCount = Common.Instance.ConvertStringToInt(response.OrderCount);
                                                await LoadUpdatedDeliveryInformation(latestOrderCount, OrderCount);
                                                UserDialogs.Instance.HideLoading();
                                                return;
                                            }
                                            else
                                            {
                                                // No special state in the reply still opens the
                                                // delivery screen.
                                                await MoveToNextScreen(responseAPI);
                                                return;
                                            }

                                        }
                                        else
                                        {
                                            // An unauthorized status tells the driver the token
                                            // expired and logs them out.
                                            if (responseAPI.StatusCode == AppConfig.Statuscode_UnauthorizedUser)
                                            {
                                                UserDialogs.Instance.HideLoading();
                                                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.TokenExpiredMessage, AppResources.Ok);
                                                await Common.Instance.LogOutUserAfterTokenChanged();
                                                return;
                                            }

                                            bool isOutForDelivery = false;
                                            if (responseAPI != null && responseAPI.Result != null)
                                            {
                                                if (!string.IsNullOrEmpty(responseAPI.Result.JobStatus) && responseAPI.Result.JobStatus.Equals("out_for_delivery"))
                                                {
                                                    isOutForDelivery = true;
                                                }
                                            }
                                            if (isOutForDelivery)
                                            {
                                                UserDialogs.Instance.HideLoading();
                                                await MoveToNextScreen(responseAPI);
                                                return;
                                            }
                                            // The error text comes from the Errors list when it
                                            // has entries, otherwise from KeyMessage through
                                            // Common. An empty result ends silently with the
                                            // loader hidden.
                                            string errorMessage = string.Empty;
                                            if (responseAPI.Errors != null && responseAPI.Errors.Count > 0)
                                            {
                                                errorMessage = Common.Instance.GetValueFromKeyError(responseAPI.Errors);
                                            }
                                            else
                                            {
                                                errorMessage = Common.Instance.GetValueFromKeyMessage(responseAPI.KeyMessage);
                                            }
                                            UserDialogs.Instance.HideLoading();
                                            if (!string.IsNullOrEmpty(errorMessage))
                                            {
                                                await Application.Current.MainPage.DisplayAlert(AppResources.TitleError, errorMessage, AppResources.Ok);
                                                return;
                                            }
                                        }
                                    }
                                    
                                }
                                else
                                {
                                    // UpdateOrderItem ticks every item when it loads them, so this
                                    // alert appears only after the driver has unticked one.
                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.SelectAllItemsMessage, AppResources.Ok);
                                    return;
                                }

                            }
                            else
                            {
                                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                                UserDialogs.Instance.HideLoading();
                                return;
                            }
                        }
                    }
                    else
                    {
                        string strMessage = Common.Instance.GetLocationPermissionMessage();
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, strMessage, AppResources.Ok);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            finally
            {
                // Runs on every exit, so the loader is hidden and pushed cancel messages are
                // handled again afterwards.
                UserDialogs.Instance.HideLoading();
                _isArrivedAtPopupActive = false;
            }
        }
        /// <summary>
        /// Opens chat only when the sender is an Image.
        /// </summary>
        void ChatIcon_Clicked(object sender, EventArgs e)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "ChatIcon_Clicked", "Chat Icon Clicked", "", false);
                var item = sender as Image;
                if (item != null)
                    Common.Instance.OpenChat();
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        /// <summary>
        /// Logs the tap and sends "support_clicked" with the page title before the try. The support
        /// URL is opened only when it parses as an absolute http or https URI; any other value is
        /// ignored without a message.
        /// </summary>
        void SupportIcon_Clicked(object sender, EventArgs e)
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "SupportIcon_Clicked", "Support Icon Clicked", "", false);
            Common.Instance.SendEventToFirebase("support_clicked", "support_screen: " + Title);
            try
            {
                string strUrl = Common.Instance.GetSupportUrl();
                if (Uri.TryCreate(strUrl, UriKind.Absolute, out Uri uriResult) && (uriResult.Scheme == Uri.UriSchemeHttp
                                                                                                 || uriResult.Scheme == Uri.UriSchemeHttps))
                {
                    Launcher.OpenAsync(new Uri(strUrl));
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        /// <summary>
        /// Moves the job to delivery. It marks the job out_for_delivery, stores customer masked
        /// numbers when the reply has them, saves the job to the local database and marks every
        /// order order_Ongoing. It then switches the beacon event name, pushes OrderDetailsPage
        /// with the same view model and fires the enroute_to_delivery event.
        /// </summary>
        async Task MoveToNextScreen(ResponseViewModel<JobEventResponseViewModel> apiResponse)
        {
            try
            {
                _jobViewModel.JobStatus = "out_for_delivery";
                // apiResponse.Result is dereferenced, so a reply without a result throws here and
                // is only mailed.
                if (!string.IsNullOrEmpty(apiResponse.Result.CustomerMaskNumbers))
                {
                    Common.Instance.GetCustomerMaskNumber(apiResponse.Result.CustomerMaskNumbers, _jobViewModel);
                }

                Models.Job jobModel = App.Database.Job.ConvertJobToJobViewModel(_jobViewModel);
                // Blocks on .Result until the insert finishes and discards the returned value.
                _ = App.Database.Job.InsertAsync(jobModel).Result;
                foreach (var item in _jobViewModel.ListOfOrders)
                {
                    // Covers all of ListOfOrders, including orders the constructor's filter left
                    // out of _order.
                    item.Status = "order_Ongoing";
                }

                UpdateDriverLocationBeconTimer.Instance.ChangeAllOrderEventName(_jobViewModel, "enroute_to_delivery");
                await Application.Current.MainPage.Navigation.PushAsync(new OrderDetailsPage(_jobViewModel));
                // Fired after the new page is pushed, with _currentOrder as the order.
                await UpdateDriverLocationBeconTimer.Instance.FireEnrouteEvent("enroute_to_delivery", _currentOrder, _jobViewModel);
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        /// <summary>
        /// Toggles a checkbox image. The current state is inferred from the image Source's string
        /// form: a Source containing "checkedbox.jpg" becomes "check.jpg" and unticks the bound
        /// PickupItem; anything else becomes "checkedbox.jpg" and ticks it.
        /// </summary>
        void ItemSelectionCheckBoxTapped(object sender, EventArgs e)
        {
            var image = sender as Image;
            string imgtag = Convert.ToString(image.Source);
            var tempItem = image.BindingContext as Models.PickupItem;
            if (!string.IsNullOrEmpty(imgtag) && imgtag.Contains("checkedbox.jpg"))
            {
                image.Source = "check.jpg";
                if (tempItem != null)
                    tempItem.IsChecked = false;
            }
            else
            {
                image.Source = "checkedbox.jpg";
                if (tempItem != null)
                    tempItem.IsChecked = true;
            }

        }

        /// <summary>
        /// Texts the customer's masked number. It removes '-', '(', ')', '+' and spaces, so "+65
        /// (123)-4567" becomes "651234567", and sends the SMS only when every remaining character
        /// is a digit; otherwise an alert is shown.
        /// </summary>
        void btnSmsCustomer_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (_currentOrder != null)
                {
                    string strPhone = _currentOrder.CustomerMaskPhoneNumber;
                    if (!string.IsNullOrEmpty(strPhone))
                    {
                        // A number made only of removed characters becomes empty, and All returns
                        // true for an empty string, so CallSms receives an empty number.
                        strPhone = new string(strPhone.Where(i => !new char[] { '-', '(', ')', '+' }.Contains(i)).ToArray());
                        strPhone = strPhone.Replace(" ", "");
                        var isNumberString = strPhone.All(char.IsDigit);
                        if (isNumberString)
                        {
                            DevicesHelper.Instance.CallSms(strPhone);
                        }
                        else
                        {
                            // These alerts are started without being awaited.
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
        /// Calls the customer's masked number. Only '+' is removed here, unlike the SMS path, which
        /// also strips spaces, hyphens and brackets; any other non-digit character leads to the
        /// alert. With no current order nothing happens, and exceptions are dropped silently.
        /// </summary>
        void btnCallCustomer_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (_currentOrder != null)
                {
                    string strPhone = _currentOrder.CustomerMaskPhoneNumber;
                    if (!string.IsNullOrEmpty(strPhone))
                    {
                        //mask number has format +65 xxxxxxxx so removed + sign so that number can be verified
                        strPhone = strPhone.Replace("+", "");
                        var isNumberString = strPhone.All(c => char.IsDigit(c));
                        if (isNumberString)
                        {
                            DevicesHelper.Instance.CallPhone(strPhone);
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
        /// Registers both message handlers for this page. It unsubscribes first, so calling it on
        /// every OnAppearing keeps at most one handler per message.
        /// </summary>
        void SubscribeMessage()
        {
            UnsubscribeMessage();
            // The payload is cast directly to JobEventResponseViewModel. While
            // _isArrivedAtPopupActive is set the message is dropped. Otherwise
            // CancelDeliveryByStore runs, with the current order's removed-driver text when
            // CancelledBy is "removed_driver" and that text is non-empty.
            MessagingCenter.Subscribe<IntentMessage>(this, "JobCancelOrUpdate", async (intentMessage) =>
            {
                JobEventResponseViewModel jobEvent = (JobEventResponseViewModel)intentMessage.Result;
                if (!_isArrivedAtPopupActive)
                {
                    string removedDriverMessage = "";
                    if (jobEvent != null && !string.IsNullOrEmpty(jobEvent.CancelledBy) && jobEvent.CancelledBy.Equals("removed_driver")
                        && _currentOrder != null && !string.IsNullOrEmpty(_currentOrder.AlertTextMessageForRemovedDriver))
                    {
                        removedDriverMessage = _currentOrder.AlertTextMessageForRemovedDriver;
                    }
                    await _jobViewModel.CancelDeliveryByStore(jobEvent, _jobViewModel, true, "", removedDriverMessage);
                }
                
            });
            // Carries the slot chosen in the parking popup. A Result that is not a string becomes
            // an empty slot. The slot is stored in parkingslot before ActionArrivedAtStore sends
            // it.
            MessagingCenter.Subscribe<IntentMessage>(this, "GetParkingSlotInfo", async (intentMessage) =>
            {
                try
                {
                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                    if(!(intentMessage.Result is string slot))
                    {
                        slot=string.Empty;
                    }
                    parkingslot = slot;
                    UserDialogs.Instance.HideLoading();
                    await ActionArrivedAtStore();
                }
                catch (Exception)
                {
                    UserDialogs.Instance.HideLoading();
                }
            });
        }
        /// <summary>
        /// Removes both subscriptions registered by SubscribeMessage.
        /// </summary>
        void UnsubscribeMessage()
        {
            MessagingCenter.Unsubscribe<IntentMessage>(this, "JobCancelOrUpdate");
            MessagingCenter.Unsubscribe<IntentMessage>(this,"GetParkingSlotInfo");
        }
    
        /// <summary>
        /// Builds the route map from Common's driver-location string to the destination. On iOS it
        /// adds a CustomeGoogleMap sized from the current frame and stack. On Android it removes a
        /// child view from StackMap and adds a street CustomMap that shows the user. On any other
        /// platform nothing is added. Either way it hides the loading overlay.
        /// </summary>
        void SetGoogleMap(StackLayout StackMap, string strDestination)
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "SetGoogleMap", "Destination : " + strDestination, "", false);
            string sourceAddress = Common.Instance.GetLatLongAddressString();
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    MapFrame.HeightRequest = Application.Current.MainPage.Height / 3.5;
                    // Height is the frame's measured height, which can differ from the
                    // HeightRequest set on the line above until layout runs.
                    double heightOfMap = MapFrame.Height;
                    double widthOfMap = StackMap.Width;
                    float height = (float)heightOfMap, width = (float)widthOfMap;
                    CustomeGoogleMap googleMap = new CustomeGoogleMap(sourceAddress, strDestination, height, width)
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        WidthRequest = widthOfMap,
                        HeightRequest = heightOfMap
                    };
                    StackMap.Children.Add(googleMap);
                    StackMap.BackgroundColor = Color.FromHex("#adadad");
                    break;
                case Device.Android:
                    MapFrame.HeightRequest = Application.Current.MainPage.Height / 3.5;
                    double heightOfStackLayoutMap = MapFrame.Height;
                    double widthOfStackLayoutMap = StackMap.Width;
                    CustomMap customMap = new CustomMap(sourceAddress, strDestination)
                    {
                        IsShowingUser = true,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        WidthRequest = widthOfStackLayoutMap,
                        HeightRequest = heightOfStackLayoutMap,
                        MapType = Xamarin.Forms.Maps.MapType.Street
                    };
                    Common.Instance.RemoveChildViewFromStackLayout(StackMap, 0, true);
                    StackMap.Children.Add(customMap);
                    StackMap.BackgroundColor = Color.FromHex("#adadad");
                    break;
            }
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// The parameter shares its name with the _order field; the loop writes through this._order
        /// but reads through the parameter, and the constructor passes the field itself. Each order
        /// gets the Order resource text followed directly by its 1-based index, so the third order
        /// gets that text plus "3". Status confirmed or new gets the confirm-pickup label, and any
        /// other kept status, such as picked, gets the pickup-confirmed label.
        /// </summary>
        void SetPickupConfirmButtonLabel(ObservableCollection<Orders> _order)
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "SetPickupConfirmButtonLabel", "Set Pickup Confirm Button Label", "", false);
            for (int i = 0; i < _order.Count; i++)
            {
                this._order[i].OrderWithoutPartnerID = string.Format("{0}{1}", AppResources.Order, (i + 1));
                if (_order[i].Status == "confirmed" || _order[i].Status == "new")
                {
                    _order[i].OrderPickupbutton = AppResources.LblConfirmPickup;
                }
                else
                {
                    _order[i].OrderPickupbutton = AppResources.LblPickupConfirmed;
                }
            }
        }

        /// <summary>
        /// The DriverReplaced string is JSON for a DriverReplaceStatus. When it parses with Status
        /// true, the loader is hidden if asked, the server message is shown, the ongoing-delivery
        /// record is deleted and MenuPage is pushed. A false or null status does nothing.
        /// </summary>
        async Task ReplaceDriverAction(string strData, bool closeLoader = false)
        {
            try
            {
                DriverReplaceStatus response = JsonConvert.DeserializeObject<DriverReplaceStatus>(strData);
                Common.Instance.WriteDriverActionLog(_strModuleName, "ReplaceDriverAction", "Data : " + strData, "", false);
                if (response != null && response.Status)
                {
                    if (closeLoader)
                        UserDialogs.Instance.HideLoading();
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, response.Message, AppResources.Ok);
                    await App.Database.OngoingDeliveryRepository.DeleteOngoingDeliveryRecord();
                    await Application.Current.MainPage.Navigation.PushAsync(new MenuPage());
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        /// <summary>
        /// Shows the pickup time message only when an enable time is set and still in the future.
        /// It is evaluated in the constructor and at each arrival attempt, not on a timer, so the
        /// label can stay visible after the time has passed.
        /// </summary>
        void SetPickupEnableView()
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "SetPickupEnableView", "Set Pick Up View Enabled / Disable : " + "", "", false);
            //Set label text for arrived at store and pickup enable time
            if (_jobViewModel != null && _jobViewModel.OrderPickupEnableTimeAtStore != DateTime.MinValue)
            {
                if (_jobViewModel.OrderPickupEnableTimeAtStore > DateTime.Now)
                {
                    LabelPickupMessage.IsVisible = true;
                    LabelPickupMessage.Text = AppResources.OrderPickupTimeMessage + " " + _jobViewModel.OrderPickupEnableTimeAtStore.ToString("hh:mm tt");
                }
                else
                {
                    LabelPickupMessage.IsVisible = false;
                }
            }
            else
            {
                LabelPickupMessage.IsVisible = false;
            }
        }

        /// <summary>
        /// Prepares display strings for every order. customerIndex advances for every position,
        /// null entries included, so the second order reads like "&lt;customer label&gt; 2:
        /// &lt;name&gt;". Pickup items are parsed from StrPickupItems JSON and all marked ticked.
        /// StoreNote then shows the first order's note.
        /// </summary>
        void UpdateOrderItem(List<Orders> orderlist)
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "UpdateOrderItem", "Orderlist : " + JsonConvert.SerializeObject(orderlist), "", false);
            OrderViewModel orderViewModel = new OrderViewModel();
            int customerIndex = 1;
            if (orderlist != null && orderlist.Count > 0)
            {
                foreach (var order in orderlist)
                {
                    if (order != null)
                    {
                        order.CustomerFirstNameWithTitle = string.Format("{0} {1}: {2}", AppResources.JobPickupPageCustomer, customerIndex, order.CustomeName_LastInitialName);
                        if (!string.IsNullOrEmpty(order.StrPickupItems))
                        {
                            List<PickupItem> pickupItems = JsonConvert.DeserializeObject<List<PickupItem>>(order.StrPickupItems);
                            // Every item starts ticked, so IsAllitemChecked passes unless the
                            // driver unticks one.
                            order.PickupItemsList = pickupItems.Select(pickupItem =>
                            {
                                pickupItem.IsChecked = true;
                                return pickupItem;
                            }).ToList();
                        }
                        // Keys are dropped, and each non-empty value is appended after a space;
                        // values "A" and "B" give the note resource text plus " A B". An order
                        // without a merchant note keeps whatever Note it already had.
                        if (!string.IsNullOrEmpty(order.MerchantNote))
                        {
                            List<OrderViewModel.Notes> notes = orderViewModel.GetNotes(order.MerchantNote);
                            string noteText = string.Empty;
                            foreach (var note in notes)
                            {
                                string value = string.IsNullOrEmpty(note.value) ? "" : note.value;
                                if (!string.IsNullOrEmpty(value))
                                {
                                    noteText = noteText + " " + value;
                                }
                            }
                            order.Note = AppResources.JobPickupPageNote + noteText;
                        }
                        order.PartnerIDLable = AppResources.JobPickupPageOrder + " #: " + order.PartnerOrderId;
                    }
                    customerIndex++;
                }
                // Plain text of the first order's note; OnAppearing replaces it with formatted
                // text when the current order has a merchant note.
                StoreNote.Text = orderlist[0].Note;
            }
        }

        /// <summary>
        /// A non-empty DriverReplaced string means the driver was replaced; that string is the JSON
        /// that ReplaceDriverAction parses.
        /// </summary>
        bool IsDriverReplaced(JobEventResponseViewModel item)
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "IsDriverReplaced", "JobEvent : " + JsonConvert.SerializeObject(item), "", false);
            return item != null && !string.IsNullOrEmpty(item.DriverReplaced);
        }

        /// <summary>
        /// True when JobStatus is exactly "cancelled" or equals "new" in any case. "NEW" gives
        /// true, while "Cancelled" gives false because that comparison is case-sensitive.
        /// </summary>
        bool IsDeliveryCancel(JobEventResponseViewModel item)
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "IsDeliveryCancel", "JobEvent : " + JsonConvert.SerializeObject(item), "", false);
            if (item != null && !string.IsNullOrEmpty(item.JobStatus))
            {
                if (item.JobStatus.Equals("cancelled") || item.JobStatus.ToLower().Equals("new"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True only for OrderStatus exactly "cancelled", case-sensitive.
        /// </summary>
        bool IsOrderCancel(JobEventResponseViewModel item)
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "IsOrderCancel", "JobEvent : " + JsonConvert.SerializeObject(item), "", false);
            return item != null && !string.IsNullOrEmpty(item.OrderStatus) && item.OrderStatus.Equals("cancelled");
        }

        /// <summary>
        /// Same test as the others but without logging.
        /// </summary>
        bool IsOutForDelivery(JobEventResponseViewModel item)
        {
            return item != null && !string.IsNullOrEmpty(item.JobStatus) && item.JobStatus.Equals("out_for_delivery");
        }

        /// <summary>
        /// True only when the server sends a non-empty count that differs from the local one: "3"
        /// against 2 gives true, and an empty count gives false.
        /// </summary>
        bool IsOrderCountChange(JobEventResponseViewModel item, int OrderCount)
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "IsOrderCountChange", "JobEvent : " + JsonConvert.SerializeObject(item) + "OrderCount:" + OrderCount.ToString(), "", false);
            return item != null && !string.IsNullOrEmpty(item.OrderCount) && Common.Instance.ConvertStringToInt(item.OrderCount) != OrderCount;
        }

        /// <summary>
        /// Fetches the order list for the new count through Common.IsNewOrderAvailable; a null
        /// result leaves the page unchanged. Otherwise both ListOfOrders and _order become the full
        /// new list, without the constructor's status filter, display strings are rebuilt and the
        /// card is redrawn with item rows. _currentOrder is not updated.
        /// </summary>
        async Task LoadUpdatedDeliveryInformation(int latestCount, int oldCount)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "LoadUpdatedDeliveryInformation", "LatestCount : " + latestCount.ToString() + "OldCount : " + oldCount.ToString(), "", false);
                if (latestCount != oldCount)
                {
                    List<Orders> updatedOrders = await Common.Instance.IsNewOrderAvailable(_jobViewModel, latestCount);
                    if (updatedOrders != null)
                    {
                        _jobViewModel.ListOfOrders = updatedOrders;
                        _order = new ObservableCollection<Orders>(updatedOrders);
                        // An empty new list keeps an empty collection and starts an alert without
                        // awaiting it.
                        if (_order == null || _order.Count < 1)
                        {
                            _order = new ObservableCollection<Orders>();
                            Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.JobPickUpPageOrderNotAvailable, AppResources.Ok).GetAwaiter();
                        }
                        UpdateOrderItem(_jobViewModel.ListOfOrders);
                        LoadOrderDetailView(_order, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// The label text picks the mode: exactly LabelArrivedAtStore means arrived, and any other
        /// text means not arrived. The text itself is not shown on any label. Arrived mode sets the
        /// cancel button text from EnablePickupNotReadyWorkflow, swaps the sliders, stores the flag
        /// through Common and redraws the card with item rows. Not-arrived mode only clears the
        /// flag and swaps the sliders back.
        /// </summary>
        void SetArrivedAtStoreView(string labeltext)
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "SetArrivedAtStoreView", "Store Label : " + labeltext, "", false);
            try
            {
                if (!string.IsNullOrEmpty(labeltext) && labeltext.Equals(AppResources.LabelArrivedAtStore))
                {
                    if (_jobViewModel.Settings.EnablePickupNotReadyWorkflow)
                    {
                        // btnPickupCancel_Clicked compares against this text to open the
                        // cancel-reason page instead of cancelling directly.
                        btnPickupCancel.Text = AppResources.ProblemWithThisOrder;
                    }
                    else
                    {
                        btnPickupCancel.Text = AppResources.JobPickUpPageCancelPickUp;
                    }
                    SlideAfterArrivalButton.IsVisible = false;
                    SlideButton.IsVisible = true;
                    _jobViewModel.IsArrivedAtStore = true;
                    Common.Instance.SetOngoingDeliveryDetails(_jobViewModel, "PickUpPackagePage", _jobViewModel.ListOfOrders);
                    LoadOrderDetailView(_order, true);
                }
                else
                {
                    _jobViewModel.IsArrivedAtStore = false;
                    SlideAfterArrivalButton.IsVisible = true;
                    SlideButton.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
  
        /// <summary>
        /// Draws every order into one shared card inside a one-row ListView. The card has customer
        /// name and order ID labels next to call and SMS icons, then one address label per order,
        /// then item checkbox rows when loadItemList is true. Row height is 120 plus 50 per item
        /// row, so orders with 2 and 3 items give 370. Exceptions are dropped silently.
        /// </summary>
        void LoadOrderDetailView(ObservableCollection<Orders> orderList, bool loadItemList = false)
        {
            try
            {
                int totalHeightOfAddress = 120;
                if (orderList?.Count > 0)
                {
                    if (loadItemList)
                    {
                        // Redraws (loadItemList true) remove children of stackOrderList before the
                        // new list is added; the constructor's first draw passes false and removes
                        // nothing.
                        if (stackOrderList.Children?.Count > 0)
                        {
                            var deletedList = stackOrderList.Children.ToList();
                            for (int i = 0; i < deletedList.Count; i++)
                            {
                                stackOrderList.Children.RemoveAt(i);
                            }
                        }
                    }
                    StackLayout stackViewCell = null;
                    ListView orderListView = null;
                    DataTemplate template = null;
                    orderListView = new ListView();
                    orderListView.ClassId = "orderListView";
                    orderListView.VerticalOptions = LayoutOptions.FillAndExpand;
                    orderListView.HorizontalOptions = LayoutOptions.FillAndExpand;
                    orderListView.HasUnevenRows = false;
                    orderListView.BackgroundColor = Color.Transparent;
                    orderListView.ItemTapped += ListViewOrders_ItemTapped;
                    stackViewCell = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Vertical };
                    StackLayout mainStack = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Horizontal };
                    StackLayout innerStack = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Vertical };
                    StackLayout callSmsStack = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand, Orientation = StackOrientation.Horizontal };
                    // The call and SMS icons act on _currentOrder, not on each order.
                    GetCallSmsButtonstack(callSmsStack);
                    mainStack.Children.Add(innerStack);
                    mainStack.Children.Add(callSmsStack);
                    stackViewCell.Children.Add(mainStack);
                    int count = 0;
                    foreach (var item in orderList)
                    {
                        Label innerLabel = new Label
                        {
                            ClassId = "CustomerName",
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Center,
                            Text = item.CustomerFirstNameWithTitle,
                            Style = (Style)Application.Current.Resources["SmallTextStyle"]
                        };
                        innerStack.Children.Add(innerLabel);
                        Label partnerID = new Label
                        {
                            ClassId = "OrderPartnerId",
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Center,
                            Text = item.PartnerIDLable,
                            Style = (Style)Application.Current.Resources["SmallTextStyle"]
                        };
                        innerStack.Children.Add(partnerID);

                        Label clipboardLabel = new Label
                        {
                            ClassId = "AddressId",
                            VerticalOptions = LayoutOptions.Center,
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            HorizontalTextAlignment = TextAlignment.Start,
                            VerticalTextAlignment = TextAlignment.Center,
                            Style = (Style)Application.Current.Resources["SmallTextStyle"]
                        };
                        TapGestureRecognizer clipboardGestureRecognizer = new TapGestureRecognizer();
                        clipboardGestureRecognizer.Tapped += ClipboardGestureRecognizer_Tapped;
                        clipboardLabel.GestureRecognizers.Add(clipboardGestureRecognizer);
                        clipboardLabel.FormattedText = GetAddressForDisplay(item, _jobViewModel.IsArrivedAtStore, clipboardLabel);
                        // Only the first order's address is wrapped with the navigation icon;
                        // later addresses are added as plain labels.
                        if (count == 0)
                        {
                            StackLayout mainStackView = GetNavigationButtonAndAddress(clipboardLabel, _jobViewModel.IsArrivedAtStore);
                            stackViewCell.Children.Add(mainStackView);
                        }
                        else
                        {
                            stackViewCell.Children.Add(clipboardLabel);
                        }
                        // The non-short-circuit & evaluates both sides, with the same result as
                        // &&; a null item list compares as false.
                        if (item.PickupItemsList?.Count > 0 & loadItemList)
                        {
                            foreach (var itemdata in item.PickupItemsList)
                            {
                                totalHeightOfAddress = totalHeightOfAddress + 50;
                                StackLayout itemstack = GetitemStack(itemdata);
                                stackViewCell.Children.Add(itemstack);
                            }

                        }
                        count++;
                    }
                    // One shared stackViewCell holds the views for every order. The template
                    // returns that same instance, so the list is given a single row that shows
                    // the whole card.
                    template = new DataTemplate(() => new ViewCell { View = stackViewCell });
                    orderListView.ItemTemplate = template;
                    // A one-element source makes the list render exactly one row, which shows the
                    // shared card.
                    orderListView.ItemsSource = orderList.Take(1).ToList();
                    // HasUnevenRows is false, so this fixed height is what sizes the single row.
                    orderListView.RowHeight = totalHeightOfAddress;
                    stackOrderList.Children.Add(orderListView);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Lays the address label and, before arrival only, a 45 by 45 navigation icon side by
        /// side; tapping the icon runs btnStartNavigation_Clicked. The stack is returned even if
        /// building it throws.
        /// </summary>
        StackLayout GetNavigationButtonAndAddress(Label llAddress, bool isArrivedAtStore)
        {
            StackLayout stack = new StackLayout();
            try
            {
                stack.VerticalOptions = LayoutOptions.FillAndExpand;
                stack.HorizontalOptions = LayoutOptions.StartAndExpand;
                stack.Orientation = StackOrientation.Horizontal;
                stack.Margin = 0;
                stack.Padding = 0;
                stack.Spacing =0;
                stack.Children.Add(llAddress);

                if (!isArrivedAtStore)
                {
                    Image ivNavigation = new Image
                    {
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        VerticalOptions = LayoutOptions.StartAndExpand,
                        Margin = new Thickness(2, 3, 0, 3),
                        WidthRequest = 45,
                        HeightRequest = 45,
                        Source = "icon_nav.png"
                    };

                    TapGestureRecognizer TapGesture = new TapGestureRecognizer();
                    TapGesture.Tapped += btnStartNavigation_Clicked;
                    ivNavigation.GestureRecognizers.Add(TapGesture);
                    stack.Children.Add(ivNavigation);
                }
            }
            catch (Exception)
            {
            }
            return stack;

        }
        /// <summary>
        /// Builds one item row: a checkbox bound to the PickupItem, a bold quantity such as "2 x "
        /// and the item name, in that order.
        /// </summary>
        StackLayout GetitemStack(PickupItem data)
        {
            StackLayout stack = new StackLayout();
            stack.VerticalOptions = LayoutOptions.FillAndExpand;
            stack.HorizontalOptions = LayoutOptions.StartAndExpand;
            stack.Orientation = StackOrientation.Horizontal;
            CheckBox itemCheckBox = new CheckBox
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(10, 0, 0, 0),
                Color = Color.FromHex("#1075BD"),
                IsChecked = data.IsChecked,
                BindingContext = data
            };
            // Attached after IsChecked is set in the initializer, so the starting value does not
            // raise the event; later ticks write back into the item.
            itemCheckBox.CheckedChanged += ItemCheckBox_CheckedChanged;
            Label itemName = new Label
            {
                ClassId = "llName",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = data.Name,
                Style = (Style)Application.Current.Resources["SmallTextStyle"],
                Margin = new Thickness(5, 0, 0, 0),
            };
            Label itemQu = new Label
            {
                ClassId = "llCount",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = Convert.ToString(data.ItemCount) + " x ",
                Style = (Style)Application.Current.Resources["SmallTextStyle"],
                Margin = new Thickness(5, 0, 0, 0),
                FontAttributes = FontAttributes.Bold
            };
            stack.Children.Add(itemCheckBox);
            stack.Children.Add(itemQu);
            stack.Children.Add(itemName);
            return stack;
        }

        /// <summary>
        /// Copies the checkbox state into its bound PickupItem, which is the value IsAllitemChecked
        /// reads.
        /// </summary>
        void ItemCheckBox_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            try
            {
                var checkBox = sender as CheckBox;
                if (checkBox == null)
                    return;
                var itemContext = checkBox.BindingContext as PickupItem;
                if (itemContext != null)
                {
                    itemContext.IsChecked = checkBox.IsChecked;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// True when there are no orders. Otherwise it is false if any order has an unticked item:
        /// orders with items [true, true] and [true, false] give false. Orders with no item list
        /// pass. An exception leaves the starting false.
        /// </summary>
        bool IsAllitemChecked()
        {
            var checkItem = false;
            try
            {
                if (_order?.Count > 0)
                {
                    checkItem = !_order.Any(o => o?.PickupItemsList?.Any(x => !x.IsChecked) == true);
                }
                else
                {
                    checkItem = true;
                }
            }
            catch (Exception)
            {
            }
            return checkItem;
        }
        /// <summary>
        /// When the job or order status is "cancelled", it sets the job to cancelled if the job
        /// status says so and marks the order with the matching OrderId cancelled. Both status
        /// strings are dereferenced, so a reply missing either one ends in the empty catch with no
        /// change.
        /// </summary>
        void UpdateOrderAndJobStatus(JobEventResponseViewModel data)
        {
            try
            {
                if (_jobViewModel == null || data == null)
                    return;
                if (data.JobStatus.Equals("cancelled") || data.OrderStatus.Equals("cancelled"))
                {
                    if (_jobViewModel.ListOfOrders != null && _jobViewModel.ListOfOrders.Count > 0)
                    {
                        if (data.JobStatus.Equals("cancelled"))
                        {
                            _jobViewModel.JobStatus = "cancelled";
                        }
                        foreach (var item in _jobViewModel.ListOfOrders)
                        {
                            if (data.OrderId == item.OrderID && data.OrderStatus.Equals("cancelled"))
                            {
                                item.Status = "cancelled";
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Returns a bold caption span plus an address span. After arrival it shows the customer's
        /// delivery address and sets ClassId to "dropoffaddress"; before arrival it shows the
        /// pickup address and sets "pickupaddress", which the clipboard tap handler reads. When the
        /// label has no positive font size, the spans get no explicit FontSize, so the default size
        /// applies.
        /// </summary>
        FormattedString GetAddressForDisplay(Orders item, bool isArrivedAtStore, Label lbl)
        {
            FormattedString fs = new FormattedString();
            var fontsize = lbl.FontSize;
            try
            {
                Color dodgrayColor = (Color)Application.Current.Resources["TextGrayColor"];
                
                if (isArrivedAtStore)
                {
                    lbl.ClassId = "dropoffaddress";
                    if (fontsize > 0)
                    {
                        fs.Spans.Add(new Span { Text = AppResources.DeliveryListCustomerAddress + ": ", ForegroundColor = dodgrayColor, FontAttributes = FontAttributes.Bold, FontSize = fontsize + 1 });
                        fs.Spans.Add(new Span { Text = item.DeliveryAddress, ForegroundColor = dodgrayColor, FontAttributes = FontAttributes.None, FontSize = fontsize });
                    }
                    else
                    {
                        fs.Spans.Add(new Span { Text = AppResources.DeliveryListCustomerAddress + ": ", ForegroundColor = dodgrayColor, FontAttributes = FontAttributes.Bold });
                        fs.Spans.Add(new Span { Text = item.DeliveryAddress, ForegroundColor = dodgrayColor, FontAttributes = FontAttributes.None });
                    }
                }
                else
                {
                    lbl.ClassId = "pickupaddress";
                    if (fontsize > 0)
                    {
                        fs.Spans.Add(new Span { Text = AppResources.JobListPickupAddress + ": ", ForegroundColor = dodgrayColor, FontAttributes = FontAttributes.Bold, FontSize = fontsize + 1 });
                        fs.Spans.Add(new Span { Text = item.PickupAddress, ForegroundColor = dodgrayColor, FontAttributes = FontAttributes.None, FontSize = fontsize });
                    }
                    else
                    {
                        fs.Spans.Add(new Span { Text = AppResources.JobListPickupAddress + ": ", ForegroundColor = dodgrayColor, FontAttributes = FontAttributes.Bold });
                        fs.Spans.Add(new Span { Text = item.PickupAddress, ForegroundColor = dodgrayColor, FontAttributes = FontAttributes.None });
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return fs;
        }

        /// <summary>
        /// Sends arrived_at_store. It runs only while the arrival slider label is empty or shows
        /// SlideAfterArrival, and needs network and a non-zero position. Success switches to the
        /// arrived view or handles a driver replacement. On a failure that has a message and no
        /// eventnotcreated code, it asks the driver to confirm they are at the store, then sends
        /// again with exceptional event arrived_at_store.
        /// </summary>
        async Task ActionArrivedAtStore()
        {
            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                // Refreshes the pickup-time message, which may have expired since the page was
                // built.
                SetPickupEnableView();
                if (string.IsNullOrEmpty(SlideAfterArrivalLable.Text) || SlideAfterArrivalLable.Text.Equals(AppResources.SlideAfterArrival))
                {
                    if (EssentialHelper.Instance.IsNetworkAvailable())
                    {
                        // Requests a fresh location with argument false; the stored
                        // App.UserCurrentLocation is not used as a fallback here.
                        var driverCurrentLocation = await GeoEssentials.Instance.GetDriverCurrentLocation(false);
                        string lat = driverCurrentLocation == null ? "0" : driverCurrentLocation.Latitude.ToString();
                        string lon = driverCurrentLocation == null ? "0" : driverCurrentLocation.Longitude.ToString();
                        // The test compares strings with "0", so a missing location, and also a
                        // coordinate exactly at zero, leads to the GPS alert.
                        if (!lat.Equals("0") && !lon.Equals("0"))
                        {
                            var currentTime = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);
                            // Uses the first order of the full ListOfOrders, or 0 when there is
                            // none.
                            int orderId = 0;
                            if (_jobViewModel.ListOfOrders != null && _jobViewModel.ListOfOrders.Count > 0)
                            {
                                orderId = _jobViewModel.ListOfOrders[0].OrderID;
                            }
                            string strExceptionalEvent = string.Empty;

                            Common.Instance.WriteDriverActionLog(_strModuleName, "BtnAtStore_Clicked", "baseUrl/Event",
                                                                 "Parameters as Arrived at Store : arrived_at_store" +
                                                                 "JobID : " + _jobViewModel.JobIdInt +
                                                                 "DriverID : " + App.CurrentDriver.Driverid +
                                                                 "OrderId : " + orderId.ToString() +
                                                                 "ExceptionalEvent : " + strExceptionalEvent +
                                                                 "DateTime : " + currentTime +
                                                                 "Lattitude : " + lat +
                                                                 "Longitude : " + lon + "Parking_Slot", false);


                            // The first attempt sends an empty exceptional event, and parkingslot
                            // is empty unless the popup supplied a slot.
                            var apiResponse = await RestService.Instance.JobEvents_ResponseAsync("arrived_at_store", _jobViewModel.JobIdInt,
                                                                                                                             App.CurrentDriver.Driverid, orderId,
                                                                                                                             strExceptionalEvent,
                                                                                                                             currentTime, App.CurrentDriver.DriverToken,
                                                                                                                             lat, lon, "", "", parkingslot, _currentOrder, _jobViewModel);
                            if (apiResponse != null)
                            {
                                // Any reply with a result is checked for cancellation before
                                // Status is examined. The flag keeps pushed cancel messages from
                                // starting a second cancellation while CancelDeliveryByStore runs.
                                if (apiResponse.Result != null)
                                {
                                    _isArrivedAtPopupActive = true;
                                    bool isDeliveryCancel = IsDeliveryCancel(apiResponse.Result);
                                    var isOrderCancel = IsOrderCancel(apiResponse.Result);
                                    if (isDeliveryCancel || isOrderCancel)
                                    {
                                        await _jobViewModel.CancelDeliveryByStore(apiResponse.Result, _jobViewModel, true);
                                        UserDialogs.Instance.HideLoading();
                                        _isArrivedAtPopupActive = false;
                                        return;
                                    }
                                    _isArrivedAtPopupActive = false;
                                }

                                Common.Instance.WriteDriverActionLog(_strModuleName, "BtnAtStore_Clicked", "baseUrl/Event", "EventResponse: " + JsonConvert.SerializeObject(apiResponse), false);
                                bool isDataSuccess = false;
                                if (apiResponse.Status)
                                {
                                    var response = apiResponse.Result;
                                    if (response != null && !string.IsNullOrEmpty(response.DriverReplaced))
                                    {
                                        await ReplaceDriverAction(response.DriverReplaced, true);
                                    }
                                    else
                                    {
                                        // Normal success: arrived mode, with sliders swapped and
                                        // the card redrawn with item rows.
                                        SetArrivedAtStoreView(AppResources.LabelArrivedAtStore);
                                    }
                                    UserDialogs.Instance.HideLoading();
                                }
                                else if (apiResponse.StatusCode == AppConfig.Statuscode_UnauthorizedUser)
                                {
                                    UserDialogs.Instance.HideLoading();
                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.TokenExpiredMessage, AppResources.Ok);
                                    await Common.Instance.LogOutUserAfterTokenChanged();
                                }
                                else
                                {
                                    bool isOrderCancel = false;
                                    if (apiResponse?.Result != null)
                                    {
                                        bool isDeliveryCancel = IsDeliveryCancel(apiResponse.Result);
                                        isOrderCancel = IsOrderCancel(apiResponse.Result);
                                        if (isDeliveryCancel || isOrderCancel)
                                        {
                                            UserDialogs.Instance.HideLoading();
                                            string strMessage = string.Empty;
                                            if (!string.IsNullOrEmpty(apiResponse.Result.CancelledBy))
                                            {
                                                if (apiResponse.Result.CancelledBy.Equals("partner_cancelled"))
                                                {
                                                    strMessage = AppResources.DeliveryCancelByPartnerMessage;
                                                }
                                                else if (apiResponse.Result.CancelledBy.Equals("dranozo_cancelled"))
                                                {
                                                    strMessage = AppResources.DeliveryCancelBeforePickupMessage;
                                                }
                                            }
                                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, strMessage, AppResources.Ok);
                                            return;
                                        }
                                    }
                                    // False when any key message code equals "eventnotcreated" in
                                    // any case; the driver then gets no prompt and the method
                                    // returns.
                                    isDataSuccess = IsDisplayAlert(apiResponse.KeyMessage);

                                    if (!string.IsNullOrEmpty(apiResponse.Message) && isDataSuccess)
                                    {
                                        string strMessage = Common.Instance.GetValueFromKeyMessage(apiResponse.KeyMessage);
                                        bool allowProceed = false;
                                        // Waits half a second before hiding the loader and showing
                                        // the confirmation.
                                        await Task.Delay(500);
                                        UserDialogs.Instance.HideLoading();
                                        if (!string.IsNullOrEmpty(strMessage))
                                        {
                                            _isArrivedAtPopupActive = true;
                                            // Yes confirms being at the store and leads to the
                                            // second call; No ends without change. The flag is
                                            // held while the dialog is open.
                                            allowProceed = await UserDialogs.Instance.ConfirmAsync(strMessage, AppResources.TitleAlert, AppResources.JobPickUpJourneyDetailsYesIAmAtStore, AppResources.JobPickUpJourneyDetailsNoItWasMistake);
                                            _isArrivedAtPopupActive = false;
                                        }
                                        else
                                        {
                                            // No text for the key message leads to the
                                            // cannot-connect alert and no retry.
                                            allowProceed = false;
                                            _isArrivedAtPopupActive = true;
                                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.cannotConnectToServer, AppResources.Ok);
                                            _isArrivedAtPopupActive = false;
                                        }
                                        if (allowProceed)
                                        {
                                            UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                                            currentTime = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);
                                            // The second call differs from the first only by the
                                            // exceptional event "arrived_at_store" and a fresh
                                            // timestamp; it reuses the same position, order and
                                            // slot.
                                            var response1 = await RestService.Instance.JobEvents_ResponseAsync("arrived_at_store", _jobViewModel.JobIdInt,
                                                                                                                             App.CurrentDriver.Driverid, orderId,
                                                                                                                             "arrived_at_store",
                                                                                                                             currentTime, App.CurrentDriver.DriverToken,
                                                                                                                             lat, lon, "", "", parkingslot, _currentOrder, _jobViewModel);
                                            Common.Instance.WriteDriverActionLog(_strModuleName, "BtnAtStore_Clicked", "baseUrl/Event", "AllowProceedEeventResponse: " + JsonConvert.SerializeObject(response1), false);
                                            if (response1 != null)
                                            {
                                                // On success the arrived view is set; DriverReplaced
                                                // is not checked on this reply.
                                                if (response1.Status)
                                                {
                                                    UserDialogs.Instance.HideLoading();
                                                    SetArrivedAtStoreView(AppResources.LabelArrivedAtStore);
                                                }
                                                else
                                                {
                                                    // On failure a cancellation in the reply is handed
                                                    // to CancelDeliveryByStore; otherwise the error text
                                                    // comes from Errors or KeyMessage and is shown when
                                                    // non-empty.
                                                    isOrderCancel = false;
                                                    if (response1.Result != null)
                                                    {
                                                        bool isDeliveryCancel = IsDeliveryCancel(response1.Result);
                                                        isOrderCancel = IsOrderCancel(response1.Result);
                                                        if (isDeliveryCancel || isOrderCancel)
                                                        {
                                                            UserDialogs.Instance.HideLoading();
                                                            _isArrivedAtPopupActive = true;
                                                            await _jobViewModel.CancelDeliveryByStore(response1.Result, _jobViewModel, true);
                                                            _isArrivedAtPopupActive = false;
                                                            return;
                                                        }
                                                    }
                                                    UserDialogs.Instance.HideLoading();
                                                    string strLoopMessage = string.Empty;

                                                    if (response1.Errors != null && response1.Errors.Count > 0)
                                                    {
                                                        strLoopMessage = Common.Instance.GetValueFromKeyError(response1.Errors);
                                                    }
                                                    else
                                                    {
                                                        strLoopMessage = Common.Instance.GetValueFromKeyMessage(response1.KeyMessage);
                                                    }
                                                    if (!string.IsNullOrEmpty(strLoopMessage))
                                                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleError, strLoopMessage, AppResources.Ok);
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        UserDialogs.Instance.HideLoading();
                                        return;
                                    }
                                }
                            }
                            else
                            {
                                // A null reply ends silently with the loader hidden.
                                UserDialogs.Instance.HideLoading();
                                return;
                            }

                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.GpsNotDetectMessage, AppResources.Ok);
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
                    // With any other slider label text nothing is sent.
                    UserDialogs.Instance.HideLoading();
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            finally
            {
                // Runs on every exit, including the early returns, so cancel messages are handled
                // again afterwards.
                _isArrivedAtPopupActive = false;
            }
        }
        /// <summary>
        /// True unless a message code equals "eventnotcreated" in any case; a null or empty list
        /// gives true, and ["EventNotCreated"] gives false. Exceptions leave true.
        /// </summary>
        bool IsDisplayAlert(List<ResponseMessage> resMessage)
        {
            var IsDisplayAlert = true;
            try
            {
                if (resMessage?.Count > 0)
                {
                    foreach (var item in resMessage)
                    {
                        if (!string.IsNullOrEmpty(item.Code) && item.Code.ToLower().Equals("eventnotcreated"))
                        {
                            return false;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return IsDisplayAlert;
        }
        /// <summary>
        /// Pops the top popup, animated, when the popup stack has any page; exceptions are dropped
        /// silently.
        /// </summary>
        async Task RemoveParkingPopupIfAvailable()
        {
            try
            {
                if (PopupNavigation.Instance.PopupStack?.Count > 0)
                {
                    await PopupNavigation.Instance.PopAsync(true);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Adds the phone and SMS icons, 45 by 45 each, to the given stack. Each gets its own
        /// TapGestureRecognizer; the variable is reassigned to a new instance, so the call and SMS
        /// handlers never share one. Both handlers act on _currentOrder.
        /// </summary>
        void GetCallSmsButtonstack(StackLayout stack)
        {
            try
            {
                TapGestureRecognizer callTapGesture = new TapGestureRecognizer();
                Image ivCall = new Image
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Margin = new Thickness(2, 3, 0, 3),
                    WidthRequest = 45,
                    HeightRequest = 45,
                    Source = "icon_phone.png"
                };

                callTapGesture.Tapped += btnCallCustomer_Clicked;
                ivCall.GestureRecognizers.Add(callTapGesture);
                stack.Children.Add(ivCall);

                Image ivMessage = new Image
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Margin = new Thickness(2, 3, 0, 3),
                    WidthRequest = 45,
                    HeightRequest = 45,
                    Source = "icon_SMS.png"
                };

                callTapGesture = new TapGestureRecognizer();
                callTapGesture.Tapped += btnSmsCustomer_Clicked;
                ivMessage.GestureRecognizers.Add(callTapGesture);
                stack.Children.Add(ivMessage);
            }
            catch (Exception)
            {
            }

        }
    }
}
