// Stand-in for the Android system side that a device provides (the activity manager, the package
// manager, the broadcast and service machinery, the permission system). Not an Android API: the
// Context/Activity/Service stand-ins call it, and a test or the launcher uses it to drive the app
// as a user and the OS would (launch, back, home, broadcasts, permission answers).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;

namespace Android.App
{
    public static class AndroidHost
    {
        static readonly object gate = new object();
        static readonly List<Activity> backStack = new List<Activity>();
        static readonly List<Intent> startedActivities = new List<Intent>();
        static readonly List<Intent> externalActivities = new List<Intent>();
        static readonly List<Service> services = new List<Service>();
        static readonly List<(Context owner, BroadcastReceiver receiver, IntentFilter filter)> receivers = new List<(Context, BroadcastReceiver, IntentFilter)>();
        static readonly List<Intent> broadcasts = new List<Intent>();
        static readonly List<string> toasts = new List<string>();
        static readonly List<AlertDialog> dialogs = new List<AlertDialog>();
        static readonly List<(int requestCode, string[] permissions)> permissionRequests = new List<(int, string[])>();
        static readonly Dictionary<string, Java.Lang.Object> systemServices = new Dictionary<string, Java.Lang.Object>();
        static readonly Dictionary<string, SharedPreferences> preferences = new Dictionary<string, SharedPreferences>();
        static readonly Queue<Action> deferred = new Queue<Action>();
        static int transitionDepth;
        static int nextStartId;

        /// <summary>The app's manifest (its Properties/AndroidManifest.xml, copied beside the app), where the package's name and version are read.</summary>
        static readonly string manifestFile = System.IO.Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
        static readonly System.Xml.Linq.XElement manifest = System.IO.File.Exists(manifestFile) ? System.Xml.Linq.XElement.Load(manifestFile) : null;
        static readonly System.Xml.Linq.XNamespace android = "http://schemas.android.com/apk/res/android";

        public static string PackageName { get; set; } = (string)manifest?.Attribute("package");
        public static string VersionName { get; set; } = (string)manifest?.Attribute(android + "versionName");
        public static int VersionCode { get; set; } = (int?)manifest?.Attribute(android + "versionCode") ?? 0;
        /// <summary>The signing certificate(s) the package manager reports for the app.</summary>
        public static IList<Signature> Signatures { get; set; } = new List<Signature> { new Signature(System.Text.Encoding.UTF8.GetBytes("DranoZo host stand-in certificate")) };

        /// <summary>The app's private data folder (what System.Environment's Personal folder gives on a device).</summary>
        public static string DataDirectory { get; set; } = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
        /// <summary>Where the app's assets (Assets/ of the Android project) are read from.</summary>
        public static string AssetsDirectory { get; set; } = System.IO.Path.Combine(AppContext.BaseDirectory, "Assets");

        public static Application Application { get; private set; } = new Application();
        public static PackageManager PackageManager { get; } = new PackageManager();
        public static Android.Content.Res.AssetManager Assets { get; } = new Android.Content.Res.AssetManager();
        public static Android.Content.Res.Resources Resources { get; } = new Android.Content.Res.Resources();

        // ---------------------------------------------------------------- activities

        /// <summary>Activities of the app's task, bottom first.</summary>
        public static IReadOnlyList<Activity> BackStack { get { lock (gate) return backStack.ToList(); } }
        /// <summary>The activity on top (the one the user sees), or null.</summary>
        public static Activity CurrentActivity { get { lock (gate) return backStack.LastOrDefault(); } }
        /// <summary>Every activity start asked for, in order (the app's own and other apps').</summary>
        public static IReadOnlyList<Intent> StartedActivities { get { lock (gate) return startedActivities.ToList(); } }
        /// <summary>Starts that went to other apps (settings, store, browser...): recorded, not run.</summary>
        public static IReadOnlyList<Intent> ExternalActivities { get { lock (gate) return externalActivities.ToList(); } }
        /// <summary>Whether the app is in the foreground (its top activity resumed).</summary>
        public static bool IsInForeground => CurrentActivity?.State == ActivityState.Resumed;

