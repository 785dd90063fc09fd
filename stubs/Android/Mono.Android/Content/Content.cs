// Stand-in for Android.Content: Context, Intent (really holds its extras), IntentFilter,
// BroadcastReceiver, ComponentName, shared preferences and the manifest attributes. What a
// Context does (start activities and services, send broadcasts, hand out system services) is
// done by Android.App.AndroidHost.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.OS;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string LocationService = "location";
        public const string NotificationService = "notification";
        public const string ActivityService = "activity";
        public const string AlarmService = "alarm";
        public const string WindowService = "window";
        public const string InputMethodService = "input_method";
        public const string ConnectivityService = "connectivity";
        public const string TelephonyService = "phone";
        public const string VibratorService = "vibrator";

        public virtual Context ApplicationContext => AndroidHost.Application;
        public virtual string PackageName => AndroidHost.PackageName;
        public virtual Android.Content.PM.PackageManager PackageManager => AndroidHost.PackageManager;
        public virtual Android.Content.Res.AssetManager Assets => AndroidHost.Assets;
        public virtual Android.Content.Res.Resources Resources => AndroidHost.Resources;
        public virtual Java.IO.File FilesDir => new Java.IO.File(AndroidHost.DataDirectory);
        public virtual Java.IO.File CacheDir => new Java.IO.File(System.IO.Path.GetTempPath());

        /// <summary>The system service registered under the name (see AndroidHost.GetSystemService).</summary>
        public virtual Java.Lang.Object GetSystemService(string name) => AndroidHost.GetSystemService(name);

        public virtual void StartActivity(Intent intent) => AndroidHost.StartActivity(this, intent, null);
        public virtual void StartActivity(Type type) => StartActivity(new Intent(this, type));
        public virtual ComponentName StartService(Intent service) => AndroidHost.StartService(service, false);
        public virtual ComponentName StartForegroundService(Intent service) => AndroidHost.StartService(service, true);
        public virtual bool StopService(Intent service) => AndroidHost.StopService(service);
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) { AndroidHost.RegisterReceiver(this, receiver, filter); return null; }
        public virtual void UnregisterReceiver(BroadcastReceiver receiver) => AndroidHost.UnregisterReceiver(receiver);
        public virtual void SendBroadcast(Intent intent) => AndroidHost.SendBroadcast(this, intent);

        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => AndroidHost.GetSharedPreferences(name);

        public Android.Content.Res.TypedArray ObtainStyledAttributes(Android.Util.IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes)
            => new Android.Content.Res.TypedArray(set, attrs);
        public Android.Content.Res.TypedArray ObtainStyledAttributes(int resid, int[] attrs)
            => new Android.Content.Res.TypedArray(null, attrs);
        public Android.Content.Res.TypedArray ObtainStyledAttributes(Android.Util.IAttributeSet set, int[] attrs)
            => new Android.Content.Res.TypedArray(set, attrs);
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper() { }
        public ContextWrapper(Context baseContext) { BaseContext = baseContext; }
        public Context BaseContext { get; }
    }

    public enum FileCreationMode { Private = 0, Append = 32768 }

    [Flags]
    public enum ActivityFlags
    {
        NoHistory = 0x40000000,
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
        ClearTop = 0x04000000,
        ReorderToFront = 0x00020000,
        ClearTask = 0x00008000,
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        Bundle extras;

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); }
        public Intent(Intent other)
        {
            Action = other.Action; Data = other.Data; Component = other.Component; Flags = other.Flags;
            if (other.extras != null) extras = new Bundle(other.extras);
        }

        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public ComponentName Component { get; set; }
        public ActivityFlags Flags { get; set; }

        /// <summary>A copy-free view of the extras, or null when none were put (as on Android).</summary>
        public Bundle Extras => extras;

        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent SetClass(Context packageContext, Type type) { Component = new ComponentName(packageContext, type); return this; }

        Bundle Ensure() => extras ??= new Bundle();
        public Intent PutExtra(string name, string value) { Ensure().PutString(name, value); return this; }
        public Intent PutExtra(string name, bool value) { Ensure().PutBoolean(name, value); return this; }
        public Intent PutExtra(string name, int value) { Ensure().PutInt(name, value); return this; }
        public Intent PutExtra(string name, long value) { Ensure().PutLong(name, value); return this; }
        public Intent PutExtra(string name, double value) { Ensure().PutDouble(name, value); return this; }
        public Intent PutExtra(string name, string[] value) { Ensure().PutStringArray(name, value); return this; }
        public Intent PutExtra(string name, IParcelable value) { Ensure().PutParcelable(name, value); return this; }
        public Intent PutExtra(string name, Bundle value) { Ensure().PutBundle(name, value); return this; }
        public Intent PutExtras(Bundle bundle) { if (bundle != null) Ensure().PutAll(bundle); return this; }

        public string GetStringExtra(string name) => extras?.GetString(name);
        public bool GetBooleanExtra(string name, bool defaultValue) => extras == null ? defaultValue : extras.GetBoolean(name, defaultValue);
        public int GetIntExtra(string name, int defaultValue) => extras == null ? defaultValue : extras.GetInt(name, defaultValue);
        public bool HasExtra(string name) => extras?.ContainsKey(name) == true;

        public override string ToString() => $"Intent {{ act={Action} cmp={Component?.ClassName} dat={Data} flg={Flags} }}";
    }

    public class IntentFilter : Java.Lang.Object
    {
        readonly List<string> actions = new List<string>();
        public IntentFilter() { }
        public IntentFilter(string action) { AddAction(action); }
        public void AddAction(string action) { if (action != null) actions.Add(action); }
        public bool HasAction(string action) => actions.Contains(action);
        public IReadOnlyList<string> Actions => actions;
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(Context context, Type type) : this(AndroidHost.PackageName, type) { }
        public ComponentName(string packageName, Type type) { PackageName = packageName; Type = type; ClassName = Java.Lang.Class.JavaName(type); }
        public ComponentName(string packageName, string className) { PackageName = packageName; ClassName = className; }
        public string PackageName { get; }
        public string ClassName { get; }
        /// <summary>The managed class behind the component (null for components of other apps).</summary>
        public Type Type { get; }
        public override string ToString() => PackageName + "/" + ClassName;
    }

    public class ActivityNotFoundException : Java.Lang.RuntimeException
    {
        public ActivityNotFoundException() { }
        public ActivityNotFoundException(string message) : base(message) { }
    }

    public interface IDialogInterface : Android.Runtime.IJavaObject
    {
        void Dismiss();
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public interface ISharedPreferences : Android.Runtime.IJavaObject
    {
        ISharedPreferencesEditor Edit();
        string GetString(string key, string defValue);
        bool GetBoolean(string key, bool defValue);
        int GetInt(string key, int defValue);
        bool Contains(string key);
        IDictionary<string, object> All { get; }
    }

    public interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        bool Commit();
        void Apply();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
        public string Name { get; set; }
        public string Label { get; set; }
        public string Permission { get; set; }
    }

    /// <summary>
    /// Declared here only (the app's receivers import just Android.Content). The host reads it to
    /// route implicit broadcasts to manifest receivers and to find the messaging service.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions ?? new string[0]; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
        public int Priority { get; set; }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    [Flags]
    public enum ConfigChanges
    {
        Mcc = 1, Mnc = 2, Locale = 4, Touchscreen = 8, Keyboard = 16, KeyboardHidden = 32, Navigation = 64,
        Orientation = 128, ScreenLayout = 256, UiMode = 512, ScreenSize = 1024, SmallestScreenSize = 2048,
        LayoutDirection = 8192, FontScale = 1073741824,
    }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, User = 2, Behind = 3, Sensor = 4, Nosensor = 5 }

    [Flags]
    public enum PackageInfoFlags { None = 0, Signatures = 64, MetaData = 128 }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>Packages installed beside the app (e.g. "com.google.android.apps.maps"); none by default.</summary>
        public static ISet<string> InstalledPackages { get; } = new HashSet<string>();

        public ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != AndroidHost.PackageName && !InstalledPackages.Contains(packageName))
                throw new NameNotFoundException(packageName);
            return new ApplicationInfo { PackageName = packageName };
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != AndroidHost.PackageName && !InstalledPackages.Contains(packageName))
                throw new NameNotFoundException(packageName);
            return new PackageInfo { PackageName = packageName, VersionName = AndroidHost.VersionName, VersionCode = AndroidHost.VersionCode, Signatures = AndroidHost.Signatures };
        }

        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException() { }
            public NameNotFoundException(string name) : base(name) { }
        }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
        public long LongVersionCode => VersionCode;
        public IList<Signature> Signatures { get; set; }
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
    }

    public class Signature : Java.Lang.Object
    {
        readonly byte[] bytes;
        public Signature(byte[] bytes) { this.bytes = bytes ?? new byte[0]; }
        public byte[] ToByteArray() => (byte[])bytes.Clone();
        public string ToCharsString() => string.Concat(bytes.Select(b => b.ToString("x2")));
    }
}
