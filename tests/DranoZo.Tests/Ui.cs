using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using DranoZo.Controls;
using Xamarin.Forms;

namespace DranoZo.Tests
{
    /// <summary>What a person does on the pages: looks over their views, taps, drags a slide bar, waits for the next page.</summary>
    static class Ui
    {
        /// <summary>The element and everything under it, depth first.</summary>
        public static IEnumerable<Element> All(Element e) => new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(All));

        public static void Tap(Xamarin.Forms.View view) => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view);

        static IEnumerable<SlideToActView> SlideBars(Page page) => All(page).OfType<SlideToActView>().Where(v => ((Xamarin.Forms.View)v.Parent).IsVisible);

        /// <summary>Drags the index-th visible slide bar all the way to the right.</summary>
        public static void Slide(Page page, int index = 0) => Drag(SlideBars(page).ElementAt(index));

        /// <summary>Drags the visible slide bar whose text is the given one all the way to the right.</summary>
        public static void Slide(Page page, string text) => Drag(SlideBars(page).First(v => All(v).OfType<Label>().Any(l => l.Text == text)));

        static void Drag(SlideToActView slider)
        {
            var pan = (IPanGestureController)slider.GestureRecognizers.OfType<PanGestureRecognizer>().First();
            pan.SendPanStarted(slider, 1);
            pan.SendPan(slider, 1000, 0, 1);
            pan.SendPanCompleted(slider, 1);
        }

        /// <summary>Waits for a page of type T and its OnAppearing work.</summary>
        public static T Next<T>(Phone phone) where T : Page
        {
            var page = phone.WaitFor<T>();
            Looper.RunFor(TimeSpan.FromMilliseconds(300));
            return page;
        }
    }
}
