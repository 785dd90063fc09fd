/*
 * Lets a driver choose which undelivered orders of a job go back and why, then either start the
 * return journey or move on to the next order. Init filters the job's orders and builds one
 * checkbox row per order plus a select-all row, recording each image in _checkBoxImageViewList.
 * OnAppearing then loads the return reasons and fills the picker once, presetting a fixed reason
 * for expired, cancelled or preset cases. Image_Click and its helpers keep the IsSelected flags,
 * the checkbox images and the two buttons in step, where a button counts as active only when its
 * text is not gray. Both button handlers resolve the reason, send customer_refused events for that
 * reason, mark the checked orders "ReturnOrder", post return_started events and navigate away.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.Connectivity;
using DranoZo.Helper;
using DranoZo.Helper.Geolocalisation;
using DranoZo.Resx;
using DranoZo.Services;
using DranoZo.ServiceMessages;
using DranoZo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using EssentialsLauncher = Xamarin.Essentials.Launcher;

namespace DranoZo.View
{
    /// <summary>
    /// Order return reason page xaml.cs file
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderReturnReasonPage : ContentPage
    {
        /// <summary>
        /// The job view model
        /// </summary>
        private JobViewModel _jobViewModel;

        /// <summary>
        /// The order list
        /// </summary>
        private List<Models.Orders> _orderList;

        /// <summary>
        /// The module name
        /// </summary>
        readonly string _strModuleName;

        /// <summary>
        /// The width
        /// </summary>
        private double _width;

        /// <summary>
        /// The current order identifier
        /// </summary>
        private int _currentOrderId;

        /// <summary>
        /// Class to handle checked and not checked images
        /// </summary>
        internal class CheckBoxImage
        {
            /// <summary>
            /// Gets or sets the image view.
            /// </summary>
            /// <value>
            /// The image view.
            /// </value>
            public Image ImageView { get; set; }

            /// <summary>
            /// Gets or sets the image class identifier.
            /// </summary>
            /// <value>
            /// The image class identifier.
            /// </value>
            public string ImageClassId { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether this instance is current order.
            /// </summary>
            /// <value>
            ///   <c>true</c> if this instance is current order; otherwise, <c>false</c>.
            /// </value>
            public bool IsCurrentOrder { get; set; }

            /// <summary>
            /// Gets or sets a value indicating whether this instance is selected.
            /// </summary>
            /// <value>
            ///   <c>true</c> if this instance is selected; otherwise, <c>false</c>.
            /// </value>
            public bool IsSelected { get; set; }
        }

        /// <summary>
        /// The select all image identifier
        /// </summary>
        private readonly string selectAllImageId;

        /// <summary>
        /// The check box image view list
        /// </summary>
        private List<CheckBoxImage> _checkBoxImageViewList;

        /// <summary>
        /// The return reason list
        /// </summary>
        List<Models.ReturnReason> _ReturnReasonList;

        /// <summary>
        /// The current order
        /// </summary>
        private Models.Orders _currentOrder;

        /// <summary>
        /// The is constructor call
        /// </summary>
        private bool _isConstructorCall;

        /// <summary>
        /// The is order expired
        /// </summary>
        private bool _isOrderExpired;

        /// <summary>
        /// The order cancel message
        /// </summary>
        private string _orderCancelMessage = string.Empty;

        /// <summary>
        /// The order return reason string
        /// </summary>
        private string _orderReturnReasonString = "";

        /// <summary>
        /// The selected reason
        /// </summary>
        private Models.ReturnReason _selectedReason;

        /// <summary>
        /// Initializes a new instance of the <see cref="OrderReturnReasonPage" /> class.
        /// </summary>
        /// <param name="jobViewModel">The job view model.</param>
        /// <param name="currentOrderId">The current order identifier.</param>
        /// <param name="isOrderExpired">if set to <c>true</c> [is order expired].</param>
        /// <param name="orderCancelMessage">The order cancel message.</param>
        /// <param name="OrderReturnReasonString">The order return reason string.</param>
        public OrderReturnReasonPage(JobViewModel jobViewModel, int currentOrderId, bool isOrderExpired, string orderCancelMessage = "", string OrderReturnReasonString = "")
        {
            // Module name passed as the first argument to every log and exception mail call on
            // this page.
            _strModuleName = "OrderReturnReasonPage";

            // Any failure during construction is mailed rather than thrown, so the constructor
            // still completes with whatever state was set before the failure.
            try
            {
                // Logs the whole view model serialized to JSON, with the order id and expiry flag,
                // before any UI is built.
                Common.Instance.WriteDriverActionLog(_strModuleName, "OrderReturnReasonPage", "JobViewModel : " + Newtonsoft.Json.JsonConvert.SerializeObject(jobViewModel) + " currentOrderId : " + currentOrderId.ToString() + "isOrderExpired : " + isOrderExpired.ToString(),"",false);
                InitializeComponent();
                // Marks the first appearance so OnAppearing fills the reason picker once;
                // Picker.Items.Add appends, so a second fill would list every reason twice.
                _isConstructorCall = true;
                _isOrderExpired = isOrderExpired;
                _orderCancelMessage = orderCancelMessage;
                _orderReturnReasonString = OrderReturnReasonString;

                Title = AppResources.OrderReturnReasonTitle;

                // _width starts at 0, so this takes the main page width on first use;
                // GetLabelAndCheckboxLayout sizes the checkboxes from it during Init below.
                if (_width < 1)
                {
                    _width = Application.Current.MainPage.Width;
                }

                // Both buttons start gray, which the click handlers treat as inactive; Init
                // recolours them once the orders are known.
                btnNextOrder.Text = AppResources.LabelStartNextOrder;
                btnNextOrder.TextColor = Color.Gray;

                btnStartReturnJourney.Text = AppResources.LabelStartReturnJourney;
                btnStartReturnJourney.TextColor = Color.Gray;

                // ClassId given to the select-all checkbox; every selection query excludes entries
                // with this id so only real orders are counted.
                selectAllImageId = "selectAll";
                _jobViewModel = jobViewModel;

                // Without a view model no rows are built and _checkBoxImageViewList stays null.
                if (_jobViewModel != null)
                {
                    //Pass default return reson in this case
                    if (!string.IsNullOrEmpty(orderCancelMessage) && string.IsNullOrEmpty(OrderReturnReasonString))
                    {
                        // When a cancel message arrives with no explicit reason, the reason string
                        // defaults to "cancelled by retailer", which Init also passes to
                        // SetOngoingDeliveryDetails.
                        _orderReturnReasonString = "cancelled by retailer";
                    }
                    // Stored before Init because Init looks up the current order by this id and
                    // may replace it with the first remaining order's id.
                    _currentOrderId = currentOrderId;
                    Init();
                }
                //Signal Firebase Event
                App.EventTrackereventTracker.SendScreenName(Title, _strModuleName);
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        /// <summary>
        /// Runs on every appearance: shows a loading dialog, refetches the return reasons, fills
        /// the picker only on the first appearance, then sets the instruction text and, for expired
        /// or cancelled orders, forces every checkbox to selected.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "OnAppearing", "OnAppearing event called","",false);
                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                base.OnAppearing();
                // Hides the navigation back button; the hardware back button is handled separately
                // in OnBackButtonPressed.
                NavigationPage.SetHasBackButton(this, false);
                NavigationPage.SetBackButtonTitle(this, string.Empty);

                if (_width < 1)
                {
                    _width = Application.Current.MainPage.Width;
                }

                // GetReturnReason maps the picker's selected index back into this list, so entries
                // line up only while the list keeps the order it had when the picker was filled.
                _ReturnReasonList = await Common.Instance.GetReturnReasonsAsync(true);
                Common.Instance.JsonConvertSerializeObject(_ReturnReasonList);
                // Guarded so that returning to this page from a later page does not append the
                // reasons to the picker a second time.
                if (_isConstructorCall)
                {
                    await LoadReasonDropDown();

                    _isConstructorCall = false;
                }

                // For expired or cancelled orders the picker and instruction turn red, and every
                // row, the select-all row included, is drawn checked and flagged selected, leaving
                // next order gray and return journey white.
                if (_isOrderExpired || !string.IsNullOrEmpty(_orderCancelMessage))
                {
                    pickerReasons.TextColor = Color.Red;
                    TextInstruction.TextColor = Color.Red;
                    // A cancel message takes priority over expiry when both apply.
                    if (!string.IsNullOrEmpty(_orderCancelMessage))
                    {
                        TextInstruction.Text = AppResources.OrderCancelInstructionMessage;
                    }
                    else if (_isOrderExpired)
                    {
                        // The expiry message is formatted with the current order's id as its
                        // placeholder.
                        var orderExpired = string.Format(AppResources.OrderExpiredinstructionMessage, Convert.ToString(_currentOrder.OrderID));
                         TextInstruction.Text = orderExpired;
                    }

                    if (_checkBoxImageViewList != null)
                    {
                        foreach (var checkBoxImage in _checkBoxImageViewList)
                        {
                            checkBoxImage.ImageView.Source = "checkedbox.jpg";
                            checkBoxImage.IsSelected = true;
                            SetNextOrderButtonDisable();
                            SetReturnJouerneyButtonEnable();
                        }
                    }
                    // Cleared after the first handling, so later appearances show the normal
                    // instruction unless a cancel message is set, and Image_Click and
                    // StartNextorder_Click stop ignoring input.
                    _isOrderExpired = false;
                }
                else
                {
                    TextInstruction.Text = AppResources.ReasonPageInstructionMessage;
                }

                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                // Hides the loading dialog on failure too, so an exception does not leave it on
                // screen.
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }


        /// <summary>
        /// Cancels hardware back navigation by returning true and only shows an alert telling the
        /// driver to complete the delivery; the alert is queued on the main thread without delaying
        /// the return.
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
            UserDialogs.Instance.HideLoading();
            // Removes the "StartCountDown" subscription so MessagingCenter holds no handler for
            // this page once it is off screen.
            UnsubscribeMessage();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        /// <summary>
        /// Tap handler for every checkbox image, wired in GetLabelAndCheckboxLayout; the sender's
        /// ClassId identifies the row as either an order id or the select-all id.
        /// </summary>
        private void Image_Click(object sender, EventArgs e)
        {

            Common.Instance.WriteDriverActionLog(_strModuleName, "Image_Click", "Checked Image Click", "", false);
            var image = sender as Image;

            // Taps are ignored while the expired flag is still set.
            if (image != null && !_isOrderExpired)
            {
                // Finds the tapped row's entry; the current order's row is skipped below, so it
                // can never be unchecked by a tap.
                var checkBoxImage = _checkBoxImageViewList.Where(x => x.ImageClassId == image.ClassId).FirstOrDefault();

                if (checkBoxImage != null && !checkBoxImage.IsCurrentOrder)
                {
                    // The state before this tap is read from the image source name, not from
                    // IsSelected: "checkedbox.jpg" means checked and "check.jpg" unchecked.
                    bool isChecked = checkBoxImage.ImageView.Source.ToString().Contains("checkedbox.jpg");

                    // Select-all sets every entry's IsSelected to the opposite of its old image
                    // state; ToList forces the lambda to run, since Select alone is lazy.
                    if (checkBoxImage != null && checkBoxImage.ImageClassId.Equals(selectAllImageId))
                    {
                        _checkBoxImageViewList.Select(c => { c.IsSelected = !isChecked; return c; }).ToList();
                        // The current order stays selected whatever select-all does.
                        var currentOrder = _checkBoxImageViewList.Where(x => x.IsCurrentOrder);
                        foreach (var b in currentOrder)
                        {
                            b.IsSelected = true;
                        }
                    }
                    else
                    {
                        // A single row flips only its own flag.
                        checkBoxImage.IsSelected = !isChecked;
                    }

                    // Select-all redraws every image through SlectAllCheckBoxAction; isChecked
                    // true there means the rows are being unchecked.
                    if (image.ClassId.Equals(selectAllImageId))
                    {
                        SlectAllCheckBoxAction(isChecked);
                    }
                    else
                    {
                        if (checkBoxImage != null)
                        {
                            if (checkBoxImage != null)
                            {
                                // Counts order rows still unselected after this tap; when none
                                // remain the tap completed the set and all images are drawn
                                // checked. Example: with three orders and two already selected,
                                // checking the third leaves zero unselected and calls
                                // SlectAllCheckBoxAction(false).
                                var notSelectedOrders = _checkBoxImageViewList.Where(x => !x.IsSelected && x.ImageClassId != selectAllImageId).ToList();
                                if (notSelectedOrders == null || notSelectedOrders.Count < 1)
                                {
                                    SlectAllCheckBoxAction(isChecked);
                                }
                                else
                                {
                                    // Otherwise only the tapped image flips, and
                                    // SlectClickedCheckBoxAction clears the select-all row because
                                    // at least one order is now unselected.
                                    if (isChecked)
                                    {
                                        checkBoxImage.ImageView.Source = "check.jpg";
                                    }
                                    else
                                    {
                                        checkBoxImage.ImageView.Source = "checkedbox.jpg";
                                    }
                                    SlectClickedCheckBoxAction();
                                }
                            }
                            // Recomputes the button colours from the IsSelected flags after any
                            // single-row tap.
                            SetButtonActiveFlag();
                        }
                    }
                }
            }
        }



        /// <summary>
        /// Starts the return journey for the checked orders; taps while the button text is gray are
        /// only logged.
        /// </summary>
        private async void StartReturnJourney_Click(object sender, EventArgs e)
        {
            try
            {
                var startButton = sender as Button;

                if (startButton != null && startButton.TextColor == Color.Gray)
                {
                    Common.Instance.WriteDriverActionLog(_strModuleName, "StartReturnJourney button _Click", "Button disable ", "Return action not done", false);
                    return;
                }

                // Location permission is required before any order is changed; without it only a
                // permission message is shown and nothing else runs.
                App.IslocationPermissionAllow = await GeoEssentials.Instance.GetLocationWhileUsingAppPermissionStatus();
                if (App.IslocationPermissionAllow)
                {
                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                    Common.Instance.WriteDriverActionLog(_strModuleName, "StartReturnJourney button _Click", "Button enable ", "Return action start", false);
                    // With no network nothing is changed or sent, and an alert is shown instead.
                    if (EssentialHelper.Instance.IsNetworkAvailable())
                    {
                        // Automatic cases preset the reason in LoadReasonDropDown. Otherwise it is
                        // read from the picker and kept for later taps once it is valid.
                        if (_selectedReason == null || _selectedReason.ReturnReasonId <= 0)
                        {
                            _selectedReason = GetReturnReason();
                        }
                        // A null reason or a non-positive id counts as no reason, for example when
                        // the picker has no selection and GetReturnReason returned null; the
                        // driver is then asked to pick one.
                        if (_selectedReason != null && _selectedReason.ReturnReasonId > 0)
                        {
                            // Stored on the view model first, since the customer_refused and
                            // return_started events both build their reason text from it.
                            _jobViewModel.ReturnReason = _selectedReason.Reason;
                            if (_selectedReason.ReturnReasonId == 2) //For Customer Refused
                            {
                                var orders = GetSelectedOrderList();
                                await CustomerRefusedEventGenration(orders);
                            }

                            // Statuses are switched to "ReturnOrder" before return_started goes
                            // out, and both steps work from the same checked rows.
                            await SetOrderStatus();

                            await ReturnStartedEventForReturnOrders();
                            // Hands the updated view model, with its new order statuses, to the
                            // location timer.
                            UpdateDriverLocationBeconTimer.Instance.UpdatedOrderEventStatusData(_jobViewModel);

                            if (_jobViewModel != null)
                            {
                                UserDialogs.Instance.HideLoading();
                                // Hides the loading dialog before pushing the return journey page
                                // with the current order id.
                                await App.Current.MainPage.Navigation.PushAsync(new OrderReturnJourneyDetailsPage(_jobViewModel, _currentOrderId));
                            }
                            else
                            {
                                UserDialogs.Instance.HideLoading();
                            }
                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                            await DisplayAlert(AppResources.TitleAlert, AppResources.AlertMessage_PleaseSelectReturnReason, AppResources.Ok);
                        }
                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                        await DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                    }
                }
                else
                {
                    string message = Common.Instance.GetLocationPermissionMessage();
                    await DisplayAlert(AppResources.TitleAlert, message, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            finally
            {
                // Runs on every exit path, including the early return for a gray button and any
                // caught exception, so the loading dialog is dismissed each time.
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Same flow as StartReturnJourney_Click but without the location permission check, ignored
        /// while the expired flag is set, and ending on ThankYouPage instead of the return journey
        /// page.
        /// </summary>
        private async void StartNextorder_Click(object sender, EventArgs e)
        {
            try
            {
                var startButton = sender as Button;
                // A null sender or a still-set expiry flag makes the tap do nothing at all, not
                // even a log entry.
                if (startButton != null && !_isOrderExpired)
                {
                    if (startButton.TextColor == Color.Gray)
                    {
                        Common.Instance.WriteDriverActionLog(_strModuleName, "StartNextorder button Click", "StartNextorder button Disable", "No action done", false);
                        return;
                    }
                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                    Common.Instance.WriteDriverActionLog(_strModuleName, "StartNextorder button Click", "StartNextorder button enable", "action Start", false);
                    if (EssentialHelper.Instance.IsNetworkAvailable())
                    {                      
                        if (_selectedReason == null || _selectedReason.ReturnReasonId <= 0)
                        {
                            _selectedReason = GetReturnReason();
                        }
                        if (_selectedReason != null && _selectedReason.ReturnReasonId > 0)
                        {
                            _jobViewModel.ReturnReason = _selectedReason.Reason;
                            if (_selectedReason.ReturnReasonId == 2) //For Customer Refused
                            {
                                var orders = GetSelectedOrderList();
                                await CustomerRefusedEventGenration(orders);
                            }

                            await SetOrderStatus();

                            await ReturnStartedEventForReturnOrders();
                            UpdateDriverLocationBeconTimer.Instance.UpdatedOrderEventStatusData(_jobViewModel);

                            // The loading dialog is hidden after the navigation push completes,
                            // whereas the return journey path hides it before pushing.
                            await App.Current.MainPage.Navigation.PushAsync(new ThankYouPage(_jobViewModel, false));

                            UserDialogs.Instance.HideLoading();
                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                            await DisplayAlert(AppResources.TitleAlert, AppResources.AlertMessage_PleaseSelectReturnReason, AppResources.Ok);
                        }
                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                        await DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }


        /// <summary>
        /// Opens chat through Common only when the sender is an Image; any other sender is ignored.
        /// </summary>
        void ChatIcon_Clicked(object sender, EventArgs e)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "ChatIcon_Clicked", "Chat Icon Clicked", "", false);
                var image = sender as Image;
                if (image != null)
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
                Common.Instance.WriteDriverActionLog(_strModuleName, "SupportIcon_Clicked", "Support Icon Clicked", "", false);
                // Logs the tap and sends a support_clicked event naming the current screen title.
                Common.Instance.SendEventToFirebase("support_clicked", "support_screen: " + Title);

                var supportUrl = Common.Instance.GetSupportUrl();

                // The support URL is opened only when it parses as an absolute http or https URI;
                // anything else is skipped without a message.
                if (Uri.TryCreate(supportUrl, UriKind.Absolute, out Uri uriResult) && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps))
                {
                    EssentialsLauncher.OpenAsync(new Uri(supportUrl));
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Builds the checkbox rows and the initial button state from the job's orders; runs from
        /// the constructor, before the page appears.
        /// </summary>
        private void Init()
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "Init", "Initialize data for page", "", false);
            if (_jobViewModel.ListOfOrders != null && _jobViewModel.ListOfOrders.Count > 0)
            {
                // Only orders that are neither "delivered" nor already "ReturnOrder" are listed,
                // so orders handled earlier are left out.
                _orderList = _jobViewModel.ListOfOrders.Where(x => x.Status != "delivered" && x.Status != "ReturnOrder").ToList();
                if (_orderList != null && _orderList.Count > 0)
                {
                    // Falls back to the first remaining order when the passed id is not among
                    // them, and updates _currentOrderId so GetLabelAndCheckboxLayout still marks
                    // one row as current.
                    _currentOrder = _orderList.Where(x => x.OrderID == _currentOrderId).FirstOrDefault();

                    if (_currentOrder == null)
                    {
                        _currentOrder = _orderList[0];
                        _currentOrderId = _currentOrder.OrderID;
                    }
                    // Recreated here so the rows built below register into an empty list.
                    _checkBoxImageViewList = new List<CheckBoxImage>();
                    LoadDeliveryAndOrderDetails(_orderList);

                    // Reports the page name, the full unfiltered order list, the expiry flag and
                    // the reason string to Common before any selection is made.
                    Common.Instance.SetOngoingDeliveryDetails(_jobViewModel, "OrderReturnReasonPage", _jobViewModel.ListOfOrders, false, false, true, _isOrderExpired,returnCodeText: _orderReturnReasonString);

                    if (_currentOrder != null)
                    {
                        // With several remaining orders only the current one starts checked, so
                        // next order is active and return journey gray; a single order is already
                        // fully selected, so only return journey is active. Example: three
                        // remaining orders give next order white and return journey gray.
                        if (_orderList.Count > 1)
                        {
                            SetNextOrderButtonEnable();
                            SetReturnJouerneyButtonDisable();
                        }
                        else
                        {
                            SetNextOrderButtonDisable();
                            SetReturnJouerneyButtonEnable();
                        }
                    }

                }

            }
        }

        /// <summary>
        /// Loads the reason drop down.
        /// </summary>
        /// <returns>Task</returns>
        private async Task LoadReasonDropDown()
        {
            // Fills the picker from _ReturnReasonList and, when the page was opened for an
            // expired, cancelled or preset reason, hides and disables it with that reason
            // preselected and stored in _selectedReason.
            Common.Instance.WriteDriverActionLog(_strModuleName, "LoadReasonDropDown", "Load Reasons Drop Down data", "", false);

            // Picker height is 30 when the page width is unknown, otherwise 9% of it; a width of
            // 400 gives 36.
            double pickerHeight = 30;

            if (Application.Current.MainPage.Width > 0)
            {
                pickerHeight = Application.Current.MainPage.Width * 0.09;
            }

            pickerReasons.HeightRequest = pickerHeight;

            if (_ReturnReasonList != null && _ReturnReasonList.Count > 0)
            {
                var i = 0;
                int customDefaultSelectionIndex = 0;
                bool isPickerEnable = true;

                // Each reason is added by display text in list order, so picker index i matches
                // _ReturnReasonList[i], which GetReturnReason relies on.
                foreach (var item in _ReturnReasonList)
                {
                    pickerReasons.Items.Add(item.DisplayText);
                    // Reasons match by lower-cased substring. Each matching branch records its
                    // index and the loop keeps going, so if several reasons match, the last one in
                    // the list wins.
                    if (item.Reason.ToLower().Contains("order expired") && _isOrderExpired)
                    {
                        pickerReasons.IsVisible = false;
                        customDefaultSelectionIndex = i;
                        isPickerEnable = false;
                        _selectedReason = item;
                    }
                    else if (item.Reason.ToLower().Contains("cancelled by retailer") && !string.IsNullOrEmpty(_orderCancelMessage))
                    {
                        pickerReasons.IsVisible = false;
                        customDefaultSelectionIndex = i;
                        isPickerEnable = false;
                        _selectedReason = item;
                    }
                    else if (item.Reason.ToLower().Contains("cancelled by retailer") && _orderReturnReasonString.Equals("cancelled by retailer"))
                    {
                        TextInstruction.TextColor = Color.Red;
                        TextInstruction.Text = AppResources.OrderCancelInstructionMessage;
                        pickerReasons.IsVisible = false;
                        customDefaultSelectionIndex = i;
                        isPickerEnable = false;
                        _selectedReason = item;
                    }
                    else if (item.Reason.ToLower().Contains("customer unavailable") && _orderReturnReasonString.Equals("customer unavailable"))
                    {
                        pickerReasons.IsVisible = false;
                        TextInstruction.IsVisible = false;
                        _selectedReason = item;
                        customDefaultSelectionIndex = i;
                        isPickerEnable = false;

                    }
                    else if (item.Reason.ToLower().Contains("customer refusal") && _orderReturnReasonString.Equals("customer refusal"))
                    {
                        pickerReasons.IsVisible = false;
                        TextInstruction.IsVisible = false;
                        _selectedReason = item;
                        customDefaultSelectionIndex = i;
                        isPickerEnable = false;

                    }
                    i++;
                }

                // With no match the first reason is preselected and the picker stays enabled, so
                // GetReturnReason returns index 0 unless the driver changes it.
                pickerReasons.SelectedIndex = customDefaultSelectionIndex;
                pickerReasons.IsEnabled = isPickerEnable;
            }
            else
            {
                // A missing or empty reason list leaves the picker empty and shows an alert; later
                // button taps then get no reason and show the select-reason alert.
                await DisplayAlert(AppResources.TitleAlert, AppResources.OrderReturnReasonPageReasonOptionNotAvailable, AppResources.Ok);
            }
            // The picker title is set in every case.
            pickerReasons.Title = AppResources.ReturnReasonPickerTitle;
        }

        /// <summary>
        /// Adds a header label with the job id, then a select-all row before the first order, then
        /// one checkbox row per order, all into StackOrderDetails.
        /// </summary>
        private void LoadDeliveryAndOrderDetails(List<Models.Orders> returnOrders)
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "LoadDeliveryAndOrderDetails", "ReturnOrders : " + Newtonsoft.Json.JsonConvert.SerializeObject(returnOrders),"",false);
            if (returnOrders != null && returnOrders.Count > 0)
            {
                var totalOrder = returnOrders == null ? 0 : returnOrders.Count;

                Label deliveryId = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Style = (Style)Application.Current.Resources["MediumTextStyle"],
                    HorizontalTextAlignment = TextAlignment.Start,
                    VerticalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(2, 0, 0, 0)
                };

                deliveryId.Text = "Delivery Id = " + "#" + _jobViewModel.JobId;
                StackOrderDetails.Children.Add(deliveryId);

                // For two orders this adds select-all, order 1 and order 2, so
                // _checkBoxImageViewList holds the select-all entry first and a count of orders
                // plus one, which SetButtonActiveFlag relies on.
                for (int i = 0; i < totalOrder; i++)
                {
                    var deliveryDetails = returnOrders[i];
                    StackLayout slView = null;
                    var marginWidth = _width;
                    if (i == 0)
                    {
                        slView = GetLabelAndCheckboxLayout(null);
                        StackOrderDetails.Children.Add(slView);
                    }
                    slView = GetLabelAndCheckboxLayout(deliveryDetails);
                    StackOrderDetails.Children.Add(slView);
                }
            }
        }

        /// <summary>
        /// Builds one row of checkbox image and label; a null order yields the select-all row. The
        /// entry is also appended to _checkBoxImageViewList.
        /// </summary>
        private StackLayout GetLabelAndCheckboxLayout(Models.Orders orderVm = null)
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "GetLabelAndCheckboxLayout", $"Get Label And CheckboxLayout ","",false);
            var stackLayout = new StackLayout();
            // The checkbox side is 8% of the page width, e.g. 32 for a width of 400.
            var widthVariable = _width * 0.08;
            stackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(0, 10, 0, 0),
            };

            var checkRequired = new Image
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                HeightRequest = widthVariable,
                WidthRequest = widthVariable,
                Source = "check.jpg"
            };

            // Each image gets its own tap recognizer routed to Image_Click.
            var labelTapGestureRecognizer = new TapGestureRecognizer();
            labelTapGestureRecognizer.Tapped += Image_Click;
            checkRequired.GestureRecognizers.Add(labelTapGestureRecognizer);

            var label = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Style = (Style)Application.Current.Resources["MediumTextStyle"],
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(5, 0, 0, 0)
            };

            if (orderVm == null)
            {
                label.Text = AppResources.SelectAllLabel;
                checkRequired.ClassId = selectAllImageId;
            }
            else
            {
                label.Text = AppResources.ParentOrderIdPrefixLabel + " " + orderVm.PartnerOrderId;
                // Order rows use the order id as ClassId, which every selection query compares
                // with OrderID.ToString().
                checkRequired.ClassId = orderVm.OrderID.ToString();
            }

            CheckBoxImage checkBoxImage = new CheckBoxImage { ImageClassId = checkRequired.ClassId, ImageView = checkRequired };
            // The current order's row starts checked, selected and blue, and is flagged so
            // Image_Click never toggles it.
            if (checkRequired.ClassId.Equals(_currentOrderId.ToString()))
            {
                checkBoxImage.IsCurrentOrder = true;
                checkRequired.Source = "checkedbox.jpg";
                label.TextColor = (Color)Application.Current.Resources["BlueColor"];
                checkBoxImage.IsSelected = true;
            }

            _checkBoxImageViewList.Add(checkBoxImage);

            stackLayout.Children.Add(checkRequired);
            stackLayout.Children.Add(label);

            return stackLayout;
        }

        private void SubscribeMessage()
        {
            // Unsubscribes first so repeated calls leave only one "StartCountDown" handler
            // registered for this page.
            UnsubscribeMessage();

            MessagingCenter.Subscribe<IntentMessage>(this, "StartCountDown", (message) =>
            {
                // The payload is cast to TimeSpan, so any other type throws; it is formatted as
                // two-digit minutes and seconds, e.g. 125 seconds gives "02:05".
                TimeSpan timeSpan = (TimeSpan)(message.Result);
                var timerText = timeSpan.Minutes.ToString("D2") + ":" + timeSpan.Seconds.ToString("D2");
            });
        }

        /// <summary>
        /// Unsubscribes the message.
        /// </summary>
        private void UnsubscribeMessage()
        {
            MessagingCenter.Unsubscribe<IntentMessage>(this, "StartCountDown");
        }
        /// <summary>
        /// Slects all check box action.
        /// </summary>
        private void SlectAllCheckBoxAction(bool isSelect)
        {
            // isSelect carries the select-all image's state before the tap: true unchecks every
            // row except the current order, false checks every row including select-all. The
            // button colours are rewritten on each pass through the loop.
            Common.Instance.WriteDriverActionLog(_strModuleName, nameof(SlectAllCheckBoxAction), "Select All Check Boxes", "", false);
            if (_checkBoxImageViewList != null && _checkBoxImageViewList.Count > 0)
            {

                foreach (var checkBoxImage in _checkBoxImageViewList)
                {
                    if (isSelect)
                    {
                        if (!checkBoxImage.IsCurrentOrder)
                        {
                            checkBoxImage.ImageView.Source = "check.jpg";

                            SetNextOrderButtonDisable();
                            SetReturnJouerneyButtonDisable();
                        }
                        else
                        {
                            checkBoxImage.ImageView.Source = "checkedbox.jpg";
                            SetNextOrderButtonDisable();
                            SetReturnJouerneyButtonEnable();
                        }
                    }
                    else
                    {
                        checkBoxImage.ImageView.Source = "checkedbox.jpg";
                        SetNextOrderButtonDisable();
                        SetReturnJouerneyButtonEnable();
                    }
                }
            }
        }
        /// <summary>
        /// Slects the clicked check box action.
        /// </summary>
        private void SlectClickedCheckBoxAction()
        {
            // Clears the select-all flag and image whenever at least one order row is unselected;
            // it never sets select-all back on.
            Common.Instance.WriteDriverActionLog(_strModuleName, "SlectClickedCheckBoxAction", "Select Clicked Check Box", "", false);
            if (_checkBoxImageViewList != null && _checkBoxImageViewList.Count > 0)
            {
                var notSelectedList = _checkBoxImageViewList.Where(x => x.ImageClassId != selectAllImageId && !x.IsSelected).ToList();
                if (notSelectedList != null && notSelectedList.Count > 0)
                {
                    var allSelsectedCheckBoxImage = _checkBoxImageViewList.Where(x => x.ImageClassId == selectAllImageId).FirstOrDefault();

                    if (allSelsectedCheckBoxImage != null)
                    {
                        allSelsectedCheckBoxImage.IsSelected = false;

                        allSelsectedCheckBoxImage.ImageView.Source = "check.jpg";
                    }
                }
            }
        }

        private void SetNextOrderButtonEnable()
        {
            // Buttons are not disabled in this code; white text marks them active and gray
            // inactive, and the click handlers return early on gray.
            btnNextOrder.TextColor = Color.White;
        }
        private void SetNextOrderButtonDisable()
        {
            btnNextOrder.TextColor = Color.Gray;
        }
        private void SetReturnJouerneyButtonEnable()
        {
            btnStartReturnJourney.TextColor = Color.White;
        }
        private void SetReturnJouerneyButtonDisable()
        {
            btnStartReturnJourney.TextColor = Color.Gray;
        }

        private void SetButtonActiveFlag()
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, nameof(SetButtonActiveFlag), "Set Button Active Flag", "", false);
            // Decides the buttons from the order rows left unselected. The list also holds the
            // select-all entry, so Count - 1 is the number of orders: all unselected turns both
            // gray, some unselected makes next order active, none makes only return journey
            // active. Example: three orders (Count 4) with one unselected give next order white
            // and return journey gray.
            var notSelectedOrders = _checkBoxImageViewList.Where(x => !x.IsSelected && x.ImageClassId != selectAllImageId).ToList();
            if (notSelectedOrders.Count > 0)
            {
                if (notSelectedOrders.Count == _checkBoxImageViewList.Count - 1)
                {
                    SetNextOrderButtonDisable();
                    SetReturnJouerneyButtonDisable();
                }
                else
                {
                    SetNextOrderButtonEnable();
                    SetReturnJouerneyButtonDisable();
                }
            }
            else
            {
                SetNextOrderButtonDisable();
                SetReturnJouerneyButtonEnable();
            }
        }

        private async Task SetOrderStatus()
        {
            // Marks every checked order "ReturnOrder" in both the job's full list and the filtered
            // _orderList, and moves each of the job's matching orders' event status through the
            // location timer.
            Common.Instance.WriteDriverActionLog(_strModuleName, nameof(SetOrderStatus), "Set Order Status", "", false);

            var selectedOrders = _checkBoxImageViewList.Where(x => x.IsSelected && x.ImageClassId != selectAllImageId).ToList();
            if (_orderList != null && _orderList.Count > 0)
            {
                foreach (var item in _jobViewModel.ListOfOrders.Where(a => selectedOrders.Any(b => a.OrderID.ToString() == b.ImageClassId)))
                {
                    item.Status = "ReturnOrder";
                    // Passes an empty string as the last argument for every order.
                    UpdateDriverLocationBeconTimer.Instance.ChangeOrderEventStatusToInGeofence(item.OrderID, _jobViewModel, string.Empty);
                }

                foreach (var item in _orderList.Where(a => selectedOrders.Any(b => a.OrderID.ToString() == b.ImageClassId)))
                {
                    item.Status = "ReturnOrder";
                }
            }
            // Always waits 60 ms before returning, even when nothing was changed.
            await Task.Delay(60);
        }

        private async Task ReturnStartedEventForReturnOrders()
        {
            // Sends one return_started event per checked order and, when the server reports
            // success, fires return_enroute_to_store for that order; a failed status is only
            // written to the output log, and a null response is skipped.
            var selectedOrders = _checkBoxImageViewList.Where(x => x.IsSelected && x.ImageClassId != selectAllImageId).ToList();

            var orders = _jobViewModel.ListOfOrders.Where(a => selectedOrders.Any(b => a.OrderID.ToString() == b.ImageClassId));
            foreach (var item in orders)
            {
                // Without a known position both coordinates are sent as "0".
                var lattitude = App.UserCurrentLocation == null ? "0" : App.UserCurrentLocation.Latitude.ToString();
                var longitude = App.UserCurrentLocation == null ? "0" : App.UserCurrentLocation.Longitude.ToString();

                var jobReturnReason = "Return reason: " + _jobViewModel.ReturnReason;

                var dateTime = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);

                Common.Instance.WriteDriverActionLog(_strModuleName, nameof(ReturnStartedEventForReturnOrders), "baseUrl/Event", "ReturenStarted :"
                    + "return_startedJobID : " + item.JobID.ToString() +
                    "DriverdID : " + App.CurrentDriver.Driverid.ToString() +
                    "OrderID : " + item.OrderID.ToString() +
                    "JobReturnReason : " + jobReturnReason +
                    "DateTime : " + dateTime +
                    "Lattitude : " + lattitude +
                    "Longitude : " + longitude,false);

                // Uses each order's own JobID but passes _currentOrder as a later argument for
                // every order.
                var eventResponse = await RestService.Instance.JobEvents_ResponseAsync("return_started",
                                                                  item.JobID,
                                                                  App.CurrentDriver.Driverid,
                                                                  item.OrderID,
                                                                  jobReturnReason,
                                                                  dateTime,
                                                                  App.CurrentDriver.DriverToken, lattitude,
                                                                  longitude, "", "", "", _currentOrder, _jobViewModel);

                if (eventResponse != null)
                {
                    Common.Instance.WriteDriverActionLog(_strModuleName, nameof(ReturnStartedEventForReturnOrders), "baseUrl/Event", "eventResponse :" + Newtonsoft.Json.JsonConvert.SerializeObject(eventResponse), false);


                    if (eventResponse.Status)
                    {
                        await UpdateDriverLocationBeconTimer.Instance.FireEnrouteEvent("return_enroute_to_store", item, _jobViewModel);
                    }
                    else
                    {
                        Common.Instance.WriteOutputLog("Event not fired :return_started OrderId=" + item.OrderID.ToString());
                    }
                }
            }
        }

        private List<Models.Orders> GetSelectedOrderList()
        {
            // Returns the checked orders from _orderList by matching ClassId strings against
            // OrderID; the result is empty when nothing is checked or _orderList is empty.
            var responseList = new List<Models.Orders>();

            var selectedOrders = _checkBoxImageViewList.Where(x => x.IsSelected && x.ImageClassId != selectAllImageId).ToList();

            if (_orderList != null && _orderList.Count > 0)
            {
                responseList = _orderList.Where(a => selectedOrders.Any(b => a.OrderID.ToString() == b.ImageClassId)).ToList();
            }
            Common.Instance.WriteDriverActionLog(_strModuleName, nameof(GetSelectedOrderList), "Orders :" + Newtonsoft.Json.JsonConvert.SerializeObject(responseList),"",false);
            return responseList;
        }

        private Models.ReturnReason GetReturnReason()
        {
            // Maps the picker's SelectedIndex into _ReturnReasonList; an index of -1 or one past
            // the end throws, and the catch turns that into null so callers show the select-reason
            // alert.
            Models.ReturnReason result = null;
            try
            {
                if (_ReturnReasonList != null && _ReturnReasonList.Count > 0)
                {
                    result = _ReturnReasonList[pickerReasons.SelectedIndex];
                }
            }
            catch (Exception)
            {
                result = null;
            }

            Common.Instance.WriteDriverActionLog(_strModuleName, "GetReturnReason", "result :" + Newtonsoft.Json.JsonConvert.SerializeObject(result),"",false);
            return result;
        }

        private async Task CustomerRefusedEventGenration(List<Models.Orders> list)
        {
            // Sends one customer_refused event per order in the list, using the job's integer id;
            // an unsuccessful response only has its first error message logged, and the loop moves
            // on to the next order.
            if (list != null && list.Count > 0)
            {
                foreach (var item in list)
                {
                    var jobReturnReason = "Return reason: " + _jobViewModel.ReturnReason;

                    var dateTime = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);

                    var lattitude = App.UserCurrentLocation == null ? "0" : Convert.ToString(App.UserCurrentLocation.Latitude);
                    var longitude = App.UserCurrentLocation == null ? "0" : Convert.ToString(App.UserCurrentLocation.Longitude);
                    var eventResponse = await RestService.Instance.JobEvents_ResponseAsync("customer_refused",
                                                                    _jobViewModel.JobIdInt,
                                                                    App.CurrentDriver.Driverid,
                                                                    item.OrderID,
                                                                    jobReturnReason,
                                                                    dateTime,
                                                                    App.CurrentDriver.DriverToken, lattitude,
                                                                    longitude, "",
                                                                    "",
                                                                    "", _currentOrder, _jobViewModel);

                    Common.Instance.WriteDriverActionLog(_strModuleName, "CustomerRefusedEventGenration - JobEventsAsync", "eventResponse :" + Newtonsoft.Json.JsonConvert.SerializeObject(eventResponse),"",false);

                    if (eventResponse != null && !eventResponse.Status)
                    {
                        var eventMessage = "";
                        if (eventResponse.Errors != null && eventResponse.Errors.Count > 0)
                        {
                            eventMessage = eventResponse.Errors[0].Message;
                            Common.Instance.WriteOutputLog("customer_refused Error: " + eventMessage);
                        }
                    }
                }
            }
        }
    }
}