        /// <summary>Raised (on the main thread) after an activity was created, resumed, or destroyed.</summary>
        public static event EventHandler<Activity> ActivityChanged;

        /// <summary>
        /// Starts the app as the launcher would: the activity marked [Activity(MainLauncher = true)]
        /// in the given (or any loaded or referenced) assembly, with an ACTION_MAIN intent. The
        /// calling thread becomes the main thread.
        /// </summary>
        public static Activity Launch(Assembly appAssembly = null)
        {
            Looper.Adopt();
            var type = FindLauncherActivity(appAssembly) ?? throw new InvalidOperationException("No activity with [Activity(MainLauncher = true)] found.");
            var intent = new Intent(Application, type).SetAction(Intent.ActionMain).AddFlags(ActivityFlags.NewTask);
            StartActivity(Application, intent, null);
            return CurrentActivity;
        }

        public static Type FindLauncherActivity(Assembly appAssembly = null)
        {
            var asms = appAssembly != null ? new[] { appAssembly } : AppAssemblies();
            foreach (var asm in asms)
                foreach (var t in SafeTypes(asm))
                    if (typeof(Activity).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                        return t;
            return null;
        }

        internal static void StartActivity(Context from, Intent intent, int? requestCode)
        {
            if (intent == null) throw new ArgumentNullException(nameof(intent));
            lock (gate) startedActivities.Add(intent);
            var type = intent.Component?.Type;
            if (type == null || !typeof(Activity).IsAssignableFrom(type))
            {
                // Another app's screen (settings, store, browser...): Android leaves the app for it.
                lock (gate) externalActivities.Add(intent);
                return;
            }
            RunTransition(() => LaunchActivity(type, intent, requestCode));
        }

        static void LaunchActivity(Type type, Intent intent, int? requestCode)
        {
            var flags = intent.Flags;
            Activity top = CurrentActivity;

            if ((flags & ActivityFlags.ClearTask) != 0 && (flags & ActivityFlags.NewTask) != 0)
            {
                foreach (var a in BackStack.Reverse()) FinishNow(a, resumeBelow: false);
                top = null;
            }
            else if ((flags & ActivityFlags.ClearTop) != 0)
            {
                var existing = BackStack.LastOrDefault(a => a.GetType() == type);
                if (existing != null)
                {
                    foreach (var a in BackStack.Reverse().TakeWhile(a => a != existing)) FinishNow(a, resumeBelow: false);
                    if ((flags & ActivityFlags.SingleTop) != 0) { DeliverNewIntent(existing, intent); return; }
                    FinishNow(existing, resumeBelow: false);
                    top = CurrentActivity;
                }
            }

            var launchMode = type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode ?? LaunchMode.Multiple;
            if (top != null && top.GetType() == type && ((flags & ActivityFlags.SingleTop) != 0 || launchMode == LaunchMode.SingleTop))
            {
                DeliverNewIntent(top, intent);
                return;
            }

            if (top != null && top.State == ActivityState.Resumed) { top.PerformPause(); top.State = ActivityState.Paused; }

            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            lock (gate) backStack.Add(activity);
            // A fresh start has no saved state; the extras are read from the Intent.
            activity.PerformCreate(null);
            activity.State = ActivityState.Created;
            Raise(activity);
            if (activity.IsFinishing) return;
            activity.PerformStart();
            activity.State = ActivityState.Started;
            activity.PerformResume();
            activity.State = ActivityState.Resumed;
            Raise(activity);

            if (top != null && top.State != ActivityState.Destroyed)
            {
                var previous = top.GetType().GetCustomAttribute<ActivityAttribute>();
                if (previous?.NoHistory == true || (top.Intent != null && (top.Intent.Flags & ActivityFlags.NoHistory) != 0)) { FinishNow(top, resumeBelow: false); }
                else if (top.State != ActivityState.Stopped)
                {
                    var state = new Bundle();
                    top.PerformSaveInstanceState(state);
                    top.PerformStop();
                    top.State = ActivityState.Stopped;
                }
            }
        }

        static void DeliverNewIntent(Activity activity, Intent intent)
        {
            bool wasResumed = activity.State == ActivityState.Resumed;
            if (wasResumed) { activity.PerformPause(); activity.State = ActivityState.Paused; }
            activity.PerformNewIntent(intent);
            activity.PerformResume();
            activity.State = ActivityState.Resumed;
            Raise(activity);
        }

        internal static void Finish(Activity activity)
        {
            activity.IsFinishing = true;
            RunTransition(() => FinishNow(activity, resumeBelow: true));
        }

        static void FinishNow(Activity activity, bool resumeBelow)
        {
            activity.IsFinishing = true;
            int index;
            lock (gate) index = backStack.IndexOf(activity);
            if (index < 0 || activity.State == ActivityState.Destroyed) return;
            bool wasTop = index == backStack.Count - 1;
            if (activity.State == ActivityState.Resumed) { activity.PerformPause(); activity.State = ActivityState.Paused; }
            lock (gate) backStack.RemoveAt(index);
            if (wasTop && resumeBelow)
            {
                var below = CurrentActivity;
                if (below != null && below.State != ActivityState.Resumed)
                {
                    if (below.State == ActivityState.Stopped) { below.PerformRestart(); below.PerformStart(); }
                    below.PerformResume();
                    below.State = ActivityState.Resumed;
                    Raise(below);
                }
            }
            if (activity.State != ActivityState.Stopped && activity.State != ActivityState.Created) activity.PerformStop();
            activity.State = ActivityState.Stopped;
            activity.PerformDestroy();
            activity.State = ActivityState.Destroyed;
            Raise(activity);
        }

        /// <summary>The user presses Back: the top activity gets OnBackPressed.</summary>
        public static void PressBack()
        {
            var top = CurrentActivity;
            if (top == null) return;
            RunTransition(() => top.OnBackPressed());
        }

        /// <summary>The user presses Home: the top activity is paused and stopped.</summary>
        public static void PressHome()
        {
            var top = CurrentActivity;
            if (top == null) return;
            RunTransition(() =>
            {
                if (top.State == ActivityState.Resumed) { top.PerformPause(); top.State = ActivityState.Paused; }
                if (top.State == ActivityState.Paused)
                {
                    top.PerformSaveInstanceState(new Bundle());
                    top.PerformStop();
                    top.State = ActivityState.Stopped;
                }
                Raise(top);
            });
        }

        /// <summary>The user comes back to the app from the recents list.</summary>
        public static void BringToForeground()
        {
            var top = CurrentActivity;
            if (top == null) return;
            RunTransition(() =>
            {
                if (top.State == ActivityState.Stopped) { top.PerformRestart(); top.PerformStart(); top.State = ActivityState.Started; }
                if (top.State != ActivityState.Resumed) { top.PerformResume(); top.State = ActivityState.Resumed; }
                Raise(top);
            });
        }

        /// <summary>The user swipes the app away from recents: running services get OnTaskRemoved, activities are destroyed.</summary>
        public static void RemoveTask()
        {
            RunTransition(() =>
            {
                var root = BackStack.FirstOrDefault()?.Intent;
                foreach (var a in BackStack.Reverse()) FinishNow(a, resumeBelow: false);
                foreach (var s in RunningServices) s.OnTaskRemoved(root);
            });
        }

        /// <summary>
        /// Lifecycle work runs on the main thread: from another thread it is posted to the main
        /// queue; a start asked for inside a lifecycle callback runs once that callback has
        /// returned (Android queues it the same way).
        /// </summary>
        static void RunTransition(Action transition)
        {
            if (!Looper.IsMainThread) { Looper.Post(() => RunTransition(transition)); return; }
            if (transitionDepth > 0) { deferred.Enqueue(transition); return; }
            transitionDepth++;
            try
            {
                Looper.RunOnMain(transition);
                while (deferred.Count > 0) Looper.RunOnMain(deferred.Dequeue());
            }
            finally { transitionDepth--; }
        }

        static void Raise(Activity activity)
        {
            try { ActivityChanged?.Invoke(null, activity); } catch { }
        }

        // ---------------------------------------------------------------- services

        public static IReadOnlyList<Service> RunningServices { get { lock (gate) return services.ToList(); } }
        public static T GetRunningService<T>() where T : Service { lock (gate) return services.OfType<T>().FirstOrDefault(); }

        internal static ComponentName StartService(Intent intent, bool foreground)
        {
            var type = intent?.Component?.Type;
            if (type == null || !typeof(Service).IsAssignableFrom(type)) return null;
            Looper.Post(() => Looper.RunOnMain(() =>
            {
                Service service;
                lock (gate) service = services.FirstOrDefault(s => s.GetType() == type);
                if (service == null)
                {
                    service = (Service)Activator.CreateInstance(type);
                    service.IsRunning = true;
                    lock (gate) services.Add(service);
                    service.OnCreate();
                }
                service.OnStartCommand(intent, 0, ++nextStartId);
            }));
            return intent.Component;
        }

        internal static bool StopService(Intent intent)
        {
            var type = intent?.Component?.Type;
            bool running;
            lock (gate) running = services.Any(s => s.GetType() == type);
            if (running) Looper.Post(() => Looper.RunOnMain(() => DestroyService(type)));
            return running;
        }

        internal static void StopService(Service service) => Looper.Post(() => Looper.RunOnMain(() => DestroyService(service.GetType())));

        static void DestroyService(Type type)
        {
            Service service;
            lock (gate)
            {
                service = services.FirstOrDefault(s => s.GetType() == type);
                if (service == null) return;
                services.Remove(service);
            }
            service.IsRunning = false;
            service.OnDestroy();
            if (service.ForegroundNotification != null) service.StopForeground(true);
        }

        // ---------------------------------------------------------------- broadcasts

        /// <summary>Every broadcast sent, by the app or by a test through SendBroadcast.</summary>
        public static IReadOnlyList<Intent> Broadcasts { get { lock (gate) return broadcasts.ToList(); } }

        public static IReadOnlyList<BroadcastReceiver> RegisteredReceivers { get { lock (gate) return receivers.Select(r => r.receiver).ToList(); } }

        internal static void RegisterReceiver(Context owner, BroadcastReceiver receiver, IntentFilter filter)
        {
            if (receiver == null || filter == null) return;
            lock (gate) receivers.Add((owner, receiver, filter));
        }

        internal static void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (gate)
            {
                if (receivers.RemoveAll(r => r.receiver == receiver) == 0)
                    throw new Java.Lang.RuntimeException("Receiver not registered: " + receiver);
            }
        }

