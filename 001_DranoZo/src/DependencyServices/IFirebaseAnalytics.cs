using System.Collections.Generic;

namespace DranoZo.DependencyServices
{
    /// <summary>
    /// Platform analytics: events with optional parameters, and the screen being shown.
    /// </summary>
    public interface IFirebaseAnalytics
    {
        void SendEvent(string eventId);
        void SendEvent(string eventId, string paramName, string value);
        void SendEvent(string eventId, IDictionary<string, string> parameters);
        void SendScreenName(string currentScreenName, string screenClass);
    }
}
