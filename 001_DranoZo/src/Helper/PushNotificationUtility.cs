/*
 * Routes incoming push notification messages to handlers by their NotifyCode: alerts, the
 * booking-day page, confirm-schedule and new-delivery popups, an online/offline switch for the
 * driver, and a banking account check. The handlers share app-wide static state:
 * App.CurrentDriver, App.NotificationMessageInfo and App.IslocationPermissionAllow. They also
 * share the Rg popup stack, which IsShowPopup inspects so that a pending offer popup is not buried
 * under another. Helper methods fill a message's local prompt time, delivery-by time and order
 * list, and NewDeliveryArriveAction and IsExpiredMessage later read those values. Every method
 * catches its own exceptions and reports them through Common.Instance.SendExceptionMail instead of
 * throwing to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using DranoZo.Database;
using DranoZo.DependencyServices;
using DranoZo.Helper.Geolocalisation;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.ServiceMessages;
using DranoZo.Services;
using DranoZo.View;
using DranoZo.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DranoZo.Helper
{
    /// <summary>
    /// Stateless apart from isOfflineActionDone. Each handler re-reads app state when it runs, so
    /// one instance can serve every notification.
    /// </summary>
    public class PushNotificationUtility
    {

        /// <summary>
        /// Module label sent with every exception mail and driver action log from this class, so
        /// that reports can be traced back here.
        /// </summary>
        const string _strModuleName = "PushNotificationUtility";
        /// <summary>
        /// Re-entry guard for MakeDriverOfflineAction. It is set before the confirm dialog is
        /// awaited and cleared in that method's finally block, so a second DriverOffline
        /// notification that arrives while the dialog is open is skipped.
        /// </summary>
        public bool isOfflineActionDone = false;
        /// <summary>
        /// Dispatcher. A null message or an empty NotifyCode does nothing at all. Any non-empty
        /// code, including an unknown one, still clears App.NotificationMessageInfo after the
        /// switch. Codes are matched case-sensitively, so "banking" must stay lowercase while the
        /// others are Pascal case.
        /// </summary>
        public async Task SortNotificationAction(NotificationMessage PushMessage)
        {
            try
            {
                if (PushMessage != null && !string.IsNullOrEmpty(PushMessage.NotifyCode))
                {
                    switch (PushMessage.NotifyCode)
                    {
                        case "BulkSMS":
                            await ShowNotificationMessage(PushMessage);
                            break;
                        case "NotifyDriver":
                            await BookingSlotsAvailableAction(PushMessage);
                            break;
                        case "PreviousDayNotification":
                            await PreviousDaySlotsAvailableAction(PushMessage);
                            break;
                        case "ReplaceDriver":
                            await ReplaceDriverAction(PushMessage);
                            break;
                        case "PeakHour":
                            await PeakHourNotificationAction(PushMessage);
                            break;
                        case "NewDeliveryArrive":
                            await NewDeliveryArriveAction(PushMessage);
                            break;
                        case "banking":
                            await BankingSetupAction(PushMessage);
                            break;
                        case "DriverOffline":
                            await MakeDriverOfflineAction(PushMessage);
                            break;
                        case "ConfirmSlot":
                            await ConfirmScheduleAction(PushMessage);
                            break;
                        // These two codes are recognised but deliberately take no action here,
                        // apart from the clearing of the stored message below.
                        case "NewDeliveryArrive_Display":
                            break;
                        case "RemovedDriver":
                            break;
                    }

                    // Runs only after the chosen handler has been awaited. Every handler catches
                    // its own exceptions, so the pending notification is consumed even when the
                    // handler only showed an alert or bailed out at a gate.
                    App.NotificationMessageInfo = null;
                }
            }
            catch (Exception e)
            {
                // Failures are reported and swallowed, so the caller never learns that dispatch
                // failed.
                Common.Instance.SendExceptionMail(_strModuleName, e);
            }
        }

        /// <summary>
        /// Passes through three gates in order: location permission, driver profile status and
        /// network. Each failed gate shows its own alert and stops there. When all gates pass, it
        /// loads the booking days for the driver's areas and opens TimeMangementPage with them.
        /// </summary>
        public async Task BookingSlotsAvailableAction(NotificationMessage PushMessage)
        {
            try
            {
                // The fresh permission result is stored back into App.IslocationPermissionAllow,
                // so other code reading that flag sees the value checked here.
                App.IslocationPermissionAllow = await GeoEssentials.Instance.GetLocationPermissionStatus_PlatformWise();
                if (App.IslocationPermissionAllow)
                {
                    // Going by the branches: true continues to the booking load, and false shows
                    // the MissingProfileInfoBookSlots alert.
                    if (Common.Instance.GetDriverProfilePendingStatus())
                    {
                        if (EssentialHelper.Instance.IsNetworkAvailable())
                        {


                            // The loading indicator stays up across the awaited fetch and
                            // navigation, and the success path hides it at its end.
                            UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                            List<BookingDayViewModel> lstBookingDayVModel = new List<BookingDayViewModel>();
                            // Concatenates driver id, driver token and the current UTC time as
                            // formatted by Common, with no separators. For example, id 42 gives
                            // "42", then the token, then the timestamp. It is used only as the
                            // text of the log entry below.
                            string dataString = App.CurrentDriver.Driverid.ToString() + App.CurrentDriver.DriverToken + Common.Instance.ConvertUtcWithTimeZoneFormat(DateTime.UtcNow);

                            // Uses the same "TimeMangementMenu_tap" action name as the menu tap
                            // path, so log entries from both paths look alike.
                            Common.Instance.WriteDriverActionLog(_strModuleName, "TimeMangementMenu_tap", "baseUrl/DriverBooking/GetBookingDates/+ date", "requestparams:" + dataString, false);
                            TimeManagementViewModel timeManagementViewModel = new TimeManagementViewModel();
                            // A null or empty area list is replaced by a new empty list, so the
                            // view model never holds null areas when FetchBookingDays runs.
                            List<AreaViewModel> lstReisterArea = Common.Instance.GetDriverSelectedArea();
                            if (lstReisterArea != null && lstReisterArea.Count > 0)
                            {
                                timeManagementViewModel.RegisterAreas = lstReisterArea;
                            }
                            else
                            {
                                timeManagementViewModel.RegisterAreas = new List<AreaViewModel>();
                            }
                            // The result may be null. The next check turns both null and empty
                            // results into an empty ObservableCollection, so the page always gets
                            // a bindable, non-null collection.
                            lstBookingDayVModel = await timeManagementViewModel.FetchBookingDays();
                            if (lstBookingDayVModel != null && lstBookingDayVModel.Count > 0)
                            {
                                timeManagementViewModel.BookingDays = new System.Collections.ObjectModel.ObservableCollection<BookingDayViewModel>(lstBookingDayVModel);
                            }
                            else
                            {
                                timeManagementViewModel.BookingDays = new System.Collections.ObjectModel.ObservableCollection<BookingDayViewModel>();
                            }
                            // Pushes the page only when no TimeMangementPage is already on the
                            // navigation stack. In that case the view model just loaded is not
                            // displayed, and the existing page stays as it is.
                            if (!Application.Current.MainPage.Navigation.NavigationStack.Any(p => p is TimeMangementPage))
                            {
                                await App.Current.MainPage.Navigation.PushAsync(new TimeMangementPage(timeManagementViewModel));
                            }
                            // Sends an empty IntentMessage to subscribers of
                            // "MasterDetailPageMessage" after navigation.
                            MessagingCenter.Send(new IntentMessage(), "MasterDetailPageMessage");
                            // Logs the number of booking days fetched, writing "0" when the fetch
                            // returned null.
                            Common.Instance.WriteDriverActionLog(_strModuleName, "TimeMangementMenu_tap", "timeManagementViewModel.FeatchBookingDays()", (lstBookingDayVModel == null) ? "0" : lstBookingDayVModel.Count.ToString(), false);
                            UserDialogs.Instance.HideLoading();
                        }
                        else
                        {
                            // Reached when there is no network. The alert is awaited before the
                            // loading indicator is hidden.
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                            UserDialogs.Instance.HideLoading();
                        }
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.MissingProfileInfoBookSlots, AppResources.Ok);
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleNeedLocation, AppResources.AllowLocationPermissionMessage, AppResources.Ok);
                }
            }
            catch (Exception e)
            {
                Common.Instance.SendExceptionMail(_strModuleName, e);
            }

        }

        /// <summary>
        /// Same gate-and-load sequence as BookingSlotsAvailableAction, step for step. A change to
        /// one of these usually belongs in its siblings too: this method,
        /// BookingSlotsAvailableAction, PeakHourNotificationAction and
        /// NavigateToTimeManagementPage.
        /// </summary>
        public async Task PreviousDaySlotsAvailableAction(NotificationMessage PushMessage)
        {
            try
            {
                // Refreshes the shared permission flag, as in BookingSlotsAvailableAction.
                App.IslocationPermissionAllow = await GeoEssentials.Instance.GetLocationPermissionStatus_PlatformWise();
                if(App.IslocationPermissionAllow)
                {
                    if (Common.Instance.GetDriverProfilePendingStatus())
                    {
                        if (EssentialHelper.Instance.IsNetworkAvailable())
                        {


                            UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                            List<BookingDayViewModel> lstBookingDayVModel = new List<BookingDayViewModel>();
                            string dataString = App.CurrentDriver.Driverid.ToString() + App.CurrentDriver.DriverToken + Common.Instance.ConvertUtcWithTimeZoneFormat(DateTime.UtcNow);

                            Common.Instance.WriteDriverActionLog(_strModuleName, "TimeMangementMenu_tap", "baseUrl/DriverBooking/GetBookingDates/+ date", "requestparams:" + dataString, false);
                            TimeManagementViewModel timeManagementViewModel = new TimeManagementViewModel();
                            List<AreaViewModel> lstReisterArea = Common.Instance.GetDriverSelectedArea();
                            if (lstReisterArea != null && lstReisterArea.Count > 0)
                            {
                                timeManagementViewModel.RegisterAreas = lstReisterArea;
                            }
                            else
                            {
                                timeManagementViewModel.RegisterAreas = new List<AreaViewModel>();
                            }
                            // Null or empty results become an empty collection in the branch that
                            // follows.
                            lstBookingDayVModel = await timeManagementViewModel.FetchBookingDays();
                            if (lstBookingDayVModel != null && lstBookingDayVModel.Count > 0)
                            {
                                timeManagementViewModel.BookingDays = new System.Collections.ObjectModel.ObservableCollection<BookingDayViewModel>(lstBookingDayVModel);
                            }
                            else
                            {
                                timeManagementViewModel.BookingDays = new System.Collections.ObjectModel.ObservableCollection<BookingDayViewModel>();
                            }
                            // Skips the push when the page is already on the stack, so the same
                            // notification tapped twice does not stack two pages.
                            if (!Application.Current.MainPage.Navigation.NavigationStack.Any(p => p is TimeMangementPage))
                            {
                                await App.Current.MainPage.Navigation.PushAsync(new TimeMangementPage(timeManagementViewModel));
                            }
                            MessagingCenter.Send(new IntentMessage(), "MasterDetailPageMessage");
                            // The success path ends by calling HideLoading, like
                            // BookingSlotsAvailableAction.
                            Common.Instance.WriteDriverActionLog(_strModuleName, "TimeMangementMenu_tap", "timeManagementViewModel.FeatchBookingDays()", (lstBookingDayVModel == null) ? "0" : lstBookingDayVModel.Count.ToString(), false);
                            UserDialogs.Instance.HideLoading();

                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                            UserDialogs.Instance.HideLoading();
                        }
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.MissingProfileInfoBookSlots, AppResources.Ok);
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleNeedLocation, AppResources.AllowLocationPermissionMessage, AppResources.Ok);
                }                
            }
            catch (Exception e)
            {
                Common.Instance.SendExceptionMail(_strModuleName, e);
            }
        }
        /// <summary>
        /// Acts only when the message has a positive OrderId and the driver's current delivery has
        /// a DeliveryId equal to the message's JobId. Any other message is ignored without an
        /// alert.
        /// </summary>
        public async Task ReplaceDriverAction(NotificationMessage PushMessage)
        {
            try
            {
                if (PushMessage != null && PushMessage.OrderId > 0)
                {
                    // to stop driver's map view if he is on road for delivery 

                    if (App.CurrentDilevery != null && App.CurrentDilevery.DeliveryId == PushMessage.JobId)
                    {
                        // The alert is awaited first, so the driver sees the server's message
                        // before the delivery record is removed and the view changes.
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, PushMessage.Message, AppResources.Ok);                        
                        // Removes the locally stored ongoing delivery before the menu page is
                        // pushed.
                        await App.Database.OngoingDeliveryRepository.DeleteOngoingDeliveryRecord();                        
                        await App.Current.MainPage.Navigation.PushAsync(new MenuPage());
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        /// <summary>
        /// Shows the server's title and text only when both are non-empty, and otherwise does
        /// nothing. A null message raises an exception that the catch reports;
        /// SortNotificationAction already filters out null messages.
        /// </summary>
        public async Task ShowNotificationMessage(NotificationMessage PushMessage)
        {
            try
            {
                if (!string.IsNullOrEmpty(PushMessage.Title) && !string.IsNullOrEmpty(PushMessage.Message))
                {
                    await Application.Current.MainPage.DisplayAlert(PushMessage.Title, PushMessage.Message, AppResources.Ok);
                }
            }
            catch (Exception e)
            {
                Common.Instance.SendExceptionMail(_strModuleName, e);
            }
        }

        /// <summary>
        /// Same gates and loading steps as BookingSlotsAvailableAction. Here the loading indicator
        /// is hidden in the finally block, so it is dismissed on every exit, including exceptions,
        /// and the success path needs no explicit HideLoading.
        /// </summary>
        public async Task PeakHourNotificationAction(NotificationMessage PushMessage)
        {
            try
            {
                App.IslocationPermissionAllow = await GeoEssentials.Instance.GetLocationPermissionStatus_PlatformWise();
                if(App.IslocationPermissionAllow)
                {
                    if (Common.Instance.GetDriverProfilePendingStatus())
                    {
                        if (EssentialHelper.Instance.IsNetworkAvailable())
                        {


                            UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                            List<BookingDayViewModel> lstBookingDayVModel = new List<BookingDayViewModel>();
                            string dataString = App.CurrentDriver.Driverid.ToString() + App.CurrentDriver.DriverToken + Common.Instance.ConvertUtcWithTimeZoneFormat(DateTime.UtcNow);

                            Common.Instance.WriteDriverActionLog(_strModuleName, "TimeMangementMenu_tap", "baseUrl/DriverBooking/GetBookingDates/+ date", "requestparams:" + dataString, false);
                            TimeManagementViewModel timeManagementViewModel = new TimeManagementViewModel();
                            List<AreaViewModel> lstReisterArea = Common.Instance.GetDriverSelectedArea();
                            if (lstReisterArea != null && lstReisterArea.Count > 0)
                            {
                                timeManagementViewModel.RegisterAreas = lstReisterArea;
                            }
                            else
                            {
                                timeManagementViewModel.RegisterAreas = new List<AreaViewModel>();
                            }
                            lstBookingDayVModel = await timeManagementViewModel.FetchBookingDays();
                            if (lstBookingDayVModel != null && lstBookingDayVModel.Count > 0)
                            {
                                timeManagementViewModel.BookingDays = new System.Collections.ObjectModel.ObservableCollection<BookingDayViewModel>(lstBookingDayVModel);
                            }
                            else
                            {
                                timeManagementViewModel.BookingDays = new System.Collections.ObjectModel.ObservableCollection<BookingDayViewModel>();
                            }
                            // Avoids pushing a second TimeMangementPage when one is already on the
                            // stack.
                            if (!Application.Current.MainPage.Navigation.NavigationStack.Any(p => p is TimeMangementPage))
                            {
                                await App.Current.MainPage.Navigation.PushAsync(new TimeMangementPage(timeManagementViewModel));
                            }

                            MessagingCenter.Send(new IntentMessage(), "MasterDetailPageMessage");
                            Common.Instance.WriteDriverActionLog(_strModuleName, "TimeMangementMenu_tap", "timeManagementViewModel.FeatchBookingDays()", (lstBookingDayVModel == null) ? "0" : lstBookingDayVModel.Count.ToString(), false);

                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                            UserDialogs.Instance.HideLoading();
                        }
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.MissingProfileInfoBookSlots, AppResources.Ok);
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleNeedLocation, AppResources.AllowLocationPermissionMessage, AppResources.Ok);
                }
            }
            catch (Exception e)
            {
                Common.Instance.SendExceptionMail(_strModuleName, e);
            }
            finally { UserDialogs.Instance.HideLoading(); }
        }

        /// <summary>
        /// Opens the ConfirmSchedule popup, but only when IsShowPopup reports that no offer or
        /// schedule popup is at index 0 of the popup stack. The message's string fields are parsed
        /// into a ConfirmSlotNotificationResponse first. Any parse failure jumps to the catch, and
        /// then no popup is shown.
        /// </summary>
        public async Task ConfirmScheduleAction(NotificationMessage pushMessage)
        {
            try
            {
                var ispopupexist = IsShowPopup();
                if (ispopupexist)
                {
                    // Vibrates before the payload is parsed, so the device vibrates even if
                    // parsing then fails and no popup appears.
                    Vibration.Vibrate(); // for vibrate  
                    var lstslotRange = new List<string>();
                    var lststringSlotids = new List<long>();
                    var pushnotificationdata = new ConfirmSlotNotificationResponse();
                    if (!string.IsNullOrEmpty(pushMessage.DriverData))
                    {
                        // DriverData is a JSON array deserialized into PushNotificationGrainData
                        // items. An empty string leaves LstDriverData at whatever the response
                        // type sets by default.
                        pushnotificationdata.LstDriverData = JsonConvert.DeserializeObject<List<PushNotificationGrainData>>(pushMessage.DriverData);
                    }
                    if (!string.IsNullOrEmpty(pushMessage.NotifyTenure))
                    {
                        // NotifyTenure is a count of seconds sent as text, for example "30"
                        // becomes 30. Text that is not a number makes Convert.ToInt32 throw, which
                        // ends the method in the catch.
                        pushnotificationdata.NotificationDisplayTime = Convert.ToInt32(pushMessage.NotifyTenure);
                    }
                    pushnotificationdata.PromptType = pushMessage.PromptType;
                    if (!string.IsNullOrEmpty(pushMessage.SlotIds))
                    {
                        var ArrStrSlotId = pushMessage.SlotIds.Split(',');
                        if (ArrStrSlotId != null && ArrStrSlotId.Count() > 0)
                        {
                            foreach (var strID in ArrStrSlotId)
                            {
                                // Each comma-separated id is parsed as a long, so "12,15" gives
                                // [12, 15]. An empty entry, as in "12,,15" or a trailing comma,
                                // makes Int64.Parse throw, and the whole popup is abandoned.
                                lststringSlotids.Add(Int64.Parse(strID));
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(pushMessage.SlotRange))
                    {
                        // Range entries are kept as raw strings and are not trimmed, so "9-10,
                        // 10-11" keeps the leading space on the second entry.
                        lstslotRange = pushMessage.SlotRange.Split(',').ToList();
                    }
                    pushnotificationdata.LstSlotIds = lststringSlotids;
                    pushnotificationdata.LstSlotRange = lstslotRange;
                    pushnotificationdata.DriverId = pushMessage.DriverId;
                    pushnotificationdata.SlotNotificationType = pushMessage.SlotNotificationType;
                    pushnotificationdata.BookingDate = pushMessage.BookingDate;
                    // The prompt time string is converted by the shared Common helper, the same
                    // one SetLocalPromptDatetime uses.
                    pushnotificationdata.PromptDateTime = Common.Instance.ConvertTimeZoneDatetimeStringToDateTime(pushMessage.PromptDateTime);
                    // Tells the popup whether the driver currently has a delivery in progress.
                    bool isindelivery = App.Database.OngoingDeliveryRepository.IsDriverInJob();
                    // Once pushed, this popup can sit at index 0 of the stack, which makes
                    // IsShowPopup block further offer and schedule popups until it is closed.
                    await PopupNavigation.Instance.PushAsync(new ConfirmSchedule(pushnotificationdata, isindelivery));
                }

            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Shows a new delivery offer, or stores it for later when the app is in the background.
        /// Popups are allowed when IsShowPopup says so, or on Android after the app was killed.
        /// Nothing happens while the driver is in a job. An offer whose prompt time plus
        /// NotifyTenure seconds has already passed is dropped.
        /// </summary>
        public async Task NewDeliveryArriveAction(NotificationMessage pushMessage)
        {
            try
            {
                var ispopupexist = IsShowPopup();
                if (!ispopupexist)
                {
                    // ShowPopupAfterAndroidAppkilled clears its stored marker as it reads it, so
                    // this override applies at most once per kill.
                    ispopupexist = await ShowPopupAfterAndroidAppkilled();
                }
                bool isindelivery = App.Database.OngoingDeliveryRepository.IsDriverInJob();               
                if (ispopupexist && !isindelivery)
                {                    
                    int seconds = Common.Instance.ConvertStringToInt(pushMessage.NotifyTenure);
                    // Expiry check. For example, a prompt time of 10:00:00 with NotifyTenure "30"
                    // gives a deadline of 10:00:30. At 10:00:31, Compare returns a negative number
                    // and the offer is ignored. PromptLocalDateTime is the value that
                    // SetLocalPromptDatetime fills.
                    if (DateTime.Compare(pushMessage.PromptLocalDateTime.AddSeconds(seconds), DateTime.Now) < 0)
                    {
                        return;
                    }
                    AcceptedDelivery newdelivery = new AcceptedDelivery();
                    newdelivery.DelPartnerType = pushMessage.DelPartnerType;
                    newdelivery.DelItemCount = pushMessage.DelItemCount;
                    newdelivery.Bonus = pushMessage.Bonus;
                    newdelivery.DriverId = pushMessage.DriverId;
                    newdelivery.JobId = pushMessage.JobId;
                    newdelivery.PartnerName = pushMessage.PartnerName;
                    newdelivery.PickAddress = pushMessage.PickAddress;
                    // Both prompt fields of the stored offer receive the local prompt time, not
                    // the raw server string.
                    newdelivery.PromptDateTime = pushMessage.PromptLocalDateTime;
                    newdelivery.PromptLocalDateTime = pushMessage.PromptLocalDateTime;
                    newdelivery.DelByDateTime = pushMessage.DelByLocalDateTime;
                    // The offer keeps the tenure as whole seconds, already converted from the
                    // message's string.
                    newdelivery.NotifyTenure = seconds;
                    newdelivery.DelItemCount = pushMessage.DelItemCount;
                    newdelivery.DelDistance = pushMessage.DelDistance;
                    newdelivery.GuaranteedAmount = pushMessage.GuaranteedAmount;
                    newdelivery.Orders = pushMessage.Orders;
                    newdelivery.OrderList = pushMessage.OrderList;
                    // Starts from the app-level background flag. On Android, a platform service
                    // replaces it with its own live answer.
                    Boolean isAppBackground = App.IsAppBackground;

                    if (Device.RuntimePlatform == Device.Android)
                    {
                        isAppBackground = DependencyService.Get<IGetAppState>().appIsInBackground();
                    }

                    if (isAppBackground)
                    {
                        // Deletes every stored accepted delivery before inserting this one, so the
                        // table holds only the most recent background offer.
                        await AppData.Instance.AcceptedDelivery.DeleteAllAcceptedDel();
                        await AppData.Instance.AcceptedDelivery.InsertAsync(newdelivery);
                    }
                    else
                    {
                        // Hides any loading indicator so that it does not cover the offer popup.
                        UserDialogs.Instance.HideLoading();
                        // The popup is pushed on the UI thread, and this method returns without
                        // waiting for it. Exceptions thrown inside this lambda are therefore not
                        // seen by the catch below.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            Vibration.Vibrate(); // for vibrate                                                                                
                            await PopupNavigation.Instance.PushAsync(new NewDeliveryArrive(newdelivery));
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Runs only when IsShowPopup allows it. It then shows the loading indicator and, if the
        /// network is up, hands the whole message to Common's account-status handler. Otherwise it
        /// shows the no-internet alert. The indicator is hidden in both branches.
        /// </summary>
        public async Task BankingSetupAction(NotificationMessage pushMessage)
        {
            try
            {
                var ispopupexist = IsShowPopup();
                if (ispopupexist)
                {
                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                    if (EssentialHelper.Instance.IsNetworkAvailable())
                    {
                        await Common.Instance.GetActionOnDriverAccountStatus(pushMessage);
                        UserDialogs.Instance.HideLoading();
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                        UserDialogs.Instance.HideLoading();
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Asks an available driver who is not on a delivery whether to go offline, then reports
        /// the choice to the server and stores the new status locally. Choosing offline sends
        /// "driverbusy" and stores "busy". Staying online sends "driveravailable" and stores
        /// "available". isOfflineActionDone blocks overlapping runs while the dialog and server
        /// call are awaited.
        /// </summary>
        public async Task MakeDriverOfflineAction(NotificationMessage pushMessage)
        {

            try
            {
                if (!isOfflineActionDone && IsShowPopup())
                {
                    // Returning here still runs the finally block, which clears
                    // isOfflineActionDone.
                    if (App.CurrentDriver == null)
                    {
                        return;
                    }
                    isOfflineActionDone = true;
                    bool isindelivery = App.Database.OngoingDeliveryRepository.IsDriverInJob();
                    // Only the exact, case-sensitive status "available" counts. A driver with any
                    // other status gets no dialog.
                    bool isDriverAvailable = (!string.IsNullOrEmpty(App.CurrentDriver.CurrentStatus) && App.CurrentDriver.CurrentStatus.Equals("available"));
                    if (!isindelivery && isDriverAvailable)
                    {
                        // True means the driver chose FlagGoOffline, and false means
                        // FlagStayOnline.
                        bool makeItOffline = await UserDialogs.Instance.ConfirmAsync(pushMessage.Message, AppResources.TitleAlert, AppResources.FlagGoOffline, AppResources.FlagStayOnline);

                        // The network is checked only after the driver has answered, so a missing
                        // connection is reported after the choice has been made.
                        if (EssentialHelper.Instance.IsNetworkAvailable())
                        {
                            string driverStatus = "driveravailable";
                            IntentMessage msg = new IntentMessage();
                            msg.Result = AppResources.DriverOnline;
                            if (makeItOffline)
                            {
                                driverStatus = "driverbusy";
                                msg.Result = AppResources.DriverOffline;
                            }
                            UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);

                            string eventDateTime = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);
                            // Both coordinates are sent as zero for this event, not as the device
                            // position.
                            double latitude = 0;
                            double longiitud = 0;
                            var result = await RestService.Instance.DriverEventsAsync(driverStatus, App.CurrentDriver.Driverid, eventDateTime, latitude, longiitud);
                            if (result != null)
                            {
                                if (result.Status)
                                {//success result  
                                    // CurrentDriver is checked again because it is app-wide state
                                    // and may have changed during the awaited dialog and server
                                    // call.
                                    if (App.CurrentDriver != null)
                                    {
                                        if (!makeItOffline)
                                        {
                                            App.CurrentDriver.CurrentStatus = "available";
                                        }
                                        else
                                        {
                                            App.CurrentDriver.CurrentStatus = "busy";
                                        }
                                        // Marks the change and writes the updated driver to the
                                        // local Driver table, so the stored status matches what
                                        // the server accepted.
                                        App.CurrentDriver.OnlineStatusChanged = true;
                                        await App.Database.Driver.InsertAsync(App.CurrentDriver);
                                    }
                                    UserDialogs.Instance.HideLoading();

                                }
                                else if (result.StatusCode == AppConfig.Statuscode_ExpectationFailed)
                                {
                                    UserDialogs.Instance.HideLoading();
                                    // For the expectation-failed status code, the code records a
                                    // "server_timeout" event in Firebase and then tells the driver
                                    // the server could not be reached.
                                    Common.Instance.SendEventToFirebase("server_timeout", "MakeDriverOfflineAction");
                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.cannotConnectToServer, AppResources.Ok);
                                }
                                else if (result.StatusCode == AppConfig.Statuscode_UnauthorizedUser)  //#Unauthorized error
                                {
                                    UserDialogs.Instance.HideLoading();
                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.TokenExpiredMessage, AppResources.Ok);
                                    // For the unauthorized status code, the alert is awaited
                                    // first, and then the user is logged out.
                                    await Common.Instance.LogOutUserAfterTokenChanged();
                                }
                                else if (result.StatusCode == AppConfig.Statuscode_InvalidAppVersion) // # version mismatch error #acceptable
                                {
                                    UserDialogs.Instance.HideLoading();
                                    await Common.Instance.ApplicationUpdateAlert(result.Message);
                                }
                                else
                                {
                                    string errmsg = string.Empty;
                                    if (result.Errors != null && result.Errors.Count > 0)
                                    {
                                        // Prefers the text extracted from result.Errors and falls
                                        // back to result.Message. An alert is shown only if one of
                                        // them is non-empty.
                                        errmsg = Common.Instance.GetValueFromKeyError(result.Errors);
                                    }
                                    if (string.IsNullOrEmpty(errmsg))
                                    {
                                        errmsg = result.Message;
                                    }
                                    UserDialogs.Instance.HideLoading();
                                    if (!string.IsNullOrEmpty(errmsg))
                                    {
                                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, errmsg, AppResources.Ok);
                                    }
                                }
                            }
                            else
                            {
                                // A null result from the service hides the loading indicator and
                                // shows no message.
                                UserDialogs.Instance.HideLoading();
                            }
                            // Navigates to MenuPage whenever the driver chose to go offline,
                            // whatever the server result was, including a null result.
                            if (makeItOffline)
                            {
                                await App.Current.MainPage.Navigation.PushAsync(new MenuPage());
                            }
                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            finally
            {
                // Clears the re-entry flag on every exit, including early returns and exceptions.
                isOfflineActionDone = false;
            }
        }
        /// <summary>
        /// Returns true when the popup stack is empty. It also returns true when the popup at index
        /// 0 is anything other than a NewDeliveryArrive or ConfirmSchedule page, compared by simple
        /// type name. An exception while reading the stack returns false, which suppresses the
        /// popup.
        /// </summary>
        public bool IsShowPopup()
        {
            bool isshowpopup = false;
            try
            {

                if (PopupNavigation.Instance.PopupStack.Count == 0)
                {
                    isshowpopup = true;
                }
                else
                {
                    var popup = PopupNavigation.Instance.PopupStack[0];
                    var popuptype = popup.GetType();
                    if (popuptype.Name == "NewDeliveryArrive" || popuptype.Name == "ConfirmSchedule")
                    {
                        isshowpopup = false;
                    }
                    else
                    {
                        isshowpopup = true;
                    }
                }
            }
            catch (Exception)
            {
            }

            return isshowpopup;

        }

        /// <summary>
        /// On Android only, reads "AndroidState" from SecureStorage. If the value is "Killed", it
        /// resets the value to an empty string and returns true, so the marker is consumed by the
        /// first caller. Other platforms, other values and any storage error all return false.
        /// </summary>
        public async Task<bool> ShowPopupAfterAndroidAppkilled()
        {
            bool IsKilled = false;
            try
            {
                if (Device.RuntimePlatform == Device.Android)
                {
                    string androidState = await SecureStorage.GetAsync("AndroidState");
                    if (!string.IsNullOrEmpty(androidState) && androidState.Equals("Killed"))
                    {
                        await SecureStorage.SetAsync("AndroidState", "");
                        IsKilled = true;
                    }
                }

            }
            catch (Exception)
            {
            }

            return IsKilled;

        }

        /// <summary>
        /// Same gates and loading steps as BookingSlotsAvailableAction, with two differences.
        /// TimeMangementPage is pushed without checking the stack, so calling this twice stacks two
        /// pages. The catch also hides the loading indicator.
        /// </summary>
        public async Task NavigateToTimeManagementPage()
        {
            try
            {
                App.IslocationPermissionAllow = await GeoEssentials.Instance.GetLocationPermissionStatus_PlatformWise();
                if(App.IslocationPermissionAllow)
                {
                    if (Common.Instance.GetDriverProfilePendingStatus())
                    {
                        if (EssentialHelper.Instance.IsNetworkAvailable())
                        {


                            UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                            List<BookingDayViewModel> lstBookingDayVModel = new List<BookingDayViewModel>();
                            string dataString = App.CurrentDriver.Driverid.ToString() + App.CurrentDriver.DriverToken + Common.Instance.ConvertUtcWithTimeZoneFormat(DateTime.UtcNow);

                            Common.Instance.WriteDriverActionLog(_strModuleName, "TimeMangementMenu_tap", "baseUrl/DriverBooking/GetBookingDates/+ date", "requestparams:" + dataString, false);
                            TimeManagementViewModel timeManagementViewModel = new TimeManagementViewModel();
                            List<AreaViewModel> lstReisterArea = Common.Instance.GetDriverSelectedArea();
                            if (lstReisterArea != null && lstReisterArea.Count > 0)
                            {
                                timeManagementViewModel.RegisterAreas = lstReisterArea;
                            }
                            else
                            {
                                timeManagementViewModel.RegisterAreas = new List<AreaViewModel>();
                            }
                            lstBookingDayVModel = await timeManagementViewModel.FetchBookingDays();
                            if (lstBookingDayVModel != null && lstBookingDayVModel.Count > 0)
                            {
                                timeManagementViewModel.BookingDays = new System.Collections.ObjectModel.ObservableCollection<BookingDayViewModel>(lstBookingDayVModel);
                            }
                            else
                            {
                                timeManagementViewModel.BookingDays = new System.Collections.ObjectModel.ObservableCollection<BookingDayViewModel>();
                            }
                            // Pushed unconditionally. The view model already holds the areas and
                            // booking days loaded above.
                            await App.Current.MainPage.Navigation.PushAsync(new TimeMangementPage(timeManagementViewModel));
                            MessagingCenter.Send(new IntentMessage(), "MasterDetailPageMessage");
                            Common.Instance.WriteDriverActionLog(_strModuleName, "TimeMangementMenu_tap", "timeManagementViewModel.FeatchBookingDays()", (lstBookingDayVModel == null) ? "0" : lstBookingDayVModel.Count.ToString(), false);
                            UserDialogs.Instance.HideLoading();
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                            UserDialogs.Instance.HideLoading();
                        }
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.MissingProfileInfoBookSlots, AppResources.Ok);
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleNeedLocation, AppResources.AllowLocationPermissionMessage, AppResources.Ok);
                }                
            }
            catch (Exception e)
            {
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, e);
            }
        }


        /// <summary>
        /// Every case, including default, assigns false, so this returns false for every notify
        /// code. A null message throws inside the try, is reported, and also yields false.
        /// </summary>
        public bool IsForceAlertMessage(NotificationMessage message)
        {
            bool isForceAlert = false;
            try
            {
                switch (message.NotifyCode)
                {
                    case "BulkSMS":
                        isForceAlert = false;
                        break;
                    case "NotifyDriver":
                        isForceAlert = false;
                        break;
                    case "PreviousDayNotification":
                        isForceAlert = false;
                        break;
                    case "ReplaceDriver":
                        isForceAlert = false;
                        break;
                    case "PeakHour":
                        isForceAlert = false;
                        break;
                    case "ConfirmSlot":
                        isForceAlert = false;
                        break;
                    case "NewDeliveryArrive":
                        isForceAlert = false;
                        break;
                    case "banking":
                        isForceAlert = false;
                        break;
                    case "DriverOffline":
                        isForceAlert = false;
                        break;
                    default:
                        isForceAlert = false;
                        break;
                }
            }
            catch(Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return isForceAlert;
        }

        /// <summary>
        /// Returns false when there is no current driver or no message. It also returns false when
        /// the driver's status is "busy" (any letter case) and the code is either empty or
        /// "NewDeliveryArrive". For example, status "Busy" with code "BulkSMS" returns true. Any
        /// exception also ends with true.
        /// </summary>
        public bool IsDisplayNewDeliveryMessage(NotificationMessage message)
        {
            try
            {              
                if (App.CurrentDriver == null || message == null)
                {
                    return false;
                }
                bool busy_Status = (!string.IsNullOrEmpty(App.CurrentDriver.CurrentStatus) && App.CurrentDriver.CurrentStatus.ToLower().Equals("busy"));
                if ((string.IsNullOrEmpty(message.NotifyCode) || message.NotifyCode.Equals("NewDeliveryArrive")) && busy_Status)
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return true;
        }


        /// <summary>
        /// Each case, and the default, returns "spring.mp3" on Android and "spring.aiff" on other
        /// platforms. The initial value is returned when an exception occurs, for example with a
        /// null message, so that case yields "spring.mp3" even on iOS.
        /// </summary>
        public string GetNotifiactionTone(NotificationMessage message)
        {
            string tone = "spring.mp3";
            try
            {
                switch (message.NotifyCode)
                {
                    case "BulkSMS":
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            tone = "spring.mp3";
                        }
                        else
                        {
                            tone = "spring.aiff";
                        }
                        break;
                    case "NotifyDriver":
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            tone = "spring.mp3";
                        }
                        else
                        {
                            tone = "spring.aiff";
                        }
                        break;
                    case "PreviousDayNotification":
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            tone = "spring.mp3";
                        }
                        else
                        {
                            tone = "spring.aiff";
                        }
                        break;
                    case "ReplaceDriver":
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            tone = "spring.mp3";
                        }
                        else
                        {
                            tone = "spring.aiff";
                        }
                        break;
                    case "PeakHour":
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            tone = "spring.mp3";
                        }
                        else
                        {
                            tone = "spring.aiff";
                        }
                        break;
                    default:
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            tone = "spring.mp3";
                        }
                        else
                        {
                            tone = "spring.aiff";
                        }
                        break;

                }
            }
            catch(Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return tone;
        }  



        /// <summary>
        /// A message with no NotifyTenure is never expired. Otherwise it expires once
        /// PromptLocalDateTime plus the tenure in seconds is before now. For example, a prompt time
        /// of 12:00:00 with "60" is expired at 12:01:01 but not at 12:01:00. A null message is
        /// reported and returns false.
        /// </summary>
        public bool IsExpiredMessage(NotificationMessage message)
        {
            var isExpiredMessage = false;
            try
            {
                if (!string.IsNullOrEmpty(message.NotifyTenure))
                {
                    var seconds = Common.Instance.ConvertStringToInt(message.NotifyTenure);
                    if (message.PromptLocalDateTime.AddSeconds(seconds) < DateTime.Now)
                    {
                        isExpiredMessage = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return isExpiredMessage;
        }

        /// <summary>
        /// Stores the raw prompt string and its local-time conversion on the message;
        /// NewDeliveryArriveAction and IsExpiredMessage read the local time later. A null message
        /// or empty value leaves the message unchanged.
        /// </summary>
        public void SetLocalPromptDatetime(NotificationMessage nMessage, string dateTimevalue)
        {
            DateTime promptDate = DateTime.MinValue;
            try
            {
                if (nMessage != null && !string.IsNullOrEmpty(dateTimevalue))
                {
                    nMessage.PromptDateTime = dateTimevalue;
                    // Parses the server's time zone string and then converts the result from UTC
                    // to the device's local time zone.
                    promptDate = Common.Instance.ConvertTimeZoneDatetimeStringToDateTime(dateTimevalue);
                    nMessage.PromptLocalDateTime = Common.Instance.ConvertUTCToLocalTimeZone(promptDate);
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Same two-step conversion as SetLocalPromptDatetime, applied to the delivery-by time. A
        /// null message with a non-empty value throws inside the try and is only reported.
        /// </summary>
        public void SetLocalDeliveryByDateTime(NotificationMessage nMessage, string strValue)
        {
            try
            {
                if (!string.IsNullOrEmpty(strValue))
                {
                    nMessage.DelByDateTime = strValue;
                    DateTime promptDate = Common.Instance.ConvertTimeZoneDatetimeStringToDateTime(strValue);
                    nMessage.DelByLocalDateTime = Common.Instance.ConvertUTCToLocalTimeZone(promptDate);
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// The raw JSON is stored in Orders before parsing. If the JSON is malformed, Orders keeps
        /// the raw text, OrderList is left as it was, and the exception is reported.
        /// </summary>
        public void SetOrderDataList(NotificationMessage nMessage, string strValue)
        {
            try
            {
                if (!string.IsNullOrEmpty(strValue))
                {
                    nMessage.Orders = strValue;
                    nMessage.OrderList = JsonConvert.DeserializeObject<List<OrderInfo>>(strValue);
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }


        /// <summary>
        /// Sends a "driverbusy" event with zero coordinates, without waiting for it. The timestamp
        /// is taken before the task starts, and the method returns immediately.
        /// </summary>
        public void UpdateDriverBusyStatus()
        {
            try
            {
                if (EssentialHelper.Instance.IsNetworkAvailable())
                {
                    if (App.CurrentDriver != null)
                    {
                        string eventDateTime = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);
                        // Runs on the thread pool, and its result is discarded. Exceptions inside
                        // the task do not reach the catch below.
                        Task.Run(async () =>
                        {
                            var result = await RestService.Instance.DriverEventsAsync("driverbusy", App.CurrentDriver.Driverid, eventDateTime, 0, 0);
                        });
                    }
                }
                
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
    }
}
