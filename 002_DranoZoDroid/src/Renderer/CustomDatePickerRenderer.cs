/*
 * Styles the native date text box of a Xamarin.Forms date picker in one of three ways, chosen by
 * the element's ClassId. Two of the styles show the element's placeholder in gray as the box text,
 * then change the text color once the box shows anything else. The third style only sets text size
 * and color. Any exception during setup is caught and reported, not rethrown.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Android.Widget;
using DranoZo.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using DranoZo.Droid.Renderer;
using DranoZo.Helper;

namespace DranoZo.Droid.Renderer
{
    public class CustomDatePickerRenderer : DatePickerRenderer
    {
        readonly string _strModuleName = "CustomDatePickerRenderer";
        public CustomDatePickerRenderer(Context context) : base(context)
        {
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.DatePicker> e)
        {
            try
            {
                base.OnElementChanged(e);
                EditText view = Control;
                // This is null when the element is a plain DatePicker. The first and last branches
                // read Placeholder from it, so such an element throws there and ends in the catch
                // below.
                CustomDatePicker customElement = Element as CustomDatePicker;

                if (view != null)
                {
                    // Example: ClassId "EditDOBPicker" takes this branch and "DOBPicker" takes the
                    // last one. Any other value, null included, takes the middle one.
                    if (Element.ClassId == "EditDOBPicker")
                    {
                        Control.SetBackgroundColor(Android.Graphics.Color.Transparent);
                        Control.Gravity = GravityFlags.CenterVertical;
                        Android.Graphics.Typeface font = Android.Graphics.Typeface.CreateFromAsset(Xamarin.Forms.Forms.Context.Assets, "Font/Gibson-Regular.ttf");
                        Control.Typeface = font;
                        if (!string.IsNullOrWhiteSpace(customElement.Placeholder))
                        {
                            // This overwrites the date text the base renderer has just written.
                            // The box shows the placeholder until the picker next updates its
                            // text.
                            Control.Text = customElement.Placeholder;
                            Control.SetTextColor(Android.Graphics.Color.Gray);
                        }
                        Control?.SetPadding(10, 10, 0, 0);
                        Control?.SetTextSize(Android.Util.ComplexUnitType.Sp, 18);

                        // This transparent shape becomes the background, replacing the one set
                        // above.
                        GradientDrawable shape = new GradientDrawable();
                        shape.SetColor(Android.Graphics.Color.Transparent.ToArgb());
                        Control?.SetBackgroundDrawable(shape);

                        // The handler is subscribed after the placeholder is written, so that
                        // write keeps the gray color. When the picker later writes the chosen
                        // date, the text differs from the placeholder and turns white.
                        Control.TextChanged += (sender, arg) =>
                        {
                            string text = arg.Text.ToString();
                            if (text != customElement.Placeholder)
                            {
                                Control.SetTextColor(Android.Graphics.Color.White);
                            }
                        };
                    }
                    else if (Control != null && Element.ClassId != "DOBPicker")
                    {

                        Control.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
                        Android.Graphics.Color textColor = ColorExtensions.ToAndroid(Xamarin.Forms.Color.FromHex("#1B75BC"));
                        Control.SetTextColor(textColor);
                    }
                    else
                    {
                        Control.SetBackgroundColor(Android.Graphics.Color.White);
                        // Each background call replaces the previous one; the transparent shape
                        // set below is the one that remains.
                        Control?.SetBackgroundResource(Resource.Drawable.ic_calendar_purple);
                        Control.Gravity = GravityFlags.CenterVertical;
                        Android.Graphics.Typeface font = Android.Graphics.Typeface.CreateFromAsset(Xamarin.Forms.Forms.Context.Assets, "Font/Gibson-Regular.ttf");
                        Control.Typeface = font;
                        if (!string.IsNullOrWhiteSpace(customElement.Placeholder))
                        {
                            Control.Text = customElement.Placeholder;
                            Control.SetTextColor(Android.Graphics.Color.Gray);
                        }
                        Control?.SetPadding(50, 10, 0, 0);
                        Control?.SetTextSize(Android.Util.ComplexUnitType.Sp, 15);

                        GradientDrawable shape = new GradientDrawable();
                        shape.SetColor(Android.Graphics.Color.Transparent.ToArgb());
                        Control?.SetBackgroundDrawable(shape);

                        Control.TextChanged += (sender, arg) =>
                        {
                            string text = arg.Text.ToString();
                            if (text != customElement.Placeholder)
                            {
                                // Same rule as the edit style, but the chosen date shows in black.
                                Control.SetTextColor(Android.Graphics.Color.Black);
                            }
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex, "", "D:\\DevData\\Projects\\Dranozo_2017\\DranoZo\\DranoZo.Android\\Renderer\\CustomDatePickerRenderer.cs", "OnElementChanged", 107);
            }
        }
    }
}
