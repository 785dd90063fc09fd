// Stand-in for the AndroidX.Core bindings the app calls: ActivityCompat, ContextCompat,
// NotificationCompat (and AppCompatActivity, the base of Forms' activity).
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        /// <summary>Asks the user (AndroidHost.PermissionPolicy answers); the result reaches activity.OnRequestPermissionsResult.</summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
            => AndroidHost.RequestPermissions(activity, permissions, requestCode);

        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) => false;
    }

    public class NotificationCompat
    {
        public const int PriorityDefault = 0, PriorityHigh = 1, PriorityMax = 2;

        public class Builder : Java.Lang.Object
        {
            readonly Notification.Builder inner;
            Style style;
            int color;

            public Builder(Context context, string channelId) { inner = new Notification.Builder(context, channelId); }
            public Builder(Context context) { inner = new Notification.Builder(context); }

            public Builder SetSmallIcon(int icon) { inner.SetSmallIcon(icon); return this; }
            public Builder SetColor(int argb) { color = argb; return this; }
            public Builder SetContentTitle(string title) { inner.SetContentTitle(title); return this; }
            public Builder SetContentText(string text) { inner.SetContentText(text); return this; }
            public Builder SetAutoCancel(bool autoCancel) { inner.SetAutoCancel(autoCancel); return this; }
            public Builder SetContentIntent(PendingIntent intent) { inner.SetContentIntent(intent); return this; }
            public Builder SetOngoing(bool ongoing) { inner.SetOngoing(ongoing); return this; }
            public Builder SetChannelId(string channelId) { inner.SetChannelId(channelId); return this; }
            public Builder SetStyle(Style style) { this.style = style; return this; }
            public Builder SetSound(Android.Net.Uri sound) => this;
            public Builder SetPriority(int priority) => this;
            public Builder SetVibrate(long[] pattern) => this;
            public Builder AddAction(Action action) => this;

            public Notification Build()
            {
                var n = inner.Build();
                n.Color = color;
                if (style is BigTextStyle big) { n.BigTitle = big.Title; n.BigText = big.Text; }
                return n;
            }
        }

        public abstract class Style : Java.Lang.Object { }

        public class BigTextStyle : Style
        {
            public string Title { get; private set; }
            public string Text { get; private set; }
            public BigTextStyle SetBigContentTitle(string title) { Title = title; return this; }
            public BigTextStyle BigText(string text) { Text = text; return this; }
        }

        public class Action : Java.Lang.Object
        {
            public Action(int icon, string title, PendingIntent intent) { Icon = icon; Title = title; Intent = intent; }
            public int Icon { get; }
            public string Title { get; }
            public PendingIntent Intent { get; }

            public class Builder : Java.Lang.Object
            {
                readonly int icon; readonly string title; readonly PendingIntent intent;
                public Builder(int icon, string title, PendingIntent intent) { this.icon = icon; this.title = title; this.intent = intent; }
                public Action Build() => new Action(icon, title, intent);
            }
        }
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Android.Content.PM.Permission CheckSelfPermission(Context context, string permission) => AndroidHost.CheckPermission(permission);
        public static Android.Graphics.Drawables.Drawable GetDrawable(Context context, int id) => (context?.Resources ?? AndroidHost.Resources).GetDrawable(id);
        public static int GetColor(Context context, int id) => 0;
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Activity { }
}
