// Stand-in for Android.App notifications, PendingIntent, AlarmManager, ActivityManager, dialogs,
// and Android.Manifest / the framework's Android.Resource ids. Posted notifications, alarms and
// dialogs are kept so that they can be looked at and acted on (tap, fire, press a button).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;

namespace Android.App
{
    public enum NotificationImportance { Unspecified = -1000, None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }

    [Flags]
    public enum NotificationFlags { ShowLights = 1, OngoingEvent = 2, Insistent = 4, OnlyAlertOnce = 8, AutoCancel = 16, NoClear = 32, ForegroundService = 64 }

    [Flags]
    public enum PendingIntentFlags { OneShot = 1073741824, NoCreate = 536870912, CancelCurrent = 268435456, UpdateCurrent = 134217728, Immutable = 67108864, Mutable = 33554432 }

    public enum AlarmType { RtcWakeup = 0, Rtc = 1, ElapsedRealtimeWakeup = 2, ElapsedRealtime = 3 }

    public enum Importance { Foreground = 100, ForegroundService = 125, Visible = 200, Perceptible = 230, Service = 300, TopSleeping = 325, CantSaveState = 350, Cached = 400, Background = 400, Empty = 500, Gone = 1000 }

    public class Notification : Java.Lang.Object, IParcelable
    {
        public NotificationFlags Flags { get; set; }
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public string BigText { get; internal set; }
        public string BigTitle { get; internal set; }
        public int SmallIcon { get; internal set; }
        public int Color { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public bool Ongoing { get; internal set; }
        public string ChannelId { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
        public IList<Action> Actions { get; } = new List<Action>();
        public override string ToString() => $"Notification {{ {Title}: {Text} }}";

        public class Builder : Java.Lang.Object
        {
            readonly Notification n = new Notification();
            public Builder(Context context) { }
            public Builder(Context context, string channelId) { n.ChannelId = channelId; }
            public Builder SetSmallIcon(int icon) { n.SmallIcon = icon; return this; }
            public Builder SetContentTitle(string title) { n.Title = title; return this; }
            public Builder SetContentText(string text) { n.Text = text; return this; }
            public Builder SetAutoCancel(bool autoCancel) { n.AutoCancel = autoCancel; return this; }
            public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
            public Builder SetOngoing(bool ongoing) { n.Ongoing = ongoing; return this; }
            public Builder SetChannelId(string channelId) { n.ChannelId = channelId; return this; }
            public Builder AddAction(Action action) { n.Actions.Add(action); return this; }
            public Notification Build()
            {
                var built = (Notification)n.MemberwiseClone();
                if (n.Ongoing) built.Flags |= NotificationFlags.OngoingEvent;
                if (n.AutoCancel) built.Flags |= NotificationFlags.AutoCancel;
                return built;
            }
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

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
    }

    /// <summary>The status bar: notifications posted and channels created, kept in order.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        readonly object gate = new object();
        readonly Dictionary<int, Notification> active = new Dictionary<int, Notification>();
        readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();
        readonly List<(int id, Notification notification)> history = new List<(int, Notification)>();

        internal NotificationManager() { }

        public static NotificationManager FromContext(Context context) => AndroidHost.NotificationManager;

        /// <summary>Whether the user allows the app's notifications (a test may turn it off).</summary>
        public bool NotificationsEnabled { get; set; } = true;
        public bool AreNotificationsEnabled() => NotificationsEnabled;

        /// <summary>Creating an existing channel again leaves it as it was.</summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (gate) { if (!channels.ContainsKey(channel.Id)) channels[channel.Id] = channel; }
        }

        public IReadOnlyDictionary<string, NotificationChannel> Channels { get { lock (gate) return new Dictionary<string, NotificationChannel>(channels); } }

        public void Notify(int id, Notification notification)
        {
            lock (gate) { active[id] = notification; history.Add((id, notification)); }
        }

        public void Notify(string tag, int id, Notification notification) => Notify(id, notification);

        public void Cancel(int id) { lock (gate) active.Remove(id); }
        public void CancelAll() { lock (gate) active.Clear(); }

        public Android.Service.Notification.StatusBarNotification[] GetActiveNotifications()
        {
            lock (gate) return active.Select(kv => new Android.Service.Notification.StatusBarNotification(kv.Key, kv.Value)).ToArray();
        }

        /// <summary>Stand-in view: shown notifications by id, and every one ever posted.</summary>
        public IReadOnlyDictionary<int, Notification> Active { get { lock (gate) return new Dictionary<int, Notification>(active); } }
        public IReadOnlyList<(int id, Notification notification)> History { get { lock (gate) return history.ToList(); } }

        /// <summary>The user taps a shown notification: its content intent is sent, and an auto-cancel one goes away.</summary>
        public void Tap(int id)
        {
            Notification n;
            lock (gate) { if (!active.TryGetValue(id, out n)) return; if (n.AutoCancel) active.Remove(id); }
            n.ContentIntent?.Send();
        }
    }

