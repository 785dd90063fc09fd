/*
 * Shows a driver the list of delivery jobs handed to the page and lets the driver accept one of
 * them. The constructor sets each job's address label and text, binds the jobs to the list view,
 * and picks the header name from the first job. OnAppearing binds the view model and, only on the
 * first appearance after construction, may push a location-permission popup. Accepting a job first
 * asks the server whether an app update exists; DeliveryDetails then turns the job's order view
 * models into Orders and pushes the order list page. Two value converters decide whether a bonus
 * row shows and which background color a row gets.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ImageCircle.Forms.Plugin.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DranoZo.DependencyServices;
using DranoZo.Resx;
using DranoZo.ViewModels;
using DranoZo.ViewPages;
using DranoZo.Helper;
using DranoZo.Helper.Geolocalisation;
using Acr.UserDialogs;
using System.Collections.ObjectModel;
using Plugin.Connectivity;
using DranoZo.Models;
using DranoZo.Services;

namespace DranoZo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class JobListPage : ContentPage
    {
        /// <summary>
        /// Holds the job collection that both the list view's ItemsSource and the page
        /// BindingContext point to; it is created only in the constructor, so OnAppearing binds
        /// whatever the constructor managed to set up.
        /// </summary>
        HomePageViewModel _vm;
        /// <summary>
        /// Module name passed to every action log and exception mail from this page so entries can
        /// be traced back to it.
        /// </summary>
        readonly string _strModuleName = "JobListPage";
        /// <summary>
        /// Set true after InitializeComponent and cleared in the first OnAppearing, so the
        /// permission popup check runs once per page instance and not each time the page reappears
        /// after a pushed page is popped.
        /// </summary>
        bool _isConstructorCall;
        public JobListPage(List<JobViewModel> list)
        {
            try
            {               
                // The whole incoming list is serialized to JSON and logged before anything else,
                // so a later failure in the constructor still leaves a record of what the page
                // received.
                Common.Instance.WriteDriverActionLog(_strModuleName, "JobListPage", "JobList Page loading having Joblist :" + Newtonsoft.Json.JsonConvert.SerializeObject(list), "");

                InitializeComponent();
                _isConstructorCall = true;

                if (Device.RuntimePlatform == Device.Android)
                {                   
                    // Only fires the message under this key; whatever subscribes to it elsewhere
                    // does the Android-specific work.
                    MessagingCenter.Send(new ServiceMessages.IntentMessage(), "Android_API29");
                }
                // An empty back button title means a page pushed on top of this one shows no text
                // from this page next to its back control.
                NavigationPage.SetBackButtonTitle(this, string.Empty);
                _vm = new HomePageViewModel();
                // Each job gets the address label resource followed by " 1", and its address text
                // is built by CustomerAddressList.
                foreach (var job in list)
                {
                    job.LblCustomerAddress = AppResources.DeliveryListCustomerAddress + " 1";
                    job.JobCustomerAddressList = CustomerAddressList(job);
                }
                _vm.JobList = new ObservableCollection<JobViewModel>(list);
                joblist.ItemsSource = _vm.JobList;
                // Indexing JobList[0] needs a non-empty list; with an empty list this throws, the
                // catch below mails the exception, and the header text stays unset.
                textStoreName.Text = _vm.JobList[0].DeliveryPickPoint.name;
                // The pickup point name is the default header, but a brand name on the first job's
                // first order overrides it; the ?. makes a null Orders list compare as false and
                // skip the override.
                if (_vm.JobList[0].Orders?.Count > 0)
                {
                    if (!string.IsNullOrEmpty(_vm.JobList[0].Orders[0].Brand_name))
                    {
                        textStoreName.Text = _vm.JobList[0].Orders[0].Brand_name;                        
                    }
                }
                // GetAwaiter only obtains the awaiter without waiting, so the location lookup
                // starts and the constructor carries on at once.
                GeoEssentials.Instance.GetDriverCurrentLocation().GetAwaiter();
            }
            catch (Exception ex)
            {
                // Setup exceptions are mailed and swallowed, so the page is still constructed and
                // shown even if binding failed part way.
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        protected override async void OnAppearing()
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "OnAppearing", "OnAppearing event called", "");

                // The loading dialog shown below must be hidden on every path; the success path
                // hides it after the screen name is sent and the catch hides it on failure.
                base.OnAppearing();

                Title = AppResources.JobDetailsTitle;
                this.BindingContext = _vm;

                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                // The location beacon timer is stopped every time this page comes into view, not
                // only the first time.
                DranoZo.Services.UpdateDriverLocationBeconTimer.Instance.StopLocationBeconTimer();

                if (_isConstructorCall)
                {
                    // The popup is only considered when a driver is logged in and that driver's
                    // IsShowPermissionAlert flag is set.
                    if (App.CurrentDriver != null && App.CurrentDriver.IsShowPermissionAlert)
                    {
                        // The main page size is truncated to int and handed to the popup so it can
                        // size itself to the screen.
                        int PopupWidth = (int)Application.Current.MainPage.Width;
                        int PopupHeight = (int)Application.Current.MainPage.Height;
                        // A permission popup is pushed when no popup is open, or when the popup at
                        // the bottom of the stack (index 0) is of another type; a permission page
                        // already at index 0 is not pushed again.
                        if (Rg.Plugins.Popup.Services.PopupNavigation.PopupStack.Count ==0)
                        {
                            var TPage = new DranoZo.ViewPages.LocationPermissionInstructionPage(PopupWidth, PopupHeight);
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(TPage, false);
                        }                        
                        else if(Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack[0].GetType().Name != "LocationPermissionInstructionPage")
                        {
                            var TPage = new DranoZo.ViewPages.LocationPermissionInstructionPage(PopupWidth, PopupHeight);
                            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(TPage, false);
                        }
                    }
                    _isConstructorCall = false;
                }
                // Sent after Title is assigned above, so the tracked screen name is the localized
                // job details title.
                App.EventTrackereventTracker.SendScreenName(this.Title, _strModuleName);
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Forces a full garbage collection each time the page leaves view.
            GC.Collect();
        }
        /// <summary>
        /// The job comes from the button's BindingContext, which is the list row the button sits
        /// in. Paths: no network shows an alert; a null update response, or a successful one with
        /// no update, goes straight to DeliveryDetails; an optional update lets the driver defer
        /// and continue; a forced update opens the store and never continues; a failed response
        /// either logs out or shows the server's error.
        /// </summary>
        async void AccpectJob_Clicked(object sender, EventArgs e)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "AccpectJob_Clicked", "Accpect Job Clicked ","");

                // A sender that is not a Button throws here and lands in the catch, which hides
                // the loading dialog.
                var button = (Button)sender;
                var jobViewModel = button.BindingContext as JobViewModel;

                // A button whose row has no JobViewModel does nothing.
                if (jobViewModel != null)
                {
                    if (EssentialHelper.Instance.IsNetworkAvailable())
                    {
                        UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                        ResponseViewModel<UpdateBuild> response = await RestService.Instance.UpdateApplicationVersionAsync();
                        // A null response is treated like "no update available" and the job is
                        // still accepted.
                        if (response != null)
                        {
                            if (response.Status && response.Result != null)
                            {
                                if (response.Result.UpdateAvaliable)
                                {

                                    // Forced update: the one-button alert is awaited, so the store
                                    // opens only after the driver dismisses it, and
                                    // DeliveryDetails is never reached.
                                    if (response.Result.ForceUpdate)
                                    {
                                        UserDialogs.Instance.HideLoading();
                                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.UpdateAppMessage, "[Update]");
                                        DranoZo.DependencyServices.Devices.DevicesHelper.Instance.OpenAppStore(response.Result.DownloadUrl);
                                    }
                                    else
                                    {
                                        UserDialogs.Instance.HideLoading();
                                        // DisplayAlert returns true for the accept button ("Update
                                        // now") and false for "Update later".
                                        bool update = await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.UpdateAppMessage, "[Update now]", "[Update later]");
                                        if (update)
                                        {                                           
                                            DranoZo.DependencyServices.Devices.DevicesHelper.Instance.OpenAppStore(response.Result.DownloadUrl);
                                            // Returning here means the job is not accepted when
                                            // the driver chooses to update now.
                                            return;
                                        }                                      

                                        // The loading dialog was already hidden above;
                                        // DeliveryDetails shows and hides its own while it builds
                                        // the orders.
                                        await DeliveryDetails(button, jobViewModel);
                                    }
                                }
                                else
                                {
                                    UserDialogs.Instance.HideLoading();
                                    await DeliveryDetails(button, jobViewModel);
                                }
                            }
                            else
                            {
                                // A 401 means the token is no longer valid. The user is logged out
                                // and the job is not accepted. In this branch the loading dialog
                                // is hidden before the alert.
                                if (response.StatusCode == AppConfig.Statuscode_UnauthorizedUser)
                                {
                                    UserDialogs.Instance.HideLoading();
                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.TokenExpiredMessage, AppResources.Ok);
                                    await Common.Instance.LogOutUserAfterTokenChanged();
                                }
                                else
                                {
                                    UserDialogs.Instance.HideLoading();
                                    // Message choice: the first error's message, otherwise the
                                    // response Message, otherwise no alert. Example: Errors empty
                                    // and Message "Job taken" shows "Job taken"; both empty shows
                                    // nothing.
                                    var errmsg = "";
                                    if (response.Errors != null && response.Errors.Count > 0)
                                        errmsg = response.Errors[0].Message;
                                    if (string.IsNullOrEmpty(errmsg))
                                        errmsg = response.Message;
                                    if (!string.IsNullOrEmpty(errmsg))
                                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, errmsg,
                                            AppResources.Ok);
                                }
                            }                            
                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                            await DeliveryDetails(button, jobViewModel);
                        }
                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                    }
                }
            }
            catch (Exception ex)
            {
                // Hiding the loading dialog here keeps a failure part way through the flow from
                // leaving the spinner on screen.
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        void ChatIcon_Clicked(object sender, EventArgs e)
        {
            // The log call sits before the try, so an exception from it is not handled by this
            // method's catch.
            Common.Instance.WriteDriverActionLog(_strModuleName, "Chat Icon Clicked", "Chat Icon Clicked event called");
            try
            {
                // The chat opens only when the tapped element is an Image; the null argument is
                // passed to OpenChat as given.
                if (sender is Image btnSender)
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
                Common.Instance.WriteDriverActionLog(_strModuleName, "SupportIcon_Clicked", "Support Icon Clicked event called");
                Common.Instance.SendEventToFirebase("support_clicked", "support_screen: " + this.Title);
                // The support URL is opened only if it parses as an absolute http or https URI;
                // any other value does nothing.
                string URl = Common.Instance.GetSupportUrl();
                if (Uri.TryCreate(URl, UriKind.Absolute, out Uri uriResult) && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps))
                {
                    // The returned task is not awaited, so the handler returns before the browser
                    // has opened.
                    Launcher.OpenAsync(new Uri(URl));
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        /// <summary>
        /// A label whose ClassId is "dropoffaddress" copies the drop-off address; any other or
        /// empty ClassId copies the pickup address. The address comes from the first order of the
        /// row's job only.
        /// </summary>
        async void ClipboardGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                // If the row has no job or the job has no orders, Address stays empty and is still
                // passed to the clipboard helper along with the pickup flag.
                var tappedlbl = (Label)sender;
                bool isPickupAddress = true;
                var Address = "";                
                if (tappedlbl != null)
                {
                    if (!string.IsNullOrEmpty(tappedlbl.ClassId) && tappedlbl.ClassId.Equals("dropoffaddress"))
                    {
                        isPickupAddress = false;
                    }                    
                    JobViewModel jvm = tappedlbl.BindingContext as JobViewModel;
                    if(jvm != null)
                    {
                        if (jvm.Orders?.Count > 0)
                        {
                            OrderViewModel orderViewModel = jvm.Orders[0];

                            if (isPickupAddress)
                            {
                                Address = orderViewModel.Pickup_address_navigation;
                            }
                            else
                            {
                                Address = orderViewModel.Dropoff_address_navigation;
                            }
                        }
                    }
                    bool IsCopied = await Common.Instance.HandellipboardGestureRecognizer(tappedlbl, Address, isPickupAddress);
                }
            }
            catch (Exception)
            {
            }

        }
        List<Orders> OrderList(List<OrderViewModel> list)
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "OrderList", "Get Orders List OrderList : " + Newtonsoft.Json.JsonConvert.SerializeObject(list));
            List<Orders> tempList = new List<Orders>();
            if (list != null)
            {
                foreach (OrderViewModel item in list)
                {
                    new Orders();
                }
            }
            return tempList;
        }

        /// <summary>
        /// Clearing SelectedItem removes the row highlight after a tap, so the same row can be
        /// selected again later.
        /// </summary>
        void joblst_Tapped(object sender, EventArgs e)
        {
            try
            {
                ListView lst = (ListView)sender;
                lst.SelectedItem = null;
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        /// <summary>
        /// Builds the multi-line customer address text. Example: Customer1 "A" and Customer2 "B"
        /// give "A\n" + label + "1:\nB"; only Customer2 set gives a string starting with "\n"; a
        /// null job or two empty addresses give an empty string.
        /// </summary>
        string CustomerAddressList(JobViewModel JobVM)
        {
            string CustomerAddressList = string.Empty;
            try
            {
                if (JobVM != null)
                {
                    int AddressIndex = 1;                    
                    if (!string.IsNullOrEmpty(JobVM.Customer1_Address))
                    {
                        CustomerAddressList = JobVM.Customer1_Address;
                    }
                    if (!string.IsNullOrEmpty(JobVM.Customer2_Address))
                    {
                        CustomerAddressList = CustomerAddressList + "\n" + AppResources.DeliveryListCustomerAddress + AddressIndex + ":" + "\n" + JobVM.Customer2_Address;
                    }

                }
            }
            catch (Exception ex)
            {
            }
            return CustomerAddressList;
        }
        /// <summary>
        /// Converts each order view model of the accepted job into an Orders entry, filling missing
        /// coordinates and copying job-level fields, then pushes OrderListPage with the job and the
        /// while-in-use location permission status.
        /// </summary>
        async Task DeliveryDetails(Button button, JobViewModel jobViewModel)
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "DeliveryDetails", "Accpect Job Clicked ","");
            if (jobViewModel != null)
            {
                // The string job id is converted to int by the common helper and stamped on every
                // built order.
                int jobId = Common.Instance.ConvertStringToInt(jobViewModel.JobId);
                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                GeoEssentials.Instance.GetDriverCurrentLocation(false).GetAwaiter();
                // The job index is stored in shared AppConfig state before navigation, so code
                // running after this page reads the accepted delivery from there.
                AppConfig.DeliveryId = jobViewModel.JobIndexWithoutSKDSId;
                int orderItemCount = 0;
                // An existing ListOfOrders is cleared rather than replaced, so accepting the same
                // job twice rebuilds it without duplicate entries.
                if (jobViewModel.ListOfOrders == null)
                    jobViewModel.ListOfOrders = new List<Orders>();
                else
                    jobViewModel.ListOfOrders.Clear();

                // Orders must be non-null here; the count check further down runs after this loop,
                // so an empty list reaches the "Order not available" alert while a null one throws
                // to the caller's catch.
                foreach (OrderViewModel OrderItem in jobViewModel.Orders)
                {
                    Orders tmpOrder = OrderItem.OrderVmToOrders(OrderItem, jobId, orderItemCount);

                    // A coordinate that is exactly zero counts as missing, and the order's
                    // position is resolved from its delivery address before the order is added.
                    if (tmpOrder.DeliveryLatitude == 0 || tmpOrder.DeliveryLongitude == 0)
                    {
                        await OrderItem.SetOrderDeliveryAddressPosition(tmpOrder);
                    }
                    tmpOrder.PickupAddress = jobViewModel.PickUpAddress;
                    tmpOrder.PickupAddressNavigation = OrderItem.Pickup_address_navigation;
                    tmpOrder.EarningEstimate = jobViewModel.GuaranteeRate;
                    tmpOrder.LblDeliveryWindowStartAt = jobViewModel.JobStart;
                    tmpOrder.LblDeliveryWindowEndtAt = jobViewModel.JobEnd;
                    tmpOrder.ShowCateringOrderPopup = OrderItem.ShowCateringOrderPopup;
                    tmpOrder.OrderPartnerType = OrderItem.OrderPartnerType;
                    // The partner type label is shown only when the order has a non-empty partner
                    // type.
                    tmpOrder.IsShowOrderPartnerType = string.IsNullOrEmpty(OrderItem.OrderPartnerType) ? false : true;
                    jobViewModel.ListOfOrders.Add(tmpOrder);
                    // The counter is passed to OrderVmToOrders as the zero-based position of each
                    // order within the job: 0, 1, 2 and so on.
                    orderItemCount += 1;
                }
                UserDialogs.Instance.HideLoading();

                if (jobViewModel.Orders != null && jobViewModel.Orders.Count > 0)
                {
                    Common.Instance.WriteDriverActionLog(_strModuleName, DranoZo.Resx.AppResources.AcceptJobActionLog, jobViewModel.ListOfOrders.Count.ToString());
                    // The permission status is read just before navigation and handed to
                    // OrderListPage's constructor.
                    bool HasWhileInUsePermission = await GeoEssentials.Instance.GetLocationWhileUsingAppPermissionStatus();
                    await Application.Current.MainPage.Navigation.PushAsync(new OrderListPage(jobViewModel, HasWhileInUsePermission));
                }
                else
                {
                    Common.Instance.WriteDriverActionLog(_strModuleName, DranoZo.Resx.AppResources.AcceptJobActionLog, "Order not available");
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, "Order not available", AppResources.Ok);

                }
            }
        }
        /// <summary>
        /// Android only: maps the default Label font size to a list row height. Below 11 gives 500,
        /// between 11 and 18 gives 650, between 18 and 25 gives 950, between 25 and 32 gives 1100;
        /// sizes of exactly 11, 18 or 25, or 32 and above match no branch and keep 500. Example:
        /// size 14 gives 650.
        /// </summary>
        void SetRowHeight()
        {
            try
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    int rowHeight = 500;
                    double fontSize = Device.GetNamedSize(NamedSize.Default, typeof(Label));
                    if (fontSize < 11)
                    {
                        rowHeight = 500;
                    }
                    else if (11 < fontSize && fontSize < 18)
                    {
                        rowHeight = 650;
                    }
                    else if (18 < fontSize && fontSize < 25)
                    {                        
                        rowHeight = 950;
                    }
                    else if (25 < fontSize && fontSize < 32)
                    {
                        rowHeight = 1100;
                    }
                    joblist.RowHeight = rowHeight;
                }
            }
            catch (Exception)
            {
            }

        }
    }
    /// <summary>
    /// Shows the peak-hour bonus row only for a positive bonus. A null value hides the row.
    /// </summary>
    public class PeakHourBonusRowConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return false;
            // The value is read as a decimal with the invariant culture and then truncated to int,
            // so 0.5 becomes 0 and hides the row, while 1.9 becomes 1 and shows it.
            int PeakHourBonus = (int)System.Convert.ToDecimal(value, System.Globalization.CultureInfo.InvariantCulture);
             bool isShowPeaksHourRow = false;
            if (PeakHourBonus > 0)
                isShowPeaksHourRow = true;
            return isShowPeaksHourRow;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns the incoming value unchanged.
            return value;
        }
    }

    /// <summary>
    /// Picks a row background: a bool true gives the second color, while false or any non-bool
    /// value gives the first; a null value returns false instead of a Color.
    /// </summary>
    public class JobListBgColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return false;

            Color CRcolorCode = Color.FromHex("#FDE77D");
            if ((value is bool) && (bool)value)
            {                
                CRcolorCode = Color.FromHex("#FFD994");
            }
            return CRcolorCode;
        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns null, so any two-way binding gets no value back from the color.
            return null;
        }
    }

   
}
