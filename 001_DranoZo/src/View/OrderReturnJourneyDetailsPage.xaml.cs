/*
 * Shows the return-journey screen for a job's returned orders and reports the driver's arrival
 * back at the store. The constructor runs InIt, which picks the current return order and fills in
 * the store address and the partner order ids. OnAppearing renders the current order's return
 * notes and subscribes to two MessagingCenter keys, and OnDisappearing unsubscribes them. The
 * at-store button either opens a parking slot popup or calls ActionReturnAtStore straight away. A
 * "GetParkingSlotInfo" message also runs ActionReturnAtStore, which posts a "return_at_store"
 * event and then pushes OrderReturnToStorePage. A "StartCountDown" message moves the driver on to
 * the return reason page.
 */
using DranoZo.Models;
using DranoZo.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using DranoZo.Helper;
using DranoZo.Helper.Geolocalisation;
using DranoZo.Resx;
using DranoZo.ServiceMessages;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using DranoZo.Services;
using Newtonsoft.Json;

namespace DranoZo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderReturnJourneyDetailsPage : ContentPage
    {
        /// <summary>
        /// Job passed to the constructor and the source of orders, settings and return reason for
        /// every handler; when it is null, InIt never runs and _orderList and _currentOrder stay
        /// null.
        /// </summary>
        JobViewModel _jobViewModel;        
        /// <summary>
        /// Orders from the job whose Status is exactly "ReturnOrder", built in InIt.
        /// </summary>
        List<Orders> _orderList = null;        
        /// <summary>
        /// Main page width, read only while the stored value is still below 1, so the first
        /// non-zero width is kept.
        /// </summary>
        private double _width;        
        /// <summary>
        /// Bound view model; InIt sets its CurrentOrder, and the countdown handler writes
        /// CountDownTimeValue to it.
        /// </summary>
        OrderReturnJourneyDetailsPageViewModel _viewModel;
        /// <summary>
        /// Return order matched to the requested id, or the first return order when none matches;
        /// the notes in OnAppearing and the fallback navigation address come from it.
        /// </summary>
        Orders _currentOrder;        
        /// <summary>
        /// Module tag passed to every driver action log and exception mail from this page.
        /// </summary>
        readonly String _strModuleName = "OrderReturnJourneyDetailsPage";
        public OrderReturnJourneyDetailsPage(JobViewModel jobViewModel, int currentOrderId)
        {
            // Logs the whole job as JSON together with the requested order id before any UI
            // exists.
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "OrderReturnJourneyDetailsPage", "OrderReturnJourneyDetails Page loading " +
                "JobViewModel" + JsonConvert.SerializeObject(jobViewModel) +
                "CurrentOrderId : " + currentOrderId, "", false);
            InitializeComponent();
            Title = AppResources.ReturnJourneyTitle;
            lblDistance.Text = AppResources.JobPickUpPageDistance;
            lblEta.Text = AppResources.JobPickUpPageEST;
            // The navigation bar back button is hidden, and the hardware back button is
            // intercepted in OnBackButtonPressed.
            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetBackButtonTitle(this, String.Empty);
            _viewModel = new OrderReturnJourneyDetailsPageViewModel();
            _viewModel.FeachingDistanceLabel = AppResources.LabelFetchingDistance;
            // The binding context is set before InIt, so InIt writes CurrentOrder onto this same
            // bound instance.
            BindingContext = _viewModel;
            if (_width < 1)
            {
                _width = Application.Current.MainPage.Width;
            }
            _jobViewModel = jobViewModel;
            _jobViewModel = jobViewModel;
            // Without a job none of the labels, buttons or order selection are set up.
            if (_jobViewModel != null)
            {
                InIt(currentOrderId);                
            }
            App.EventTrackereventTracker.SendScreenName(Title, _strModuleName); //Mobile Analytics
        }

        protected override void OnAppearing()
        {
            try
            {
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "OnAppearing", "OnAppearing event called", "", false);
                 // The loading overlay covers the note rendering and is hidden at the end of the
                 // try block.
                 UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                 
                base.OnAppearing();
                // SubscribeMessage unsubscribes first, so appearing several times does not
                // register duplicate handlers.
                SubscribeMessage();
                if (_width < 1)
                {
                    _width = Application.Current.MainPage.Width;
                }
                
                if (_currentOrder != null)
                {
                    if (!string.IsNullOrEmpty(_currentOrder.ReturnNotes))
                    {
                        // GetNotes splits the raw ReturnNotes text into key/value pairs.
                        List<OrderViewModel.Notes> notesList = new OrderViewModel().GetNotes(_currentOrder.ReturnNotes);
                        var fs = new FormattedString();
                        // The counter goes up for every note, including skipped ones, so a line
                        // break goes before any keyed note that has an earlier note of any kind;
                        // for notes ("", "x") then ("Gate", "3"), the text begins with a newline
                        // and then "Gate: 3".
                        Int32 count = 0;
                        Color defaultColor = (Color)Application.Current.Resources["TextGrayColor"];
                        foreach (OrderViewModel.Notes notes in notesList)
                        {
                            String key = string.IsNullOrEmpty(notes.key) ? "" : notes.key; // could be empty
                            // A note with an empty key is dropped whole, value included.
                            if (!string.IsNullOrEmpty(key))
                            {
                                if (count > 0)
                                {
                                    fs.Spans.Add(new Span { Text = Environment.NewLine, ForegroundColor = defaultColor, FontAttributes = FontAttributes.None });
                                }
                                // The key is shown in bold followed by ": ", and the value follows
                                // in normal weight.
                                fs.Spans.Add(new Span { Text = key + ": ", ForegroundColor = defaultColor, FontAttributes = FontAttributes.Bold });

                                String value = string.IsNullOrEmpty(notes.value) ? "" : notes.value; // could be empty
                                // When the value is empty the line ends at the bold "Key: "
                                // prefix.
                                if (!string.IsNullOrEmpty(value))
                                {
                                    fs.Spans.Add(new Span { Text = value, ForegroundColor = defaultColor, FontAttributes = FontAttributes.None });
                                }
                            }
                            count++;
                        }
                        ReturnInstruction.FormattedText = fs;
                    }
                }
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Returning true cancels the back navigation every time; the driver sees an alert on the
        /// main thread instead.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {                
                await DisplayAlert(AppResources.TitleAlert, AppResources.CompleteDeliveryMessage, AppResources.Ok);
            });
            return true;
        }

        protected override void OnDisappearing()
        {
             UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
            base.OnDisappearing();
            // Removes the MessagingCenter handlers so a hidden page stops reacting to countdown
            // and parking messages, and the view model's own service message wiring is removed
            // next.
            UnsubscribeMessage();
            if (_viewModel != null)
            {
                _viewModel.UnWiredUpServiceMessage();
            }
            UserDialogs.Instance.HideLoading();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }      

        /// <summary>
        /// Handles the driver reporting arrival at the store; without a network connection only an
        /// alert is shown.
        /// </summary>
        async void AtStoreButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "AtStoreButton_Clicked", "At store button clicked", "", false);
                if (EssentialHelper.Instance.IsNetworkAvailable())
                {                   
                    // When the settings require a parking slot, the popup is pushed sized to the
                    // main page, and no event is posted here.
                    if (_jobViewModel.Settings.ParkingSlotRequired)
                    {
                        // This case we call parking popup
                        int height = (int)Application.Current.MainPage.Height;
                        int width = (int)Application.Current.MainPage.Width;
                        ParkingSlotPopupPage newPage = new ParkingSlotPopupPage(height,width);
                        await PopupNavigation.Instance.PushAsync(newPage, false);
                    }
                    else
                    {
                        UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);

                        // Without a parking slot step, the event is posted with an empty parking
                        // slot text.
                        await ActionReturnAtStore("");
                        UserDialogs.Instance.HideLoading();
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }            
            finally
            {
                // The finally block hides the overlay on every path, including the popup and the
                // failure paths.
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Opens turn-by-turn navigation to the store once location permission is granted;
        /// otherwise it shows the permission message.
        /// </summary>
        async void StartNavigationButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The permission result is also stored on App for use elsewhere.
                App.IslocationPermissionAllow = await GeoEssentials.Instance.GetLocationWhileUsingAppPermissionStatus();
                if (App.IslocationPermissionAllow)
                {
                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);

                    string destinationAddress = "";
                    // The pick point is chosen when its pickupAddress is non-empty, but its
                    // pickupAddressNavigation is the value used as the destination.
                    if (_jobViewModel.DeliveryPickPoint != null && !string.IsNullOrEmpty(_jobViewModel.DeliveryPickPoint.pickupAddress))
                    {
                        destinationAddress = _jobViewModel.DeliveryPickPoint.pickupAddressNavigation;
                    }
                    else
                    {
                        // Falls back to the current return order's navigation address, or an empty
                        // string when there is no current order.
                        destinationAddress = _currentOrder == null ? "" : _currentOrder.PickupAddressNavigation;
                    }
                    // With an empty destination nothing is launched, and the finally block only
                    // hides the overlay.
                    if (!string.IsNullOrEmpty(destinationAddress))
                    {
                        Common.Instance.StartNavigationCurrentToDestination(destinationAddress);
                    }
                }
                else
                {
                    String msg = Common.Instance.GetLocationPermissionMessage();
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, msg,
                            AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }            
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }
        
        void ChatIcon_Clicked(object sender, EventArgs e)
        {
            try
            {
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "ChatIcon_Clicked", "Chat Icon Clicked", "", false);
                // Chat opens only when the sender is an Image.
                Image imageButton = sender as Image;
                if (imageButton != null)
                {
                    Common.Instance.OpenChat(null);
                }
            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }  

        void SupportIcon_Clicked(object sender, EventArgs e)
        {
            try
            {
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "SupportIcon_Clicked", "Support Icon Clicked", "", false);
                Helper.Common.Instance.SendEventToFirebase("support_clicked", "support_screen: " + Title);               
                string supportUrl = Common.Instance.GetSupportUrl();
                Uri uriResult;
                // Only an absolute http or https URL is accepted; any other support URL is ignored
                // without a message.
                bool result = Uri.TryCreate(supportUrl, UriKind.Absolute, out uriResult)
                    && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
                if (result)
                {
                    Launcher.OpenAsync(new Uri(supportUrl));
                }
            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Sets the captions and colours, selects the current return order, fills the detail labels
        /// and pushes the ongoing delivery state to the shared helpers.
        /// </summary>
        void InIt(int currentOrderId)
        {
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "InIt", "currentOrderId : " + currentOrderId, "", false);
            LabelDeliveryInfo.Text = AppResources.OrderReturnJourneyDetailsPageDeliveryId;
            LabelOrderInfo.Text = AppResources.OrderReturnJourneyDetailsPageOrderDetails;
            LabelStoreAddress.TextColor = (Color)Application.Current.Resources["BlueColor"];
            LabelDeliveryInfo.TextColor = (Color)Application.Current.Resources["BlueColor"];
            LabelOrderInfo.TextColor = (Color)Application.Current.Resources["BlueColor"];

            btnAtStore.Text = AppResources.LabelAtStore;
            btnStartNavigation.Text = AppResources.LabelNavigationHelp;

            if (_jobViewModel.ListOfOrders != null && _jobViewModel.ListOfOrders.Count > 0)
            {
                // Return order list                                        
                _orderList = _jobViewModel.ListOfOrders.Where(x => x.Status == "ReturnOrder").ToList();

                if (_orderList != null && _orderList.Count > 0)
                {
                    bool found = false;
                    // Every match is assigned in turn, so if several orders share the id, the last
                    // one becomes _currentOrder.
                    foreach (var item in _orderList.Where(x => x.OrderID == currentOrderId))
                    {
                        found = true;
                        _currentOrder = item;
                    }

                    // When the id is not found, the id is rewritten as well so the view model
                    // lookup below picks the same order; for id 42 with return orders 7 and 9,
                    // both end up on order 7.
                    if (!found)
                    {
                        _currentOrder = _orderList[0];
                        currentOrderId = _orderList[0].OrderID;
                    }

                    // This code is for get which order is current order
                    LoadDeliveryAndOrderDetails(_orderList);
                    // FirstOrDefault takes the first match, while the loop above kept the last
                    // one; they agree whenever order ids are unique.
                    _viewModel.CurrentOrder = _orderList.Where(x => x.OrderID == currentOrderId).FirstOrDefault();
                }
                // These updates run whenever the job has any orders, even when none of them is a
                // return order.
                Common.Instance.SetOngoingDeliveryDetails(_jobViewModel, "OrderReturnJourneyDetailsPage", _jobViewModel.ListOfOrders);
                UpdateDriverLocationBeconTimer.Instance.UpdatedOrderEventStatusData(_jobViewModel);
            }
        }

        /// <summary>
        /// Fills the store and order labels from the return orders; nothing is changed when the
        /// list is null or empty.
        /// </summary>
        void LoadDeliveryAndOrderDetails(List<Orders> returnOrders)
        {
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "LoadDeliveryAndOrderDetails", 
                "ReturnOrders : " + JsonConvert.SerializeObject(returnOrders) , "", false);
            // To display Order info
            String orderString = "";

            if (returnOrders != null && returnOrders.Count>0)
            {
                // Add store address
                LabelStoreAddress.Text = AppResources.OrderReturnJourneyDetailsPageStore + returnOrders[0].PickupName;
                StoreAddressValue.Text = returnOrders[0].PickupAddress;
                // Order Info
                DeliveryInfoValue.Text = "# " + _jobViewModel.JobId;               

                for (var orderIndex = 0; orderIndex < returnOrders.Count; orderIndex++)
                {
                    // Each return order is paired with the job's OrderViewModel at the same index
                    // to strip the partner order id suffix.
                    OrderViewModel order = _jobViewModel.Orders[orderIndex];
                    string partner_order_id = order.RemovePartnerOrderIdSuffix(returnOrders[orderIndex].PartnerOrderId, returnOrders[orderIndex].ParentPartnerOrderId);
                    // Each return order adds one line; two return orders produce two "#Partner
                    // Order id : ..." lines.
                    orderString += "#Partner Order id : " + partner_order_id + " \n";
                }
                OrderInfoValue.Text = orderString;
            }
        }

        /// <summary>
        /// Builds a vertical block of a caption, an id and a one-unit grey rule, or returns null
        /// when no order is given; a non-empty jobId gives the delivery caption and "#jobId",
        /// otherwise the partner order caption with i and "#OrderID".
        /// </summary>
        private StackLayout GetLabelLayout(int i, Orders orderVm = null, String jobId ="")
        {
            StackLayout stackLayout = null; ;

            if (orderVm != null)
            {
                stackLayout = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Orientation = StackOrientation.Vertical,
                    Margin = new Thickness(10, 2, 10, 0)

                };
                Label label = new Label()
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Style = (Style)Application.Current.Resources["MediumTextStyle"]
                };
                if (!string.IsNullOrEmpty(jobId))
                {
                    label.Text = AppResources.OrderReturnJourneyDetailsPageDeliveryIdSmall;
                }
                else
                {
                    label.Text = AppResources.OrderReturnJourneyDetailsPagePartnerOrder + i;
                }

                Label labelOrderId = new Label()
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Style = (Style)Application.Current.Resources["MediumTextStyle"]
                };
                if (!string.IsNullOrEmpty(jobId))
                {
                    labelOrderId.Text = "#" + jobId;
                }
                else
                {
                    labelOrderId.Text = "#" + orderVm.OrderID;
                }
                StackLayout stackLine = new StackLayout()
                {
                    HeightRequest = 1,
                    BackgroundColor =Color.FromHex("#8f8f8f")
                };
                stackLayout.Children.Add(label);
                stackLayout.Children.Add(labelOrderId);
                stackLayout.Children.Add(stackLine);
            }

            return stackLayout;
        }

        /// <summary>
        /// Builds one centred label "i. " plus the caption plus the order's PartnerOrderId, or
        /// returns null when no order is given.
        /// </summary>
        private Label GetLabelLayout1(int i, Orders orderVm = null)
        {
            Label label = null; ;

            if (orderVm != null)
            {
                label = new Label()
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Style = (Style)Application.Current.Resources["MediumTextStyle"],
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                };

                if (orderVm != null)
                {
                    label.Text = i + ". " + AppResources.OrderReturnJourneyDetailsPageOrderPartnerId + orderVm.PartnerOrderId;
                }
            }
            return label;
        }

        void SubscribeMessage()
        {
            try
            {
                // Clearing both keys first keeps exactly one handler per key on this page.
                UnsubscribeMessage();

                MessagingCenter.Subscribe<IntentMessage>(this, "StartCountDown", (message) =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        // Result must be a TimeSpan or the cast throws; the text uses only the
                        // Minutes and Seconds parts, so 1 h 2 min 5 s becomes "02:05".
                        TimeSpan time = (TimeSpan)message.Result;
                        String countDownTimeValue = time.Minutes.ToString("D2") + ":" + time.Seconds.ToString("D2");

                        _viewModel.CountDownTimeValue = countDownTimeValue;
                        // Moves to the return reason page with the formatted countdown and the
                        // bound current order; the final true is passed unchanged.
                        await _jobViewModel.MoveToReturnReasonPage(countDownTimeValue , _jobViewModel, _viewModel.CurrentOrder, true);
                    });
                });

                MessagingCenter.Subscribe<IntentMessage>(this, "GetParkingSlotInfo", async (message) =>
                {
                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);

                    // A missing or non-string Result is sent as an empty parking slot text.
                    String comments = message.Result as String;
                    if (comments == null)
                    {
                        comments = String.Empty;
                    }
                    await ActionReturnAtStore(comments);
                    UserDialogs.Instance.HideLoading();
                });               
              
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        void UnsubscribeMessage()
        {
            // Called both before subscribing and when the page disappears, so both keys are always
            // released together.
            MessagingCenter.Unsubscribe<IntentMessage>(this, "StartCountDown");
            MessagingCenter.Unsubscribe<IntentMessage>(this, "GetParkingSlotInfo");
        }

        /// <summary>
        /// Posts a "return_started" job event for the given job and order, with the return reason,
        /// the current UTC time and the driver's position.
        /// </summary>
        async Task ReturnStartedEventFired(int jobId, int orderId)
        {
            String returnReason = "Return reason: " + _jobViewModel.ReturnReason;
            String strDateTimeNow = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);
            // Without a known location, "0" is sent for both latitude and longitude.
            string latitude = App.UserCurrentLocation == null ? "0" : Convert.ToString(App.UserCurrentLocation.Latitude);
            string longitude = App.UserCurrentLocation == null ? "0" : Convert.ToString(App.UserCurrentLocation.Longitude);

            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "ReturnStartedEventFired", "baseUrl/Event",
               "DateTime :" + Convert.ToString(strDateTimeNow), false);
            ResponseViewModel<JobEventResponseViewModel> responseViewModel = await RestService.Instance.JobEvents_ResponseAsync("return_started", jobId, App.CurrentDriver.Driverid, orderId, returnReason, strDateTimeNow,
                                                                    App.CurrentDriver.DriverToken, latitude, longitude, "", "", "", _currentOrder, _jobViewModel, false);
            if (responseViewModel != null)
            {
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "ReturnStartedEventFired", "baseUrl/Event",
                "eventResponse :" + JsonConvert.SerializeObject(responseViewModel), false);
                if (responseViewModel.Status)
                {
                    JobEventResponseViewModel jobEventResponseViewModel = responseViewModel.Result;
                }
            }
        }

        /// <summary>
        /// Posts the "return_at_store" event with the parking slot text, then opens the
        /// return-to-store page.
        /// </summary>
        async Task ActionReturnAtStore(String parkingSlot)
        {
            try
            {
                // calling service and navigating to delivery status page
                int orderId = -1;
                if (_viewModel.CurrentOrder != null)
                {
                    orderId = _viewModel.CurrentOrder.OrderID;
                }
                // The reason text is a localised prefix followed by the job's ReturnReason.
                String returnReason = AppResources.OrderReturnJourneyDetailsPageReturnReason + _jobViewModel.ReturnReason;

                string latitude = App.UserCurrentLocation == null ? "0" : Convert.ToString(App.UserCurrentLocation.Latitude);
                string longitude = App.UserCurrentLocation == null ? "0" : Convert.ToString(App.UserCurrentLocation.Longitude);
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "AtStoreButton_Clicked", "baseUrl/Event",
                       "Parameters as Arrived at Store : arrived_at_store" +
                       "JobID : " + _jobViewModel.JobIdInt +
                       "DriverID : " + App.CurrentDriver.Driverid +
                       "OrderId : " + orderId +
                       "DateTime : " + DateTime.UtcNow, false);
                String strDateTimeNow = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);

                ResponseViewModel<JobEventResponseViewModel> responseViewModel = await RestService.Instance.JobEvents_ResponseAsync("return_at_store", _jobViewModel.JobIdInt, App.CurrentDriver.Driverid, orderId, returnReason, strDateTimeNow,
                                                                        App.CurrentDriver.DriverToken, latitude, longitude, "", "", parkingSlot, _viewModel.CurrentOrder, _jobViewModel, false);
                if (responseViewModel != null)
                {
                    Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "AtStoreButton_Clicked", "baseUrl/Event",
                "eventResponse :" + JsonConvert.SerializeObject(responseViewModel), false);
                    if (responseViewModel.Status)
                    {
                        // Only a successful response updates the location beacon timer with the
                        // at-store state.
                        UpdateDriverLocationBeconTimer.Instance.UpdateOrderEventAfterReturnAtStore(_jobViewModel, true);                       
                    }
                    UserDialogs.Instance.HideLoading();
                }

                // Navigation happens whether the response was null, unsuccessful or successful.
                await Application.Current.MainPage.Navigation.PushAsync(new OrderReturnToStorePage(_jobViewModel, false));
                UserDialogs.Instance.HideLoading();

            }
            catch (Exception)
            {
            }
        }
    }
}
