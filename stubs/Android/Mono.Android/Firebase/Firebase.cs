// Stand-in for the Firebase (Core, Analytics, Iid, Messaging, RemoteConfig), Fabric/Crashlytics
// and Azure Notification Hubs bindings. Pushes are delivered by a test (or the host) through
// FirebaseMessaging.Deliver, which reaches the app's FirebaseMessagingService as FCM would; the
// install's registration token is issued on the app's first start, as FCM does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;

namespace Firebase
{
    public class FirebaseApp : Java.Lang.Object
    {
        public static FirebaseApp Instance { get; private set; }
        /// <summary>
        /// On the app's first start (no token kept in its data folder yet) FCM issues the install's
        /// registration token: it reaches the app's messaging service once the starting activity is up.
        /// </summary>
        public static FirebaseApp InitializeApp(Context context)
        {
            var kept = Messaging.FirebaseMessaging.TokenFile;
            if (System.IO.File.Exists(kept)) Iid.FirebaseInstanceId.Instance.Token = System.IO.File.ReadAllText(kept);
            else if (Messaging.FirebaseMessaging.Instance.AutoInitEnabled)
            {
                var token = "fcm-" + Guid.NewGuid().ToString("N");
                Looper.Post(() => Messaging.FirebaseMessaging.DeliverNewToken(token));   // which keeps it
            }
            return Instance ??= new FirebaseApp();
        }
    }
}

namespace Firebase.Analytics
{
    /// <summary>Analytics events and screen names the app logged, kept in order.</summary>
    public sealed class FirebaseAnalytics : Java.Lang.Object
    {
        static readonly FirebaseAnalytics instance = new FirebaseAnalytics();
        static readonly List<(string name, Bundle parameters)> events = new List<(string, Bundle)>();
        static readonly List<string> screens = new List<string>();

        public static FirebaseAnalytics GetInstance(Context context) => instance;

        public static IReadOnlyList<(string name, Bundle parameters)> Events { get { lock (events) return events.ToList(); } }
        public static IReadOnlyList<string> Screens { get { lock (screens) return screens.ToList(); } }

        public void LogEvent(string name, Bundle parameters) { lock (events) events.Add((name, parameters)); }
        public void SetCurrentScreen(Activity activity, string screenName, string screenClassOverride) { lock (screens) screens.Add(screenName); }
        public void SetUserId(string id) { }
        public void SetUserProperty(string name, string value) { }
    }
}

namespace Firebase.Iid
{
    public sealed class FirebaseInstanceId : Java.Lang.Object
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();
        /// <summary>The device's FCM registration token (set by a test, or by FirebaseMessaging.DeliverNewToken).</summary>
        public string Token { get; set; }
        public string Id => "host-instance-id";
    }
}

