/*
 * A popup offers the driver a new delivery and lets them accept it by sliding or reject it by
 * tapping. The constructor fills the labels from the AcceptedDelivery. OnAppearing starts the
 * acceptance countdown on the first appearance only, then draws a route map for the current
 * platform. Countdown messages store the remaining time in timeSpan and refresh the slide label;
 * when the time reaches zero, the stored accepted deliveries are deleted and the popup closes.
 * Accepting and declining post a job event through RestService. The shared _isBusy flag stops
 * overlapping actions, and both actions read timeSpan to decide whether the offer window is still
 * open.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Acr.UserDialogs;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Controls;
using DranoZo.Resx;
using DranoZo.Services;
using DranoZo.ServiceMessages;
using DranoZo.ViewModels;

namespace DranoZo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NewDeliveryArrive : PopupPage
    {
        #region Fields
        /// <summary>
        /// Source tag passed to the exception mail and to the driver action log, so reports can be
        /// traced back to this popup.
        /// </summary>
        readonly string _strModuleName;
        /// <summary>
        /// The delivery offer being shown. OnAppearing, both action methods and the retry callback
        /// all read it.
        /// </summary>
        private AcceptedDelivery _vm;
        /// <summary>
        /// Set while an accept or decline request is running so that a second slide or tap is
        /// ignored. The countdown handler also reads it to decide whether to wait before closing.
        /// </summary>
        public bool _isBusy = false;
        /// <summary>
        /// True from construction until the first OnAppearing has set up the countdown, so the
        /// timer is started once per page instance even if the popup appears again.
        /// </summary>
        bool _isConstructorCall = false;
        /// <summary>
        /// Latest remaining time received from the countdown messages. It holds the default of zero
        /// until the first message arrives.
        /// </summary>
        TimeSpan timeSpan;
        #endregion

        private DranoZo.Helper.AlaramHelper DeliveryAcceptTimer { get; set; }

        #region Constructor
        /// <summary>
        /// Fills every label from vm and derives OrderIds; all work is skipped when vm is null.
        /// </summary>
        public NewDeliveryArrive(AcceptedDelivery vm)
        {
            InitializeComponent();
            _strModuleName = "NewDeliveryArrive";
            try
            {
                _isConstructorCall = true;
                if (vm != null)
                {
                    _vm = vm;
                    PartnerName.Text = vm.PartnerName;
                    txtDecline.Text = AppResources.Decline;
                    // The generic title is set first and is replaced with the partner-type title
                    // only when DelPartnerType has text.
                    popupTitle.Text = AppResources.NewDeliveryArriveTitle ?? "";
                    if (!string.IsNullOrEmpty(vm.DelPartnerType))
                    {
                        popupTitle.Text = string.Format(AppResources.AccDel_lblNewDelivery, vm.DelPartnerType);
                    }
                    // 12-hour clock with an AM/PM designator, so a deadline of 14:05 shows as
                    // "02:05 PM" (the designator follows the current culture).
                    string delByTimeStr = vm.DelByDateTime.ToString("hh:mm tt");
                    SlideToAcceptLable.Text = AppResources.NewDeliveryArriveSlideToAccept ?? "";
                    DeliveryBy.Text = AppResources.DeliveryBy;
                    delByTime.Text = delByTimeStr;
                    GuaranteedValue.Text = vm.GuaranteedAmount;
                    // Shows or clears the bonus line depending on whether the bonus text contains
                    // a positive number.
                    SetExtraBonusText(vm.Bonus);
                    int delItemIntCount = Common.Instance.ConvertStringToInt(vm.DelItemCount);
                    string lblCountStr = vm.DelItemCount + " " + AppResources.lblItem + "  |  " + vm.DelDistance;
                    if (delItemIntCount > 1)
                    {
                        lblCountStr = vm.DelItemCount + " " + AppResources.lblItem + " | " + vm.DelDistance;
                    }
                    else
                    {
                        lblCountStr = vm.DelItemCount + " " + AppResources.lblItem + " | " + vm.DelDistance;
                    }
                    // For DelItemCount "2" and DelDistance "3.4 km", the label reads "2 " +
                    // lblItem + " | 3.4 km".
                    LabelItemsDictance.Text = lblCountStr;
                    if (_vm != null)
                    {
                        if (_vm.OrderList?.Count > 0)
                        {
                            // OrderIds is rebuilt from OrderList only when the list has entries;
                            // otherwise the value already on vm is kept.
                            _vm.OrderIds = _vm.OrderList.Select(l => l.OrderId).ToList();
                        }
                    }
                }
                // Clears any loading indicator still showing when the popup is built.
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                // Exceptions are reported by mail; the page is still created with whichever labels
                // were already set.
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        #endregion

        #region Callback
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // OnDisappearing unsubscribes, so the countdown's ticks are listened to again on every
            // appearance.
            SubscribeMessage();
            if (_isConstructorCall)
            {
                // Deadline = prompt time + tenure. Example: prompt at 10:00:00, tenure 60, now
                // 10:00:20. The deadline is 10:01:00, diffSec is 40, and because 40 < 60 the
                // tenure shrinks to 40. At 10:01:05, diffSec is -5, so the missed-delivery branch
                // runs. The (int) cast drops the fraction, so 40.7 becomes 40.
                DateTime apnsPromptTime = _vm.PromptLocalDateTime.AddSeconds(_vm.NotifyTenure);
                int diffSec = (int)apnsPromptTime.Subtract(DateTime.Now).TotalSeconds;
                if (diffSec < _vm.NotifyTenure)
                {
                    _vm.NotifyTenure = diffSec;
                }

                if (_vm.NotifyTenure > 0)
                {
                    // The timer is stopped before it is started, so only one countdown runs for
                    // this offer.
                    AcceptDeliveryTimeWindow.Instance.StopAcceptDeliveryTimer();
                    AcceptDeliveryTimeWindow.Instance.StartAcceptDeliveryTimer(_vm.NotifyTenure);
                }
                else
                {
                    // Shows zero seconds, tells the driver the offer was missed, then closes the
                    // popup.
                    SlideToAcceptLable.Text = AppResources.NewDeliveryArriveSlideToAccept + " 00";
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.MissedDelivery, AppResources.Ok);
                    // The popup is closed, the stored deliveries deleted and the map cleared only
                    // when a popup is on the stack. Otherwise execution falls through to the map
                    // setup below.
                    if (PopupNavigation.Instance.PopupStack != null && PopupNavigation.Instance.PopupStack.Count > 0)
                    {
                        await PopupNavigation.Instance.PopAsync(true);
                        await App.Database.AcceptedDelivery.DeleteAllAcceptedDel();
                        Common.Instance.RemoveChildViewFromStackLayout(MapStackLayout, 0, true);
                        UserDialogs.Instance.HideLoading();
                        return;
                    }
                }
                // Cleared so that later appearances skip the timer setup and only redraw the map.
                _isConstructorCall = false;
            }

            // Loads the config settings first when none are held yet.
            if (App.AppConfigSetting == null)
            {
                await Common.Instance.UpdateConfigSettingsAsync();
            }

            // Refreshes the driver position before SetGoogleMap builds its origin point from
            // App.UserCurrentLocation.
            await DranoZo.Helper.Geolocalisation.GeoEssentials.Instance.GetDriverCurrentLocation(false);
            string point_1 = "";
            string point_2 = "";
            // At most the first two drop-off addresses are used; a missing one stays an empty
            // string.
            if (_vm.OrderList != null && _vm.OrderList.Count > 0)
            {
                point_1 = _vm.OrderList[0].DelAddress;
                if (_vm.OrderList.Count > 1)
                {
                    point_2 = _vm.OrderList[1].DelAddress;
                }
            }
            await SetGoogleMap(MapStackLayout, _vm.PickAddress, point_1, point_2);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            UnsubscribeMessage();
            _isBusy = false;
        }
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
        #endregion

        #region Other Events

        /// <summary>
        /// Builds the origin as "lat,lon" with invariant formatting, so 12.5 and 77.25 give
        /// "12.5,77.25", and "0,0" when no location is known. It then runs the shared helper on the
        /// container and adds a platform-specific map sized to the container's current Width and
        /// Height.
        /// </summary>
        private async Task SetGoogleMap(StackLayout StackMap, string StoreAddress, string point_1, string point_2)
        {
            try
            {
                string geoPoint1 = ((App.UserCurrentLocation != null) ? App.UserCurrentLocation.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture) : "0") + "," + ((App.UserCurrentLocation != null) ? App.UserCurrentLocation.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture) : "0");
                // The same helper call on the map container also runs in every path that closes
                // the popup.
                Common.Instance.RemoveChildViewFromStackLayout(StackMap, 0, true);

                // Only Android and iOS get a map; on any other platform the container is left
                // without one.
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        {
                            // The size is read from the laid-out container; in Xamarin.Forms these
                            // values are -1 until layout has happened.
                            double height = StackMap.Height;
                            double width = StackMap.Width;
                            // The Android map gets the origin, the store address and both drop-off
                            // points, and shows the user's position.
                            CustomMap customMapDirection = new CustomMap(geoPoint1, StoreAddress, point_1, point_2, true)
                            {
                                IsShowingUser = true,
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                WidthRequest = width,
                                HeightRequest = height,
                                MapType = Xamarin.Forms.Maps.MapType.Street,
                            };

                            StackMap.Children.Add(customMapDirection);
                            StackMap.BackgroundColor = Color.FromHex("#adadad");

                            break;
                        }

                    case Device.iOS:
                        {
                            // The iOS map gets only the first drop-off point. The container's
                            // height and width are passed as floats in the lat and lon arguments,
                            // and the sizes are read before the one-second delay below.
                            var height = StackMap.Height;
                            var width = StackMap.Width;
                            var lat = (float)height;
                            var lon = (float)width;
                            await Task.Delay(1000);
                            CustomeGoogleMap ciOsMap = new CustomeGoogleMap(geoPoint1, point_1, StoreAddress, lat, lon)
                            {
                                VerticalOptions = LayoutOptions.FillAndExpand,
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                WidthRequest = width,
                                HeightRequest = height,
                                HasShadow = false,
                            };

                            StackMap.Children.Add(ciOsMap);
                            StackMap.BackgroundColor = Color.FromHex("#adadad");
                        }
                        break;
                }

                // Get current location
                await Task.Delay(2000);
                // After the map is placed, the location is fetched once more if it is still
                // missing, and the driver is alerted if it is still unavailable. In that case the
                // map was already built with the "0,0" origin.
                if (App.UserCurrentLocation == null)
                    await DranoZo.Helper.Geolocalisation.GeoEssentials.Instance.GetDriverCurrentLocation(false);
                if (App.UserCurrentLocation == null)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.StoreRoutePageCouldNotGetCurrentLocation, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        /// <summary>
        /// Removes any earlier registration first so that repeated calls never leave two handlers
        /// for this page.
        /// </summary>
        private void SubscribeMessage()
        {
            UnsubscribeMessage();
            MessagingCenter.Subscribe<ServiceMessages.IntentMessage>(this, "DeliverAcceptCountDown", async (message) =>
            {
                try
                {
                    // The cast expects message.Result to be a TimeSpan; any other value throws and
                    // is reported by the catch below.
                    timeSpan = (TimeSpan)message.Result;
                    // Math.Round uses banker's rounding, so 14.6 becomes 15 and 14.5 becomes 14.
                    // The label shows the slide text, four spaces, then the seconds.
                    string seconds = string.Format("{0}", Math.Round(timeSpan.TotalSeconds));
                    SlideToAcceptLable.Text = AppResources.NewDeliveryArriveSlideToAccept + "    " + seconds;
                    // Only an exact zero closes the offer; any other remaining time just updates
                    // the label.
                    if (timeSpan == new TimeSpan(0, 0, 0))
                    {
                        // At zero, the timer is stopped and the stored accepted deliveries are
                        // deleted before the popup closes.
                        AcceptDeliveryTimeWindow.Instance.StopAcceptDeliveryTimer();
                        await App.Database.AcceptedDelivery.DeleteAllAcceptedDel();
                        // With no action in progress, the close waits one second; while an action
                        // runs, the popup is popped immediately.
                        if (!_isBusy)
                            await Task.Delay(1000);
                        if (PopupNavigation.Instance.PopupStack != null && PopupNavigation.Instance.PopupStack.Count > 0)
                        {
                            await PopupNavigation.Instance.PopAsync(true);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Common.Instance.SendExceptionMail(_strModuleName, ex);
                }
            });
        }

        private void UnsubscribeMessage()
        {
            // Removes only this page's handler for the countdown message, as registered in
            // SubscribeMessage.
            MessagingCenter.Unsubscribe<ServiceMessages.IntentMessage>(this, "DeliverAcceptCountDown");
        }
        #endregion

        #region Button callback
        /// <summary>
        /// Sends a "rejected_by_driver" event and closes the popup whenever the server answers,
        /// whether the answer is a success or a failure. When timeSpan is zero, it closes without
        /// contacting the server. The popup stays open on a null response or when there is no
        /// network.
        /// </summary>
        private async Task DeclineAction()
        {
            try
            {
                if (!_isBusy)
                {
                    _isBusy = true;
                    // Until the first countdown message arrives, timeSpan is still zero, so this
                    // path is treated as an ended window and the popup just closes without a
                    // service call.
                    if (timeSpan != new TimeSpan(0, 0, 0))
                    {
                        UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                        if (EssentialHelper.Instance.IsNetworkAvailable())
                        {
                            _vm.ResponseMessage = "rejected_by_driver";
                            string dateTimeStr = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);
                            // This concatenated string is built only for the action log; the
                            // service call below receives the same values as separate arguments.
                            string request = _vm.ResponseMessage + _vm.JobId + App.CurrentDriver.Driverid + 0 + "" + dateTimeStr +
                                            (App.UserCurrentLocation == null ? "0" : App.UserCurrentLocation.Latitude.ToString()) + (App.UserCurrentLocation == null ? "0" : App.UserCurrentLocation.Longitude.ToString());
                            Common.Instance.WriteDriverActionLog(_strModuleName, "DeclineAction", "baseUrl/Event", "requestparams:" + request);
                            string strLat = App.UserCurrentLocation == null ? "0" : Convert.ToString(App.UserCurrentLocation.Latitude);
                            string strLong = App.UserCurrentLocation == null ? "0" : Convert.ToString(App.UserCurrentLocation.Longitude);
                            var res = await RestService.Instance.JobEvents_ResponseAsync(_vm.ResponseMessage, _vm.JobId, App.CurrentDriver.Driverid, 0, "", dateTimeStr, App.CurrentDriver.DriverToken,
                                strLat, strLong);
                            // A null response is reported as an internet error and leaves the
                            // popup open for another try.
                            if (res != null)
                            {
                                // On success the timer stops, the map is cleared, the popup closes
                                // and the stored accepted deliveries are deleted.
                                if (res.Status)
                                {
                                    AcceptDeliveryTimeWindow.Instance.StopAcceptDeliveryTimer();
                                    Common.Instance.RemoveChildViewFromStackLayout(MapStackLayout, 0, true);
                                    if (PopupNavigation.Instance.PopupStack != null && PopupNavigation.Instance.PopupStack.Count > 0)
                                    {
                                        await PopupNavigation.Instance.PopAsync(true);
                                    }
                                    await App.Database.AcceptedDelivery.DeleteAllAcceptedDel();
                                    UserDialogs.Instance.HideLoading();
                                }
                                else
                                {
                                    // A refused decline still closes the offer. Any server message
                                    // is shown first, then the same cleanup as on success runs
                                    // behind a loading indicator.
                                    _vm.ResponseMessage = "";
                                    string errorText = "";
                                    errorText = GetErrorMessage(res);
                                    UserDialogs.Instance.HideLoading();
                                    if (!string.IsNullOrEmpty(errorText))
                                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, errorText, AppResources.Ok);
                                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                                    AcceptDeliveryTimeWindow.Instance.StopAcceptDeliveryTimer();
                                    Common.Instance.RemoveChildViewFromStackLayout(MapStackLayout, 0, true);
                                    if (PopupNavigation.Instance.PopupStack != null && PopupNavigation.Instance.PopupStack.Count > 0)
                                    {
                                        await PopupNavigation.Instance.PopAsync(true);
                                    }
                                    await App.Database.AcceptedDelivery.DeleteAllAcceptedDel();
                                    UserDialogs.Instance.HideLoading();
                                }
                            }
                            else
                            {
                                UserDialogs.Instance.HideLoading();
                                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                            }
                        }
                        else
                        {
                            // Without network the popup stays open, and _isBusy is reset below so
                            // the driver can try again.
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                            UserDialogs.Instance.HideLoading();
                        }
                    }
                    else
                    {
                        if (PopupNavigation.Instance.PopupStack != null && PopupNavigation.Instance.PopupStack.Count > 0)
                        {
                            await PopupNavigation.Instance.PopAsync(true);
                        }
                    }
                    _isBusy = false;
                }

            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                _isBusy = false;
            }
            // Runs after the try block too, so _isBusy is cleared on every path, including an
            // exception.
            _isBusy = false;
        }

        /// <summary>
        /// Accepts the offer. actionString is stored in ResponseMessage, but the job event sent is
        /// always "confirmed". On success it opens StoreRoutePage; on ExpectationFailed or a null
        /// response it hands over to AcceptDeliveryNotSuccessCallback.
        /// </summary>
        private async Task ConfirmAction(string actionString)
        {
            try
            {
                if (!_isBusy)
                {
                    _isBusy = true;
                    // As with decline, a zero timeSpan (including the default before the first
                    // tick) means the offer has timed out.
                    if (timeSpan != new TimeSpan(0, 0, 0))
                    {
                        UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                        if (EssentialHelper.Instance.IsNetworkAvailable())
                        {

                            _vm.ResponseMessage = actionString;
                            string dateTimeStr = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);
                            string request = "confirmed" + _vm.JobId + App.CurrentDriver.Driverid + 0 + "" + dateTimeStr + (App.UserCurrentLocation == null ? "0" : App.UserCurrentLocation.Latitude.ToString()) + (App.UserCurrentLocation == null ? "0" : App.UserCurrentLocation.Longitude.ToString());
                            // The log entry carries a request string prefixed with "confirmed",
                            // built like the one in DeclineAction.
                            Common.Instance.WriteDriverActionLog(_strModuleName, "StartOrder_Clicked", "baseUrl/Event", "requestparams:" + request);
                            string strLat = (App.UserCurrentLocation == null ? "0" : Convert.ToString(App.UserCurrentLocation.Latitude));
                            string strLong = (App.UserCurrentLocation == null ? "0" : Convert.ToString(App.UserCurrentLocation.Longitude));
                            var res = await RestService.Instance.JobEvents_ResponseAsync("confirmed", _vm.JobId, App.CurrentDriver.Driverid, 0, "", dateTimeStr, App.CurrentDriver.DriverToken,
                                strLat, strLong);
                            if (res != null)
                            {
                                string errMsg = "";
                                if (res.Status)
                                {
                                    await App.Database.AcceptedDelivery.DeleteAllAcceptedDel();
                                    Common.Instance.RemoveChildViewFromStackLayout(MapStackLayout, 0, true);
                                    AcceptDeliveryTimeWindow.Instance.StopAcceptDeliveryTimer();
                                    // The route target is the pickup coordinates when both are
                                    // present and not "0", else the pickup address. For example,
                                    // "12.9" and "77.6" give "12.9,77.6", while a Latitude of "0"
                                    // falls back to PickAddress.
                                    string skipAdd = _vm.PickAddress;
                                    if (!string.IsNullOrEmpty(_vm.Latitude) && !_vm.Latitude.Equals("0") && !string.IsNullOrEmpty(_vm.Longitude) && !_vm.Longitude.Equals("0"))
                                    {
                                        skipAdd = _vm.Latitude + "," + _vm.Longitude;
                                    }
                                    JobViewModel demojobData = null;
                                    // Customer mask numbers come from the response result, or an
                                    // empty string when there is no result.
                                    var customerMaskNo = res.Result == null ? "" : res.Result.CustomerMaskNumbers;
                                    // The route page is built before the popup is popped, and it
                                    // is pushed onto the main page navigation only after the
                                    // loading indicator is hidden.
                                    StoreRoutePage page = new StoreRoutePage(demojobData, skipAdd, false, _vm.JobId, customerMaskNo);
                                     if (PopupNavigation.Instance.PopupStack != null && PopupNavigation.Instance.PopupStack.Count > 0)
                                     {
                                        await PopupNavigation.Instance.PopAsync(true);
                                     }
                                    UserDialogs.Instance.HideLoading();
                                    await Application.Current.MainPage.Navigation.PushAsync(page);
                                }
                                else if(res.StatusCode == AppConfig.Statuscode_ExpectationFailed)
                                {
                                    bool allowProceed = false;
                                    // With more than 2 seconds left, the driver is asked whether
                                    // to try again. At exactly 2 seconds or less, the driver is
                                    // only told, and false is passed so the callback cancels the
                                    // pickup. For example, 5 s left gives the dialog, and 2 s
                                    // gives the alert.
                                    if (timeSpan > new TimeSpan(0, 0, 2))
                                    {
                                        UserDialogs.Instance.HideLoading();
                                        allowProceed = await UserDialogs.Instance.ConfirmAsync(@AppResources.cannotConnectToServerTryAgain, @AppResources.TitleAlert, @AppResources.lblTryAgain, @AppResources.LabelCancel);
                                        await AcceptDeliveryNotSuccessCallback(allowProceed, strLat, strLong, _vm);
                                    }
                                    else
                                    {
                                        UserDialogs.Instance.HideLoading();
                                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.cannotConnectToServer, AppResources.Ok);
                                        await AcceptDeliveryNotSuccessCallback(allowProceed, strLat, strLong, _vm);
                                    }

                                }
                                else
                                {
                                    // Any other refusal shows the server message and then closes
                                    // the offer with the same cleanup used when a decline is
                                    // refused.
                                    _vm.ResponseMessage = "";
                                    errMsg = GetErrorMessage(res);
                                    UserDialogs.Instance.HideLoading();
                                    if (!string.IsNullOrEmpty(errMsg))
                                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, errMsg, AppResources.Ok);
                                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                                    AcceptDeliveryTimeWindow.Instance.StopAcceptDeliveryTimer();
                                    Common.Instance.RemoveChildViewFromStackLayout(MapStackLayout, 0, true);
                                    if (PopupNavigation.Instance.PopupStack != null && PopupNavigation.Instance.PopupStack.Count > 0)
                                    {
                                        await PopupNavigation.Instance.PopAsync(true);
                                    }
                                    await App.Database.AcceptedDelivery.DeleteAllAcceptedDel();
                                    UserDialogs.Instance.HideLoading();
                                }
                            }
                            else
                            {
                                // A null response is handled exactly like an ExpectationFailed
                                // status: retry prompt or cancellation, depending on the time
                                // left.
                                bool allowProceed = false;
                                if (timeSpan > new TimeSpan(0, 0, 2))
                                {
                                    UserDialogs.Instance.HideLoading();
                                    allowProceed = await UserDialogs.Instance.ConfirmAsync(@AppResources.cannotConnectToServerTryAgain, @AppResources.TitleAlert, @AppResources.lblTryAgain, @AppResources.LabelCancel);
                                    await AcceptDeliveryNotSuccessCallback(allowProceed, strLat, strLong, _vm);
                                }
                                else
                                {
                                    UserDialogs.Instance.HideLoading();
                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.cannotConnectToServer, AppResources.Ok);
                                    await AcceptDeliveryNotSuccessCallback(allowProceed, strLat, strLong, _vm);
                                }
                            }
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                            UserDialogs.Instance.HideLoading();
                        }
                    }
                    else
                    {
                        // An ended window shows a timeout alert and closes the popup without any
                        // service call.
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.AcceptDeliveryNotificationTimeOut, AppResources.Ok);
                        if (PopupNavigation.Instance.PopupStack != null && PopupNavigation.Instance.PopupStack.Count > 0)
                        {
                            await PopupNavigation.Instance.PopAsync(true);
                        }
                    }
                    _isBusy = false;
                }
            }
            catch (Exception ex)
            {
                _isBusy = false;
                UserDialogs.Instance.HideLoading();
            }
            _isBusy = false;
        }
        /// <summary>
        /// When TryAgain is true, it resends "confirmed". On ExpectationFailed or a null response,
        /// it asks again while more than 2 s remain and calls itself, so retries repeat until
        /// success, the driver cancels, time runs low, or another error occurs. When TryAgain is
        /// false, it sends "driver_cancelled_pickup" and closes the offer whatever the result. The
        /// countdown keeps updating timeSpan while the dialogs are open, because the subscription
        /// stays active, and ConfirmAction's _isBusy stays set for the whole chain.
        /// </summary>
        private async Task AcceptDeliveryNotSuccessCallback(bool TryAgain, string strLat, string strLong, AcceptedDelivery deliveryData)
        {
            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                if (EssentialHelper.Instance.IsNetworkAvailable())
                {
                    var dateTimeStr = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);
                    if (TryAgain)
                    {
                        var res1 = await RestService.Instance.JobEvents_ResponseAsync("confirmed", deliveryData.JobId, App.CurrentDriver.Driverid, 0, "", dateTimeStr, App.CurrentDriver.DriverToken,
                                strLat, strLong);
                        if (res1 != null)
                        {
                            if (res1.Status)
                            {
                                Common.Instance.RemoveChildViewFromStackLayout(MapStackLayout, 0, true);
                                AcceptDeliveryTimeWindow.Instance.StopAcceptDeliveryTimer();
                                JobViewModel demojobData = null;
                                string skipAdd = _vm.PickAddress;
                                if (!string.IsNullOrEmpty(_vm.Latitude) && !_vm.Latitude.Equals("0") && !string.IsNullOrEmpty(_vm.Longitude) && !_vm.Longitude.Equals("0"))
                                {
                                    skipAdd = _vm.Latitude + "," + _vm.Longitude;
                                }
                                // The route page opened after a retry is built without customer
                                // mask numbers.
                                StoreRoutePage page = new StoreRoutePage(demojobData, skipAdd, false, _vm.JobId);
                                if (PopupNavigation.Instance.PopupStack != null && PopupNavigation.Instance.PopupStack.Count > 0)
                                {
                                    await PopupNavigation.Instance.PopAsync(true);
                                }
                                await App.Database.AcceptedDelivery.DeleteAllAcceptedDel();
                                UserDialogs.Instance.HideLoading();
                                await Application.Current.MainPage.Navigation.PushAsync(page);
                            }
                            else
                            {
                                if (res1.StatusCode == AppConfig.Statuscode_ExpectationFailed)
                                {
                                    bool allowProceed = false;
                                    if (timeSpan > new TimeSpan(0, 0, 2))
                                    {
                                        UserDialogs.Instance.HideLoading();
                                        allowProceed = await UserDialogs.Instance.ConfirmAsync(@AppResources.cannotConnectToServerTryAgain, @AppResources.TitleAlert, @AppResources.lblTryAgain, @AppResources.LabelCancel);
                                        await AcceptDeliveryNotSuccessCallback(allowProceed, strLat, strLong, _vm);
                                    }
                                    else
                                    {
                                        UserDialogs.Instance.HideLoading();
                                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.cannotConnectToServer, AppResources.Ok);
                                        await AcceptDeliveryNotSuccessCallback(allowProceed, strLat, strLong, _vm);
                                    }
                                }
                                else
                                {
                                    // Other refusals show the server message, or a generic
                                    // connection message when there is none; this path does not
                                    // close the popup.
                                    string errorText = GetErrorMessage(res1);

                                    UserDialogs.Instance.HideLoading();
                                    if (!string.IsNullOrEmpty(errorText))
                                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, errorText, AppResources.Ok);
                                    else
                                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.cannotConnectToServer, AppResources.Ok);
                                }
                            }
                        }
                        else
                        {
                            bool allowProceed = false;
                            if (timeSpan > new TimeSpan(0, 0, 2))
                            {
                                UserDialogs.Instance.HideLoading();
                                allowProceed = await UserDialogs.Instance.ConfirmAsync(@AppResources.cannotConnectToServerTryAgain, @AppResources.TitleAlert, @AppResources.lblTryAgain, @AppResources.LabelCancel);
                                await AcceptDeliveryNotSuccessCallback(allowProceed, strLat, strLong, _vm);
                            }
                            else
                            {
                                UserDialogs.Instance.HideLoading();
                                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.cannotConnectToServer, AppResources.Ok);
                                await AcceptDeliveryNotSuccessCallback(allowProceed, strLat, strLong, _vm);
                            }
                        }
                    }
                    else
                    {
                        var res1 = await RestService.Instance.JobEvents_ResponseAsync("driver_cancelled_pickup", deliveryData.JobId, App.CurrentDriver.Driverid, 0, "", dateTimeStr, App.CurrentDriver.DriverToken,
                                strLat, strLong);
                        // A null answer to the cancellation only triggers an alert; the offer is
                        // still closed and the stored deliveries are deleted.
                        if (res1 == null)
                        {
                            UserDialogs.Instance.HideLoading();
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.cannotConnectToServer, AppResources.Ok);
                            UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                        }
                        AcceptDeliveryTimeWindow.Instance.StopAcceptDeliveryTimer();
                        Common.Instance.RemoveChildViewFromStackLayout(MapStackLayout, 0, true);
                        if (PopupNavigation.Instance.PopupStack != null && PopupNavigation.Instance.PopupStack.Count > 0)
                        {
                            await PopupNavigation.Instance.PopAsync(true);
                        }
                        await App.Database.AcceptedDelivery.DeleteAllAcceptedDel();
                        UserDialogs.Instance.HideLoading();
                    }
                }
                else
                {
                    // Without network, no event is sent and the popup stays open.
                    UserDialogs.Instance.HideLoading();
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        private async void SlideToAcceptDeliveryAction(object sender, EventArgs e)
        {
            // The slide control accepts through ConfirmAction, which ignores the slide if an
            // action is already running.
            await ConfirmAction("Confirm");
        }

        private async void DeclineButton_clicked(object sender, EventArgs e)
        {
            // The button and the tap gesture both go through DeclineAction, so _isBusy guards them
            // together.
            await DeclineAction();
        }

        private async void Decline_Tapped(object sender, EventArgs e)
        {
            await DeclineAction();
        }

        /// <summary>
        /// Keeps only the digits of the bonus text. For example, "$1.50" gives "150", which is
        /// above 0, so the label shows the formatted bonus using the original text; "$0.00" gives
        /// "000", which is 0, so the label is cleared. Text with no digits gives "", and
        /// Convert.ToInt32 throws a FormatException. Null text or an overlong number also throws.
        /// In all these cases the catch reports the exception and the label is left unchanged.
        /// </summary>
        private void SetExtraBonusText(string data)
        {
            try
            {
                string newBonusValue = string.Empty;
                for (int i = 0; i < data.Length; i++)
                {
                    if (Char.IsDigit(data[i]))
                    {
                        newBonusValue = newBonusValue + data[i].ToString();
                    }

                }

                if (Convert.ToInt32(newBonusValue) > 0)
                {
                    LabelGuaranteed.Text = string.Format(AppResources.AccDel_lblincludingbonus, data);
                }
                else
                {
                    LabelGuaranteed.Text = "";
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Picks the first non-empty message in this order: the mapped Errors list, then the mapped
        /// KeyMessage, then the raw Message. It returns an empty string if any lookup throws.
        /// </summary>
        private string GetErrorMessage(DranoZo.ViewModels.ResponseViewModel<DranoZo.ViewModels.JobEventResponseViewModel> res)
        {
            try
            {
                string errMsg = "";
                if (res.Errors != null && res.Errors.Count > 0)
                {
                    errMsg = Common.Instance.GetValueFromKeyError(res.Errors);
                }
                if (string.IsNullOrEmpty(errMsg))
                {
                    errMsg = Common.Instance.GetValueFromKeyMessage(res.KeyMessage);
                }
                if (string.IsNullOrEmpty(errMsg))
                {
                    errMsg = res.Message;
                }
                return errMsg;
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return string.Empty;
        }
        #endregion
    }
}
