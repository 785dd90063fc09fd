// Stand-in for Android.Content.Res: Resources (ids looked up in the app's generated Resource
// class), Configuration, AssetManager (files under the host's assets folder) and TypedArray.
using System;
using System.Linq;
using System.Reflection;
using Android.App;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public Configuration Configuration { get; } = new Configuration();
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        public void UpdateConfiguration(Configuration config, Android.Util.DisplayMetrics metrics) { }

        /// <summary>
        /// The id the app's generated Resource class gives the name (e.g. ("ic_calendar", "drawable")
        /// reads Resource.Drawable.ic_calendar); 0 when there is none, as on Android.
        /// </summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(defType)) return 0;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm == typeof(Resources).Assembly || asm.IsDynamic) continue;
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                {
                    if (t.DeclaringType == null || t.DeclaringType.Name != "Resource") continue;
                    if (!string.Equals(t.Name, defType, StringComparison.OrdinalIgnoreCase)) continue;
                    var f = t.GetField(name, BindingFlags.Public | BindingFlags.Static);
                    if (f != null && f.FieldType == typeof(int)) return (int)f.GetValue(null);
                }
            }
            return 0;
        }

        public Android.Graphics.Drawables.Drawable GetDrawable(int id) => new Android.Graphics.Drawables.ResourceDrawable(id);
        public Android.Graphics.Drawables.Drawable GetDrawable(int id, Theme theme) => GetDrawable(id);
        public string GetString(int id) => id.ToString();

        public class Theme : Java.Lang.Object { }
    }

    public class Configuration : Java.Lang.Object
    {
        public float FontScale { get; set; } = 1f;
        public Java.Util.Locale Locale { get; set; } = Java.Util.Locale.Default;
    }

    /// <summary>The app's assets: files under AndroidHost.AssetsDirectory.</summary>
    public class AssetManager : Java.Lang.Object
    {
        string PathOf(string fileName) => System.IO.Path.Combine(AndroidHost.AssetsDirectory, fileName);

        public AssetFileDescriptor OpenFd(string fileName)
        {
            var path = PathOf(fileName);
            if (!System.IO.File.Exists(path)) throw new Java.IO.IOException(fileName);
            return new AssetFileDescriptor(new Java.IO.FileDescriptor(path), 0, new System.IO.FileInfo(path).Length);
        }

        public System.IO.Stream Open(string fileName)
        {
            var path = PathOf(fileName);
            if (!System.IO.File.Exists(path)) throw new Java.IO.IOException(fileName);
            return System.IO.File.OpenRead(path);
        }

        public string[] List(string path)
        {
            var dir = PathOf(path ?? "");
            return System.IO.Directory.Exists(dir) ? System.IO.Directory.GetFileSystemEntries(dir).Select(System.IO.Path.GetFileName).ToArray() : new string[0];
        }
    }

    public class AssetFileDescriptor : Java.Lang.Object
    {
        public AssetFileDescriptor(Java.IO.FileDescriptor fd, long startOffset, long length) { FileDescriptor = fd; StartOffset = startOffset; Length = length; }
        public Java.IO.FileDescriptor FileDescriptor { get; }
        public long StartOffset { get; }
        public long Length { get; }
        public void Close() { }
    }

    /// <summary>Attribute values of a view; no layout inflater here, so every read gives the default.</summary>
    public class TypedArray : Java.Lang.Object
    {
        internal TypedArray(Android.Util.IAttributeSet set, int[] attrs) { Set = set; Attrs = attrs; }
        public Android.Util.IAttributeSet Set { get; }
        public int[] Attrs { get; }
        public int GetResourceId(int index, int defValue) => defValue;
        public string GetString(int index) => null;
        public bool GetBoolean(int index, bool defValue) => defValue;
        public int GetInteger(int index, int defValue) => defValue;
        public int GetInt(int index, int defValue) => defValue;
        public float GetFloat(int index, float defValue) => defValue;
        public bool HasValue(int index) => false;
        public void Recycle() { }
    }
}
