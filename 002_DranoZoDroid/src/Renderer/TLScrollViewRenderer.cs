/*
 * When a scroll view renderer receives an element, calls Render on it if it is a TLScrollView; any
 * other scroll view gets only the base setup.
 */
using Android.Content;
using DranoZo.Controls;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;
using Android.Views;
using DranoZo.Droid.Renderer;
using Xamarin.Forms.Platform.Android.AppCompat;

namespace DranoZo.Droid.Renderer
{
    public class TLScrollViewRenderer : ScrollViewRenderer
    {
        protected override void OnElementChanged(VisualElementChangedEventArgs e)
        {
            base.OnElementChanged(e);

            var S = e.NewElement as TLScrollView;
            S?.Render();
        }
    }
}