        /// <summary>
        /// Sends a broadcast as the system or an app would: delivered on the main thread (posted)
        /// to the explicitly named receiver class, or else to registered receivers whose filter has
        /// the action and to manifest receivers ([BroadcastReceiver] with a matching [IntentFilter])
        /// that Android still lets implicit broadcasts reach (all before API 26; boot and the SMS
        /// retriever always).
        /// </summary>
        public static void SendBroadcast(Context from, Intent intent)
        {
            if (intent == null) return;
            lock (gate) broadcasts.Add(intent);
            var targets = new List<BroadcastReceiver>();
            var explicitType = intent.Component?.Type;
            if (explicitType != null)
            {
                if (typeof(BroadcastReceiver).IsAssignableFrom(explicitType) && !explicitType.IsAbstract)
                    targets.Add((BroadcastReceiver)Activator.CreateInstance(explicitType));
            }
            else if (intent.Action != null)
            {
                lock (gate) targets.AddRange(receivers.Where(r => r.filter.HasAction(intent.Action)).Select(r => r.receiver));
                if ((int)Build.VERSION.SdkInt < 26 || ImplicitExempt.Contains(intent.Action))
                    foreach (var t in ManifestReceivers(intent.Action))
                        targets.Add((BroadcastReceiver)Activator.CreateInstance(t));
            }
            foreach (var receiver in targets)
            {
                var r = receiver;
                Looper.Post(() => Looper.RunOnMain(() => r.OnReceive(Application, intent)));
            }
        }

