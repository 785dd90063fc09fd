/*
 * Lets a driver pick why an order could not be handed over normally, then closes that order on the
 * server. The chosen reason lives in _selectedReason, copied from the ClassId of the image that is
 * marked as selected; the constructor preselects customer unreachable. One shared
 * TapGestureRecognizer is attached to every reason label in the constructor, while its Tapped
 * handler is hooked in OnAppearing and unhooked in OnDisappearing. On Continue,
 * btnCloseOrder_Click checks location permission and network, branches on the order's workflow
 * code for the chosen reason, and when closing is allowed sends a "close_order" event followed by
 * a "delivered" event. In retailer-cancel mode back navigation is blocked, and Continue takes a
 * separate path that closes the order, stops the location beacon timer and deletes the
 * ongoing-delivery record.
 */
using Acr.UserDialogs;
using DranoZo.Helper;
using DranoZo.Helper.Geolocalisation;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.Services;
using DranoZo.ViewModels;
using System;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CloseOrderReturnReason : ContentPage
    {
        private CloseOrderReturnReasonViewModel vm;
        /// <summary>
        /// Module name passed with exception mails, screen tracking and the driver action log, so
        /// their entries can be traced to this page.
        /// </summary>
        private readonly string _strModuleName = "CloseOrderReturnReason";
        /// <summary>
        /// Holds the ClassId of the selected reason image, which is an AppResources value.
        /// btnCloseOrder_Click compares it against the same resources and sends it as the reason
        /// with both job events.
        /// </summary>
        private string _selectedReason;
        /// <summary>
        /// Job and order are assigned only when both constructor arguments are non-null; otherwise
        /// they keep their defaults.
        /// </summary>
        private JobViewModel _jobViewModel;
        private Orders _currentOrder;
        /// <summary>
        /// Copied from JobIdInt and sent as the job id with both the close_order and delivered
        /// events.
        /// </summary>
        private int _jobId;
        private double _screenWidth;
        /// <summary>
        /// Switches the page into a mode with no back navigation and a separate Continue path.
        /// </summary>
        private bool _isRetailerCancel = false;
        /// <summary>
        /// A single recognizer is shared by all seven reason labels; RadioButton_LabelTapped tells
        /// them apart by the sender's text.
        /// </summary>
        private TapGestureRecognizer SettingsMenu_tap;
        private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);
        /// <summary>
        /// True after construction, so OnAppearing saves the ongoing delivery details only on the
        /// first appearance and not when the page reappears after a pushed page is popped.
        /// </summary>
        private bool IsConstructorCall;
        /// <summary>
        /// Default used when no job or order is passed. It also formats the age label text, and the
        /// label tap handler rebuilds that text with the same value to recognise the tap, so both
        /// must see the same number.
        /// </summary>
        private int _legaldrinkingAge = 21;
        /// <summary>
        /// Builds the page: localizes the labels, stores each reason's resource key in its image's
        /// ClassId, wires the labels to the shared recognizer, preselects customer unreachable and
        /// loads the order data. Any exception is mailed and swallowed, so the page can still open
        /// with only part of this setup done.
        /// </summary>
        public CloseOrderReturnReason(JobViewModel jvm, Orders OrderData, bool IsRetailerCancel)
        {
            try
            {
                InitializeComponent();
                Title = AppResources.ProblemWithOrder;
                // Hides the navigation-bar back button in retailer-cancel mode; the hardware back
                // button is handled in OnBackButtonPressed.
                if (IsRetailerCancel)
                    NavigationPage.SetHasBackButton(this, false);
                lblLeftatPackageTitle.Text = AppResources.LeftPackageTitle;
                lblswtchPackageContents.Text = AppResources.PackageContentsMissingDescription;
                lblswtchPackageDamage.Text = AppResources.PackageDamageDescription;
                lblswtchCustomerUnreachable.Text = AppResources.CustomerUnreachableDescription;
                lblLeftatfrontdoor.Text = AppResources.ReasonLeftAtFrontDoor;
                lblLeftwithsomeoneElse.Text = AppResources.ReasonLeftWithSomeoneElse;
                lblLeftatfrontdesk.Text = AppResources.ReasonLeftAtFrontdesk;
                btnCloseOrder.Text = AppResources.LabelContinue;
                // ClassId carries the reason key rather than the display text. RadioButtonTapped
                // copies it into _selectedReason, and btnCloseOrder_Click matches against these
                // same keys.
                imgPackageContents.ClassId = AppResources.PackageContents;
                imgPackageDamage.ClassId = AppResources.PackageDamage;
                imgCustomerUnreachable.ClassId = AppResources.CustomerUnreachable;
                imgLeftatfrontdoor.ClassId = AppResources.LeftAtFrontDoor;
                imgLeftwithsomeoneElse.ClassId = AppResources.LeftWithSomeoneElse;
                imgLeftatfrontdesk.ClassId = AppResources.LeftAtFrontdesk;
                imgAgeVerification.ClassId = AppResources.NotOverLegalAge;
                // Tapped is subscribed in OnAppearing and removed in OnDisappearing, so the
                // handler is attached only while the page is shown.
                SettingsMenu_tap = new TapGestureRecognizer();
                lblswtchPackageContents.GestureRecognizers.Add(SettingsMenu_tap);
                lblswtchPackageDamage.GestureRecognizers.Add(SettingsMenu_tap);
                lblswtchCustomerUnreachable.GestureRecognizers.Add(SettingsMenu_tap);
                lblLeftatfrontdoor.GestureRecognizers.Add(SettingsMenu_tap);
                lblLeftwithsomeoneElse.GestureRecognizers.Add(SettingsMenu_tap);
                lblLeftatfrontdesk.GestureRecognizers.Add(SettingsMenu_tap);
                lblAgeVerification.GestureRecognizers.Add(SettingsMenu_tap);
                IsConstructorCall = true;
                _isRetailerCancel = IsRetailerCancel;
                // Preselection keeps the image and the reason in step, so pressing Continue
                // without any tap runs the customer-unreachable workflow.
                imgCustomerUnreachable.Source = "radiobuttongreen.png";
                _selectedReason = AppResources.CustomerUnreachable;
                // Called with false here; workflow code "2" in btnCloseOrder_Click calls it with
                // true.
                SetReturnOptionsView(false, _isRetailerCancel);
                vm = new CloseOrderReturnReasonViewModel();
                BindingContext = vm;
                if (jvm != null && OrderData != null)
                {
                    _jobViewModel = jvm;
                    _currentOrder = OrderData;
                    SetAlcoholCheckView();
                    _jobId = _jobViewModel.JobIdInt;
                    // The slide label ends with the order's OrderWithoutPartnerID, e.g. the
                    // localized prefix followed by a space and that id.
                    label_SlideToCompleteOrder.Text = $"{AppResources.OrderDropConfirmationSlideToComplete} " +
                        $"{_currentOrder.OrderWithoutPartnerID}";
                    // Replaces the default of 21 with the age derived from the job view model.
                    _legaldrinkingAge = GetLeagalDrinkingAge(jvm);
                }
                // Formatted only after the age is final; RadioButton_LabelTapped formats the same
                // string again to detect taps on this label.
                lblAgeVerification.Text = string.Format(AppResources.ReasonAgeVerification, _legaldrinkingAge);
                // If there is no main page, or its width is zero or less, the comparison is false
                // and the fixed height of 100 is used. Example: a width of 400 gives a comment box
                // height of 400 * 0.47 = 188.
                if (Application.Current?.MainPage?.Width > 0)
                {
                    _screenWidth = Application.Current.MainPage.Width;
                    edtComment.HeightRequest = _screenWidth * 0.47;
                }
                else
                    edtComment.HeightRequest = 100;
                // The comment editor stays hidden until RadioButtonTapped selects a reason equal
                // to DspOtherReason.
                edtComment.IsVisible = false;
                BtnTakePhoto.Text = AppResources.lblTakeDeliveryPhoto;
                lblDeliveryUnattentedTakePhoto.IsVisible = false;
                lblDeliveryUnattentedTakePhoto.Text = AppResources.DeliveryUnattentedTakePhoto;
                App.eventTracker.SendScreenName(this.Title, _strModuleName);
            }
            catch (Exception ex)
            {
                // Exceptions are reported and not rethrown, so construction always completes.
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Runs as async void; every exception is caught inside so none escapes to the caller.
        /// </summary>
        protected async override void OnAppearing()
        {
            try
            {
                base.OnAppearing();
                // Subscribed on each appearance and removed in OnDisappearing, which keeps the
                // handler from being attached twice.
                SettingsMenu_tap.Tapped += RadioButton_LabelTapped;
                // Only on the first appearance, saves the ongoing delivery state:
                // "OrderDetailsPage" in retailer-cancel mode, otherwise "OrderProofPage". The flag
                // is cleared afterwards so later appearances skip this.
                if (IsConstructorCall)
                {
                    if (_isRetailerCancel)
                        await Common.Instance.SetOngoingDeliveryDetails(_jobViewModel, "OrderDetailsPage",
                            _jobViewModel.ListOfOrders, false, false, true, false);
                    else
                        await Common.Instance.SetOngoingDeliveryDetails(_jobViewModel, "OrderProofPage",
                            _jobViewModel.ListOfOrders, false, false, true, false);
                    IsConstructorCall = false;
                }
            }
            catch (Exception ex)
            {
                // Cleared on failure too, so saving is not retried on later appearances.
                IsConstructorCall = false;
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            SettingsMenu_tap.Tapped -= RadioButton_LabelTapped;
        }

        /// <summary>
        /// Returning true consumes the hardware back press in retailer-cancel mode. The alert is
        /// queued on the main thread because this override must return synchronously and cannot
        /// await it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (_isRetailerCancel)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlert(AppResources.TitleAlert, AppResources.CompleteDeliveryMessage,
                    AppResources.Ok);
                });
                return true;
            }
            else
                return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Validates permission, selection and network, then either resolves the order through its
        /// workflow or closes it with a close_order event followed by a delivered event.
        /// </summary>
        private async void btnCloseOrder_Click(object sender, EventArgs e)
        {
            try
            {
                // Starts true. The workflow branches clear it when the order goes to the return
                // page, when return options are shown, or when the code is unrecognised. Reasons
                // outside the three checked groups, such as left at the front door, keep it true
                // and close directly.
                bool isAllowCloseOrder = true;
                // The permission result is stored in the app-wide flag as well as used here.
                App.IslocationPermissionAllow = await GeoEssentials.Instance.GetLocationWhileUsingAppPermissionStatus();
                if (App.IslocationPermissionAllow)
                {
                    // Retailer cancel skips the reason and network checks. The loading dialog is
                    // hidden after the last step, or by the catch block if a step throws.
                    if (_isRetailerCancel)
                    {
                        UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                        await CloseOrderEventOnRetailerCancel();
                        UpdateDriverLocationBeconTimer.Instance.StopLocationBeconTimer();
                        await App.Database.OngoingDeliveryRepository.DeleteOngoingDeliveryRecord();
                        UserDialogs.Instance.HideLoading();
                        return;
                    }
                    // Empty only if the selected image had an empty ClassId, since the constructor
                    // preselects a reason.
                    if (string.IsNullOrEmpty(_selectedReason))
                    {
                        await DisplayAlert(AppResources.TitleAlert, AppResources.SelectOneOption, AppResources.Ok);
                        return;
                    }
                    if (EssentialHelper.Instance.IsNetworkAvailable())
                    {
                        // Workflow codes: "0" asks for confirmation and may push the return page,
                        // but never closes here; "1" announces disposal and continues to close;
                        // "2" shows the return options; any other value stops.
                        if (_selectedReason.Equals(AppResources.CustomerUnreachable))
                        {
                            switch (_currentOrder.CustomerUnavailableWorkflow)
                            {
                                case "0":
                                    //show your alert "This order will be returned"
                                    if (await DisplayAlert(AppResources.TitleAlert, AppResources.ReturnOrderConfirmMessage,
                                        AppResources.FlagYes, AppResources.FlagNo))
                                        await Application.Current.MainPage.Navigation.PushAsync(new OrderReturnReasonPage(_jobViewModel, _currentOrder.OrderID, false, "", "customer unavailable"));
                                    isAllowCloseOrder = false;
                                    break;
                                case "1":
                                    //show your alert "This order will be disposed".
                                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert,
                                        AppResources.MsgDisposeOrder, AppResources.Ok);
                                    break;
                                case "2":
                                    SetReturnOptionsView(true, _isRetailerCancel);
                                    isAllowCloseOrder = false;
                                    break;
                                default:
                                    isAllowCloseOrder = false;
                                    break;
                            }
                        }
                        else if (_selectedReason.Equals(AppResources.PackageContents)
                            || _selectedReason.Equals(AppResources.PackageDamage))
                        {
                            // Missing contents and damage share CustomerRefusedDeliveryWorkflow.
                            // There is no "2" case here, so "2" lands in the default branch and
                            // stops.
                            switch (_currentOrder.CustomerRefusedDeliveryWorkflow)
                            {
                                case "0":
                                    //show your alert "This order will be returned"
                                    if (await DisplayAlert(AppResources.TitleAlert, AppResources.ReturnOrderConfirmMessage,
                                        AppResources.FlagYes, AppResources.FlagNo))
                                        await Application.Current.MainPage.Navigation.PushAsync(new OrderReturnReasonPage(_jobViewModel, _currentOrder.OrderID, false, "", "customer refusal"));
                                    isAllowCloseOrder = false;
                                    break;
                                case "1":
                                    //show your alert "This order will be disposed".
                                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert,
                                        AppResources.MsgDisposeOrder, AppResources.Ok);
                                    break;
                                default:
                                    isAllowCloseOrder = false;
                                    break;
                            }
                        }
                        else if (_selectedReason.Equals(AppResources.NotOverLegalAge))
                        {
                            // A null code is replaced on the order with an empty string; either
                            // value reaches the default branch and stops.
                            if (_currentOrder.CustomerIsNotOverLegalAgeWorkflow == null)
                                _currentOrder.CustomerIsNotOverLegalAgeWorkflow = "";
                            switch (_currentOrder.CustomerIsNotOverLegalAgeWorkflow)
                            {
                                case "0":
                                    //show your alert "This order will be returned"
                                    if (await DisplayAlert(AppResources.TitleAlert, AppResources.ReturnOrderConfirmMessage,
                                        AppResources.FlagYes, AppResources.FlagNo))
                                        await Application.Current.MainPage.Navigation.PushAsync(new OrderReturnReasonPage(_jobViewModel, _currentOrder.OrderID, false, "", "customer refusal"));
                                    isAllowCloseOrder = false;
                                    break;
                                case "1":
                                    //show your alert "This order will be disposed".
                                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert,
                                        AppResources.MsgDisposeOrder, AppResources.Ok);
                                    break;
                                default:
                                    isAllowCloseOrder = false;
                                    break;
                            }
                        }
                        // Reached with a true flag only for workflow "1" or for reasons not
                        // matched above.
                        if (isAllowCloseOrder)
                        {
                            UserDialogs.Instance.ShowLoading(AppResources.MsgLoading);
                            // Uploads the contactless delivery proof, tagged
                            // "contactlessdeliveryproof", before either event is sent.
                            _jobViewModel.UploadContactLessDeliveryProof("contactlessdeliveryproof", _currentOrder, _jobViewModel);
                            var driverlocation = await GeoEssentials.Instance.GetDriverCurrentLocation(false);
                            // Without a location fix, "0" is sent for both coordinates.
                            // Convert.ToString formats with the current culture.
                            string latitude = (driverlocation != null ? Convert.ToString(driverlocation.Latitude) : "0");
                            string longitude = (driverlocation != null ? Convert.ToString(driverlocation.Longitude) : "0");
                            string datetime = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);
                            bool isOrderDelivered = true;
                            // Sends close_order with the order id and the selected reason key.
                            var eventResponse = await RestService.Instance.JobEvents_ResponseAsync("close_order", _jobId, App.CurrentDriver.Driverid,
                                _currentOrder.OrderID, _selectedReason, datetime, App.CurrentDriver.DriverToken, latitude,
                                longitude, "", "", "", _currentOrder, _jobViewModel);
                            // isOrderDelivered starts true, so only a null response stops here.
                            // Every non-null response goes on to the delivered event, whether the
                            // status is true, an OrderStatus is present, or errors come back.
                            if (eventResponse == null)
                            {
                                isOrderDelivered = false;
                                UserDialogs.Instance.HideLoading();
                            }
                            else if (eventResponse.Status)
                            {
                                isOrderDelivered = true;
                                // The local order and the job view model are marked delivered
                                // before the beacon timer is given the updated event data.
                                if (_currentOrder != null)
                                {
                                    _currentOrder.Status = "delivered";
                                    _jobViewModel.updateOrderStatus(_jobViewModel, _currentOrder.OrderID, "delivered");
                                }
                                UpdateDriverLocationBeconTimer.Instance.UpdatedOrderEventStatusData(_jobViewModel);
                            }
                            else if (eventResponse.Result != null && !string.IsNullOrEmpty(eventResponse.Result.OrderStatus))
                            {
                                if (eventResponse.Result.OrderStatus.Equals("delivered"))
                                    isOrderDelivered = true;
                            }
                            else
                            {
                                // The error is shown to the driver, but the delivered event is
                                // still sent afterwards.
                                isOrderDelivered = true;
                                string errorString = string.Empty;
                                if (eventResponse.Errors != null && eventResponse.Errors.Count > 0)
                                    errorString = Common.Instance.GetValueFromKeyError(eventResponse.Errors);
                                else
                                    errorString = Common.Instance.GetValueFromKeyMessage(eventResponse.KeyMessage);
                                UserDialogs.Instance.HideLoading();
                                if (!string.IsNullOrEmpty(errorString))
                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleError, errorString,
                                        AppResources.Ok);
                            }
                            if (isOrderDelivered)
                            {
                                // A fresh timestamp is taken after the close_order round trip, so
                                // the two events do not share the earlier value.
                                datetime = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);//Unique date time 
                                // The delivered event passes 0 as the order id, unlike
                                // close_order, which passes the order id.
                                var dropEventResponse = await RestService.Instance.JobEvents_ResponseAsync("delivered", _jobId, App.CurrentDriver.Driverid,
                                     0, _selectedReason, datetime, App.CurrentDriver.DriverToken, latitude,
                                     longitude, "", "", "", _currentOrder, _jobViewModel);
                                // The serialized response is logged even when it is null.
                                Common.Instance.WriteDriverActionLog(_strModuleName, "btnCloseOrder_Click - JobEventsAsync",
                        "eventResponse :" + Common.Instance.JsonConvertSerializeObject(dropEventResponse), "close_order");
                                if (dropEventResponse != null)
                                {
                                    // On success the follow-up work is handed to
                                    // DeliveryDeliveredEventSuccessResponseAction; the loading
                                    // dialog is not hidden in this branch.
                                    if (dropEventResponse.Status)
                                        await DeliveryDeliveredEventSuccessResponseAction(dropEventResponse, _jobViewModel);
                                    else
                                    {
                                        string errorString = string.Empty;
                                        if (dropEventResponse.Errors != null && dropEventResponse.Errors.Count > 0)
                                            errorString = Common.Instance.GetValueFromKeyError(dropEventResponse.Errors);
                                        else
                                            errorString = Common.Instance.GetValueFromKeyMessage(dropEventResponse.KeyMessage);
                                        UserDialogs.Instance.HideLoading();
                                        if (!string.IsNullOrEmpty(errorString))
                                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleError, errorString,
                                                AppResources.Ok);
                                    }
                                }
                                else
                                    UserDialogs.Instance.HideLoading();
                            }
                        }
                    }
                    else
                    {
                        // Without a network connection nothing is sent, and the driver is alerted.
                        UserDialogs.Instance.HideLoading();
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                    }
                }
                else
                {
                    // Location permission is required before any event is sent; a permission
                    // message is shown instead.
                    string message = Common.Instance.GetLocationPermissionMessage();
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, message, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                // Hides any loading dialog shown before the exception, so it cannot stay on
                // screen.
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Handles taps whose sender is an Image and ignores any other sender. It resets all seven
        /// images to the outline icon, marks the sender, and takes the reason from its ClassId.
        /// </summary>
        private void RadioButtonTapped(object sender, EventArgs e)
        {
            Image selectedRadioButton = sender as Image;
            if (selectedRadioButton != null)
            {
                imgPackageContents.Source = "circleoutline.png";
                imgPackageDamage.Source = "circleoutline.png";
                imgCustomerUnreachable.Source = "circleoutline.png";
                imgLeftatfrontdoor.Source = "circleoutline.png";
                imgLeftatfrontdesk.Source = "circleoutline.png";
                imgLeftwithsomeoneElse.Source = "circleoutline.png";
                imgAgeVerification.Source = "circleoutline.png";
                selectedRadioButton.Source = "radiobuttongreen.png";
                _selectedReason = selectedRadioButton.ClassId;
                // Only DspOtherReason shows the comment editor. Any other reason clears and hides
                // it, so text typed for an earlier choice is not kept.
                if (!string.IsNullOrEmpty(_selectedReason) && _selectedReason.Equals(AppResources.DspOtherReason))
                    edtComment.IsVisible = true;
                else
                {
                    edtComment.Text = "";
                    edtComment.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Labels carry only display text, so the tapped label is matched against the same
        /// localized strings set in the constructor to find its image and ClassId.
        /// </summary>
        private void RadioButton_LabelTapped(object sender, EventArgs e)
        {
            try
            {
                Label selectedRadioButton = sender as Label;
                // Taps on labels with empty text are ignored and leave the selection untouched.
                if (selectedRadioButton != null && !string.IsNullOrEmpty(selectedRadioButton.Text))
                {
                    // Every image is reset first. If the text then matches no reason, all seven
                    // show the outline icon while _selectedReason keeps its previous value.
                    imgPackageContents.Source = "circleoutline.png";
                    imgPackageDamage.Source = "circleoutline.png";
                    imgCustomerUnreachable.Source = "circleoutline.png";
                    imgLeftatfrontdoor.Source = "circleoutline.png";
                    imgLeftatfrontdesk.Source = "circleoutline.png";
                    imgLeftwithsomeoneElse.Source = "circleoutline.png";
                    imgAgeVerification.Source = "circleoutline.png";
                    if (selectedRadioButton.Text.Equals(AppResources.PackageContentsMissingDescription))
                    {
                        imgPackageContents.Source = "radiobuttongreen.png";
                        _selectedReason = imgPackageContents.ClassId;
                    }
                    else if (selectedRadioButton.Text.Equals(AppResources.PackageDamageDescription))
                    {
                        imgPackageDamage.Source = "radiobuttongreen.png";
                        _selectedReason = imgPackageDamage.ClassId;
                    }
                    else if (selectedRadioButton.Text.Equals(AppResources.CustomerUnreachableDescription))
                    {
                        imgCustomerUnreachable.Source = "radiobuttongreen.png";
                        _selectedReason = imgCustomerUnreachable.ClassId;
                    }
                    else if (selectedRadioButton.Text.Equals(AppResources.ReasonLeftAtFrontDoor))
                    {
                        imgLeftatfrontdoor.Source = "radiobuttongreen.png";
                        _selectedReason = imgLeftatfrontdoor.ClassId;
                    }
                    else if (selectedRadioButton.Text.Equals(AppResources.ReasonLeftWithSomeoneElse))
                    {
                        imgLeftwithsomeoneElse.Source = "radiobuttongreen.png";
                        _selectedReason = imgLeftwithsomeoneElse.ClassId;
                    }
                    else if (selectedRadioButton.Text.Equals(AppResources.ReasonLeftAtFrontdesk))
                    {
                        imgLeftatfrontdesk.Source = "radiobuttongreen.png";
                        _selectedReason = imgLeftatfrontdesk.ClassId;
                    }
                    else 
                    {
                        // The age label text depends on _legaldrinkingAge, so it is rebuilt with
                        // the same format string. For example, with 21 the result is
                        // ReasonAgeVerification formatted with 21, exactly as set in the
                        // constructor.
                        var strNotOverLegalAge = string.Format(AppResources.ReasonAgeVerification,_legaldrinkingAge);

                        if (selectedRadioButton.Text.Equals(strNotOverLegalAge))
                        {
                            imgAgeVerification.Source = "radiobuttongreen.png";
                            _selectedReason = imgAgeVerification.ClassId;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are reported and swallowed, leaving the selection as the reset above
                // left it.
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
    }
}