    /// <summary>An intent kept for later: sending it starts the activity or service, or broadcasts, as asked.</summary>
    public sealed class PendingIntent : Java.Lang.Object, IParcelable
    {
        public enum Kind { Activity, Broadcast, Service }

        int sends;

        PendingIntent(Context context, int requestCode, Intent intent, PendingIntentFlags flags, Kind kind)
        {
            Context = context; RequestCode = requestCode; Intent = intent; Flags = flags; TargetKind = kind;
        }

        public Context Context { get; }
        public int RequestCode { get; }
        public Intent Intent { get; }
        public PendingIntentFlags Flags { get; }
        public Kind TargetKind { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, requestCode, intent, flags, Kind.Activity);
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, requestCode, intent, flags, Kind.Broadcast);
        public static PendingIntent GetService(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, requestCode, intent, flags, Kind.Service);

        public void Send()
        {
            if ((Flags & PendingIntentFlags.OneShot) != 0 && sends > 0) throw new CanceledException();
            sends++;
            var ctx = AndroidHost.Application;
            switch (TargetKind)
            {
                case Kind.Activity: ctx.StartActivity(Intent); break;
                case Kind.Broadcast: ctx.SendBroadcast(Intent); break;
                case Kind.Service: ctx.StartService(Intent); break;
            }
        }

        public class CanceledException : Java.Lang.Exception { }
    }

    /// <summary>Alarms really fire: when due, the pending intent is sent on the main thread.</summary>
    public class AlarmManager : Java.Lang.Object
    {
        readonly List<(AlarmType type, long triggerAt, PendingIntent operation)> alarms = new List<(AlarmType, long, PendingIntent)>();
        internal AlarmManager() { }

        public IReadOnlyList<(AlarmType type, long triggerAt, PendingIntent operation)> Alarms { get { lock (alarms) return alarms.ToList(); } }

        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation)
        {
            lock (alarms)
            {
                // An alarm for an equal intent (same target, action, request code) replaces the old one.
                alarms.RemoveAll(a => Same(a.operation, operation));
                alarms.Add((type, triggerAtMillis, operation));
            }
            long now = type == AlarmType.ElapsedRealtime || type == AlarmType.ElapsedRealtimeWakeup
                ? SystemClock.ElapsedRealtime() : DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            var delay = TimeSpan.FromMilliseconds(Math.Max(0, triggerAtMillis - now));
            Looper.PostDelayed(() =>
            {
                lock (alarms) { if (!alarms.Any(a => a.operation == operation)) return; alarms.RemoveAll(a => a.operation == operation); }
                operation.Send();
            }, delay);
        }

        public void Cancel(PendingIntent operation) { lock (alarms) alarms.RemoveAll(a => Same(a.operation, operation)); }