        static readonly HashSet<string> ImplicitExempt = new HashSet<string>
        {
            Intent.ActionBootCompleted,
            "com.google.android.gms.auth.api.phone.SMS_RETRIEVED",
        };

        static IEnumerable<Type> ManifestReceivers(string action)
        {
            foreach (var asm in AppAssemblies())
                foreach (var t in SafeTypes(asm))
                {
                    if (!typeof(BroadcastReceiver).IsAssignableFrom(t) || t.IsAbstract) continue;
                    var attr = t.GetCustomAttribute<BroadcastReceiverAttribute>();
                    if (attr == null) continue;
                    if (t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(action))) yield return t;
                }
        }

        // ---------------------------------------------------------------- permissions

        /// <summary>Answers permission checks and requests; grants everything unless a test changes it.</summary>
        public static Func<string, bool> PermissionPolicy { get; set; } = _ => true;

        /// <summary>Requests the app made (request code, permissions), in order.</summary>
        public static IReadOnlyList<(int requestCode, string[] permissions)> PermissionRequests { get { lock (gate) return permissionRequests.ToList(); } }

        public static Permission CheckPermission(string permission) => PermissionPolicy(permission) ? Permission.Granted : Permission.Denied;

        /// <summary>The user answers the permission dialog (per PermissionPolicy); the answer reaches the activity on the main thread.</summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            lock (gate) permissionRequests.Add((requestCode, permissions));
            var results = permissions.Select(CheckPermission).ToArray();
            Looper.Post(() => Looper.RunOnMain(() => activity.OnRequestPermissionsResult(requestCode, permissions, results)));
        }

        // ---------------------------------------------------------------- system services, UI bits

        public static NotificationManager NotificationManager => (NotificationManager)GetSystemService(Context.NotificationService);

        /// <summary>The manager object registered under the name, as Context.GetSystemService gives it.</summary>
        public static Java.Lang.Object GetSystemService(string name)
        {
            lock (gate)
            {
                if (systemServices.TryGetValue(name ?? "", out var existing)) return existing;
                Java.Lang.Object created = name switch
                {
                    Context.LocationService => new Android.Locations.LocationManager(),
                    Context.NotificationService => new NotificationManager(),
                    Context.ActivityService => new ActivityManager(),
                    Context.AlarmService => new AlarmManager(),
                    Context.WindowService => new Android.Views.WindowManager(),
                    Context.InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
                    _ => null,
                };
                if (created != null) systemServices[name] = created;
                return created;
            }
        }

        /// <summary>Texts of the toasts shown, in order.</summary>
        public static IReadOnlyList<string> Toasts { get { lock (gate) return toasts.ToList(); } }
        internal static void ShowToast(string text) { lock (gate) toasts.Add(text); }

        /// <summary>Native dialogs shown (newest last); a test can press their buttons.</summary>
        public static IReadOnlyList<AlertDialog> Dialogs { get { lock (gate) return dialogs.ToList(); } }
        internal static void ShowDialog(AlertDialog dialog) { lock (gate) { if (!dialogs.Contains(dialog)) dialogs.Add(dialog); } }
        internal static void DismissDialog(AlertDialog dialog) { lock (gate) dialogs.Remove(dialog); }

        internal static ISharedPreferences GetSharedPreferences(string name)
        {
            lock (gate)
            {
                if (!preferences.TryGetValue(name ?? "", out var p)) preferences[name ?? ""] = p = new SharedPreferences();
                return p;
            }
        }

        /// <summary>Set once the app asked to wipe its user data (ActivityManager.ClearApplicationUserData).</summary>
        public static bool UserDataCleared { get; internal set; }

        /// <summary>Back to a fresh device between tests: activities destroyed, services stopped, records and queue cleared.</summary>
        public static void Reset()
        {
            foreach (var a in BackStack.Reverse())
            {
                try { Looper.RunOnMain(() => FinishNow(a, resumeBelow: false)); } catch { }
            }
            foreach (var s in RunningServices)
            {
                try { Looper.RunOnMain(() => DestroyService(s.GetType())); } catch { }
            }
            lock (gate)
            {
                backStack.Clear(); startedActivities.Clear(); externalActivities.Clear(); services.Clear(); receivers.Clear();
                broadcasts.Clear(); toasts.Clear(); dialogs.Clear(); permissionRequests.Clear(); systemServices.Clear(); preferences.Clear();
                deferred.Clear();
            }
            Looper.Clear();
            PermissionPolicy = _ => true;
            UserDataCleared = false;
            Build.VERSION.SdkInt = BuildVersionCodes.Q;
            Application = new Application();
        }

        // ---------------------------------------------------------------- app discovery

        /// <summary>Loaded assemblies plus those the entry assembly references (the app may not be loaded yet).</summary>
        public static IEnumerable<Assembly> AppAssemblies()
        {
            var entry = Assembly.GetEntryAssembly();
            if (entry != null)
                foreach (var name in entry.GetReferencedAssemblies())
                {
                    try { Assembly.Load(name); } catch { }
                }
            return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && a != typeof(AndroidHost).Assembly && !IsFramework(a));
        }

        static bool IsFramework(Assembly a)
        {
            var n = a.GetName().Name ?? "";
            return n.StartsWith("System", StringComparison.Ordinal) || n.StartsWith("Microsoft", StringComparison.Ordinal) || n == "mscorlib" || n == "netstandard"
                || n.StartsWith("xunit", StringComparison.Ordinal) || n.StartsWith("Xamarin.Forms.Core", StringComparison.Ordinal) || n == "Newtonsoft.Json";
        }

        internal static IEnumerable<Type> SafeTypes(Assembly asm)
        {
            try { return asm.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
            catch { return Enumerable.Empty<Type>(); }
        }
    }

    sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public ISharedPreferencesEditor Edit() => new Editor(this);
        public string GetString(string key, string defValue) { lock (values) return values.TryGetValue(key, out var v) && v is string s ? s : defValue; }
        public bool GetBoolean(string key, bool defValue) { lock (values) return values.TryGetValue(key, out var v) && v is bool b ? b : defValue; }
        public int GetInt(string key, int defValue) { lock (values) return values.TryGetValue(key, out var v) && v is int i ? i : defValue; }
        public bool Contains(string key) { lock (values) return values.ContainsKey(key); }
        public IDictionary<string, object> All { get { lock (values) return new Dictionary<string, object>(values); } }

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences owner;
            readonly List<Action<Dictionary<string, object>>> edits = new List<Action<Dictionary<string, object>>>();
            public Editor(SharedPreferences owner) { this.owner = owner; }
            public ISharedPreferencesEditor PutString(string key, string value) { edits.Add(d => d[key] = value); return this; }
            public ISharedPreferencesEditor PutBoolean(string key, bool value) { edits.Add(d => d[key] = value); return this; }
            public ISharedPreferencesEditor PutInt(string key, int value) { edits.Add(d => d[key] = value); return this; }
            public ISharedPreferencesEditor Remove(string key) { edits.Add(d => d.Remove(key)); return this; }
            public ISharedPreferencesEditor Clear() { edits.Add(d => d.Clear()); return this; }
            public bool Commit() { lock (owner.values) { foreach (var e in edits) e(owner.values); } edits.Clear(); return true; }
            public void Apply() => Commit();
        }
    }
}
