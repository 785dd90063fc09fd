// Stand-in for what Xamarin.Forms' Android page renderers do when a page's view is attached to or
// detached from the window: the page the user now sees gets Appearing, the one that left gets
// Disappearing (main page set, navigation push/pop, modal push/pop, flyout detail change).
using System.Linq;
using Xamarin.Forms;

namespace Xamarin.Forms.Platform.Android
{
    static class PageLifecycle
    {
        /// <summary>Follows the shown page of the application from now on.</summary>
        public static void Track(Application app)
        {
            Page shown = null;
            void Update()
            {
                var now = Shown(app);
                if (now == shown) return;
                var left = shown;
                shown = now;
                (left as IPageController)?.SendDisappearing();
                (now as IPageController)?.SendAppearing();
            }
            void Later() => global::Android.OS.Looper.Post(Update);
            app.DescendantAdded += (s, e) => { if (e.Element is Page) Later(); };
            app.DescendantRemoved += (s, e) => { if (e.Element is Page) Later(); };
            app.ModalPushed += (s, e) => Later();
            app.ModalPopped += (s, e) => Later();
            app.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) Later(); };
            Update();
        }

        static Page Shown(Application app)
        {
            var main = app.MainPage;
            Page page = main?.Navigation.ModalStack.LastOrDefault() ?? main;
            while (true)
            {
                Page next = page is NavigationPage nav ? nav.CurrentPage : page is FlyoutPage flyout ? flyout.Detail : null;
                if (next == null) return page;
                page = next;
            }
        }
    }
}
