/*
 * Runs as a started Android foreground service that sends the driver's location on a repeating
 * timer. OnCreate builds a main-thread Handler and a callback. While isStarted is true, the
 * callback starts an asynchronous location update without waiting for it, then reposts itself
 * after DELAY_BETWEEN_UPDATE_LOCATION milliseconds. On a start action, OnStartCommand posts the
 * foreground notification and, on first start, schedules the callback. On a stop action it leaves
 * the foreground, stops the service and clears isStarted, so the next callback run ends the loop.
 * OnDestroy removes any pending callback, and OnTaskRemoved clears the app busy flag and records a
 * state marker when a new-delivery popup is open.
 */
using System;
using Xamarin.Essentials;
using Android.Content;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Acr.UserDialogs;
using Acr.UserDialogs.Infrastructure;
using DranoZo.Helper;
using DranoZo.Resx;
using Rg.Plugins.Popup.Services;
using Android.Content.PM;
using Android.OS;
using Android.App;
using AndroidX.Core.Content;
using DranoZo.DependencyServices;
using Android.Service.Notification;
using System.Threading.Tasks;
using AndroidX.Core.App;

namespace DranoZo.Droid.Services
{
    [Service]
    public class UpdateDriverLocationservice : Android.App.Service
    {
        /// <summary>
        /// The callback reads this on every run. Clearing it makes the next run return without
        /// reposting, which is how the loop ends.
        /// </summary>
        private bool isStarted;
        private static readonly string TAG = typeof(UpdateDriverLocationservice).FullName;
        private readonly string _strModuleName = "UpdateDriverLocationservice";
        private Handler handler;
        private Action runnable;

        /// <summary>
        /// Milliseconds between runs; replaced from app settings on first start.
        /// </summary>
        int DELAY_BETWEEN_UPDATE_LOCATION = 30000; // default, 30 seconds

        NotificationManager _notificationManager;
        long Count;
        private Location _position;

        public override void OnCreate()
        {
            base.OnCreate();

            // A Handler built without a looper binds to the calling thread's looper. OnCreate runs
            // on the main thread, so the callback and OnStartCommand share that thread and never
            // run at the same moment.
            handler = new Handler();
            runnable = new Action(() =>
            {
                try
                {
                    if (isStarted == false)
                    {
                        Log.Info(TAG, "Foreground service stop : Driver offline");
                        return;
                    }
                    // The update runs on the thread pool and the next run is scheduled at once, so
                    // an update slower than the delay overlaps the next one.
                    System.Threading.Tasks.Task.Run(async () => { await Common.Instance.UpdateLocationAsync(_position); });
                    handler.PostDelayed(runnable, DELAY_BETWEEN_UPDATE_LOCATION);
                }
                catch (Exception e)
                {
                    Common.Instance.SendExceptionMail("", e, "", "D:\\DevData\\Projects\\Dranozo_2017\\DranoZo\\DranoZo.Android\\Services\\UpdateDriverLocationservice.cs", "OnCreate", 72);
                }
            });
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // A sticky service restarted by the system receives a null intent. Returning here
            // keeps it alive without starting the loop, since isStarted stays false.
            if (intent?.Action == null)
            {
                return StartCommandResult.Sticky;
            }

            if (intent.Action.Equals("DranozoApp.action.START_SERVICE"))
            {
                // This runs on every start request, so the foreground notification is posted again
                // even when the loop is already running.
                Init_SetForegroundServiceNotification();
                if (isStarted)
                {
                    Log.Info(TAG, "OnStartCommand: This service has already been started.");
                }
                else
                {
                    Log.Info(TAG, "OnStartCommand: The service is starting.");
                    // The first update comes one full interval after the start, not at once.
                    // Example: an interval setting of 60 gives a delay of 60000 ms.
                    SetPostDelayTime();
                    handler.PostDelayed(runnable, DELAY_BETWEEN_UPDATE_LOCATION);
                    // Setting the flag after posting works because the callback can only run on
                    // this same thread, after this method returns.
                    isStarted = true;
                }
            }
            else if (intent.Action.Equals("DranozoApp.action.STOP_SERVICE"))
            {
                // If the callback runs before OnDestroy removes it, it sees isStarted false and
                // stops without reposting.
                StopForeground(true);
                StopSelf();
                isStarted = false;
                // The id matches the StartForeground id; _notificationManager is never assigned
                // in this class, so this call has no effect as shown.
                Dissmissnotification(AppConfig.SERVICE_RUNNING_NOTIFICATION_ID);
            }

            return StartCommandResult.Sticky;
        }

