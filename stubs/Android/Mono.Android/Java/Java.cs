// Stand-in for the Java.* binding types of Xamarin.Android (Java.Lang, Java.IO, Java.Util,
// Java.Interop) that the app calls. No JVM: a Java object is a plain .NET object.
using System;
using System.Globalization;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IJavaObject, IDisposable
    {
        public Object() { }
        public Object(IntPtr handle, JniHandleOwnership transfer) { Handle = handle; }
        public IntPtr Handle { get; }
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { }

        /// <summary>A boxed Java string (from Bundle.Get) reads back as its text.</summary>
        public static explicit operator string(Object value) => value?.ToString();
        public static implicit operator Object(string value) => value == null ? null : new String(value);
        public static implicit operator Object(int value) => new Integer(value);
        public static implicit operator Object(bool value) => new Boolean(value);
    }

    public sealed class String : Object
    {
        readonly string value;
        public String(string value) { this.value = value; }
        public override string ToString() => value;
        public override bool Equals(object obj) => obj is String s && s.value == value;
        public override int GetHashCode() => value?.GetHashCode() ?? 0;
    }

    public sealed class Integer : Object
    {
        public Integer(int value) { Value = value; }
        public int Value { get; }
        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);
    }

    public sealed class Boolean : Object
    {
        public Boolean(bool value) { Value = value; }
        public bool Value { get; }
        public override string ToString() => Value ? "true" : "false";
    }

    /// <summary>Wraps any .NET value put into a Bundle that is not already a Java object.</summary>
    public sealed class Boxed : Object
    {
        public Boxed(object value) { Value = value; }
        public object Value { get; }
        public override string ToString() => Value?.ToString();
    }

    public class Throwable : System.Exception, IJavaObject
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
        public Throwable(string message, System.Exception inner) : base(message, inner) { }
        public IntPtr Handle => IntPtr.Zero;
        public void Dispose() { }
    }

    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
    }

    public sealed class Class : Object
    {
        Class(System.Type type) { Type = type; }
        public System.Type Type { get; }

        /// <summary>
        /// The Java name Xamarin gives a managed type: lower-cased namespace plus the type name
        /// (nested types joined with '_'). ComponentName.ClassName values use the same rule.
        /// </summary>
        public string CanonicalName => JavaName(Type);
        public string Name => JavaName(Type);

        public static Class FromType(System.Type type) => new Class(type);

        public static string JavaName(System.Type type)
        {
            if (type == null) return null;
            string name = type.Name;
            var outer = type.DeclaringType;
            while (outer != null) { name = outer.Name + "_" + name; outer = outer.DeclaringType; }
            return string.IsNullOrEmpty(type.Namespace) ? name : type.Namespace.ToLowerInvariant() + "." + name;
        }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path) { Path = path; }
        public File(File parent, string child) { Path = System.IO.Path.Combine(parent.Path, child); }
        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);
        public bool Mkdirs() { System.IO.Directory.CreateDirectory(Path); return true; }
        public override string ToString() => Path;
    }

    /// <summary>An open file, as handed out by AssetManager.OpenFd.</summary>
    public class FileDescriptor : Java.Lang.Object
    {
        public FileDescriptor(string path) { FilePath = path; }
        public string FilePath { get; }
    }

    public class IOException : Java.Lang.Exception
    {
        public IOException() { }
        public IOException(string message) : base(message) { }
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        readonly CultureInfo culture;
        public Locale(string language, string country = "") { culture = CultureInfo.GetCultureInfo(string.IsNullOrEmpty(country) ? language : language + "-" + country); }
        Locale(CultureInfo culture) { this.culture = culture; }

        /// <summary>The process culture; a culture-less (invariant) process reads as en_US.</summary>
        public static Locale Default => new Locale(CultureInfo.CurrentCulture.Name.Length == 0 ? CultureInfo.GetCultureInfo("en-US") : CultureInfo.CurrentCulture);

        public string Language => culture.TwoLetterISOLanguageName;
        public string Country => culture.Name.Contains('-') ? culture.Name.Substring(culture.Name.LastIndexOf('-') + 1) : "";

        /// <summary>Java's form: language_COUNTRY, e.g. "en_US".</summary>
        public override string ToString() => Country.Length == 0 ? Language : Language + "_" + Country;
    }
}

namespace Java.Interop
{
    public static class JavaObjectExtensions
    {
        /// <summary>No JNI here: the object already is of the asked type, or it is an error.</summary>
        public static T JavaCast<T>(this IJavaObject instance) where T : class, IJavaObject
        {
            if (instance == null) return null;
            return instance as T ?? throw new InvalidCastException($"{instance.GetType().FullName} is not a {typeof(T).FullName}");
        }
    }
}

// Namespaces the app only imports.
namespace Java.Net { internal static class NamespacePlaceholder { } }
namespace Java.Sql { internal static class NamespacePlaceholder { } }
namespace Java.Security { internal static class NamespacePlaceholder { } }
namespace Org.Json { internal static class NamespacePlaceholder { } }
