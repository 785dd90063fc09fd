using System;
using Android.Content;
using Android.Gms.Common;
using DranoZo.DependencyServices;

namespace DranoZo.Droid.DependencyServices
{
    public class CloseApplication : ICloseApplication
    {
        public void CloseApp()
        {
            // Ends the whole process at once with exit code 0.
            System.Environment.Exit(0);
        }
    }
}
