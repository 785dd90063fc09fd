/*
 * Receives Firebase push messages for the driver app, turns each one into a NotificationMessage
 * and decides how to surface it. OnMessageReceived looks at the notify code, whether the main
 * activity is running, whether the app is in the background and whether the message is a forced
 * alert. From these it hands the message to the shared notification helper, plays a ringtone and
 * brings the app forward, posts a tray notification through SendNotification, or drops it. Both
 * the tray notification and the bring-forward path pass the message as JSON to MainActivity in an
 * intent extra named "Data". OnNewToken stores each refreshed token in the local database and
 * registers with the notification hub if the current driver is not yet registered.
 */
using Android.App;
using Android.Runtime;
using Firebase.Messaging;
using Android.Content;
using Plugin.CurrentActivity;
using DranoZo.Droid.DependencyServices;
using Xamarin.Forms;
using DranoZo.Controls;
using System;
using DranoZo.Models;
using System.Linq;
using DranoZo.DependencyServices;
using DranoZo.Helper;
using DranoZo.Interface;
using AndroidX.Core.App;
using System.Collections.Generic;

namespace DranoZo.Droid.Services.FirebaseNotification
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class FirebaseMessageService : FirebaseMessagingService
    {
        private readonly string _strModuleName = "FirebaseMessageService";

        // This is async void as a platform override, so callers cannot await it. Every await sits
        // inside the try, so failures end in the catch instead of escaping.
        public override async void OnMessageReceived(RemoteMessage message)
        {
            try
            {
                Android.Content.Context context = this.Application.ApplicationContext;
                string strMessage = string.Empty;
                #region Get Message Details
                // This is null only when the message itself is null; a parse error still yields a
                // partly filled object.
                var messageDetails = GetMessageDetailsFromNotification(message);
                #endregion
                if (messageDetails != null)
                {
                    AudioPlayerService APS = new AudioPlayerService();
                    // The tone is chosen before branching. The new-delivery path below ignores it
                    // and passes an empty tone, so that notification makes no sound.
                    string strRingtoneFile = Common.Instance.PushNotificationHelper.GetNotifiactionTone(messageDetails);

                    // For new delivery arrive, we should display notification without alert if driver is handling any job at moment
                    if (messageDetails.NotifyCode == EnumNotifyCode.NewDeliveryArrive.ToString())
                    {
                        //Driver handles any job
                        bool isBusy = App.Database.OngoingDeliveryRepository.IsDriverInJob();
                        // A new delivery is handled only when the driver has no ongoing delivery
                        // and the app busy flag is clear. Otherwise it is dropped silently. In
                        // every case the return below keeps it from reaching the general rules.
                        if (isBusy == false && App.UserBusyFlag == false)
                        {
                            await Common.Instance.PushNotificationHelper.SortNotificationAction(messageDetails);

                            if (messageDetails.PushNotificationInTray == true)
                            {
                                // The copy posted to the tray carries a different notify code from
                                // the one just handled. The empty ringtone means SendNotification
                                // plays no sound.
                                messageDetails.NotifyCode = "NewDeliveryArrive_Display";
                                SendNotification(messageDetails, APS, "");
                            }
                        }
                        return;
                    }

                    bool isForceAlertMessage = Common.Instance.PushNotificationHelper.IsForceAlertMessage(messageDetails);
                    // This stays true unless the app is running with a current driver. So when the
                    // app is not running, a forced alert always plays the tone and brings the app
                    // forward.
                    bool isDisplayMessageInNotify = true;
                    // This is false when MainActivity is not the base of any running task. That
                    // sends the message to the else branch below even if a driver is loaded.
                    bool isActive = isMyActivityRunning(typeof(MainActivity), context);
                    // Our App is running and we have driver configuration
                    if (isActive && App.CurrentDriver != null)
                    {
                        isDisplayMessageInNotify = Common.Instance.PushNotificationHelper.IsDisplayNewDeliveryMessage(messageDetails);
                        if (isForceAlertMessage && isDisplayMessageInNotify)
                        {
                            // Expired forced alerts are dropped with no sound and no notification.
                            bool isExpiredMessage = Common.Instance.PushNotificationHelper.IsExpiredMessage(messageDetails);
                            if (isExpiredMessage)
                            {
                                return;
                            }

                            // Our App is in Background, Make App in foreground first then display message, Play audio also
                            bool appIsInBackground = DependencyService.Get<IGetAppState>().appIsInBackground();
                            // Both paths play the ringtone first. From the background the message
                            // reaches MainActivity through the intent; in the foreground the
                            // helper acts on it directly.
                            if (appIsInBackground)
                            {
                                APS.Play(strRingtoneFile);
                                BringAppBackGroundToForGround(context, messageDetails);
                            }
                            else
                            {
                                APS.Play(strRingtoneFile);
                                await Common.Instance.PushNotificationHelper.SortNotificationAction(messageDetails);
                            }
                            return;
                        }
                        else if (!isDisplayMessageInNotify)
                        {
                            // A message the helper says not to display only refreshes the driver
                            // busy status.
                            Common.Instance.PushNotificationHelper.UpdateDriverBusyStatus();
                            return;
                        }
                        else
                        {
                            // Displayable messages that are not forced alerts go to the tray with
                            // their ringtone.
                            SendNotification(messageDetails, APS, strRingtoneFile);
                            return;
                        }
                    }
                    else
                    {
                        if (isForceAlertMessage && isDisplayMessageInNotify)
                        {
                            APS.Play(strRingtoneFile);
                            BringAppBackGroundToForGround(context, messageDetails);
                        }
                        else
                        {
                            SendNotification(messageDetails, APS, strRingtoneFile);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex, "", "D:\\DevData\\Projects\\Dranozo_2017\\DranoZo\\DranoZo.Android\\Services\\FirebaseNotification\\FirebaseMessageService.cs", "OnMessageReceived", 113);
            }
        }

        public override async void OnNewToken(string p0)
        {
            // The local save runs first and its result is only logged; a failed save does not stop
            // the hub registration below.
            bool isTokenSaved = StoreTokenInDb(p0);
            Common.Instance.WriteDriverActionLog(_strModuleName, "Android Token Refresh", "Token = " + p0, "token save in local DB = " + isTokenSaved, false);
            // Registration is tried only for a loaded driver not yet marked as registered. On
            // success the flag is set and the driver row is written back, so later refreshes skip
            // this step while the flag holds.
            if (App.CurrentDriver != null && App.CurrentDriver.IsNotificationHubRegister == false)
            {
                bool registerResult = await Xamarin.Forms.DependencyService.Get<INotificationService>().RegisterNotificationHub();
                if (registerResult)
                {
                    App.CurrentDriver.IsNotificationHubRegister = true;
                    await App.Database.Driver.InsertAsync(App.CurrentDriver);
                }
            }

            base.OnNewToken(p0);
        }

        // Returns true only when the insert returns a positive id. A null token, a missing
        // database or repository, a non-positive id or any exception all give false. The insert is
        // waited on synchronously through Result.
        bool StoreTokenInDb(string token)
        {
            bool tokenSavedInDb = false;
            try
            {
                if (token != null)
                {
                    // The token is kept as a string, and the byte-array field is set to an empty
                    // array.
                    var notificationsetting = new NotificationSetting()
                    {
                        TokenByteArray = new byte[] { },
                        TokenString = token
                    };
                    if (App.Database != null && App.Database.NotificationSetting != null)
                    {
                        int id = App.Database.NotificationSetting.InsertAsync(notificationsetting).Result;
                        if (id > 0)
                        {
                            tokenSavedInDb = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                tokenSavedInDb = false;
                Common.Instance.SendExceptionMail(_strModuleName, ex, "", "D:\\DevData\\Projects\\Dranozo_2017\\DranoZo\\DranoZo.Android\\Services\\FirebaseNotification\\FirebaseMessageService.cs", "StoreTokenInDb", 157);
            }
            return tokenSavedInDb;
        }

        // Builds a NotificationMessage from the optional notification payload first and the data
        // map second, so a data "title" overrides the payload title. Keys match case-insensitively
        // through ToLower. Pairs with an empty key or value are skipped, and unknown keys are
        // ignored. If a step throws, the exception is reported and the partly filled object is
        // still returned.
        NotificationMessage GetMessageDetailsFromNotification(RemoteMessage message)
        {
            if (message == null)
            {
                return null;
            }
            NotificationMessage notificationMessage = new NotificationMessage();
            try
            {
                if (message.GetNotification() != null)
                {
                    notificationMessage.Body = message.GetNotification().Body;
                    notificationMessage.Title = message.GetNotification().Title;
                }

                List<KeyValuePair<string, string>> dataExtract = message.Data.ToList();

                foreach (KeyValuePair<string, string> pair in dataExtract)
                {
                    string key = pair.Key;
                    string value = pair.Value;
                    if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value))
                    {
                        if (key.ToLower().Equals("title"))
                        {
                            notificationMessage.Title = value;
                        }
                        else if (key.ToLower().Equals("message"))
                        {
                            notificationMessage.Message = value;
                        }
                        else if (key.ToLower().Equals("jid"))
                        {
                            // The job and order ids go through the shared string-to-int converter.
                            notificationMessage.JobId = Common.Instance.ConvertStringToInt(value);
                        }
                        else if (key.ToLower().Equals("orderid"))
                        {
                            notificationMessage.OrderId = Common.Instance.ConvertStringToInt(value);
                        }
                        else if (key.ToLower().Equals("ncd"))
                        {
                            notificationMessage.NotifyCode = value;
                        }
                        else if (key.ToLower().Equals("extrainfo"))
                        {
                            notificationMessage.ExtraInfo = value;
                        }
                        else if (key.ToLower().Equals("tnr"))
                        {
                            notificationMessage.NotifyTenure = value;
                        }
                        else if (key.ToLower().Equals("ptyp"))
                        {
                            notificationMessage.PromptType = value;
                        }
                        else if (key.ToLower().Equals("srng"))
                        {
                            notificationMessage.SlotRange = value;
                        }
                        else if (key.ToLower().Equals("slotids"))
                        {
                            notificationMessage.SlotIds = value;
                        }
                        else if (key.ToLower().Equals("did"))
                        {
                            notificationMessage.DriverId = value;
                        }
                        else if (key.ToLower().Equals("pdt"))
                        {
                            // These date-time and order-list values are handed to the helper
                            // together with the message, and the helper fills the fields.
                            Common.Instance.PushNotificationHelper.SetLocalPromptDatetime(notificationMessage, value);
                        }
                        else if (key.ToLower().Equals("ddt"))
                        {
                            notificationMessage.DriverData = value;
                        }
                        else if (key.ToLower().Equals("padr"))
                        {
                            notificationMessage.PickAddress = value;
                        }
                        else if (key.ToLower().Equals("pnm"))
                        {
                            notificationMessage.PartnerName = value;
                        }
                        else if (key.ToLower().Equals("itmcnt"))
                        {
                            notificationMessage.DelItemCount = value;
                        }
                        else if (key.ToLower().Equals("deldist"))
                        {
                            notificationMessage.DelDistance = value;
                        }
                        else if (key.ToLower().Equals("ordr"))
                        {
                            Common.Instance.PushNotificationHelper.SetOrderDataList(notificationMessage, value);
                        }
                        else if (key.ToLower().Equals("guaramt"))
                        {
                            notificationMessage.GuaranteedAmount = value;
                        }
                        else if (key.ToLower().Equals("delbydt"))
                        {
                            Common.Instance.PushNotificationHelper.SetLocalDeliveryByDateTime(notificationMessage, value);
                        }
                        else if (key.ToLower().Equals("sntyp"))
                        {
                            notificationMessage.SlotNotificationType = value;
                        }
                        else if (key.ToLower().Equals("bdt"))
                        {
                            notificationMessage.BookingDate = value;
                        }
                        else if (key.ToLower().Equals(("ptype")))
                        {
                            notificationMessage.DelPartnerType = value;
                        }
                        else if (key.ToLower().Equals("bns"))
                        {
                            notificationMessage.Bonus = value;
                        }
                        else if (key.ToLower().Equals("localnotify"))
                        {
                            // Only the text false, in any letter case, turns the tray flag off;
                            // any other non-empty value turns it on. Example: "FALSE" gives false,
                            // while "0" or "yes" gives true. When the key is absent, the flag
                            // keeps the object's default.
                            if (string.IsNullOrEmpty(value) || value.ToLower().Equals("false"))
                            {
                                notificationMessage.PushNotificationInTray = false;
                            }
                            else
                            {
                                notificationMessage.PushNotificationInTray = true;
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex, "", "D:\\DevData\\Projects\\Dranozo_2017\\DranoZo\\DranoZo.Android\\Services\\FirebaseNotification\\FirebaseMessageService.cs", "GetMessageDetailsFromNotification", 261);
            }
            return notificationMessage;
        }

        // Posts a tray notification that opens MainActivity with the message as JSON when tapped.
        // The notification itself is built silent, so the given ringtone is played through the
        // audio player.
        void SendNotification(NotificationMessage messageDetails, AudioPlayerService APS, string strRingtoneFile)
        {
            try
            {
                Android.Content.Context context = this.Application.ApplicationContext;
                Random random = new Random();
                // This is a random number from 1 to 199, used as both the pending-intent request
                // code and the notification id. When two messages draw the same number, the later
                // one replaces the earlier one in the tray.
                int requestCode = random.Next(1, 200);
                Intent intent = new Intent(context, typeof(MainActivity));
                intent.AddFlags(ActivityFlags.SingleTop);
                string strObject = Newtonsoft.Json.JsonConvert.SerializeObject(messageDetails);
                intent.PutExtra("Data", strObject);
                // OneShot lets the pending intent be used only once, so a second tap delivers
                // nothing.
                var pendingIntent = PendingIntent.GetActivity(context, requestCode, intent
                    , PendingIntentFlags.OneShot
                    );

                var notificationBuilder = new NotificationCompat.Builder(context, "dranozo_notification");
                var IsOreo = (int)Android.OS.Build.VERSION.SdkInt >= 26;
                // API 26 and above get a tinted icon and an expandable big-text style that carries
                // the title. Older versions set the title directly and use a separate icon.
                if (IsOreo)
                {
                    notificationBuilder.SetSmallIcon(Resource.Drawable.ic_notificaton)
                        .SetColor((int)Android.Graphics.Color.ParseColor("#1B75BC"))
                        .SetContentText(messageDetails.Message)
                        .SetAutoCancel(true)
                        .SetContentIntent(pendingIntent)
                        .SetStyle((new NotificationCompat.BigTextStyle()).SetBigContentTitle(messageDetails.Title).BigText(messageDetails.Message))
                        .SetSound(null);
                }
                else
                {
                    notificationBuilder
                        .SetContentTitle(messageDetails.Title)
                        .SetSmallIcon(Resource.Drawable.ic_notificaton_pre26)
                        .SetContentText(messageDetails.Message)
                        .SetAutoCancel(true)
                        .SetContentIntent(pendingIntent)
                        .SetSound(null);
                }

                NotificationManager notificationManager = NotificationManager.FromContext(context);
                bool isNotificationEnabled = false;
                // If the enabled check throws, notifications count as disabled. That only
                // suppresses the ringtone; the notification is still posted below.
                try
                {
                    isNotificationEnabled = notificationManager.AreNotificationsEnabled();
                }
                catch { }
                if (isNotificationEnabled)
                {
                    if (string.IsNullOrEmpty(strRingtoneFile) == false)
                    {
                        APS.Play(strRingtoneFile);
                    }
                }
                // On API 26 and above the channel is created before Notify, because a notification
                // posted to a channel that does not exist is not shown.
                if (IsOreo)
                {
                    NotificationChannel channel = new NotificationChannel("dranozo_notification", "Notification title", Android.App.NotificationImportance.Default);
                    notificationManager.CreateNotificationChannel(channel);
                    notificationBuilder.SetChannelId("dranozo_notification");
                }
                notificationManager.Notify(requestCode, notificationBuilder.Build());
                Common.Instance.WriteDriverActionLog(_strModuleName, "Notify Push notification message to device", "Message Object :" + Newtonsoft.Json.JsonConvert.SerializeObject(messageDetails), "DeviceDetails:" + Common.Instance.GetDeviceInfo(), false);
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex, "", "D:\\DevData\\Projects\\Dranozo_2017\\DranoZo\\DranoZo.Android\\Services\\FirebaseNotification\\FirebaseMessageService.cs", "SendNotification", 332);
            }
        }

        // Compares the class name of each running task's base activity with the Java canonical
        // name of the given type. A null activity manager yields false.
        bool isMyActivityRunning(Type cls, Android.Content.Context cnt)
        {
            var activityManager = (Android.App.ActivityManager)cnt.GetSystemService(Android.Content.Context.ActivityService);
            return activityManager?.GetRunningTasks(int.MaxValue).Any(activity => activity.BaseActivity.ClassName.Equals(Java.Lang.Class.FromType(cls).CanonicalName)) == true;
        }

        // Starts MainActivity from the service with the message in the Data extra. SetFlags
        // replaces the flags added on the line before, leaving NewTask, which is required to start
        // an activity outside an activity context.
        void BringAppBackGroundToForGround(Android.Content.Context context, NotificationMessage messageDetails)
        {
            Intent intent = new Intent(context, typeof(MainActivity));
            string strObject = Newtonsoft.Json.JsonConvert.SerializeObject(messageDetails);
            intent.PutExtra("Data", strObject);
            intent.AddFlags(ActivityFlags.SingleTop);
            intent.SetFlags(ActivityFlags.NewTask);
            this.StartActivity(intent);
        }
    }

    /// <summary>
    /// Plain holder for a notification title and body.
    /// </summary>
    public class NotificationData
    {
        public NotificationData() { }
        public string Title { get; set; }
        public string Body { get; set; }
    }
}