namespace Firebase.Messaging
{
    public abstract class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }
        public virtual void OnNewToken(string token) { }
        public virtual void OnDeletedMessages() { }
        public override IBinder OnBind(Intent intent) => null;
    }

    public class RemoteMessage : Java.Lang.Object, IParcelable
    {
        readonly Notification notification;

        public RemoteMessage(IDictionary<string, string> data, string title = null, string body = null, string from = null)
        {
            Data = new Dictionary<string, string>(data ?? new Dictionary<string, string>());
            if (title != null || body != null) notification = new Notification(title, body);
            From = from;
            MessageId = Guid.NewGuid().ToString("N");
        }

        public IDictionary<string, string> Data { get; }
        public string From { get; }
        public string MessageId { get; }
        public Notification GetNotification() => notification;

        public class Notification : Java.Lang.Object
        {
            public Notification(string title, string body) { Title = title; Body = body; }
            public string Title { get; }
            public string Body { get; }
        }

        public class Builder : Java.Lang.Object
        {
            readonly string to;
            readonly Dictionary<string, string> data = new Dictionary<string, string>();
            public Builder(string to) { this.to = to; }
            public Builder AddData(string key, string value) { data[key] = value; return this; }
            public RemoteMessage Build() => new RemoteMessage(data, from: to);
        }
    }

    /// <summary>FCM's side: hands pushes and new tokens to the app's messaging service.</summary>
    public sealed class FirebaseMessaging : Java.Lang.Object
    {
        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();
        public bool AutoInitEnabled { get; set; } = true;

        /// <summary>
        /// A push arrives: the app's FirebaseMessagingService subclass (the one declared with
        /// [Service] and the MESSAGING_EVENT intent filter) is created and OnMessageReceived is
        /// called on the calling thread (FCM calls it off the main thread).
        /// </summary>
        public static FirebaseMessagingService Deliver(RemoteMessage message)
        {
            var service = CreateService();
            service.OnMessageReceived(message);
            return service;
        }

        /// <summary>FCM issues a new registration token to the device: FirebaseInstanceId.Token and OnNewToken.</summary>
        public static FirebaseMessagingService DeliverNewToken(string token)
        {
            Firebase.Iid.FirebaseInstanceId.Instance.Token = token;
            System.IO.File.WriteAllText(TokenFile, token);
            var service = CreateService();
            service.OnNewToken(token);
            return service;
        }

        /// <summary>Where FCM keeps the install's token: in the app's data folder.</summary>
        internal static string TokenFile => System.IO.Path.Combine(AndroidHost.DataDirectory, "fcm-token");

        public static Type FindServiceType()
        {
            Type fallback = null;
            foreach (var asm in AndroidHost.AppAssemblies())
                foreach (var t in AndroidHost.SafeTypes(asm))
                {
                    if (!typeof(FirebaseMessagingService).IsAssignableFrom(t) || t.IsAbstract) continue;
                    var filters = t.GetCustomAttributes(typeof(IntentFilterAttribute), false).Cast<IntentFilterAttribute>();
                    if (filters.Any(f => f.Actions.Contains("com.google.firebase.MESSAGING_EVENT"))) return t;
                    if (t.GetCustomAttributes(typeof(ServiceAttribute), false).Length > 0) fallback ??= t;
                }
            return fallback;
        }

        static FirebaseMessagingService CreateService()
        {
            var type = FindServiceType() ?? throw new InvalidOperationException("The app declares no FirebaseMessagingService.");
            var service = (FirebaseMessagingService)Activator.CreateInstance(type);
            service.OnCreate();
            return service;
        }
    }
}

namespace Firebase.RemoteConfig
{
    /// <summary>
    /// Remote Config with no backend: values are the defaults plus whatever a test puts in
    /// RemoteValues; FetchAsync takes the remote values, ActivateFetched makes them current.
    /// </summary>
    public sealed class FirebaseRemoteConfig : Java.Lang.Object
    {
        readonly Dictionary<string, string> active = new Dictionary<string, string>();
        readonly Dictionary<string, string> fetched = new Dictionary<string, string>();

        public static FirebaseRemoteConfig Instance { get; } = new FirebaseRemoteConfig();
        public static IDictionary<string, string> RemoteValues { get; } = new Dictionary<string, string>();
        public FirebaseRemoteConfigSettings Settings { get; private set; }
        public int DefaultsResource { get; private set; }

        public void SetConfigSettings(FirebaseRemoteConfigSettings settings) => Settings = settings;
        public void SetDefaults(int resourceId) => DefaultsResource = resourceId;
        public void SetDefaults(IDictionary<string, Java.Lang.Object> defaults) { foreach (var kv in defaults) active.TryAdd(kv.Key, kv.Value?.ToString()); }

        public Task FetchAsync(long cacheExpirationSeconds)
        {
            lock (fetched) { fetched.Clear(); foreach (var kv in RemoteValues) fetched[kv.Key] = kv.Value; }
            return Task.CompletedTask;
        }

        public bool ActivateFetched()
        {
            lock (fetched) { foreach (var kv in fetched) active[kv.Key] = kv.Value; return fetched.Count > 0; }
        }

        /// <summary>The value, or "" when the key has none (as the SDK does).</summary>
        public string GetString(string key) { lock (fetched) return active.TryGetValue(key, out var v) ? v : ""; }
    }

    public sealed class FirebaseRemoteConfigSettings : Java.Lang.Object
    {
        FirebaseRemoteConfigSettings(bool developerMode) { IsDeveloperModeEnabled = developerMode; }
        public bool IsDeveloperModeEnabled { get; }

