/*
 * Android implementation of IFirebaseAnalytics that forwards events and screen names to Firebase
 * Analytics. The two shorter SendEvent overloads funnel into the dictionary overload, which copies
 * the string pairs into a Bundle. The Firebase instance is fetched on every call from the
 * application context held by CrossCurrentActivity.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Renderscripts;
using Firebase.Analytics;
using DranoZo.DependencyServices;
using Plugin.CurrentActivity;
using DranoZo.Droid.DependencyServices;

[assembly: Xamarin.Forms.Dependency(typeof(DranoZo.Droid.DependencyServices.FirebaseAnalytics))]
namespace DranoZo.Droid.DependencyServices
{
    public class FirebaseAnalytics: IFirebaseAnalytics
    {
        public void SendEvent(string eventId)
        {
            // A null dictionary makes the main overload log the event with no parameters.
            SendEvent(eventId, null);
        }

        public void SendEvent(string eventId, string paramName, string value)
        {
            // Wraps the single pair in a one-entry dictionary; a null paramName makes the
            // initializer throw ArgumentNullException.
            SendEvent(eventId, new Dictionary<string, string> { { paramName, value } });
        }

        public void SendEvent(string eventId, IDictionary<string, string> parameters)
        {
            Firebase.Analytics.FirebaseAnalytics firebaseAnalytics = Firebase.Analytics.FirebaseAnalytics.GetInstance(CrossCurrentActivity.Current.AppContext);
            if (parameters == null)
            {
                firebaseAnalytics.LogEvent(eventId, null);
                return;
            }
            Bundle bundle = new Bundle();
            // Each value is stored as a string parameter; keys come from a dictionary, so none
            // repeats.
            foreach (KeyValuePair<string, string> kv in parameters)
            {
                bundle.PutString(kv.Key, kv.Value);
            }
            firebaseAnalytics.LogEvent(eventId, bundle);
        }

        public void SendScreenName(string currentScreenName, string screenClass)
        {
            Firebase.Analytics.FirebaseAnalytics firebaseAnalytics = Firebase.Analytics.FirebaseAnalytics.GetInstance(CrossCurrentActivity.Current.AppContext);
            // Screen tracking uses the Activity held by CrossCurrentActivity rather than the
            // application context.
            firebaseAnalytics.SetCurrentScreen(CrossCurrentActivity.Current.Activity, currentScreenName, screenClass);
        }
    }
}
