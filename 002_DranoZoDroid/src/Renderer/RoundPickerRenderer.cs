/*
 * Replaces the default renderer for every Xamarin.Forms Picker on Android and makes the native
 * control's background transparent when an element is attached. Any exception during setup is
 * reported through the shared exception mail helper instead of propagating.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DranoZo.Droid.Renderer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;

[assembly: ExportRenderer(typeof(Picker), typeof(RoundPickerRenderer))]
namespace DranoZo.Droid.Renderer
{
    public class RoundPickerRenderer : PickerRenderer
    {
        private static readonly string _strModuleName = "RoundPickerRenderer";
        public RoundPickerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            try
            {
                base.OnElementChanged(e);
                var InputControl = Element;
                if (InputControl != null)
                {
                    Control?.SetBackgroundColor(Color.Transparent);
                }

            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
    }
}