        public sealed class Builder : Java.Lang.Object
        {
            bool developerMode;
            public Builder SetDeveloperModeEnabled(bool enabled) { developerMode = enabled; return this; }
            public FirebaseRemoteConfigSettings Build() => new FirebaseRemoteConfigSettings(developerMode);
        }
    }
}

namespace Fabric
{
    public abstract class Kit : Java.Lang.Object { }

    public sealed class Fabric : Java.Lang.Object
    {
        Fabric(Kit[] kits) { Kits = kits; }
        public IReadOnlyList<Kit> Kits { get; }
        public static Fabric Current { get; private set; }
        public static Fabric With(Context context, params Kit[] kits) => Current = new Fabric(kits ?? new Kit[0]);
    }
}

namespace Crashlytics
{
    public class Crashlytics : Fabric.Kit
    {
        public Crashlytics() { }
        public static Crashlytics Instance { get; } = new Crashlytics();
        public static bool HandlesManagedExceptions { get; private set; }
        public static void HandleManagedExceptions(bool enabled) => HandlesManagedExceptions = enabled;

        /// <summary>A forced test crash, as the SDK does it: an exception is thrown.</summary>
        public void Crash() => throw new Java.Lang.RuntimeException("This is a crash");
    }
}

namespace WindowsAzure.Messaging
{
    /// <summary>
    /// A Notification Hubs client. The hub service cannot be reached from here, so the stand-in
    /// keeps the hub's registrations itself (per hub name, shared by every client).
    /// </summary>
    public class NotificationHub : Java.Lang.Object
    {
        static readonly Dictionary<string, List<Registration>> hubs = new Dictionary<string, List<Registration>>();

        public NotificationHub(string notificationHubPath, string connectionString, Context context)
        {
            if (string.IsNullOrEmpty(notificationHubPath)) throw new ArgumentException("notificationHubPath");
            if (string.IsNullOrEmpty(connectionString)) throw new ArgumentException("connectionString");
            HubPath = notificationHubPath;
            ConnectionString = connectionString;
        }

        public string HubPath { get; }
        public string ConnectionString { get; }

        /// <summary>Registrations the hub holds (stand-in view).</summary>
        public static IReadOnlyList<Registration> RegistrationsOf(string hubPath)
        {
            lock (hubs) return hubs.TryGetValue(hubPath, out var l) ? l.ToList() : new List<Registration>();
        }

        public static void ClearAll() { lock (hubs) hubs.Clear(); }

        public Registration Register(string pnsHandle, params string[] tags)
        {
            if (string.IsNullOrEmpty(pnsHandle)) throw new ArgumentException("pnsHandle");
            var reg = new Registration(Guid.NewGuid().ToString("N"), pnsHandle, tags ?? new string[0]);
            lock (hubs)
            {
                if (!hubs.TryGetValue(HubPath, out var list)) hubs[HubPath] = list = new List<Registration>();
                list.RemoveAll(r => r.PNSHandle == pnsHandle);
                list.Add(reg);
            }
            return reg;
        }

        /// <summary>Removes this device's registrations (those made through any client of this hub).</summary>
        public void Unregister()
        {
            lock (hubs) { if (hubs.TryGetValue(HubPath, out var list)) list.Clear(); }
        }
    }

    public class Registration : Java.Lang.Object
    {
        public Registration(string registrationId, string pnsHandle, IEnumerable<string> tags) { RegistrationId = registrationId; PNSHandle = pnsHandle; Tags = tags.ToList(); }
        public string RegistrationId { get; }
        public string PNSHandle { get; }
        public IList<string> Tags { get; }
    }

    public class NotificationHubException : Java.Lang.Exception
    {
        public NotificationHubException(string message) : base(message) { }
    }

    public class NotificationHubUnauthorizedException : NotificationHubException
    {
        public NotificationHubUnauthorizedException() : base("Unauthorized") { }
    }

    public class NotificationHubResourceNotFoundException : NotificationHubException
    {
        public NotificationHubResourceNotFoundException() : base("Not found") { }
    }
}
