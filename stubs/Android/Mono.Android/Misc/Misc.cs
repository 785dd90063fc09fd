// Stand-in for the small Android namespaces the app uses: Android.Net.Uri, Android.Provider,
// Android.Locations, Android.Media, Android.Preferences, plus placeholders for namespaces that
// are only imported.
using System;
using Android.Content;

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        readonly string text;
        Uri(string text) { this.text = text; }

        public static Uri Parse(string uriString) => new Uri(uriString);
        /// <summary>scheme:ssp#fragment, as Android builds it (e.g. "package:com.example").</summary>
        public static Uri FromParts(string scheme, string ssp, string fragment)
            => new Uri(scheme + ":" + ssp + (fragment != null ? "#" + fragment : ""));

        public string Scheme { get { int i = text.IndexOf(':'); return i < 0 ? null : text.Substring(0, i); } }
        public string SchemeSpecificPart { get { int i = text.IndexOf(':'); var rest = i < 0 ? text : text.Substring(i + 1); int h = rest.IndexOf('#'); return h < 0 ? rest : rest.Substring(0, h); } }
        public override string ToString() => text;
        public override bool Equals(object obj) => obj is Uri u && u.text == text;
        public override int GetHashCode() => text.GetHashCode();
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ActionSettings = "android.settings.SETTINGS";

        public static class Secure
        {
            public const string AndroidId = "android_id";
            public static string GetString(Android.Content.ContentResolver resolver, string name) => name == AndroidId ? "0123456789abcdef" : null;
        }
    }
}

namespace Android.Content
{
    public class ContentResolver : Java.Lang.Object { }
}

namespace Android.Locations
{
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";
        public const string PassiveProvider = "passive";

        /// <summary>Location providers switched on in the (imagined) system settings; both by default.</summary>
        public static System.Collections.Generic.ISet<string> EnabledProviders { get; } = new System.Collections.Generic.HashSet<string> { GpsProvider, NetworkProvider };

        public bool IsProviderEnabled(string provider) => EnabledProviders.Contains(provider);
    }
}

namespace Android.Media
{
    /// <summary>
    /// A player of the app's sound assets. There is no audio device: preparing checks the file,
    /// playing lasts no time (Completion follows Start on the main thread), and what was played
    /// is listed in Played.
    /// </summary>
    public class MediaPlayer : Java.Lang.Object
    {
        public static System.Collections.Generic.List<string> Played { get; } = new System.Collections.Generic.List<string>();

        string source;
        public bool IsPlaying { get; private set; }
        public event EventHandler Prepared;
        public event EventHandler Completion;

        public MediaPlayer() { }

        public void SetDataSource(Java.IO.FileDescriptor fd, long offset, long length) => source = fd?.FilePath;
        public void SetDataSource(string path) => source = path;
        public void SetVolume(float left, float right) { }
        public void Prepare() { if (source == null) throw new Java.Lang.Exception("IllegalStateException"); }
        public void PrepareAsync()
        {
            if (source == null) throw new Java.Lang.Exception("IllegalStateException");
            Android.OS.Looper.Post(() => Prepared?.Invoke(this, EventArgs.Empty));
        }
        public void Start()
        {
            IsPlaying = true;
            lock (Played) Played.Add(source);
            Android.OS.Looper.Post(() => { if (!IsPlaying) return; IsPlaying = false; Completion?.Invoke(this, EventArgs.Empty); });
        }
        public void Stop() => IsPlaying = false;
        public void Pause() => IsPlaying = false;
        public void Reset() { IsPlaying = false; source = null; }
        public void Release() => Reset();
    }

    public class ExifInterface : Java.Lang.Object
    {
        public const string TagOrientation = "Orientation";
        public const int OrientationNormal = 1, OrientationRotate90 = 6, OrientationRotate180 = 3, OrientationRotate270 = 8;
        public ExifInterface(string filename) { FileName = filename; }
        public string FileName { get; }
        /// <summary>No EXIF reader here: every attribute reads as its default.</summary>
        public int GetAttributeInt(string tag, int defaultValue) => defaultValue;
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
            => context.GetSharedPreferences(Android.App.AndroidHost.PackageName + "_preferences", FileCreationMode.Private);
    }
}

// Namespaces the app only imports (kept free of real type names so they cannot clash).
namespace Android.Accounts { internal static class NamespacePlaceholder { } }
namespace Android.Bluetooth { internal static class NamespacePlaceholder { } }
namespace Android.Renderscripts { internal static class NamespacePlaceholder { } }
namespace Android.RenderScripts { internal static class NamespacePlaceholder { } }
namespace Android.Graphics.Drawables.Shapes { internal static class NamespacePlaceholder { } }
namespace Android.Gms.Common { internal static class NamespacePlaceholder { } }
namespace Android.Gms.Location { internal static class NamespacePlaceholder { } }
namespace Fabric.Answers { internal static class NamespacePlaceholder { } }
