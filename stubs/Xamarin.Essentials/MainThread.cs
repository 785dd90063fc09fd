// Stand-in for Xamarin.Essentials' MainThread: the main thread is Xamarin.Forms' (Device.IsInvokeRequired / Device.BeginInvokeOnMainThread).
using System;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        /// <summary>True on Forms' main thread (and when Forms has no platform, where every thread counts as main).</summary>
        public static bool IsMainThread
        {
            get
            {
                try
                {
                    return !Device.IsInvokeRequired;
                }
                catch (InvalidOperationException)
                {
                    return true;
                }
            }
        }

        /// <summary>Runs <paramref name="action"/> now when on the main thread, else queues it there.</summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread)
                action();
            else
                Device.BeginInvokeOnMainThread(action);
        }
    }
}
