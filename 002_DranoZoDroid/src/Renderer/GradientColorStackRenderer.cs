/*
 * Android renderers that paint gradients. One fills a GradientColorStack's background with a
 * two-colour linear gradient, using the colours and direction copied from the element when it is
 * first attached, and redraws it under the children on every draw pass. The other colours a
 * GradientLabel's text with a horizontal gradient and rebuilds that shader when the element is
 * attached and after every property change.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DranoZo.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Util;
using Rect = Android.Graphics.Rect;

namespace DranoZo.Droid.Renderer
{
    public class GradientColorStackRenderer : VisualElementRenderer<StackLayout>
    {
        private Xamarin.Forms.Color StartColor { get; set; }
        private Xamarin.Forms.Color EndColor { get; set; }
        private bool IsVerticalGradient { get; set; }

        public GradientColorStackRenderer(Context context) : base(context)
        {
        }

        protected override void DispatchDraw(Canvas canvas)
        {
            // Only one end coordinate is non-zero. Example: a 200×80 view gives (0,0)→(0,80) when
            // vertical, otherwise (0,0)→(200,0).
            float height = 0, width = 0;
            if (IsVerticalGradient)
                height = Height;
            else
                width = Width;
            var gradient = new LinearGradient(0, 0, width, height, StartColor.ToAndroid(),
                    EndColor.ToAndroid(), Shader.TileMode.Mirror);
            var paint = new Paint { Dither = true };
            paint.SetShader(gradient);
            // Filling the canvas before base.DispatchDraw keeps the gradient behind the child
            // views.
            canvas.DrawPaint(paint);

            base.DispatchDraw(canvas);
        }

        protected override void OnElementChanged(ElementChangedEventArgs<StackLayout> e)
        {
            base.OnElementChanged(e);

            // Values are read only for the first attached element; later property changes are not
            // picked up.
            if (e.OldElement != null || this.Element == null)
                return;

            try
            {
                // If the element is not a GradientColorStack, the cast gives null, the exception
                // is swallowed and the properties keep their defaults.
                var stack = e.NewElement as GradientColorStack;
                StartColor = stack.StartColor;
                EndColor = stack.EndColor;
                IsVerticalGradient = stack.IsVerticalGradient;
            }
            catch (System.Exception)
            {
            }
        }
    }

    public class GradientLabelRenderer : LabelRenderer
    {
        public GradientLabelRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            SetColors();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            SetColors();
        }

        void SetColors()
        {
            var c1 = ((GradientLabel)Element).TextColor1.ToAndroid();
            var c2 = ((GradientLabel)Element).TextColor2.ToAndroid();
            // The gradient spans the control's current measured width and clamps to the end
            // colours beyond it.
            Shader textShader = new LinearGradient(0, 0,
               Control.MeasuredWidth, 0, c1, c2, Shader.TileMode.Clamp);
            Control.Paint.SetShader(textShader);
            // Forces a redraw so the new shader is used.
            Control.Invalidate();
        }
    }
}
