/*
 * Starts the driver location service when a "com.xamarin.Broadcast" intent arrives, unless that
 * service is already running.
 */
using System;
using System.Linq;
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Gms.Location;
using Java.Lang;
using DranoZo.Droid.Services;
using DranoZo.Helper;
using Xamarin.Forms;

namespace DranoZo.Droid.Reciver
{
    [BroadcastReceiver(Enabled = true)]
    [IntentFilter(new[] { "com.xamarin.Broadcast" })]
    public class ActiveBroadcastReciver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            // Checking first means a running service gets no further start command from this
            // receiver.
            if (isMyServiceRunning(typeof(UpdateDriverLocationservice), context))
                return;
            Intent startIntent = new Intent(context, typeof(UpdateDriverLocationservice));
            startIntent.SetAction("DranozoApp.action.START_SERVICE");
            context.StartService(startIntent);
        }

        private bool isMyServiceRunning(System.Type cls, Context cnt)
        {
            ActivityManager manager = (ActivityManager)cnt.GetSystemService(Context.ActivityService);
            // Passing int.MaxValue asks for every running service, not a capped list.
            var services = manager?.GetRunningServices(int.MaxValue);
            if (services == null)
                throw new System.InvalidOperationException();
            // Compares each running service's class name with the Java canonical name of the given
            // .NET type; throws if the activity manager or its list is unavailable.
            return services.Any(service => service.Service.ClassName.Equals(Class.FromType(cls).CanonicalName));
        }

    }
}
