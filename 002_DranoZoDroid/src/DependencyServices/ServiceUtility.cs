using DranoZo.Droid.DependencyServices;
using DranoZo.DependencyServices;
using Android.Content;
using Android.Media;
using DranoZo.Droid.Services;
using WindowsAzure.Messaging;
using Firebase.Iid;

[assembly: Xamarin.Forms.Dependency(typeof(ServiceUtility))]
namespace DranoZo.Droid.DependencyServices
{
    public class ServiceUtility :IServiceUtility
    {
        /// <summary>
        /// Only the name "DriverGpsLocationBeats" is recognised; any other name does nothing.
        /// </summary>
        public void StartService(string serviceName)
        {
            var context = Android.App.Application.Context;
            Intent intent = null;

            //to start the location service..
            if (serviceName == "DriverGpsLocationBeats")
            {
                intent = new Intent(context, typeof(UpdateDriverLocationservice));
            }

            if(intent!=null)
                context.StartService(intent);
        }

        /// <summary>
        /// Same name check as StartService, so unknown names are ignored when stopping too.
        /// </summary>
        public void StopService(string serviceName)
        {

            var context = Android.App.Application.Context;
            Intent intent = null;

            //to stop the location service..
            if (serviceName == "DriverGpsLocationBeats")
            {
                intent = new Intent(context, typeof(UpdateDriverLocationservice));
            }

            if(intent!=null)
                context.StopService(intent);
        }
      
    }
}
