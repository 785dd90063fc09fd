// Stand-in for what Xamarin.Forms' Android page renderers do when a page's view is attached to or
// detached from the window: Page.SendAppearing / SendDisappearing. The pages on screen are the main
// page (or the top modal page) and what it shows (a NavigationPage's current page, a FlyoutPage's
// flyout and detail, a TabbedPage's current tab); after each navigation change, on the main loop,
// pages that came on screen become platform-enabled and appear, and pages that left it disappear;
// the views on screen are platform-enabled (each has a renderer; a list's makes its rows' cells),
// and the main page and modal pages are laid out at the screen's size (Device.Info, as
// Xamarin.Essentials' DeviceDisplay gives it).
// Popups do their own.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using ALooper = global::Android.OS.Looper;

namespace Xamarin.Forms.Platform.Android
{
    static class PageLifecycle
    {
        static Application current;
        static List<Page> shown = new List<Page>();
        static bool posted;
        static HashSet<NavigationPage> followed = new HashSet<NavigationPage>();
        static HashSet<ListView> lists = new HashSet<ListView>();

        /// <summary>Follows the application's pages from now on (the one the activity loads).</summary>
        public static void Attach(Application application)
        {
            if (current != null)
            {
                current.PropertyChanged -= OnChanged;
                current.DescendantAdded -= OnChanged;
                current.DescendantRemoved -= OnChanged;
                current.ModalPushed -= OnChanged;
                current.ModalPopped -= OnChanged;
            }
            current = application;
            shown = new List<Page>();
            posted = false;   // an update posted for the old app was dropped with its main loop
            application.PropertyChanged += OnChanged;
            application.DescendantAdded += OnChanged;
            application.DescendantRemoved += OnChanged;
            application.ModalPushed += OnChanged;
            application.ModalPopped += OnChanged;
            Update();
        }

        static void OnChanged(object sender, System.EventArgs e)
        {
            if (posted) return;
            posted = true;
            ALooper.Post(() => { posted = false; Update(); });
        }

        static void Update()
        {
            var app = current;
            var root = app?.MainPage;
            var now = new List<Page>();
            if (root != null) Collect(root.Navigation.ModalStack.LastOrDefault() ?? root, now);
            foreach (var page in shown.Where(p => !now.Contains(p)).Reverse().ToList())
                page.SendDisappearing();
            var before = shown;
            shown = now;
            foreach (var page in now.Where(p => !before.Contains(p)))
            {
                // A page with a renderer is platform-enabled: its deferred alerts and action sheets go out.
                page.IsPlatformEnabled = true;
                page.SendAppearing();
            }
            foreach (var view in now.SelectMany(Descendants).OfType<VisualElement>().ToList()) view.IsPlatformEnabled = true;
            var screen = new Rectangle(Point.Zero, Device.Info.ScaledScreenSize);
            foreach (var flyout in now.OfType<FlyoutPage>()) { ((IFlyoutPageController)flyout).FlyoutBounds = screen; ((IFlyoutPageController)flyout).DetailBounds = screen; }
            if (root != null) foreach (var page in root.Navigation.ModalStack.Prepend(root)) page.Layout(screen);
        }

        static IEnumerable<Element> Descendants(Element e)
        {
            var under = ((IElementController)e).LogicalChildren.AsEnumerable();
            if (e is ListView list)
            {
                // A list's renderer makes the cells of its rows, again when its items change.
                if (lists.Add(list)) list.TemplatedItems.CollectionChanged += OnChanged;
                under = under.Concat(Enumerable.Range(0, list.TemplatedItems.Count).Select(i => list.TemplatedItems[i]));
            }
            return under.SelectMany(c => Descendants(c).Prepend(c));
        }

        static void Collect(Page page, List<Page> into)
        {
            if (page == null) return;
            into.Add(page);
            switch (page)
            {
                case NavigationPage nav:
                    // A push made off the main thread may set CurrentPage after the update ran.
                    if (followed.Add(nav)) nav.PropertyChanged += OnChanged;
                    Collect(nav.CurrentPage, into);
                    break;
                case FlyoutPage flyout: Collect(flyout.Flyout, into); Collect(flyout.Detail, into); break;
                case TabbedPage tabs: Collect(tabs.CurrentPage, into); break;
            }
        }
    }
}
