// Stand-in for Android.OS (Bundle, Build, Environment, SystemClock, IBinder, IParcelable).
// A Bundle really holds its values.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Android.OS
{
    public interface IParcelable : Android.Runtime.IJavaObject { }

    public interface IBinder : Android.Runtime.IJavaObject { }

    /// <summary>A window token or service binder: an identity only.</summary>
    public class Binder : Java.Lang.Object, IBinder { }

    public sealed class Bundle : Java.Lang.Object, IParcelable
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public Bundle() { }
        public Bundle(Bundle other) { if (other != null) PutAll(other); }

        public ICollection<string> KeySet() => values.Keys;
        public bool ContainsKey(string key) => values.ContainsKey(key);
        public bool IsEmpty => values.Count == 0;
        public int Size() => values.Count;
        public void Remove(string key) => values.Remove(key);
        public void Clear() => values.Clear();
        public void PutAll(Bundle other) { foreach (var kv in other.values) values[kv.Key] = kv.Value; }

        public void PutString(string key, string value) => values[key] = value;
        public void PutBoolean(string key, bool value) => values[key] = value;
        public void PutInt(string key, int value) => values[key] = value;
        public void PutLong(string key, long value) => values[key] = value;
        public void PutDouble(string key, double value) => values[key] = value;
        public void PutStringArray(string key, string[] value) => values[key] = value;
        public void PutParcelable(string key, IParcelable value) => values[key] = value;
        public void PutBundle(string key, Bundle value) => values[key] = value;

        internal void PutObject(string key, object value) => values[key] = value;
        internal object GetObject(string key) => values.TryGetValue(key, out var v) ? v : null;

        public string GetString(string key) => GetObject(key) as string ?? (GetObject(key) is Java.Lang.String js ? js.ToString() : null);
        public string GetString(string key, string defaultValue) => ContainsKey(key) ? GetString(key) : defaultValue;
        public bool GetBoolean(string key) => GetBoolean(key, false);
        public bool GetBoolean(string key, bool defaultValue) => GetObject(key) is bool b ? b : defaultValue;
        public int GetInt(string key, int defaultValue = 0) => GetObject(key) is int i ? i : defaultValue;
        public long GetLong(string key, long defaultValue = 0) => GetObject(key) switch { long l => l, int i => i, _ => defaultValue };
        public double GetDouble(string key, double defaultValue = 0) => GetObject(key) is double d ? d : defaultValue;
        public string[] GetStringArray(string key) => GetObject(key) as string[];
        public Bundle GetBundle(string key) => GetObject(key) as Bundle;
        public T GetParcelable<T>(string key) where T : class => GetObject(key) as T;

        /// <summary>The value as a Java object: strings come back as Java strings (castable with (string)).</summary>
        public Java.Lang.Object Get(string key)
        {
            switch (GetObject(key))
            {
                case null: return null;
                case Java.Lang.Object o: return o;
                case string s: return new Java.Lang.String(s);
                case bool b: return new Java.Lang.Boolean(b);
                case int i: return new Java.Lang.Integer(i);
                case object other: return new Java.Lang.Boxed(other);
            }
        }

        public override string ToString() => "Bundle[" + string.Join(", ", values.Keys) + "]";
    }

    public enum BuildVersionCodes
    {
        Base = 1, Kitkat = 19, Lollipop = 21, M = 23, N = 24, O = 26, P = 28, Q = 29, R = 30, S = 31
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The API level the host reports; 29 (Android 10) unless a test sets it.</summary>
            public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Q;
            public static string Release => "10";
        }

        public static string Manufacturer { get; set; } = "DranoZoHost";
        public static string Model { get; set; } = "dotnet";
        public static string Brand { get; set; } = "dotnet";
        public static string Device { get; set; } = "host";
    }

    public static class Environment
    {
        public const string DirectoryDownloads = "Download";
        public const string DirectoryDocuments = "Documents";
        public const string DirectoryPictures = "Pictures";

        /// <summary>The host's "shared storage": a folder under the app's data folder.</summary>
        public static Java.IO.File ExternalStorageDirectory
        {
            get
            {
                var dir = System.IO.Path.Combine(Android.App.AndroidHost.DataDirectory, "sdcard");
                System.IO.Directory.CreateDirectory(dir);
                return new Java.IO.File(dir);
            }
        }

        public static Java.IO.File GetExternalStoragePublicDirectory(string type)
        {
            var dir = System.IO.Path.Combine(ExternalStorageDirectory.Path, type ?? "");
            System.IO.Directory.CreateDirectory(dir);
            return new Java.IO.File(dir);
        }
    }

    public static class SystemClock
    {
        static readonly Stopwatch sinceBoot = Stopwatch.StartNew();
        public static long ElapsedRealtime() => sinceBoot.ElapsedMilliseconds;
        public static long UptimeMillis() => sinceBoot.ElapsedMilliseconds;
    }
}
