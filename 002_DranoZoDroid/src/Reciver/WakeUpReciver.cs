/*
 * Shows a notification when the "com.Dranozo.WakeUpReciver" broadcast arrives, putting the
 * intent's "ReminderTime" extra into its text.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Java.Security;

namespace DranoZo.Droid.Reciver
{
    /// <summary>
    /// This Class use for Local Notification.
    /// </summary>
    [BroadcastReceiver(Enabled = true)]
    [IntentFilter(new[] { "com.Dranozo.WakeUpReciver" })]
    public class WakeUpReciver : BroadcastReceiver
    {
        /// <summary>
        /// Create Notification for Local
        /// </summary>
        /// <param name="context"></param>
        /// <param name="intent"></param>
        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                // A fixed id means each new reminder replaces the one already shown instead of
                // adding another.
                int NotificationId = 1;
                // With no extra, this is null and the text ends after the "ReminderTime :: "
                // prefix.
                string timestr = intent.GetStringExtra("ReminderTime");
                // The one-shot pending intent can be sent only once; it wraps an empty intent.
                var pendingIntent = PendingIntent.GetActivity(context, NotificationId, new Intent(), PendingIntentFlags.OneShot);
                Notification.Builder builder = new Notification.Builder(context)
                            .SetSmallIcon(Resource.Drawable.LocalpushIcon)
                            .SetContentTitle("Alaram Title")
                            .SetAutoCancel(true)
                            .SetContentIntent(pendingIntent)
                            .SetContentText("ReminderTime :: " + timestr);
                Notification notification = builder.Build();
                NotificationManager notificationManager = NotificationManager.FromContext(context);

                // Any failure while building or posting is swallowed, and no notification appears.
                notificationManager.Notify(NotificationId, notification);

            }
            catch (Exception)
            {
            }
        }
    }
}
