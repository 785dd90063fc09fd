/*
 * Ends the whole process at once with exit code 0 when shared code asks to close the app,
 * registered through the Xamarin.Forms dependency service.
 */
using System;
using Android.Content;
using Android.Gms.Common;
using DranoZo.DependencyServices;

[assembly: Xamarin.Forms.Dependency(typeof(DranoZo.Droid.DependencyServices.CloseApplication))]
namespace DranoZo.Droid.DependencyServices
{
    public class CloseApplication : ICloseApplication
    {
        public void CloseApp()
        {
            System.Environment.Exit(0);
        }
    }
}
