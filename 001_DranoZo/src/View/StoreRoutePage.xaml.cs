/*
 * Drives the store-pickup screen of an accepted job. The page gets the job either from the
 * constructor or, when only an accepted-delivery id is given, by fetching it on first appearance.
 * On that fetch it reformats times, writes orders and the accepted job to the local database,
 * labels each order for display and starts the location beacon timer. The first OnAppearing clears
 * stored accepted deliveries, then loads the job and draws a route map from the current location
 * to the store address. While the page is visible it listens for "JobCancelOrUpdate" messages.
 * Sliding pushes JobPickUpPage, and cancel, chat and support buttons call shared helpers.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using CarouselView.FormsPlugin.Abstractions;
using Rg.Plugins.Popup.Services;
using DranoZo.Controls;
using DranoZo.Helper;
using DranoZo.Helper.Geolocalisation;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.ServiceMessages;
using DranoZo.Services;
using DranoZo.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using MapType = Xamarin.Forms.Maps.MapType;

namespace DranoZo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StoreRoutePage : ContentPage
    {
        /// <summary>
        /// Module tag used in action logs, exception reports and the screen-name event.
        /// </summary>
        private readonly string _strModuleName = "StoreRoutePage";
        /// <summary>
        /// Either the job passed to the constructor or, when that is null, the job fetched by
        /// LoadAcceptedDeliveryDetails; most handlers need it non-null.
        /// </summary>
        private JobViewModel _jobViewModel;
        private string strStoreAddress = "";
        /// <summary>
        /// _acceptedDeliveryId stays -1 unless no usable job was passed in; only a value above zero
        /// lets LoadAcceptedDeliveryDetails fetch the job.
        /// </summary>
        private int currentJobId, _acceptedDeliveryId = -1;
        /// <summary>
        /// When true the constructor skips the loading dialog and OnAppearing shows it after a
        /// delay instead.
        /// </summary>
        private bool IsResumePendingDelivery;
        /// <summary>
        /// Marks that the first-appearance setup is still pending; cleared only once a job view
        /// model exists, so a failed load repeats the setup on the next appearance.
        /// </summary>
        private bool _isConstructorCalled = false;
        /// <summary>
        /// Read in OnAppearing before the job is loaded, because LoadAcceptedDeliveryDetails hands
        /// it to the beacon timer.
        /// </summary>
        private bool _isLocationPermissionGranted = false;

        /// <summary>
        /// Proxy number from the caller; when non-empty the loaded job asks Common for the
        /// customer's masked number.
        /// </summary>
        private string _strCustomerNumber = "";

        /// <summary>
        /// Only records state and sets static text; all database, network and map work waits for
        /// OnAppearing. A job with a JobId is saved as the ongoing delivery straight away and
        /// titles the page by its start time. Otherwise the accepted-delivery id is kept for
        /// fetching. The loading dialog opened here is closed by the finally block in OnAppearing.
        /// </summary>
        public StoreRoutePage(JobViewModel viewModel, string strStoreAddress, bool IsResumePendingDelivery, int acceptedDeliveryId = -1, string ProxyNumber = "")
        {
            try
            {
                InitializeComponent();

                _strCustomerNumber = ProxyNumber;

                NavigationPage.SetHasBackButton(this, false);
                NavigationPage.SetBackButtonTitle(this, string.Empty);

                _isConstructorCalled = true;

                // Hidden until a load attempt fails; it then becomes the driver's retry control.
                btnLoadDelivery.IsVisible = false;

                this.IsResumePendingDelivery = IsResumePendingDelivery;

                SlideToStartLable.Text = AppResources.SlidetoBegin;

                btnCancelPickup.Text = AppResources.JobPickUpPageCancelPickUp;

                if (!IsResumePendingDelivery)
                {
                    UserDialogs.Instance.ShowLoading(AppResources.StoreRoutePageFetchingCurrentLocation);
                }

                this.strStoreAddress = strStoreAddress;

                _jobViewModel = viewModel;

                if (_jobViewModel != null && !string.IsNullOrEmpty(_jobViewModel.JobId))
                {
                    //SET DELIVERY DETAILS IN LOCAL STORAGE
                    Common.Instance.SetOngoingDeliveryDetails(viewModel, "StoreRoutePage", viewModel.ListOfOrders).GetAwaiter();

                    currentJobId = Common.Instance.ConvertStringToInt(_jobViewModel.JobId);

                    base.Title = AppResources.TitlePickupBy + " " + _jobViewModel.JobStart;
                }
                else
                {
                    _acceptedDeliveryId = acceptedDeliveryId;
                }

                // LOG ENTRY
                Common.Instance.WriteDriverActionLog(_strModuleName, "StoreRoutePage", "StoreRoutePage Contructor loading");

                App.EventTrackereventTracker.SendScreenName(base.Title, this._strModuleName);
            }
            catch (Exception e)
            {
                Common.Instance.SendExceptionMail(_strModuleName, e);
            }
        }

        /// <summary>
        /// The subscription is renewed on every appearance, but the heavy setup runs only while
        /// _isConstructorCalled is set. The finally block always hides the loading dialog,
        /// including the one opened in the constructor.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                base.OnAppearing();

                SubscribeMessage();

                if (_isConstructorCalled)
                {
                    // Stored accepted deliveries are cleared before this job is loaded and
                    // re-inserted, so the local table holds only this page's job afterwards.
                    await App.Database.AcceptedDelivery.DeleteAllAcceptedDel();

                    _isLocationPermissionGranted = await GeoEssentials.Instance.GetLocationWhileUsingAppPermissionStatus();

                    // On failure the slider is swapped for the load button, so the driver cannot
                    // start the pickup without a loaded job.
                    if (!await LoadAcceptedDeliveryDetails())
                    {
                        btnLoadDelivery.IsVisible = true;
                        SlideButton.IsVisible = false;
                    }

                    if (_jobViewModel != null)
                    {
                        _isConstructorCalled = false;

                        App.IslocationPermissionAllow = await GeoEssentials.Instance.GetLocationPermissionStatus_PlatformWise();

                        if (App.IslocationPermissionAllow)
                        {
                            //IF RESUMING THEN SHOW LOADER - COZ ONAPPEARING CALLED BEFORE CONSTRUCTOR
                            if (IsResumePendingDelivery)
                            {
                                // Waits about two seconds before showing the dialog.
                                await Task.Delay(2002);
                                UserDialogs.Instance.ShowLoading(AppResources.StoreRoutePageFetchingCurrentLocation);
                            }

                            await FeatchingCurrentLocation();
                        }
                        else
                        {
                            //Draw route with store address
                            await AddStoreRouteMap();
                            // Without permission the map is still drawn, starting from the "0,0"
                            // fallback used by SetGoogleMap, and then the driver is asked for
                            // location access.
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleNeedLocation, AppResources.AppNeedLocationMessage, AppResources.Ok);
                        }

                        // SHOW INSTRUCTION IN CASE OF THE PARTNER STORE and First Time
                        if (App.CurrentDriver.IsAllowInstructionPage && IsJalvaviaStore(_jobViewModel))
                        {
                            // Popups go through PopupNavigation on the main thread; the second
                            // argument turns off the push animation.
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                InstructionSlidesPage page = new InstructionSlidesPage();
                                await PopupNavigation.Instance.PushAsync(page, false);
                            });
                        }
                    }
                }

                Common.Instance.WriteDriverActionLog(_strModuleName, "OnAppearing", "OnAppearing event called");
            }
            catch (Exception e)
            {
                Common.Instance.SendExceptionMail(_strModuleName, e);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Unsubscribing here pairs with SubscribeMessage in OnAppearing, so cancellation messages
        /// reach this page only while it is visible.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            UnsubscribeMessage();

            GC.Collect();
        }

        /// <summary>
        /// Returning true consumes the hardware back press, so the driver stays on the page and
        /// only sees the alert.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await DisplayAlert(AppResources.TitleAlert, AppResources.CompleteDeliveryMessage, AppResources.Ok);
            });

            return true;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        /// <summary>
        /// Re-reads the while-using permission and, when granted and the job has orders, pushes
        /// JobPickUpPage over this page. It then removes the map view from StoreRouteMap and logs
        /// the first order's pickup address. With no orders nothing is pushed and the dialog is
        /// just closed. A null job throws inside the try, where the catch block closes the dialog
        /// and reports the exception.
        /// </summary>
        private async void SlideToBeginPickup(object sender, EventArgs e)
        {
            try
            {
                App.IslocationPermissionAllow = await GeoEssentials.Instance.GetLocationWhileUsingAppPermissionStatus();

                if (App.IslocationPermissionAllow)
                {
                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                    // If "Always Allow" then "Always Allow",
                    // in case of "Allow Only While Using App" then change > "Allow Only While Using App"
                    bool islocationPermission = await GeoEssentials.Instance.GetLocationWhileUsingAppPermissionStatus();
                    _isLocationPermissionGranted = islocationPermission;

                    if (_jobViewModel.ListOfOrders != null && _jobViewModel.ListOfOrders.Count > 0)
                    {
                        string destAddress = _jobViewModel.ListOfOrders[0].PickupAddress;

                        JobPickUpPage jobPickupPage = new JobPickUpPage(_jobViewModel, false);
                        // Pushes through Application.Current.MainPage.Navigation, so the root page
                        // must be able to host a navigation stack.
                        await Application.Current.MainPage.Navigation.PushAsync(jobPickupPage);

                        Common.Instance.RemoveChildViewFromStackLayout(StoreRouteMap, 0, true);

                        UserDialogs.Instance.HideLoading();

                        Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.StartNavigationActionLog, destAddress);
                    }

                    UserDialogs.Instance.HideLoading();
                }
                else
                {
                    string strMsgNeedLocation = Common.Instance.GetLocationPermissionMessage();
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, strMsgNeedLocation, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Silently does nothing when no job is loaded, and cancels only when a connection is
        /// reported, otherwise showing an error alert.
        /// </summary>
        private async void CancelPickupButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "CancelPickupButton_Clicked", "Cancel Pick Up Clicked");

                if (_jobViewModel == null)
                {
                    return;
                }

                // CHECK INTERNET CONNECTION.
                if (EssentialHelper.Instance.IsNetworkAvailable())
                {
                    await _jobViewModel.CancelDelivery(_jobViewModel);
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Retry path for a failed first load; on another failure the button stays visible and the
        /// slider stays hidden.
        /// </summary>
        private async void LoadDelivery_Clicked(object sender, EventArgs e)
        {
            if (await LoadAcceptedDeliveryDetails())
            {
                btnLoadDelivery.IsVisible = false;
                SlideButton.IsVisible = true;
            }
        }

        private void ChatIcon_Clicked(object sender, EventArgs e)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "ChatIcon_Clicked", "Chat Icon Clicked");

                // Chat opens only when the sender is an Image; other senders are ignored.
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

        private void SupportIcon_Clicked(object sender, EventArgs e)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "SupportIcon_Clicked", "Support Icon Clicked");

                Common.Instance.SendEventToFirebase("support_clicked", "support_screen: " + base.Title);

                string url = Common.Instance.GetSupportUrl();

                // Only absolute http or https URLs are opened, so an empty or malformed support
                // URL does nothing.
                if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                {
                    Launcher.OpenAsync(new System.Uri(url));
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Unsubscribing first prevents duplicate handlers when OnAppearing runs more than once.
        /// </summary>
        private void SubscribeMessage()
        {
            UnsubscribeMessage();

            MessagingCenter.Subscribe<IntentMessage>(this, "JobCancelOrUpdate", async (IntentMessage message) =>
            {
                // The message's Result must be a JobEventResponseViewModel; any other type makes
                // this cast throw inside the handler.
                var result = (JobEventResponseViewModel)message.Result;

                await _jobViewModel.CancelDeliveryByStore(result, _jobViewModel, true);
            });
        }

        private void UnsubscribeMessage()
        {
            MessagingCenter.Unsubscribe<IntentMessage>(this, "JobCancelOrUpdate");
        }

        /// <summary>
        /// A location counts as missing only when App.UserCurrentLocation is null, because the
        /// joined "lat,lng" text always contains a comma. Up to three fetches are tried, and the
        /// map is drawn once on every path. Trace: null, first fetch, still null, second fetch, now
        /// set, so the map is drawn and the method returns without a third fetch.
        /// </summary>
        private async Task FeatchingCurrentLocation()
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "FeatchingCurrentLocation", "Feat Current Location");

            if (string.IsNullOrEmpty(App.UserCurrentLocation == null ? "" : App.UserCurrentLocation.Latitude + "," + App.UserCurrentLocation.Longitude))
            {
                await GeoEssentials.Instance.GetDriverCurrentLocation(false);

                if (string.IsNullOrEmpty(App.UserCurrentLocation == null ? "" : App.UserCurrentLocation.Latitude + "," + App.UserCurrentLocation.Longitude))
                {
                    await GeoEssentials.Instance.GetDriverCurrentLocation(false);
                }
                else
                {
                    await AddStoreRouteMap();
                    return;
                }

                if (string.IsNullOrEmpty(App.UserCurrentLocation == null ? "" : App.UserCurrentLocation.Latitude + "," + App.UserCurrentLocation.Longitude))
                {
                    await GeoEssentials.Instance.GetDriverCurrentLocation(false);
                }
                else
                {
                    await AddStoreRouteMap();
                    return;
                }

                await AddStoreRouteMap();
            }
            else
            {
                await AddStoreRouteMap();
            }
        }

        /// <summary>
        /// Clears the first child of the map layout before drawing, so repeated calls do not stack
        /// maps.
        /// </summary>
        private async Task AddStoreRouteMap()
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "AddStoreRouteMap", "Add Store To Route Map");

            if (StoreRouteMap != null && StoreRouteMap.Children.Count > 0)
            {
                StoreRouteMap.Children.RemoveAt(0);
            }

            await SetGoogleMap(StoreRouteMap, strStoreAddress);
        }

        /// <summary>
        /// Builds the route origin from the current location and the destination from the store
        /// address, then adds a platform-specific map sized to the layout's current Height and
        /// Width. Xamarin.Forms reports -1 for these before the first layout pass. Only iOS and
        /// Android get a map; other platforms get nothing. About two seconds after adding it, a
        /// still-missing location raises an alert.
        /// </summary>
        private async Task SetGoogleMap(StackLayout StackMap, string StoreAddress)
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "SetGoogleMap", "StoreAddress" + StoreAddress);

            // Invariant culture keeps "." as the decimal separator, so 45.5 never becomes "45,5"
            // and splits the comma-joined pair; a null location gives "0,0".
            string strCurrentAddress = (App.UserCurrentLocation != null ? App.UserCurrentLocation.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture) : "0") + "," + (App.UserCurrentLocation != null ? App.UserCurrentLocation.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture) : "0");

            Common.Instance.RemoveChildViewFromStackLayout(StackMap, 0, true);

            switch (Device.RuntimePlatform)
            {
                case Device.iOS:

                    double _Height1 = StackMap.Height;
                    double _Width1 = StackMap.Width;

                    float height1 = (float)_Height1;
                    float width1 = (float)_Width1;

                    // The iOS map takes the size twice, as float arguments and as layout requests.
                    var _customeMap1 = new CustomeGoogleMap(strCurrentAddress, StoreAddress, height1, width1, "", "")
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        WidthRequest = _Width1,
                        HeightRequest = _Height1,
                    };

                    StackMap.Children.Add(_customeMap1);
                    StackMap.BackgroundColor = Color.FromHex("#adadad");

                    break;

                case Device.Android:

                    double _Height = StackMap.Height;
                    double _Width = StackMap.Width;

                    // The Android map shows the user's position and uses the street map type.
                    var _customeMap = new CustomMap(strCurrentAddress, StoreAddress, "", "")
                    {
                        IsShowingUser = true,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        WidthRequest = _Width,
                        HeightRequest = _Height,
                        MapType = MapType.Street, //to get map type options,type "MapType." on wait until intellisense options gets visible.
                    };

                    StackMap.Children.Add(_customeMap);
                    StackMap.BackgroundColor = Color.FromHex("#adadad");

                    break;
            }

            await Task.Delay(2000);

            if (App.UserCurrentLocation == null)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.StoreRoutePageCouldNotGetCurrentLocation, AppResources.Ok);
            }
        }

        /// <summary>
        /// True only when the first order's MerchantName equals "WMT" exactly, with the same case;
        /// no orders, or an exception such as a null job, give false.
        /// </summary>
        private bool IsJalvaviaStore(JobViewModel jvm)
        {
            bool isResult = false;

            try
            {
                if (jvm.ListOfOrders != null && jvm.ListOfOrders.Count > 0)
                {
                    if (jvm.ListOfOrders[0].MerchantName == "WMT")
                    {
                        isResult = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }

            return isResult;
        }

        /// <summary>
        /// Returns true when a usable job exists. With a passed-in job that means JobIdInt above
        /// zero. With only an accepted-delivery id the job is fetched, and any exception in that
        /// work makes the result false, which shows the retry button. The fetch path writes orders
        /// to the local database one by one and reloads them from there. It then saves the accepted
        /// job, sets pickup point 1, marks every order confirmed, fills display labels, and saves
        /// the ongoing delivery.
        /// </summary>
        private async Task<bool> LoadAcceptedDeliveryDetails()
        {
            bool result = false;

            try
            {
                if (_jobViewModel == null && _acceptedDeliveryId > 0)
                {
                    ResponseViewModel<JobViewModel> resJob = await RestService.Instance.GetJobByIdAsync(_acceptedDeliveryId.ToString(), App.CurrentDriver.DriverToken);

                    if (resJob != null && resJob.Result != null && !string.IsNullOrEmpty(resJob.Result.JobId))
                    {
                        // UpdateJobVM must run before the title is set, because it rewrites
                        // JobStart into the "hh:mm tt" form shown there.
                        _jobViewModel = UpdateJobVM(resJob.Result);

                        // "confirmed" status means the job is accepted.
                        _jobViewModel.JobStatus = "confirmed";

                        //START LOCATION BECON TIMER - FIRST TIME
                        UpdateDriverLocationBeconTimer.Instance.StartLocationBeconTimer(_jobViewModel, _isLocationPermissionGranted);

                        base.Title = AppResources.TitlePickupBy + " " + _jobViewModel.JobStart;

                        //INSERT ORDERS DETAILS IN LOCAL DB
                        // ORDERS HAVE HIGHEST PRIORITY FIRST dbORders then JobDetails
                        if (_jobViewModel.Orders != null && _jobViewModel.Orders.Count > 0)
                        {
                            int iCountOrders = _jobViewModel.Orders == null ? 0 : _jobViewModel.Orders.Count;

                            for (int i = 0; i < iCountOrders; i++)
                            {
                                // Each order has its own try block, so one failed insert does not
                                // stop the rest.
                                try
                                {
                                    OrderViewModel tmpOrderViewModel = _jobViewModel.Orders[i];
                                    int orderId = tmpOrderViewModel.InsertOrderInfo_InLocalDb(tmpOrderViewModel, _jobViewModel.JobIdInt, i);
                                    if (orderId > 0)
                                    {
                                        Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.InsertOrderInfoActionLog, "JobId=" + _jobViewModel.JobId);
                                    }
                                }
                                catch (Exception ex)
                                {
                                }
                            }
                        }

                        // The list is replaced from the local database, so values read back from
                        // there win over the server copy.
                        var dbOrders = App.Database.Order.GetOrderListByJobId(_jobViewModel.JobIdInt).Result;

                        if (dbOrders != null)
                        {
                            _jobViewModel.ListOfOrders = dbOrders;
                        }

                        //INSERT ACCEPTED JOB DETAIL IN LOCAL DB
                        if (await _jobViewModel.SortAndInsertAcceptedJobDetailsInLocalDb(_jobViewModel) > 0)
                        {
                            Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.StartJobActionLog, "Job Updated");
                        }

                        //FETCH AND SHOW LATEST DETAIL
                        _jobViewModel.DeliveryPickPoint = GetPickupPointDetails(_jobViewModel, 1);

                        if (_jobViewModel.ListOfOrders != null && _jobViewModel.ListOfOrders.Count > 0)
                        {
                            // Status is changed on each order in place and the list is then
                            // written back to the local database.
                            _jobViewModel.ListOfOrders = _jobViewModel.ListOfOrders.Select(c =>
                            {
                                c.Status = "confirmed";
                                return c;
                            }).ToList();

                            if (App.Database.Order.InsertEntitiesAsync(_jobViewModel.ListOfOrders).Result > 0)
                            {
                                Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.StartJobActionLog, "Job Orders Updated");
                            }

                            for (int i = 0; i < _jobViewModel.ListOfOrders.Count; i++)
                            {
                                string ParnerOrderId = _jobViewModel.ListOfOrders[i].PartnerOrderId;

                                // Example with i = 0 and PartnerOrderId "A12": OrderIndex is the
                                // Order resource text followed by "1 [Pid A12]", OrderPid is "[Pid
                                // A12]" and OrderWithoutPartnerID drops the bracketed part.
                                _jobViewModel.ListOfOrders[i].OrderIndex = string.Format("{0}{1}", AppResources.Order, i + 1) + " [Pid " + ParnerOrderId + "]";
                                _jobViewModel.ListOfOrders[i].LabelOrderIndex = AppResources.LabelOrderPartnerId;
                                _jobViewModel.ListOfOrders[i].OrderPid = "[Pid " + ParnerOrderId + "]";
                                _jobViewModel.ListOfOrders[i].OrderWithoutPartnerID = string.Format("{0}{1}", AppResources.Order, i + 1);

                                // Convert.ToDateTime turns a null string into DateTime.MinValue,
                                // which formats as "12:00 AM"; text it cannot parse throws and
                                // ends the load with false.
                                DateTime DeliveryWindowStartAt = Convert.ToDateTime(_jobViewModel.ListOfOrders[i].DeliveryWindowStartAt);
                                DateTime DeliveryWindowEndtAt = Convert.ToDateTime(_jobViewModel.ListOfOrders[i].DeliveryWindowEndtAt);

                                _jobViewModel.ListOfOrders[i].OrderStartTime = DeliveryWindowStartAt.ToString("hh:mm tt");
                                _jobViewModel.ListOfOrders[i].OrderEndTime = DeliveryWindowEndtAt.ToString("hh:mm tt");

                                _jobViewModel.ListOfOrders[i].LblDeliveryWindowStartAt = _jobViewModel.JobStart;
                                _jobViewModel.ListOfOrders[i].LblDeliveryWindowEndtAt = _jobViewModel.JobEnd;

                                _jobViewModel.ListOfOrders[i].LblStartTime = AppResources.TitlePickupBy;
                                _jobViewModel.ListOfOrders[i].LblEndTime = AppResources.TitleDropOff;

                                _jobViewModel.ListOfOrders[i].LblCustomerAddress = AppResources.LabelPickupAddress;
                                _jobViewModel.ListOfOrders[i].LblStoreAddress = AppResources.JobPickUpJourneyStoreAddress;

                                _jobViewModel.ListOfOrders[i].LblPeakHourBonus = AppResources.DeliveryListPeakHourBonus;

                                _jobViewModel.ListOfOrders[i].LblDropOffAddress = AppResources.DeliveryListCustomerAddress;
                                _jobViewModel.ListOfOrders[i].LblEarningEstimate = AppResources.DeliveryListEarningEstimate;

                                _jobViewModel.ListOfOrders[i].LblPickUpAddress = AppResources.JobListPickupAddress;

                                // To show both Job Status and Order Type (in case of Store Jobs).
                                _jobViewModel.ListOfOrders[i].OrderPartnerType = _jobViewModel.ListOfOrders[0].OrderPartnerType + " " + AppResources.Delivery;
                                _jobViewModel.ListOfOrders[i].IsShowOrderPartnerType = (string.IsNullOrEmpty(_jobViewModel.Orders[0].OrderPartnerType) ? false : true);

                                // Set Delivery Address at time of listview binding.
                                var orderVm = _jobViewModel.Orders[i];

                                if (orderVm != null)
                                {
                                    _jobViewModel.ListOfOrders[i].DeliveryAddress = orderVm.GetDeliveryAddress(orderVm);
                                }
                            }

                            //SET DELIVERY DETAILS IN LOCAL STORAGE
                            await Common.Instance.SetOngoingDeliveryDetails(_jobViewModel, "StoreRoutePage", _jobViewModel.ListOfOrders);
                        }

                        //GET THE CUSTOMER MASKNUMBER
                        if (!string.IsNullOrEmpty(_strCustomerNumber))
                        {
                            Common.Instance.GetCustomerMaskNumber(_strCustomerNumber, _jobViewModel);
                        }

                        result = true;
                    }
                }
                else
                {
                    if (_jobViewModel != null && _jobViewModel.JobIdInt > 0)
                    {
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Only when both JobStart and JobEnd are present are they parsed into the DateTime fields
        /// and rewritten as "hh:mm tt"; for example "14:30" becomes "02:30 PM". JobIndex becomes
        /// the Delivery resource text, "1" and the JobId in brackets. Customer1_Address comes from
        /// the first order's delivery address, or is empty with no orders. Exceptions are
        /// swallowed, and the job is returned with whatever was set.
        /// </summary>
        private JobViewModel UpdateJobVM(JobViewModel jobItem)
        {
            JobViewModel resJob = jobItem;

            try
            {
                if (resJob != null)
                {
                    // UPDATE DATA AS PER LOCAL STORAGE FORMAT.
                    if (!string.IsNullOrEmpty(resJob.JobStart) && !string.IsNullOrEmpty(resJob.JobEnd))
                    {
                        resJob.JobStartDateTime = Convert.ToDateTime(resJob.JobStart);
                        resJob.JobEndDateTime = Convert.ToDateTime(resJob.JobEnd);

                        resJob.JobStart = resJob.JobStartDateTime.ToString("hh:mm tt");
                        resJob.JobEnd = resJob.JobEndDateTime.ToString("hh:mm tt");
                    }

                    // Common
                    resJob.JobIndex = string.Format("{0}{1}", AppResources.Delivery, 1) + " [" + resJob.JobId + "]";
                    resJob.JobIndexWithoutSKDSId = string.Format("{0}{1}", AppResources.Delivery, 1);
                    resJob.JobButtonAccept = AppResources.MyDashboardShowDetails;

                    if (resJob.Orders != null && resJob.Orders.Count > 0)
                    {
                        OrderViewModel orderVm = resJob.Orders[0];

                        int jobId = Common.Instance.ConvertStringToInt(resJob.JobId);
                        var order = orderVm.OrderVmToOrders(orderVm, jobId, 0);
                        resJob.Customer1_Address = order.DeliveryAddress;
                    }
                    else
                    {
                        resJob.Customer1_Address = "";
                    }
                }
            }
            catch (Exception ex)
            {
            }

            return resJob;
        }

        /// <summary>
        /// Copies the point built by GetPickupPointVM, replacing empty coordinates with "0".
        /// PointId is built from the raw coordinates, so "40.1" and "-73.2" give "40.1-73.2", and
        /// empty coordinates give an empty id. ListOfAvailableJob is not copied. If building fails,
        /// the partly filled point is returned.
        /// </summary>
        private PickupPoint GetPickupPointDetails(JobViewModel firstJvm, int pointCount)
        {
            var pickupPoints = new PickupPoint();

            try
            {
                var cpp = GetPickupPointVM(firstJvm, pointCount);
                pickupPoints.pickupAddress = cpp.pickupAddress;
                pickupPoints.pickupAddressNavigation = cpp.pickupAddressNavigation;
                pickupPoints.availableJobCount = cpp.availableJobCount;
                pickupPoints.city = cpp.city;
                pickupPoints.latitude = string.IsNullOrEmpty(cpp.latitude) ? "0" : cpp.latitude;
                pickupPoints.longitude = string.IsNullOrEmpty(cpp.longitude) ? "0" : cpp.longitude;
                pickupPoints.name = cpp.name;
                pickupPoints.state = cpp.state;
                pickupPoints.zipcode = cpp.zipcode;

                pickupPoints.PointId = cpp.latitude + cpp.longitude;
            }
            catch (Exception ex)
            {
                if (pickupPoints == null)
                {
                    pickupPoints = new PickupPoint();
                }
            }

            return pickupPoints;
        }

        /// <summary>
        /// PointId is the point count as text, and the name comes from GetPointName with the Point
        /// resource label plus the count. Merchant city and state and the coordinates come from the
        /// first order only. availableJobCount is fixed at 1, and the job list holds the page's
        /// _jobViewModel field rather than the firstJvm argument. A failure partway, such as a null
        /// merchant, leaves the fields set so far.
        /// </summary>
        private PickupPoint GetPickupPointVM(JobViewModel firstJvm, int pointCount)
        {
            var pickupPoint = new DranoZo.Models.PickupPoint();

            try
            {
                pickupPoint.PointId = Convert.ToString(pointCount);

                string strIndexPoint = AppResources.LabelPoint + " " + pointCount;
                pickupPoint.name = firstJvm.GetPointName(firstJvm, strIndexPoint);

                if (firstJvm.Orders != null && firstJvm.Orders.Count > 0)
                {
                    OrderViewModel.MerchantViewModel merchant = firstJvm.Orders[0].Merchant;
                    pickupPoint.state = merchant.address.state;
                    pickupPoint.city = merchant.address.city;
                    pickupPoint.latitude = firstJvm.Orders[0].Pickup_latitude;
                    pickupPoint.longitude = firstJvm.Orders[0].Pickup_longitude;

                    pickupPoint.pickupAddressNavigation = string.IsNullOrEmpty(firstJvm.Orders[0].Pickup_address_navigation) ? "" : firstJvm.Orders[0].Pickup_address_navigation;
                }

                pickupPoint.pickupAddress = string.IsNullOrEmpty(firstJvm.PickUpAddress) ? "" : firstJvm.PickUpAddress;
                pickupPoint.availableJobCount = 1;

                pickupPoint.ListOfAvailableJob = new System.Collections.Generic.List<JobViewModel>() { _jobViewModel };
            }
            catch (Exception ex)
            {
            }

            return pickupPoint;
        }
    }
}
