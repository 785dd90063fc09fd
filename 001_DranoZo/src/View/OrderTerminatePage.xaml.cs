/*
 * Shows a resume screen for an interrupted delivery, built from a saved ongoing-delivery record,
 * and lets the driver either resume it or close out the first order with a chosen reason. The
 * constructor copies the record's screen, beacon and expiry flags into fields and builds the view
 * model. When the order counts as picked, it also binds the first order to the complete button. On
 * first appearance the page fetches the location and reports the recovery to the server. The radio
 * handler stores a reason, the complete handler sends it as an abnormal-termination event, and
 * SetResumeButtonText sets the resume button's text, which then decides where that button leads.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using DranoZo.Helper;
using DranoZo.Helper.Geolocalisation;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.Services;
using DranoZo.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderTerminatePage : ContentPage
    {
        JobViewModel _jobViewModel;
        double _width = 0;
        OngoingDelivery _pendingDelivery;
        /// <summary>
        /// Module name attached to every log entry and exception mail from this page.
        /// </summary>
        string _strModuleName = "OrderTerminatePage";
        OrderTerminatePageViewModel viewModel;
        /// <summary>
        /// Set by the constructor and cleared by the first OnAppearing, so the first-appearance
        /// work runs once per page instance.
        /// </summary>
        bool _isConstructorCall = true;
        /// <summary>
        /// These flags are copied from the pending delivery and handed back unchanged to ResumePage
        /// and SetOngoingDeliveryDetails.
        /// </summary>
        bool _isEnrouteToDeliveryBeconRunning = false;
        bool _isOrderExpired = false;
        /// <summary>
        /// Saved screen name passed on when resuming or persisting; it stays empty unless the
        /// constructor had both a job and a pending delivery.
        /// </summary>
        string _resumeScreen = string.Empty;
        /// <summary>
        /// The resume button's text is compared against these two values, so the text itself
        /// records whether the button resumes the delivery or returns to the dashboard. The two
        /// resource strings must therefore differ.
        /// </summary>
        private string _backtoDashboard = AppResources.OrderTerminationBackToDashboard, _resumeDelivery = AppResources.OrderTerminationResumeDelivery;
        /// <summary>
        /// Fixed English reason texts rather than resources. RadioButtonTapped stores one of them
        /// in _strSelectedOption, and the complete handler sends it to the server as the event
        /// reason.
        /// </summary>
        readonly string StrReturnToStore = "Order return to Store";
        readonly string strDeliveredToCustomer = "Order delivered to customer";

        /// <summary>
        /// Reason chosen with the radio buttons. While it is empty, the complete button only shows
        /// the select-option alert.
        /// </summary>
        string _strSelectedOption = string.Empty;
        /// <summary>
        /// Builds the page from the job and the saved pending delivery; currentOrderId is only
        /// written to the log. Most setup needs both objects to be non-null. Without them no view
        /// model is bound, no order is shown, and the saved screen and flags keep their defaults.
        /// </summary>
        public OrderTerminatePage(JobViewModel jobViewModel, OngoingDelivery pendingDelivery, int currentOrderId)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "OrderTerminatePage", "OrderTerminatePage Page loading JobViewModel : " + JsonConvert.SerializeObject(jobViewModel) +
                    "PendingDelivery : " + JsonConvert.SerializeObject(pendingDelivery) + "OrderID : " + currentOrderId.ToString(), "", false);
                InitializeComponent();
                _isConstructorCall = true;
                _pendingDelivery = pendingDelivery;
                Title = AppResources.OrderReturnReasonTitle;
                btnResumeDelivery.Text = _resumeDelivery;
                this.lbelInstruction.Text = AppResources.ResumeDeliveryInstruction;
                this.lbelInstruction2.Text = AppResources.ResumeDeliveryInstruction_SelectOption;
                this.btnCompleteDelivery.Text = AppResources.BtnCompletedDelivery;
                _jobViewModel = jobViewModel;
                if (_width < 1)
                {
                    _width = Application.Current.MainPage.Width;
                }
                if (_jobViewModel != null && pendingDelivery != null)
                {
                    // Whether the saved screen counts as picked decides both the view model's
                    // content and whether the first order block and its instruction are shown.
                    bool isPicked = Common.Instance.IsOrderPicked(_pendingDelivery.CurrentUIScreen);
                    viewModel = new OrderTerminatePageViewModel(_jobViewModel, isPicked);
                    BindingContext = viewModel;
                    if (isPicked)
                    {
                        this.lbelInstruction2.IsVisible = true;
                        FirstOrder.IsVisible = true;
                        // Fills the first order's labels and binds that order to the complete
                        // button, which btnCompleteDelivery_Clicked reads back as its
                        // ResumeOrders.
                        LoadPendingDeliveryUI();
                    }
                    else
                    {
                        this.lbelInstruction2.IsVisible = false;
                        FirstOrder.IsVisible = false;
                    }
                    _pendingDelivery = pendingDelivery;
                    _resumeScreen = _pendingDelivery.CurrentUIScreen;
                    _isEnrouteToDeliveryBeconRunning = _pendingDelivery.IsBeconServiceRunning;
                    _isOrderExpired = _pendingDelivery.IsOrderExpired;
                    // The title is replaced again, this time with the job id in brackets after the
                    // resume text.
                    var strEventName = AppResources.OrderTerminatePageResumeDelivery + " " + "[" + jobViewModel.JobId + "]";
                    Title = strEventName;
                    // Records the resume as an analytics event and a screen view, both keyed by
                    // the job id and the page title.
                    Common.Instance.SendEventToFirebase("delivery_resumed", "delivery_id: " + jobViewModel.JobId);
                    App.EventTrackereventTracker.SendScreenName(Title, _strModuleName);
                }
                // Hides any loading indicator still showing when the page is built.
                UserDialogs.Instance.HideLoading();
                bool isThankYouPage = false;
                // A saved ThankYouPage screen keeps the button on resume even when every order is
                // delivered; SetResumeButtonText applies that override.
                if ("ThankYouPage".Equals(_pendingDelivery.CurrentUIScreen))
                {
                    isThankYouPage = true;
                }
                SetResumeButtonText(btnResumeDelivery, isThankYouPage);
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Shows a loading indicator while the first-appearance work runs and hides it in both the
        /// normal path and the exception path.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "OnAppearing", "OnAppearing event called", "", false);
                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                base.OnAppearing();
                // Together with OnBackButtonPressed, this leaves the page's own buttons as the
                // only way off it.
                NavigationPage.SetHasBackButton(this, false);
                NavigationPage.SetBackButtonTitle(this, string.Empty);
                if (_width < 1)
                {
                    _width = Application.Current.MainPage.Width;
                }
                // The location is fetched and the recovery reported only on the first appearance after construction. Coming
                // back to this page from a pushed page skips it.
                if (_isConstructorCall)
                {
                    _isConstructorCall = false;
                    // Awaited before the recovery event, whose coordinates are read from
                    // App.UserCurrentLocation and fall back to "0".
                    await GeoEssentials.Instance.GetDriverCurrentLocation();
                    await AppRecoveredFromCrashEventGenration();
                }
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Returning true consumes the hardware back press, so it never pops this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }
        /// <summary>
        /// Recomputes the button text first, so the branch below follows the current delivered
        /// marks rather than the text set at construction. Example: when every order is marked
        /// delivered and the saved screen is ThankYouPage, the text stays on resume, and the first
        /// check below then pushes ThankYouPage.
        /// </summary>
        async void ButtonResumeDelivery_Click(object sender, EventArgs e)
        {
            try
            {
                App.IsResumeDeliveryEventFired = false;
                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                Common.Instance.WriteDriverActionLog(_strModuleName, "btnResumeDelivery_Click", "Button Resume Delivery Click", "", false);
                Button button = sender as Button;
                var vm = button.BindingContext as ResumeOrders;
                SetResumeButtonText(button, _pendingDelivery != null && "ThankYouPage".Equals(_pendingDelivery.CurrentUIScreen));

                if (btnResumeDelivery.Text.Equals(_resumeDelivery))
                {
                    // If any order has already been closed out on this page, the driver goes to
                    // ThankYouPage instead of the saved screen.
                    var isCompleteddeliver = viewModel.ResumeOrderList.Where(x => x.IsMarkedAsDelivered == true).ToList();
                    if (isCompleteddeliver != null && isCompleteddeliver.Count > 0)
                    {

                        await Application.Current.MainPage.Navigation.PushAsync(new ThankYouPage(_jobViewModel, false));
                        UserDialogs.Instance.HideLoading();
                        return;
                    }
                    // ResumePage continues from the saved screen and flags. A false result drops
                    // the in-memory pending details and tells the driver they could not be
                    // restored.
                    if (await Common.Instance.ResumePage(_resumeScreen, _jobViewModel, _isEnrouteToDeliveryBeconRunning, _isOrderExpired, _pendingDelivery) == false)
                    {
                        UserDialogs.Instance.HideLoading();
                        App.PendingDeliveryDetails = null;
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.OrderTerminatePageUnableToGetPendingDelivery, AppResources.Ok);
                        return;
                    }
                    App.PendingDeliveryDetails = null;
                    UserDialogs.Instance.HideLoading();
                }
                else
                {
                    // Back-to-dashboard branch: the in-memory pending details are cleared and the
                    // stored ongoing-delivery record is deleted before MenuPage is pushed, so
                    // neither copy remains.
                    App.PendingDeliveryDetails = null;
                    await App.Database.OngoingDeliveryRepository.DeleteOngoingDeliveryRecord();
                    await Application.Current.MainPage.Navigation.PushAsync(new MenuPage());
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        void ResumeOrderlist_Tapped(object sender, EventArgs e)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "ResumeOrderlist_Tapped", "Resume Order list Tapped", "", false);
                ((ListView)sender).SelectedItem = null;
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Handles taps on either a radio image or its label; the sender's ClassId, minus its img_
        /// or lbl_ prefix, names the option. All four images are reset first, so at most one shows
        /// as selected. Example: a label with ClassId lbl_Return yields Return, stores the
        /// return-to-store text and turns imgReturnedToStore green. An empty or unknown option
        /// leaves _strSelectedOption unchanged.
        /// </summary>
        private void RadioButtonTapped(object sender, EventArgs e)
        {
            try
            {
                string strOption = "";
                Image image = sender as Image;
                Label label = sender as Label;
                if (image != null)
                {
                    imgDelivered.Source = "circleoutline.png";
                    imgLeftAt.Source = "circleoutline.png";
                    imgReturnedToStore.Source = "circleoutline.png";
                    imgDiscard.Source = "circleoutline.png";
                    // The tapped image turns green at once, and for a known option the switch
                    // below sets the matching image green again.
                    image.Source = "radiobuttongreen.png";
                    strOption = image.ClassId;
                    strOption = strOption.Replace("img_", "");
                }
                if (label != null)
                {
                    imgDelivered.Source = "circleoutline.png";
                    imgLeftAt.Source = "circleoutline.png";
                    imgReturnedToStore.Source = "circleoutline.png";
                    imgDiscard.Source = "circleoutline.png";
                    strOption = label.ClassId;
                    strOption = strOption.Replace("lbl_", "");
                }
                // The option is empty when the sender is neither an Image nor a Label, or when its
                // ClassId holds only the prefix.
                if (string.IsNullOrEmpty(strOption))
                {
                    return;
                }
                switch (strOption)
                {
                    case "Delivered":
                        _strSelectedOption = strDeliveredToCustomer;
                        imgDelivered.Source = "radiobuttongreen.png";
                        break;
                    case "LeftAt":
                        _strSelectedOption = AppResources.LeftAtFrontDoor;
                        imgLeftAt.Source = "radiobuttongreen.png";
                        break;
                    case "Return":
                        _strSelectedOption = StrReturnToStore;
                        imgReturnedToStore.Source = "radiobuttongreen.png";
                        break;
                    case "Discard":
                        _strSelectedOption = AppResources.PackageDamage;
                        imgDiscard.Source = "radiobuttongreen.png";
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Closes out the order bound to this button using the chosen reason. The checks run in
        /// order: a reason must be selected, the network must be available, and the button must
        /// carry a ResumeOrders. An order not yet marked delivered is reported to the server as an
        /// abnormal termination. An order already marked is only relabelled locally, with no
        /// further call.
        /// </summary>
        private async void btnCompleteDelivery_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!string.IsNullOrEmpty(_strSelectedOption))
                {
                    if (EssentialHelper.Instance.IsNetworkAvailable())
                    {
                        UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                        Button button = sender as Button;
                        var vm = button.BindingContext as ResumeOrders;
                        if (vm != null)
                        {
                            if (vm.IsMarkedAsDelivered == false)
                            {
                                var location = await GeoEssentials.Instance.GetDriverCurrentLocation();
                                var utcDateTime = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);
                                // A missing location is sent as 0,0 so the event is still sent.
                                var lat = (location == null) ? "0" : Convert.ToString(location.Latitude);
                                var lon = (location == null) ? "0" : Convert.ToString(location.Longitude);
                                ResponseViewModel<JobEventResponseViewModel> eventResponse = null;
                                // The selected reason text fills the event's reason argument, so
                                // the two fixed options reach the server in English whatever the
                                // app language.
                                eventResponse = await RestService.Instance.JobEvents_ResponseAsync("abnormaltermination",
                                vm.ResumeOrderObj.JobID,
                                App.CurrentDriver.Driverid,
                                vm.ResumeOrderObj.OrderID,
                                _strSelectedOption,
                                utcDateTime,
                                App.CurrentDriver.DriverToken, lat, lon, "", "", "", null, _jobViewModel);
                                Common.Instance.WriteDriverActionLog(_strModuleName, "BtnAtStore_Clicked", "baseUrl/Event", "Parameters as Arrived at Store : " +
                                    "arrived_at_storeJobID : " + _jobViewModel.JobIdInt.ToString() + "DriverID : " + App.CurrentDriver.Driverid.ToString()
                                    + "OrderId : " + vm.ResumeOrderObj.OrderID.ToString() + "ExceptionalEvent : " + " DateTime : " + utcDateTime +
                                    "Lattitude : " + lat + "Longitude : " + lon, false);
                                if (eventResponse != null)
                                {
                                    Common.Instance.WriteDriverActionLog(_strModuleName, "MarkAsDeliveredButton_Clicked", "baseUrl/Event",
                                        "eventResponse" + Common.Instance.JsonConvertSerializeObject(eventResponse), false);

                                    if (eventResponse.Status == true)
                                    {
                                        // Every order in the job with the same OrderID is marked
                                        // delivered, so the list persisted below reflects the
                                        // termination.
                                        foreach (var item in _jobViewModel.ListOfOrders.Where(x => x.OrderID == vm.ResumeOrderObj.OrderID))
                                        {
                                            item.Status = "delivered";
                                        }
                                        vm.IsMarkedAsDelivered = true;
                                        button.Text = AppResources.Delivered;
                                        // Recomputed after vm is flagged. It is true only when no
                                        // order is left undelivered, because no ThankYouPage
                                        // override is passed here.
                                        var isDeliveryComplete = SetResumeButtonText(btnResumeDelivery);
                                        // Persists the updated order list and the completion flag,
                                        // together with the saved screen and flags, before any
                                        // record is deleted below.
                                        await Common.Instance.SetOngoingDeliveryDetails(_jobViewModel, _resumeScreen, _jobViewModel.ListOfOrders, true, isDeliveryComplete, _isEnrouteToDeliveryBeconRunning, _isOrderExpired);
                                        // When the last order closes, the pending delivery is
                                        // dropped entirely and the driver is sent to MenuPage.
                                        if (isDeliveryComplete)
                                        {
                                            App.PendingDeliveryDetails = null;
                                            await App.Database.OngoingDeliveryRepository.DeleteOngoingDeliveryRecord();
                                            await Application.Current.MainPage.Navigation.PushAsync(new MenuPage());
                                        }
                                        UserDialogs.Instance.HideLoading();
                                        return;
                                    }
                                    else if (eventResponse.StatusCode == AppConfig.Statuscode_UnauthorizedUser)
                                    {
                                        UserDialogs.Instance.HideLoading();
                                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.TokenExpiredMessage, AppResources.Ok);
                                        await Common.Instance.LogOutUserAfterTokenChanged();
                                        return;
                                    }
                                    string strErrorstrErrorMessage = string.Empty;
                                    if (eventResponse.Errors != null && eventResponse.Errors.Count > 0)
                                    {
                                        strErrorstrErrorMessage = Common.Instance.GetValueFromKeyMessage(eventResponse.KeyMessage);
                                    }
                                    else
                                    {
                                        strErrorstrErrorMessage = Common.Instance.GetValueFromKeyError(eventResponse.Errors);
                                    }
                                    UserDialogs.Instance.HideLoading();
                                    // An empty message shows nothing, and the handler falls
                                    // through with the loading indicator already hidden.
                                    if (!string.IsNullOrEmpty(strErrorstrErrorMessage))
                                    {
                                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, strErrorstrErrorMessage, AppResources.Ok);
                                        return;
                                    }
                                }
                                else
                                {
                                    // A null response ends silently, leaving the order unmarked so
                                    // the driver can tap again.
                                    UserDialogs.Instance.HideLoading();
                                    return;
                                }
                            }
                            else
                            {
                                // For an already marked order, the statuses are set again without
                                // a server call.
                                button.Text = AppResources.Delivered;
                                foreach (var item in _jobViewModel.ListOfOrders.Where(x => x.OrderID == vm.ResumeOrderObj.OrderID))
                                {
                                    item.Status = "delivered";
                                }
                                UserDialogs.Instance.HideLoading();
                                return;
                            }

                        }
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                        return;
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.SelectOptionMsg, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
                
            }
        }
        /// <summary>
        /// This function set the button text on button resume delivery based on the condition
        /// </summary>
        /// <param name="button"></param>
        /// <param name="isThankYouPage"></param>
        bool SetResumeButtonText(Button button, bool isThankYouPage = false)
        {
            // Returns true only when the text was switched to back-to-dashboard. Example: with two
            // orders and one delivered, one is still undelivered, so the text is resume and the
            // result is false. With both delivered and isThankYouPage false, the text becomes
            // back-to-dashboard and the result is true. An empty order list counts as complete,
            // and any exception yields false.
            bool isDeliveryComplete = false;
            try
            {
                bool isReturnDeliverPage = false;
                if(_pendingDelivery != null)
                {
                    isReturnDeliverPage = Common.Instance.IsOrderReturned(_pendingDelivery.CurrentUIScreen);
                }
                var isdeliver = viewModel.ResumeOrderList.Where(x => x.IsMarkedAsDelivered == false).ToList();
                if (isdeliver != null && isdeliver.Count < 1)
                {
                    button.Text = _backtoDashboard;
                    isDeliveryComplete = true;
                }
                else if (button.Text != _resumeDelivery)
                {
                    button.Text = _resumeDelivery;
                    isDeliveryComplete = false;
                }
                // A saved ThankYouPage screen overrides completion, so the resume handler later
                // sends the driver on to that page instead of the dashboard.
                if(isThankYouPage && isDeliveryComplete)
                {
                    button.Text = _resumeDelivery;
                    isDeliveryComplete = false;
                }
                var isReturnToStoreEnable = _jobViewModel.Settings.DisableOrderReturnsWorkflow;
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return isDeliveryComplete;
        }
        /// <summary>
        /// Reports app_recovered_from_crash for the job and the current order, with the saved
        /// screen name in the reason argument. A missing job, driver or delivery is sent as zero or
        /// an empty string. The outcome is only logged (success, or the first error message), a
        /// null response is ignored, and the driver sees no alert.
        /// </summary>
        public async Task AppRecoveredFromCrashEventGenration()
        {
            try
            {
                var lat = (App.UserCurrentLocation == null) ? "0" : Convert.ToString(App.UserCurrentLocation.Latitude);
                var lon = (App.UserCurrentLocation == null) ? "0" : Convert.ToString(App.UserCurrentLocation.Longitude);
                var utcDateTime = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);
                ResponseViewModel<JobEventResponseViewModel> eventResponse = null;
                eventResponse = await RestService.Instance.JobEvents_ResponseAsync("app_recovered_from_crash", (_jobViewModel == null) ? 0 : _jobViewModel.JobIdInt, (App.CurrentDriver == null) ? 0 : App.CurrentDriver.Driverid,
                (_pendingDelivery == null) ? 0 : _pendingDelivery.CurrentOrderId,
                (_pendingDelivery == null) ? "" : _pendingDelivery.CurrentUIScreen,
                utcDateTime,
                (App.CurrentDriver == null) ? "" : App.CurrentDriver.DriverToken, lat, lon, "", "", "", null, _jobViewModel);
                if (eventResponse != null)
                {
                    if (eventResponse.Status == true)
                    {
                        Common.Instance.WriteDriverActionLog(_strModuleName, "job Event fire", "app_recovered_from_crash Action done successfully ", "Response from event => " + eventResponse.Status.ToString(), false);
                        return;
                    }
                    string strErrorstrErrorMessage = "";
                    if (eventResponse.Errors != null && eventResponse.Errors.Count > 0)
                    {
                        strErrorstrErrorMessage = eventResponse.Errors[0].Message;
                        Common.Instance.WriteDriverActionLog(_strModuleName, "job Event fire", "app_recovered_from_crashResponse Error: " + strErrorstrErrorMessage, "Job event failed", false);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Only the first entry of ResumeOrderList is shown and bound to the complete button; later
        /// entries are only counted. For a returned order, the store label and pickup address
        /// replace the customer's name and address.
        /// </summary>
        public void LoadPendingDeliveryUI()
        {
            try
            {
                int count = 0;
                foreach (ResumeOrders item in viewModel.ResumeOrderList)
                {
                    switch (count)
                    {
                        case 0:
                            FirstOrder.IsVisible = true;
                            // btnCompleteDelivery_Clicked reads this binding as its ResumeOrders;
                            // without it, that handler sends no event.
                            btnCompleteDelivery.BindingContext = item;
                            SpanOrderPartnerId_1.Text = item.OrderPartnerId;
                            var isReturnDeliverPage = false;
                            if (_pendingDelivery != null)
                            {
                                isReturnDeliverPage = Common.Instance.IsOrderReturned(_pendingDelivery.CurrentUIScreen);
                            }
                            if (isReturnDeliverPage)
                            {
                                labelCutomerName_1.Text = AppResources.JobPickUpJourneyStoreAddress;
                                labelCutomerAddress_1.Text = item.PickUpAdress;
                            }
                            else
                            {
                                labelCutomerName_1.Text = item.CustomerName;
                                labelCutomerAddress_1.Text = item.CustomerAddress;
                            }

                            break;
                    }
                    count++;
                }
            }
            catch (Exception)
            {
            }
        }

    }
}