        /// <summary>
        /// Returning null makes the service start-only; it cannot be bound.
        /// </summary>
        public override Android.OS.IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override void OnDestroy()
        {
            try
            {
                // Removes the queued callback so no update is posted after the service is gone.
                handler.RemoveCallbacks(runnable);
                Dissmissnotification(AppConfig.SERVICE_RUNNING_NOTIFICATION_ID);
                isStarted = false;
                base.OnDestroy();
            }
            catch (Exception e)
            {
                Common.Instance.SendExceptionMail("", e, "", "D:\\DevData\\Projects\\Dranozo_2017\\DranoZo\\DranoZo.Android\\Services\\UpdateDriverLocationservice.cs", "OnDestroy", 120);
            }

        }

        public override void OnTaskRemoved(Intent rootIntent)
        {
            try
            {
                base.OnTaskRemoved(rootIntent);
                bool isStopService = false;
                // Swiping the task away clears the in-app busy flag, which the push handler checks
                // before taking a new delivery.
                App.UserBusyFlag = false;

                if (isStopService)
                {
                    StopForeground(true);
                    StopSelf();
                    isStarted = false;
                    var broadcastIntent = new Intent("com.xamarin.Broadcast");
                    SendBroadcast(broadcastIntent);
                }


                // Runs in the background without waiting; any failure there is swallowed inside
                // RemoveStackPage.
                System.Threading.Tasks.Task.Run(async () => { await RemoveStackPage(); });
            }
            catch (Exception e)
            {

            }
        }



        /// <summary>
        /// Count goes up on each call. With updateText, the body becomes the service message
        /// followed by the count, for example "message : 3" on the third call. It builds a compat
        /// notification on API 26 and above and a platform one below, both ongoing, then makes the
        /// service a foreground service under the fixed service notification id.
        /// </summary>
        void Init_SetForegroundServiceNotification(bool updateText = false)
        {
            try
            {
                Count++;
                var body = AppResources.Service_Message ?? "";
                if (updateText)
                {
                    body = string.Format("{0} : {1}", AppResources.Service_Message, Count);
                }

                Notification notification = null;
                // API 26+ needs a notification channel; the notification posts to the
                // "dranozo_notification" channel.
                var IsOreo = (int)Build.VERSION.SdkInt >= 26;
                if (IsOreo)
                {
                    // for Android OReo and Above version start forground services
                    var notificationBuilder_Version = new NotificationCompat.Builder(Android.App.Application.Context, "dranozo_notification")
                    .SetSmallIcon(Resource.Drawable.ic_notificaton)
                    .SetColor((int)Android.Graphics.Color.ParseColor("#1B75BC"))
                    .SetContentTitle(AppResources.Service_Appname)
                    .SetContentText(body)
                    .SetOngoing(true);
                    notification = notificationBuilder_Version.Build();

                    notificationBuilder_Version.SetChannelId("dranozo_notification");
                    notification.Flags = NotificationFlags.NoClear;
                }
                else
                {
                    notification = new Notification.Builder(this)
                        .SetContentTitle(AppResources.Service_Appname)
                        .SetContentText(body)
                        .SetSmallIcon(Resource.Drawable.ic_notificaton_pre26)
                        .SetOngoing(true)
                        .Build();
                }

                // Enlist this instance of the service as a foreground service
                StartForeground(AppConfig.SERVICE_RUNNING_NOTIFICATION_ID, notification);
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex, "", "D:\\DevData\\Projects\\Dranozo_2017\\DranoZo\\DranoZo.Android\\Services\\UpdateDriverLocationservice.cs", "Init_SetForegroundServiceNotification", 254);
            }
        }

        /// <summary>
        /// Cancels the notification with the given id, and does nothing when no manager is held.
        /// </summary>
        void Dissmissnotification(int nId)
        {
            if (_notificationManager != null)
            {
                _notificationManager.Cancel(nId);
            }
        }

