/*
 * Sets up Crashlytics crash reporting through Fabric and can force a crash; registered through the
 * Xamarin.Forms dependency service. Both setup methods return true when their step threw and false
 * when it succeeded, so callers read true as failure.
 */
using System;
using Android.Content;
using Android.Runtime;
using Crashlytics;
using Fabric;
using Fabric.Answers;
using DranoZo.DependencyServices;
using Xamarin.Forms;
[assembly: Dependency(typeof(DranoZo.Droid.DependencyServices.CrashReporting))]
namespace DranoZo.Droid.DependencyServices
{
    public class CrashReporting : ICrashReporting
    {
		
        public bool CrashReportingInit()
        {
	        try
	        {
		        var context = Android.App.Application.Context;
		        // Crashlytics is the only kit passed in, and the returned Fabric instance is not
		        // kept.
		        var fabric = Fabric.Fabric.With(context, new Kit[]{
			        new Crashlytics.Crashlytics(),

		        });
				
	        }
	        catch (Exception)
	        {
		        return true;
	        }
	        return false;
        }

        public bool CrashReportingMisc()
        {
	        try
	        {
		        Crashlytics.Crashlytics.HandleManagedExceptions(true);
	        }
	        catch (Exception)
	        {
		        return true;
	        }

	        return false;
        }

        public void ForceCrash()
        {
	        Crashlytics.Crashlytics.Instance.Crash();
	        // Reached only if Crash() returns, so the method always ends in an exception.
	        throw new ApplicationException("This is a forced crash");
	    }
		
    }
}
