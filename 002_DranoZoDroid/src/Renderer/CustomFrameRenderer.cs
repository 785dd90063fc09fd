/*
 * Replaces the default Android renderer for every Xamarin.Forms Frame so that a CustomFrame can
 * give each of its four corners its own radius. The radii are applied when an element is attached
 * and again whenever the corner radius property changes.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics.Drawables;
using DranoZo.Controls;
using DranoZo.Droid.Renderer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AFrameRenderer = Xamarin.Forms.Platform.Android.AppCompat.FrameRenderer;
[assembly: ExportRenderer(typeof(Frame), typeof(CustomFrameRenderer))]
namespace DranoZo.Droid.Renderer
{
    public class CustomFrameRenderer : AFrameRenderer
    {
        public CustomFrameRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
            base.OnElementChanged(e);

            // Control must exist, because the radii are written to the background drawable of the
            // native view.
            if (e.NewElement != null && Control != null)
            {
                UpdateCornerRadius();
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == "CornerRadius" || e.PropertyName == nameof(CustomFrame))
            {
                UpdateCornerRadius();
            }
        }

        private void UpdateCornerRadius()
        {
            // Corners are changed only when the native background is a GradientDrawable; any other
            // background keeps its shape.
            if (Control.Background is GradientDrawable control)
            {
                var element = Element as CustomFrame;
                // A plain Frame, or a CustomFrame whose CornerRadius is null, keeps the default
                // corners.
                if (element?.CornerRadius == null)
                {
                    return;
                }

                // ToPixels turns dp into device pixels; on a density-2 screen a TopLeft of 10
                // becomes 20 px.
                var topLeft = Context.ToPixels(element.CornerRadius.Value.TopLeft);
                var topRight = Context.ToPixels(element.CornerRadius.Value.TopRight);
                var bottomLeft = Context.ToPixels(element.CornerRadius.Value.BottomLeft);
                var bottomRight = Context.ToPixels(element.CornerRadius.Value.BottomRight);
                // SetCornerRadii takes eight values, an x and y radius per corner, in the order
                // top-left, top-right, bottom-right, bottom-left, so each radius is repeated.
                var cornerAray = new[] { topLeft, topLeft, topRight, topRight, bottomRight, bottomRight, bottomLeft, bottomLeft };
                control.SetCornerRadii(cornerAray);
            }
        }
    }
}
