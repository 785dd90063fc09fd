/*
 * Writes one line to the app's output log when the device finishes booting and does nothing else.
 */
using Android.Content;
using Android.Widget;
using Java.Sql;
using DranoZo.Helper;

namespace DranoZo.Droid.Reciver
{
    [BroadcastReceiver]
    [IntentFilter(new[] { Intent.ActionBootCompleted })]
    public class DetectDeviceBootUp : BroadcastReceiver
    {

        public override void OnReceive(Context context, Intent intent)
        {
            Common.Instance.WriteOutputLog("Device bootup");
        }
    }
}
