// Stand-in for the Android-side init calls of plugin packages that are not served here:
// OxyPlot.Xamarin.Forms.Platform.Android, ImageCircle.Forms.Plugin.Droid, CarouselView.FormsPlugin.Android,
// Skor.Controls.Droid, Xamarin.Forms.Maps.Android (FormsMaps.Init), Xamarin.Essentials' Android
// Platform class, Plugin.Permissions' PermissionsImplementation and Acr.UserDialogs' log.
// Their renderers have nothing to draw on here, so Init only records that it ran.
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;

namespace OxyPlot.Xamarin.Forms.Platform.Android
{
    public class PlotViewRenderer
    {
        public static bool IsInitialized { get; private set; }
        public static void Init() => IsInitialized = true;
    }
}

namespace ImageCircle.Forms.Plugin.Droid
{
    public class ImageCircleRenderer
    {
        public static bool IsInitialized { get; private set; }
        public static void Init() => IsInitialized = true;
    }
}

namespace CarouselView.FormsPlugin.Android
{
    public class CarouselViewRenderer
    {
        public static bool IsInitialized { get; private set; }
        public static void Init() => IsInitialized = true;
    }
}

namespace Skor.Controls.Droid
{
    public static class Controls
    {
        public static bool IsInitialized { get; private set; }
        public static void Init() => IsInitialized = true;
    }
}

namespace Xamarin
{
    /// <summary>Xamarin.Forms.Maps' Android entry point.</summary>
    public static class FormsMaps
    {
        public static bool IsInitialized { get; private set; }
        public static void Init(Activity activity, Bundle bundle) => IsInitialized = true;
    }
}

namespace Xamarin.Essentials
{
    /// <summary>Xamarin.Essentials' Android Platform class: the activity it works with and permission answers.</summary>
    public static class Platform
    {
        public static Activity CurrentActivity => AndroidHost.CurrentActivity ?? initActivity;
        static Activity initActivity;

        /// <summary>Remembers the activity and gives AppInfo the package's version from the package manager.</summary>
        public static void Init(Activity activity, Bundle bundle)
        {
            initActivity = activity;
            var package = activity.PackageManager.GetPackageInfo(activity.PackageName, 0);
            AppInfo.VersionString = package.VersionName;
            AppInfo.BuildString = package.VersionCode.ToString();
        }
        public static void Init(Android.App.Application application) { }

        /// <summary>Permission answers received (request code, permissions, results), in order.</summary>
        public static IReadOnlyList<(int requestCode, string[] permissions, Android.Content.PM.Permission[] results)> PermissionResults => results;
        static readonly List<(int, string[], Android.Content.PM.Permission[])> results = new List<(int, string[], Android.Content.PM.Permission[])>();

        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
            => results.Add((requestCode, permissions, grantResults));
    }
}

namespace Plugin.Permissions
{
    /// <summary>Plugin.Permissions' Android side: the activity forwards permission answers to it.</summary>
    public class PermissionsImplementation
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        readonly List<(int requestCode, string[] permissions, Android.Content.PM.Permission[] results)> answers = new List<(int, string[], Android.Content.PM.Permission[])>();
        public IReadOnlyList<(int requestCode, string[] permissions, Android.Content.PM.Permission[] results)> Answers => answers;

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
            => answers.Add((requestCode, permissions, grantResults));
    }
}

namespace Acr.UserDialogs.Infrastructure
{
    /// <summary>Acr.UserDialogs' log: lines go to standard error.</summary>
    public static class Log
    {
        public static void Info(string tag, string message) => Console.Error.WriteLine($"I/{tag}: {message}");
        public static void Warn(string tag, string message) => Console.Error.WriteLine($"W/{tag}: {message}");
        public static void Error(string tag, string message) => Console.Error.WriteLine($"E/{tag}: {message}");
        public static void Debug(string tag, string message) => Console.Error.WriteLine($"D/{tag}: {message}");
    }
}
