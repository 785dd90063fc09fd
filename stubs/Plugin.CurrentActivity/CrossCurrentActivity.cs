// Stand-in for Plugin.CurrentActivity: which activity is on screen, and the app context.
using Android.App;
using Android.Content;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
        Context AppContext { get; }
        void Init(Activity activity, Bundle bundle);
        void Init(Android.App.Application application);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();
    }

    /// <summary>The top activity of the app's task (as the plugin tracks it through lifecycle callbacks).</summary>
    public class CurrentActivityImplementation : ICurrentActivity
    {
        Activity set;
        public Activity Activity
        {
            get => AndroidHost.CurrentActivity ?? (set?.IsDestroyed == false ? set : null);
            set => set = value;
        }
        public Context AppContext => Android.App.Application.Context;
        public void Init(Activity activity, Bundle bundle) => set = activity;
        public void Init(Android.App.Application application) { }
    }
}