        static bool Same(PendingIntent a, PendingIntent b) =>
            a.TargetKind == b.TargetKind && a.RequestCode == b.RequestCode && a.Intent.Action == b.Intent.Action && a.Intent.Component?.ClassName == b.Intent.Component?.ClassName;
    }

    public class ActivityManager : Java.Lang.Object
    {
        internal ActivityManager() { }

        /// <summary>The app's running services (only its own are visible on current Android).</summary>
        public IList<RunningServiceInfo> GetRunningServices(int maxNum) =>
            AndroidHost.RunningServices.Take(maxNum).Select(s => new RunningServiceInfo { Service = new ComponentName(AndroidHost.PackageName, s.GetType()), Foreground = s.ForegroundNotification != null }).ToList();

        /// <summary>The app's task: its root and top activity (none when the app has no activity).</summary>
        public IList<RunningTaskInfo> GetRunningTasks(int maxNum)
        {
            var stack = AndroidHost.BackStack;
            if (stack.Count == 0 || maxNum <= 0) return new List<RunningTaskInfo>();
            return new List<RunningTaskInfo>
            {
                new RunningTaskInfo
                {
                    BaseActivity = new ComponentName(AndroidHost.PackageName, stack[0].GetType()),
                    TopActivity = new ComponentName(AndroidHost.PackageName, stack[stack.Count - 1].GetType()),
                    NumActivities = stack.Count,
                }
            };
        }

        /// <summary>Foreground while an activity is resumed; a foreground service, or background, otherwise.</summary>
        public static void GetMyMemoryState(RunningAppProcessInfo outState)
        {
            if (AndroidHost.IsInForeground) outState.Importance = Importance.Foreground;
            else if (AndroidHost.RunningServices.Any(s => s.ForegroundNotification != null)) outState.Importance = Importance.ForegroundService;
            else if (AndroidHost.BackStack.Count > 0 || AndroidHost.RunningServices.Count > 0) outState.Importance = Importance.Cached;
            else outState.Importance = Importance.Empty;
        }

        /// <summary>On a device this wipes the app's data and kills it; here it is recorded (AndroidHost.UserDataCleared).</summary>
        public bool ClearApplicationUserData() { AndroidHost.UserDataCleared = true; return true; }

        public class RunningServiceInfo : Java.Lang.Object
        {
            public ComponentName Service { get; set; }
            public bool Foreground { get; set; }
        }

        public class RunningTaskInfo : Java.Lang.Object
        {
            public ComponentName BaseActivity { get; set; }
            public ComponentName TopActivity { get; set; }
            public int NumActivities { get; set; }
        }

        public class RunningAppProcessInfo : Java.Lang.Object
        {
            public RunningAppProcessInfo() { }
            public Importance Importance { get; set; }
        }
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        public bool IsShowing { get; protected set; }
        public virtual void Show() { IsShowing = true; }
        public virtual void Dismiss() { IsShowing = false; }
        public void Cancel() => Dismiss();
    }

    /// <summary>A native alert; shown ones are in AndroidHost.Dialogs, and a test can press a button.</summary>
    public class AlertDialog : Dialog
    {
        public string Title { get; private set; }
        public string Message { get; private set; }
        public string PositiveText { get; private set; }
        public string NegativeText { get; private set; }
        EventHandler<DialogClickEventArgs> positive, negative;

        public override void Show() { base.Show(); AndroidHost.ShowDialog(this); }
        public override void Dismiss() { base.Dismiss(); AndroidHost.DismissDialog(this); }

        /// <summary>The user presses the positive button (the dialog closes, then the handler runs).</summary>
        public void ClickPositive() { Dismiss(); positive?.Invoke(this, new DialogClickEventArgs(-1)); }
        public void ClickNegative() { Dismiss(); negative?.Invoke(this, new DialogClickEventArgs(-2)); }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog d = new AlertDialog();
            public Builder(Context context) { }
            public Builder SetTitle(string title) { d.Title = title; return this; }
            public Builder SetMessage(string message) { d.Message = message; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { d.PositiveText = text; d.positive = handler; return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { d.NegativeText = text; d.negative = handler; return this; }
            public Builder SetCancelable(bool cancelable) => this;
            public AlertDialog Create() => d;
            public AlertDialog Show() { d.Show(); return d; }
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessBackgroundLocation = "android.permission.ACCESS_BACKGROUND_LOCATION";
            public const string ForegroundService = "android.permission.FOREGROUND_SERVICE";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string Camera = "android.permission.CAMERA";
        }
    }

    /// <summary>The framework's own resource ids (android.R).</summary>
    public sealed partial class Resource
    {
        public static class Drawable
        {
            public const int IcMediaPause = 17301539;
            public const int IcMediaPlay = 17301540;
        }
    }
}

namespace Android.Service.Notification
{
    public class StatusBarNotification : Java.Lang.Object
    {
        public StatusBarNotification(int id, Android.App.Notification notification) { Id = id; Notification = notification; }
        public int Id { get; }
        public Android.App.Notification Notification { get; }
    }
}
