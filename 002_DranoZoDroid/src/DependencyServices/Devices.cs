/*
 * Android implementation of IDevices, registered with the Xamarin.Forms DependencyService so
 * shared code can reach platform features. It checks whether the process is in the foreground,
 * hides the soft keyboard, opens the app's store listing and shows a toast. No state is kept; each
 * method reads the Android context it needs when it is called.
 */
using System;
using DranoZo.Droid.DependencyServices;
using DranoZo.DependencyServices.Devices;
using Android.Content;
using Android.Net;
using System.Threading.Tasks;
using Android.App;
using Android.Views.InputMethods;
using Xamarin.Forms;
using Android.OS;
using Android.Content.PM;
using DranoZo.DependencyServices;

[assembly: Dependency(typeof(Devices))]
namespace DranoZo.Droid.DependencyServices
{
	public class Devices : IDevices
	{
        public bool appIsInBackground()
        {

            var memoryInfo = new ActivityManager.RunningAppProcessInfo();
            ActivityManager.GetMyMemoryState(memoryInfo);
            // GetMyMemoryState has filled memoryInfo for the current process, and any importance
            // other than Foreground, including merely visible or service states, counts as
            // background.
            bool inBackground = memoryInfo.Importance != Importance.Foreground;
            return inBackground;
        }

        public void HideSoftKeyBoard()
        {
            var context = Forms.Context;
            var imm = context.GetSystemService(Context.InputMethodService) as InputMethodManager;
            // With no input method manager, or when the Forms context is not an Activity, there is
            // no window to take focus from, so the call does nothing.
            if (imm == null || !(context is Activity))
                return;
            var activity = (Activity)context;
            var token = activity.CurrentFocus?.WindowToken;
            // With no focused view the token is null and is still passed on; ClearFocus then drops
            // focus from the window's view tree.
            imm.HideSoftInputFromWindow(token, 0);
            activity.Window.DecorView.ClearFocus();
        }

        public void LaunchAppStore(string strDownloadUrl)
        {
            Intent intent;
            string packageName = string.Empty;
            try
            {
                // Only ActivityNotFoundException is caught, so a failure in this package lookup
                // escapes to the caller.
                packageName = Android.App.Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName, 0).PackageName;
                intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("market://details?id=" + packageName));
                // NewTask is needed because the application context, not an Activity, starts the
                // intent.
                intent.AddFlags(ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(intent);
            }
            catch (ActivityNotFoundException)
            {
                // When no app handles the market: scheme, the same details page is opened as a web
                // link using the package name found in the try block.
                intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse("http://play.google.com/store/apps/details?id=" + packageName));
                intent.AddFlags(ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(intent);
            }

        }

        public Task<bool> LaunchUriAsync(System.Uri uri)
        {
            return Task.FromResult(false);
        }

        public void Show(string message, double LONG_DELAY)
        {
            Android.Widget.Toast.MakeText(Android.App.Application.Context, message, Android.Widget.ToastLength.Short).Show();
        }
    }
}
