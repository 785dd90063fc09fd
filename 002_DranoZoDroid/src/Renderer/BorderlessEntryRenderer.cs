/*
 * Strips the native Android text box's background and padding so a Xamarin.Forms Entry draws
 * without its default border or inset.
 */
using DranoZo.Helper;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Widget;
using Android.Graphics;

namespace DranoZo.Droid.Renderer
{
    public class BorderlessEntryRenderer : EntryRenderer
    {
        static readonly string _strModuleName = "RoundedEntryRenderer";
        public BorderlessEntryRenderer(Context context) : base(context)
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                // Replacing the background drawable removes the platform underline. Control is
                // null until the native view exists, which is why it is checked first.
                Control.Background = new ColorDrawable(Android.Graphics.Color.Transparent);
                Control.SetPadding(0, 0, 0, 0);
            }
        }
    }
}
