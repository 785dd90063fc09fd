// Stand-in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity: the activity that hosts a
// Forms Application. LoadApplication makes the app current, shows its main page and starts it;
// the activity lifecycle is passed on as Forms' sleep/resume; Back goes to the Forms pages first.
using System;
using System.Linq;
using Xamarin.Forms;
using ABundle = global::Android.OS.Bundle;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::AndroidX.AppCompat.App.AppCompatActivity
    {
        Application application;
        bool started, sleeping;

        public FormsAppCompatActivity() { }

        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        /// <summary>The Forms application this activity shows.</summary>
        public Application Application => application;

        /// <summary>Raised when Back is pressed; a handler returning true consumes it.</summary>
        public event Func<object, EventArgs, bool> BackPressed;

        protected override void OnCreate(ABundle savedInstanceState) => base.OnCreate(savedInstanceState);

        /// <summary>Sets the application current (its MainPage is what the activity shows) and starts it (OnStart).</summary>
        protected void LoadApplication(Application application)
        {
            if (application == null) throw new ArgumentNullException(nameof(application));
            this.application = application;
            Application.Current = application;
            application.SendStart();
            PageLifecycle.Track(application);
            started = true;
            sleeping = false;
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (application != null && sleeping) { sleeping = false; application.SendResume(); }
        }

        protected override void OnStop()
        {
            base.OnStop();
            if (application != null && started && !sleeping) { sleeping = true; application.SendSleep(); }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        /// <summary>
        /// Back goes to Forms first: the top modal page, else the main page (a NavigationPage pops);
        /// only when Forms does not handle it does the activity finish.
        /// </summary>
        public override void OnBackPressed()
        {
            if (BackPressed != null && BackPressed(this, EventArgs.Empty)) return;
            if (HandleFormsBack()) return;
            base.OnBackPressed();
        }

        bool HandleFormsBack()
        {
            var app = application ?? Application.Current;
            var main = app?.MainPage;
            if (main == null) return false;
            var modal = main.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed()) main.Navigation.PopModalAsync();
                return true;
            }
            return main.SendBackButtonPressed();
        }
    }
}
