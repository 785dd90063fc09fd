// Stand-in for Android.App.Activity, Application and Service: the components whose lifecycle
// AndroidHost drives as Android would (create, start, resume, pause, stop, destroy).
using System;
using Android.Content;
using Android.OS;
using Android.Views;

namespace Android.App
{
    public enum Result { Canceled = 0, FirstUser = 1, Ok = -1 }

    public enum ActivityState { Initialized, Created, Started, Resumed, Paused, Stopped, Destroyed }

    public class Activity : ContextWrapper
    {
        public Activity() { }

        public virtual Intent Intent { get; set; }
        public virtual Android.App.Application Application => AndroidHost.Application;
        public virtual View CurrentFocus => Window.CurrentFocus;
        public virtual Window Window { get; } = new Window();
        public virtual bool IsFinishing { get; internal set; }
        public bool IsDestroyed => State == ActivityState.Destroyed;
        public string Title { get; set; }
        public int ContentViewResource { get; private set; }

        /// <summary>Stand-in view of where the activity is in its lifecycle.</summary>
        public ActivityState State { get; internal set; }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults) { }

        /// <summary>Default back: the activity finishes and the one below comes back.</summary>
        public virtual void OnBackPressed() => Finish();

        public virtual void StartActivityForResult(Intent intent, int requestCode) => AndroidHost.StartActivity(this, intent, requestCode);
        public virtual void Finish() => AndroidHost.Finish(this);
        public virtual void SetContentView(int layoutResId) { ContentViewResource = layoutResId; }
        public virtual void SetContentView(View view) { }
        public void RunOnUiThread(Action action) { if (Looper.IsMainThread) action(); else Looper.Post(action); }
        public virtual void SetResult(Result resultCode) { }
        public virtual void SetResult(Result resultCode, Intent data) { }

        internal void PerformCreate(Bundle b) => OnCreate(b);
        internal void PerformStart() => OnStart();
        internal void PerformRestart() => OnRestart();
        internal void PerformResume() => OnResume();
        internal void PerformPause() => OnPause();
        internal void PerformStop() => OnStop();
        internal void PerformDestroy() => OnDestroy();
        internal void PerformNewIntent(Intent i) => OnNewIntent(i);
        internal void PerformSaveInstanceState(Bundle b) => OnSaveInstanceState(b);
        internal void PerformActivityResult(int requestCode, Result result, Intent data) => OnActivityResult(requestCode, result, data);

        public override string ToString() => GetType().Name + " (" + State + ")";
    }

    /// <summary>The application object; Application.Context is the app context.</summary>
    public class Application : ContextWrapper
    {
        public Application() { }
        public static Context Context => AndroidHost.Application;
        public override Context ApplicationContext => this;
        public virtual void OnCreate() { }
    }

    public enum StartCommandResult { StickyCompatibility = 0, Sticky = 1, NotSticky = 2, RedeliverIntent = 3 }

    [Flags]
    public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

    public abstract class Service : ContextWrapper
    {
        protected Service() { }

        public virtual Android.App.Application Application => AndroidHost.Application;

        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public abstract IBinder OnBind(Intent intent);
        public virtual void OnDestroy() { }
        public virtual void OnTaskRemoved(Intent rootIntent) { }

        /// <summary>Stand-in view: the notification id and notification while in the foreground.</summary>
        public int ForegroundId { get; private set; }
        public Notification ForegroundNotification { get; private set; }
        public bool IsRunning { get; internal set; }

        public void StartForeground(int id, Notification notification)
        {
            ForegroundId = id;
            ForegroundNotification = notification;
            AndroidHost.NotificationManager.Notify(id, notification);
        }

        public void StopForeground(bool removeNotification)
        {
            if (removeNotification && ForegroundNotification != null) AndroidHost.NotificationManager.Cancel(ForegroundId);
            ForegroundNotification = null;
        }

        public void StopSelf() => AndroidHost.StopService(this);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public string Theme { get; set; }
        public string Name { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public bool Exported { get; set; }
        public Android.Content.PM.LaunchMode LaunchMode { get; set; }
        public Android.Content.PM.ConfigChanges ConfigurationChanges { get; set; }
        public Android.Content.PM.ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Exported { get; set; }
        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name) { Name = name; }
        public string Name { get; }
        public string Value { get; set; }
        public string Resource { get; set; }
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
}
