/*
 * Shows a confirmation popup for a catering delivery and, when the driver accepts, confirms the
 * job with the server and opens the route to the first pickup. Each time the popup appears, and
 * again when Yes is tapped, UpdateCateringDriverLastSeen tells the server the driver saw it, and
 * acceptance goes on only if that call succeeds. BtnYes_Clicked then checks location permission,
 * the earliest acceptance time, the network and a GPS fix, and sends a "confirmed" job event. On
 * success it saves the job and its orders locally, records the ongoing delivery and pushes the
 * next page. Other server answers (outdated app, expired token, cancelled job, plain errors) each
 * get their own alert path, and the shared _jobViewModel and order fields are changed along the
 * way.
 */
using Acr.UserDialogs;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.View;
using DranoZo.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using DranoZo.Helper.Geolocalisation;

namespace DranoZo.ViewPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CateringDeliveryPopUp : PopupPage
    {
        #region "Declaration"

        /// <summary>
        /// Tag used for the screen-name event and for every action log and exception mail written
        /// here.
        /// </summary>
        private const string _strModuleName = "CateringDeliveryPopUp";
        /// <summary>
        /// Page dimensions are only read by LoadUI to size the buttons and the side padding.
        /// </summary>
        private int _pageWidth;
        private int _pageHeight;
        /// <summary>
        /// The job being accepted; BtnYes_Clicked changes its status, orders and other details in
        /// place before saving it.
        /// </summary>
        private JobViewModel _jobViewModel;
        /// <summary>
        /// Orders whose first entry gives the pickup destination for the route page.
        /// </summary>
        private ObservableCollection<Orders> order;
        #endregion
        #region For Main PopUp

        /// <summary>
        /// LoadUI runs before _jobViewModel is assigned, which is fine because it reads only the
        /// page width. The screen-name event reads lblTitle.Text, so it must stay after the title
        /// is set.
        /// </summary>
        public CateringDeliveryPopUp(JobViewModel jobViewModel, int pageWidth, int pageHeight)
        {
            InitializeComponent();
            _pageWidth = pageWidth;
            _pageHeight = pageHeight;
            LoadUI();
            _jobViewModel = jobViewModel;
            // The job's orders, as OrderListPage holds them; replaced below only when the server has more.
            order = new ObservableCollection<Orders>(jobViewModel.ListOfOrders);
            lblTitle.Text = AppResources.CateringDelivery;
            lblInfo.Text = AppResources.CateringDeliveryInfo;
            lblInfo1.Text = AppResources.CateringDeliveryInfo1;
            lblInfo2.Text = AppResources.CateringDeliveryInfo2;
            lblAreyouSure.Text = AppResources.CateringDeliveryAreYouSure;
            btnYes.Text = AppResources.FlagYes;
            btnNo.Text = AppResources.FlagNo;
            App.EventTrackereventTracker.SendScreenName(lblTitle.Text, _strModuleName);
        }

        private void LoadUI()
        {
            // Any failure while sizing is swallowed, and the layout keeps its XAML defaults.
            try
            {
                btnNo.WidthRequest = _pageWidth;
                btnYes.WidthRequest = _pageWidth;
                // Example: a page width of 400 gives a content width of 352 and a margin of 24 on
                // each side. The buttons themselves are given the full page width.
                var width = _pageWidth * 0.88;
                var marginLeftRight = (_pageWidth - width) / 2;
                ParentLayout.Padding = new Thickness(marginLeftRight, 0, marginLeftRight, 0);
            }
            catch (Exception)
            {
            }
        }
        protected override async void OnAppearing()
        {
            // Reports the last-seen time before the base appearance logic. The true/false result
            // is ignored here, so a failure only shows its alert and leaves the popup open.
            await UpdateCateringDriverLastSeen();
            base.OnAppearing();
        }

        private async void BtnNo_Clicked(object sender, EventArgs e)
        {
            // Declining only closes the popup with animation; nothing is sent or stored.
            await PopupNavigation.Instance.PopAsync(true);
        }

        private async void BtnYes_Clicked(object sender, EventArgs e)
        {
            try
            {
                // The last-seen update runs again on Yes. When it fails its alert has already been
                // shown, and the popup stays open so the driver can retry.
                if (await UpdateCateringDriverLastSeen())
                {
                    // The popup is closed before the rest of the work, so every later alert and
                    // navigation goes through Application.Current.MainPage.
                    await PopupNavigation.Instance.PopAsync(true);
                    Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "AcceptDelivery_Clicked", "Accept Delivery button clicked", "", false);
                    // Stored journey ETA records are cleared as soon as acceptance starts,
                    // whatever the later outcome.
                    await App.Database.JourneyEtaDetails.DeleteJourneyEtaDetailsRecord();
                    // The permission result is kept in the app-wide flag as well as being used for
                    // this check.
                    App.IslocationPermissionAllow = await DranoZo.Helper.Geolocalisation.GeoEssentials.Instance.GetLocationWhileUsingAppPermissionStatus();
                    if (App.IslocationPermissionAllow)
                    {
                        // Acceptance is allowed only once the current local time is past
                        // DeliveryAcceptEnableTime; otherwise the earliest time is shown to the
                        // driver.
                        if (_jobViewModel.DeliveryAcceptEnableTime < DateTime.Now)
                        {
                            if (EssentialHelper.Instance.IsNetworkAvailable())
                            {
                                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);

                                // The status is set before the request, so the view model passed
                                // into JobEvents_ResponseAsync already carries "confirmed".
                                _jobViewModel.JobStatus = "confirmed";
                                var driverLocation = await DranoZo.Helper.Geolocalisation.GeoEssentials.Instance.GetDriverCurrentLocation(false);
                                // Coordinates are formatted with the invariant culture so the
                                // decimal separator is a dot on every device. A missing location
                                // becomes "0".
                                var driverLatitude = driverLocation == null ? "0" : Convert.ToString(driverLocation.Latitude, System.Globalization.CultureInfo.InvariantCulture);
                                var driverLongitude = driverLocation == null ? "0" : Convert.ToString(driverLocation.Longitude, System.Globalization.CultureInfo.InvariantCulture);
                                // Both coordinates must be non-"0" to continue. A reading with a
                                // latitude or longitude of exactly 0 also formats as "0" and leads
                                // to the GPS alert.
                                if (!driverLatitude.Equals("0") && !driverLongitude.Equals("0"))
                                {
                                    var datetime = Helper.Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);
                                    // A concatenation of the event arguments with no separators,
                                    // written only to the action log; the request itself gets the
                                    // values separately below.
                                    var requestParams = "confirmed" + Helper.Common.Instance.ConvertStringToInt(_jobViewModel.JobId) + App.CurrentDriver.Driverid + 0 + "" +
                                            datetime + driverLatitude + driverLongitude;
                                    Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "StartOrder_Clicked", "baseUrl/Event", "requestparams:" + requestParams, false);

                                    var eventResponse = await Services.RestService.Instance.JobEvents_ResponseAsync("confirmed", Helper.Common.Instance.ConvertStringToInt(_jobViewModel.JobId), App.CurrentDriver.Driverid,
                                            0, "", datetime, App.CurrentDriver.DriverToken, driverLatitude, driverLongitude, "", "", "", null, _jobViewModel, true);
                                    // A null response shows nothing and falls through to the
                                    // HideLoading call after the network branch.
                                    if (eventResponse != null)
                                    {
                                        Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "StartOrder_Clicked", "baseUrl/Event", "eventResponse" + ":" + JsonConvert.SerializeObject(eventResponse), false);
                                        if (eventResponse.Status)
                                        {
                                            var eventResponseResult = eventResponse.Result;
                                            if (eventResponseResult != null)
                                            {
                                                Helper.Common.Instance.GetCustomerMaskNumber(eventResponseResult.CustomerMaskNumbers, _jobViewModel);
                                            }
                                            // A null result makes the OrderCount expression null,
                                            // which Convert.ToInt32 turns into 0.
                                            var orderCount = Convert.ToInt32(eventResponseResult?.OrderCount);
                                            var listOfOrder = await Helper.Common.Instance.IsNewOrderAvailable(_jobViewModel, orderCount);

                                            // A non-null list from IsNewOrderAvailable replaces
                                            // both the view model's orders and the local
                                            // collection used for navigation.
                                            if (listOfOrder != null)
                                            {
                                                _jobViewModel.ListOfOrders = listOfOrder;
                                                order = new ObservableCollection<Orders>(listOfOrder);
                                            }
                                            // The converted job returned here is not used; the
                                            // save happens in the next call.
                                            App.Database.Job.ConvertJobToJobViewModel(_jobViewModel);
                                            var result = await _jobViewModel.SortAndInsertAcceptedJobDetailsInLocalDb(_jobViewModel);
                                            if (result > 0)
                                            {
                                                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.StartJobActionLog, "Job Updated", "", false);
                                            }
                                            if (_jobViewModel.ListOfOrders != null && _jobViewModel.ListOfOrders.Count > 0)
                                            {
                                                // The Select lambda sets each order's Status to
                                                // "confirmed" as a side effect, and ToList forces it
                                                // to run over every item.
                                                _jobViewModel.ListOfOrders = _jobViewModel.ListOfOrders.Select(c => { c.Status = "confirmed"; return c; }).ToList();
                                                // Blocks on the insert with .Result instead of
                                                // awaiting; only a positive count writes the log
                                                // entry.
                                                var resultOrders = App.Database.Order.InsertEntitiesAsync(_jobViewModel.ListOfOrders).Result;
                                                if (resultOrders > 0)
                                                {
                                                    Helper.Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.StartJobActionLog, "Job Orders Updated", "", false);
                                                }
                                            }
                                            //Insert Current Order
                                            await Helper.Common.Instance.SetOngoingDeliveryDetails(_jobViewModel, "StoreRoutePage", _jobViewModel.ListOfOrders);

                                            // With no orders the job is not navigated, and an
                                            // alert reports that no order is available.
                                            if (order != null && order.Count > 0)
                                            {
                                                UserDialogs.Instance.HideLoading();
                                                var destinationAddress = order[0].PickupAddress;
                                                // Pickup coordinates are preferred when both are
                                                // non-zero, e.g. 12.5 and 77.25 give "12.5,77.25";
                                                // otherwise the pickup address text is the
                                                // destination.
                                                if (order[0].PickupLatitude != 0 && order[0].PickupLongitude != 0)
                                                {
                                                    destinationAddress = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1}", order[0].PickupLatitude, order[0].PickupLongitude);
                                                }
                                                Page storeRoutePage = null;
                                                // Drivers allowed to edit vehicle details first go
                                                // to the vehicle confirmation page, which takes the
                                                // same destination; the others go straight to
                                                // StoreRoutePage.
                                                if (App.CurrentDriver != null && App.CurrentDriver.IsAllowEditVehicleDetails)
                                                {
                                                    storeRoutePage = new ConfirmVehicleDetailsPage(_jobViewModel, destinationAddress, false);
                                                }
                                                else
                                                {
                                                    storeRoutePage = new StoreRoutePage(_jobViewModel, destinationAddress, false, -1, "");
                                                }
                                                await Application.Current.MainPage.Navigation.PushAsync(storeRoutePage);
                                                // Stored job events are deleted after navigation.
                                                // The return then skips the response log and the
                                                // final HideLoading, since loading was hidden before
                                                // navigating.
                                                var result3 = App.Database.JobEvent.DeleteEventsRecord().Result;
                                                return;
                                            }
                                            else
                                            {
                                                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.JobPickUpPageOrderNotAvailable, AppResources.Ok);
                                                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.StartJobActionLog, eventResponse.Message);
                                            }
                                        }
                                        else if (eventResponse.StatusCode == AppConfig.Statuscode_InvalidAppVersion)
                                        {
                                            UserDialogs.Instance.HideLoading();
                                            // Loading is hidden first so the update prompt is not
                                            // covered by the indicator.
                                            await Helper.Common.Instance.ApplicationUpdateAlert(eventResponse.Message);
                                        }
                                        else if (eventResponse.StatusCode == AppConfig.Statuscode_UnauthorizedUser)
                                        {
                                            // The expired-token alert comes before logout; the
                                            // loading indicator is hidden later by the HideLoading
                                            // after the network branch.
                                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.TokenExpiredMessage, AppResources.Ok);
                                            await Helper.Common.Instance.LogOutUserAfterTokenChanged();
                                        }
                                        else
                                        {
                                            var eventResponseResult = eventResponse.Result;
                                            // A failed event whose result reports the job as
                                            // "cancelled" is handled as a cancellation, not as an
                                            // error.
                                            if (eventResponseResult != null && !string.IsNullOrEmpty(eventResponseResult.JobStatus) && eventResponseResult.JobStatus.Equals("cancelled"))
                                            {
                                                UserDialogs.Instance.HideLoading();
                                                // If CancelledBy is empty or holds neither known
                                                // value, the alert shows with an empty message.
                                                string alertMessage = string.Empty;
                                                if (!string.IsNullOrEmpty(eventResponse.Result.CancelledBy))
                                                {
                                                    if (eventResponse.Result.CancelledBy.Equals("partner_cancelled"))
                                                    {
                                                        alertMessage = AppResources.DeliveryCancelByPartnerMessage;
                                                    }
                                                    else if (eventResponse.Result.CancelledBy.Equals("dranozo_cancelled"))
                                                    {
                                                        alertMessage = AppResources.DeliveryCancelBeforePickupMessage;
                                                    }
                                                }
                                                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, alertMessage, AppResources.Ok);
                                                //Insert Current Order.
                                                await Helper.Common.Instance.SetOngoingDeliveryDetails(_jobViewModel, "OrderProofPage", _jobViewModel.ListOfOrders, true, true, false, false, -1, "", "", "", "", "", null);

                                                _jobViewModel.JobStatus = "cancelled";
                                                var job = App.Database.Job.ConvertJobToJobViewModel(_jobViewModel);
                                                // Only a return of exactly 1 from the blocking
                                                // insert writes the "Job Updated" log.
                                                if (App.Database.Job.InsertAsync(job).Result == 1)
                                                {
                                                    Helper.Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.OrderDropCompleteActionLog, "Job Updated", "", false);
                                                }
                                                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.OrderDropCompleteActionLog, eventResponse.Message);

                                                // Clearing the ongoing order before going to the
                                                // menu means nothing remains marked as the current
                                                // delivery.
                                                App.OnGoingOrder = null;
                                                UserDialogs.Instance.HideLoading();
                                                await Application.Current.MainPage.Navigation.PushAsync(new MenuPage());
                                            }
                                            else
                                            {
                                                // The message comes from Errors first, then
                                                // KeyMessage, then Message. Example: a KeyMessage
                                                // text containing {0} and an empty parameter becomes
                                                // that text with "-1" in place of {0}.
                                                var msg = string.Empty;
                                                if (eventResponse.Errors != null && eventResponse.Errors.Count > 0)
                                                {
                                                    msg = Helper.Common.Instance.GetValueFromKeyError(eventResponse.Errors);
                                                }
                                                else if (eventResponse.KeyMessage != null && eventResponse.KeyMessage.Count > 0)
                                                {
                                                    var param = string.IsNullOrEmpty(eventResponse.KeyMessage[0].Parameter) ? "-1" : eventResponse.KeyMessage[0].Parameter;
                                                    msg = string.Format(Helper.Common.Instance.GetValueFromKeyMessage(eventResponse.KeyMessage), param);
                                                }
                                                else
                                                {
                                                    msg = eventResponse.Message;
                                                }
                                                UserDialogs.Instance.HideLoading();
                                                // An empty message is replaced by the generic
                                                // cannot-connect text, so an alert is always shown.
                                                if (!string.IsNullOrEmpty(msg))
                                                {
                                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, msg, AppResources.Ok);
                                                }
                                                else
                                                {
                                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.cannotConnectToServer, AppResources.Ok);
                                                }
                                            }
                                        }
                                        // Written for every non-null response except the success
                                        // path, which returns earlier, under the tags given here.
                                        var logString = "Status:" + eventResponse.Status + ":: " + "Result:" + eventResponse.Result + "Message:" + eventResponse.Message;
                                        Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "LoadTodaySlots", "baseUrl/DriverBooking/GetDriversAllotedSlots/+ Date+/+DriverId", logString);
                                    }
                                }
                                else
                                {
                                    UserDialogs.Instance.HideLoading();
                                    // Shown when no location could be read or a coordinate came
                                    // out as "0"; nothing is sent to the server.
                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.GpsNotDetectMessage, AppResources.Ok);
                                }
                            }
                            else
                            {
                                // Without a network the confirm event is not attempted, and the
                                // job status already set to "confirmed" stays on the view model.
                                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                                UserDialogs.Instance.HideLoading();
                            }
                            // Hides loading for paths that leave it showing, such as a null
                            // response or the expired-token branch. A repeat call when it is
                            // already hidden does nothing visible.
                            UserDialogs.Instance.HideLoading();
                        }
                        else
                        {
                            // The time uses a 12-hour clock with AM/PM, e.g. a limit of 14:30 is
                            // shown as "02:30 PM".
                            var message = AppResources.DeliveryAcceptEnableTimeMessage + "  " + _jobViewModel.DeliveryAcceptEnableTime.ToString("hh:mm tt");
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, message, AppResources.Ok);
                            UserDialogs.Instance.HideLoading();
                        }
                    }
                    else
                    {
                        string strMessage = AppResources.AllowLocationPermissionMessage;
                        // iOS drivers get instructions specific to that platform for granting
                        // location access.
                        if (Device.RuntimePlatform == "iOS")
                        {
                            strMessage = AppResources.LocationpermissionInstructionMessageForiOS;
                        }
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, strMessage, AppResources.Ok);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception hides loading and is mailed. The popup may already be closed at
                // that point, leaving the driver on the underlying page.
                UserDialogs.Instance.HideLoading();
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Returns true only when the network is available and the server reports Status true.
        /// Every other path shows an alert, or sends an exception mail, and returns false, so
        /// callers can treat false as "already reported to the driver".
        /// </summary>
        private async System.Threading.Tasks.Task<bool> UpdateCateringDriverLastSeen()
        {
            var isSucess = false;
            try
            {
                if (EssentialHelper.Instance.IsNetworkAvailable())
                {
                    // The indicator is shown only around the request and hidden on each outcome
                    // below.
                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                    var responseViewModel = await Services.RestService.Instance.UpdateDriverCateringPopupLastSeen();
                    if (responseViewModel.Status)
                    {
                        UserDialogs.Instance.HideLoading();
                        isSucess = true;
                    }
                    else
                    {
                        // Picks the message the same way as the event-failure branch: Errors, then
                        // the first KeyMessage parameter ("-1" if empty) substituted into the key
                        // text, then Message.
                        var msg = string.Empty;
                        if (responseViewModel.Errors != null && responseViewModel.Errors.Count > 0)
                        {
                            msg = Helper.Common.Instance.GetValueFromKeyError(responseViewModel.Errors);
                        }
                        else if (responseViewModel.KeyMessage != null && responseViewModel.KeyMessage.Count > 0)
                        {
                            var param = string.IsNullOrEmpty(responseViewModel.KeyMessage[0].Parameter) ? "-1" : responseViewModel.KeyMessage[0].Parameter;
                            msg = string.Format(Helper.Common.Instance.GetValueFromKeyMessage(responseViewModel.KeyMessage), param);
                        }
                        else
                        {
                            msg = responseViewModel.Message;
                        }
                        UserDialogs.Instance.HideLoading();
                        // An empty message falls back to the generic cannot-connect alert.
                        if (!string.IsNullOrEmpty(msg))
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, msg, AppResources.Ok);
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.cannotConnectToServer, AppResources.Ok);
                        }
                    }
                }
                else
                {
                    // With no network the alert is shown and false is returned without contacting
                    // the server.
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                    UserDialogs.Instance.HideLoading();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are not rethrown; the method still returns false, so the Yes handler
                // stops and the popup stays open.
                UserDialogs.Instance.HideLoading();
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return isSucess;
        }

        #endregion
    }
}
