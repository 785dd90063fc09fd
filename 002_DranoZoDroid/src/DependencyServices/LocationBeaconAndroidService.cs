/*
 * Android implementation of ILocationBeaconService that starts and stops the
 * UpdateDriverLocationservice Android service through the application context. Start and stop
 * build the same explicit intent, so a stop reaches the service started earlier.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DranoZo.Droid.DependencyServices;
using DranoZo.Droid.Services; 
using DranoZo.DependencyServices;

[assembly: Xamarin.Forms.Dependency(typeof(LocationBeaconAndroidService))]
namespace DranoZo.Droid.DependencyServices
{
    /// <summary>
    /// Start location and beacon service from here..
    /// </summary>
    public class LocationBeaconAndroidService : ILocationBeaconService
    {
        public bool ServiceActiveStatus()
        {
            return false;
        }

        //start the android service
        public void StartLocationUpdateService()
        {

            var context = Application.Context;
            // An explicit intent naming the service class; calling StartService on a service that
            // is already running delivers another start request instead of creating a second
            // instance.
            var serviceIntent = new Intent(context, typeof(UpdateDriverLocationservice));
            context.StartService(serviceIntent);
        }


        //stop the android service
        public void StopLocationUpdateService()
        {
            var context = Application.Context;
            var serviceIntent = new Intent(context, typeof(UpdateDriverLocationservice));
            context.StopService(serviceIntent);

        }

    }
}