        /// <summary>
        /// True only when an active notification of this app has the given id; no manager or any
        /// exception gives false.
        /// </summary>
        bool CheckNotification(int nId)
        {
            try
            {
                if (_notificationManager != null)
                {
                    StatusBarNotification[] notifications = _notificationManager.GetActiveNotifications();
                    foreach (StatusBarNotification item in notifications)
                    {
                        if (item != null && item.Id == nId)
                        {
                            return true;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
            }
            return false;
        }

        // Use this method if you are compiling against API level 24 or lower
        Notification.Action BuildStopServiceAction()
        {
            // The intent targets this service with the stop action, so tapping the action reaches
            // the stop branch of OnStartCommand.
            var stopServiceIntent = new Intent(this, GetType());
            stopServiceIntent.SetAction("DranozoApp.action.STOP_SERVICE");
            var stopServicePendingIntent = PendingIntent.GetService(this, 0, stopServiceIntent, 0);

            var builder = new Notification.Action.Builder(Android.Resource.Drawable.IcMediaPause,
                                                      AppResources.Stop_Service,
                                                      stopServicePendingIntent);
            return builder.Build();
        }

        PendingIntent BuildIntentToShowMainActivity()
        {
            // Opens MainActivity with an extra flag saying the service was started. UpdateCurrent
            // replaces the extras of a matching pending intent that already exists.
            var notificationIntent = new Intent(this, typeof(MainActivity));

            notificationIntent.SetAction("DranozoApp.action.MAIN_ACTIVITY");
            notificationIntent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTask);
            notificationIntent.PutExtra("has_service_been_started", true);

            var pendingIntent = PendingIntent.GetActivity(this, 0, notificationIntent, PendingIntentFlags.UpdateCurrent);
            return pendingIntent;
        }

        /// <summary>
        /// Compat form of the stop action, built the same way for use with NotificationCompat
        /// builders.
        /// </summary>
        AndroidX.Core.App.NotificationCompat.Action BuildStopServiceAction_New()
        {
            var stopServiceIntent = new Intent(this, GetType());
            stopServiceIntent.SetAction("DranozoApp.action.STOP_SERVICE");
            var stopServicePendingIntent = PendingIntent.GetService(this, 0, stopServiceIntent, 0);

            var builder = new NotificationCompat.Action.Builder(Android.Resource.Drawable.IcMediaPause,
                                                      AppResources.Stop_Service,
                                                      stopServicePendingIntent);
            return builder.Build();
        }

        bool IsInWorkingWindow()
        {
            // The result is false only when there is no current driver; in every other case,
            // including an exception, it is true.
            bool returnValue = true;
            try
            {
                if (App.CurrentDriver == null)
                {
                    return false;
                }
                int startDateTimeCompare = DateTime.Compare(App.CurrentDriver.WorkStartTime, DateTime.Now);
                int endDateTimeCompare = DateTime.Compare(App.CurrentDriver.WorkEndTime, DateTime.Now);
                // Example: with start 08:00, end 17:00 and now 12:00, the start comparison is
                // below zero and the end comparison is above zero.
                if (startDateTimeCompare < 0 && endDateTimeCompare > 0)
                {
                    returnValue = true;
                }
            }
            catch (Exception ex)
            {

            }


            return returnValue;
        }

        private void SetPostDelayTime()
        {
            if (App.AppConfigSetting != null)
            {
                // The setting is in seconds and becomes milliseconds; without app settings the
                // 30-second default stays.
                DELAY_BETWEEN_UPDATE_LOCATION = App.AppConfigSetting.UpdateDriverLocationTimeInterval * 1000;
            }
        }

        bool IsGrantedLocation()
        {
            // Both fine and coarse location must be granted; either one alone returns false.
            bool isGrantedFineLocation = ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessFineLocation) == Android.Content.PM.Permission.Granted;
            bool isGrantedCoarseLocation = ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.AccessCoarseLocation) == Android.Content.PM.Permission.Granted;
            if (isGrantedFineLocation && isGrantedCoarseLocation)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Scans every popup on the PopupNavigation stack. For each one whose type is named
        /// NewDeliveryArrive, it writes "Killed" under the "AndroidState" key in secure storage. An
        /// empty or missing stack writes nothing, and errors are swallowed.
        /// </summary>
        async Task RemoveStackPage()
        {
            try
            {
                var popupstack = PopupNavigation.Instance.PopupStack;
                int intCount = popupstack?.Count ?? 0;
                if (intCount > 0)
                {
                    for (int i = 0; i < intCount; i++)
                    {
                        Type _type = popupstack[i].GetType();
                        if (_type.Name == "NewDeliveryArrive")
                        {
                            await SecureStorage.SetAsync("AndroidState", "Killed");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
