/*
 * Android implementation of IGetAppState that returns true whenever
 * ActivityManager.GetMyMemoryState reports this process with any importance other than Foreground,
 * so visible or service states also count as background.
 */
using Android.App;
using DranoZo.Droid.DependencyServices;
using DranoZo.DependencyServices;

[assembly: Xamarin.Forms.Dependency(typeof(GetAppState))] 
namespace DranoZo.Droid.DependencyServices
{
    public class GetAppState : IGetAppState
    {
        public bool appIsInBackground()
        {
            bool inBackground;

            var memoryInfo = new ActivityManager.RunningAppProcessInfo();
            ActivityManager.GetMyMemoryState(memoryInfo);
            inBackground = memoryInfo.Importance != Importance.Foreground;
            return inBackground;
        }
    }
}
