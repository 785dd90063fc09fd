using DranoZo.DependencyServices;
using DranoZo.Droid.DependencyServices;
using Android.Content;
using Xamarin.Forms;
using Android.Provider;
using LocationManager = Android.Locations.LocationManager;

[assembly: Dependency(typeof(SettingsServiceAndroid))]
namespace DranoZo.Droid.DependencyServices
{
    public class SettingsServiceAndroid : ISettingsService
    {
        public void OpenLocationSourceSettings()
        {
            // Starts from the Forms context with no NewTask flag, so an Activity context is
            // expected here.
            global::Xamarin.Forms.Forms.Context.StartActivity(new Intent(Settings.ActionLocationSourceSettings));
        }
    }
}
