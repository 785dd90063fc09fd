/*
 * Gives every native list cell view a fixed drawable background. The background is set after the
 * base renderer builds or recycles the view, so recycled rows get it too.
 */
using Android.Content;
using Android.Views;
using DranoZo.Controls;
using DranoZo.Droid.Renderer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace DranoZo.Droid.Renderer
{
    using View = Android.Views.View;
    public class CustomCellItemSelectedRenderer : ViewCellRenderer
    {
        protected override View GetCellCore(Cell item, View convertView, ViewGroup parent, Context context)
        {
            View result = base.GetCellCore(item, convertView, parent, context);
            result.SetBackgroundResource(Resource.Drawable.RectSelectTempMenu);
            return result;
        }
    }
}
