/*
 * Replaces the default renderer for every Xamarin.Forms Label on Android and sets the native
 * view's background to transparent when an element is attached. Any exception during setup is sent
 * through the shared exception mail helper rather than thrown.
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

[assembly: ExportRenderer(typeof(Label), typeof(RoundedLabelRenderer))]
namespace DranoZo.Droid.Renderer
{
    public class RoundedLabelRenderer : LabelRenderer
    {
        private static readonly string _strModuleName = "RoundedLabelRenderer";
        public RoundedLabelRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            try
            {
                base.OnElementChanged(e);
                var InputControl = Element;
                if (InputControl != null)
                {
                    Control?.SetBackgroundColor(Android.Graphics.Color.Transparent);
                }

            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
    }
}
