using System;
using DranoZo.DependencyServices;
using Xamarin.Forms;

namespace DranoZo.Services.EventTrackerService
{
    /// <summary>
    /// Held by App.EventTrackereventTracker: reports each page shown to the platform analytics
    /// (IFirebaseAnalytics) and remembers the last one. Without a platform service it only
    /// remembers.
    /// </summary>
    public class EventTracker
    {
        public string LastScreenName { get; private set; }
        public string LastScreenClass { get; private set; }

        public void SendScreenName(string screenName, string screenClass)
        {
            LastScreenName = screenName;
            LastScreenClass = screenClass;
            try
            {
                DependencyService.Get<IFirebaseAnalytics>()?.SendScreenName(screenName, screenClass);
            }
            catch (Exception ex)
            {
                Helper.Common.Instance.WriteOutputLog("SendScreenName " + ex.Message);
            }
        }
    }
}
