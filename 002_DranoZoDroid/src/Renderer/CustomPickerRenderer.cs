/*
 * Android renderer that restyles the native view of the shared CustomPicker control when an
 * element attaches. OnElementChanged picks one of three looks from the element's ClassId and
 * Image. The image look gets its background from AddPickerStyles, which calls GetDrawable to load
 * a drawable resource by name and shrink it into a small icon on the right.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using DranoZo.Controls;
using DranoZo.Droid;
using DranoZo.Droid.Renderer;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;
using Paint = Android.Graphics.Paint;
using Rect = Android.Graphics.Rect;

[assembly: ExportRenderer(typeof(CustomPicker), typeof(CustomPickerRenderer))]
namespace DranoZo.Droid.Renderer
{
    public class CustomPickerRenderer : PickerRenderer
    {
        CustomPicker element;
        public CustomPickerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Picker> e)
        {
            base.OnElementChanged(e);

            // Kept in a field so the branch tests below can read ClassId and Image.
            element = (CustomPicker)Element;
            // Pickers with ClassId "EditStatePicker" get a transparent background and white text.
            // The sizes are raw pixels, so they are not scaled for screen density.
            if (Control != null && Element != null && element.ClassId=="EditStatePicker")
            {              
                Control?.SetBackgroundColor(Android.Graphics.Color.Transparent);
                Control.SetPadding(10, 10, 0, 0);
                Control?.SetTextSize(Android.Util.ComplexUnitType.Px, 18);
                Control?.SetTextColor(Android.Graphics.Color.White);
                Control.Gravity = GravityFlags.CenterVertical;
                Typeface face = Typeface.CreateFromAsset(Xamarin.Forms.Forms.Context.Assets, "Font/Gibson-Regular.ttf");
                Control.Typeface = face;
            }
            else if (Control != null && Element != null && !string.IsNullOrEmpty(element.Image) && element.ClassId!= "StatePicker")
            {
                // Reached only when Image is non-empty and ClassId is not "StatePicker". A
                // "StatePicker" therefore falls through to the default look even if it has an
                // image.
                Control.Background = AddPickerStyles(element.Image);
            }
            else
            {
                // Default look for every remaining case, with the font loaded from the app's
                // assets as in the first branch.
                Control.Background = this.Resources.GetDrawable(Resource.Drawable.dalvifen_debitcard_image_background);
                Control.SetPadding(50, 10, 0, 0);
                Control?.SetTextSize(Android.Util.ComplexUnitType.Px, 15);
                Control.Gravity = GravityFlags.CenterVertical;
                Typeface face = Typeface.CreateFromAsset(Xamarin.Forms.Forms.Context.Assets, "Font/Gibson-Regular.ttf");
                Control.Typeface = face;
            }
           
        }

        /// <summary>
        /// Stacks a gray stroked outline as layer 0 under the scaled icon as layer 1. A zero inset
        /// makes the outline cover the full bounds.
        /// </summary>
        public Android.Graphics.Drawables.LayerDrawable AddPickerStyles(string imagePath)
        {
            ShapeDrawable border = new ShapeDrawable();
            border.Paint.Color = Color.Gray;
            border.SetPadding(10, 10, 10, 10);
            border.Paint.SetStyle(Paint.Style.Stroke);

            Drawable[] layers = { border, GetDrawable(imagePath) };

            LayerDrawable layerDrawable = new LayerDrawable(layers);
            layerDrawable.SetLayerInset(0, 0, 0, 0, 0);

            return layerDrawable;
        }

        private BitmapDrawable GetDrawable(string imagePath)
        {
            // Resolves the drawable by its resource name. GetIdentifier returns 0 when no drawable
            // has that name.
            int resID = this.Resources.GetIdentifier(imagePath, "drawable", this.Context.PackageName);
            Drawable imageDrawable = ContextCompat.GetDrawable(Context, resID);

            // The cast requires the resource to be a bitmap image. It is then scaled to 70x70 px
            // with filtering and pinned to the right edge.
            Bitmap bitmap = ((BitmapDrawable)imageDrawable).Bitmap;
            BitmapDrawable drawable = new BitmapDrawable(Resources, Bitmap.CreateScaledBitmap(bitmap, 70, 70, true));
            drawable.Gravity = Android.Views.GravityFlags.Right;
            return drawable;
        }

    }
}
