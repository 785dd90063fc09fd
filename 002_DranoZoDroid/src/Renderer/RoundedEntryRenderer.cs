/*
 * Replaces the default renderer for every Xamarin.Forms Entry on Android and restyles only some
 * entries. An entry is picked when its placeholder equals one of a fixed list of localized
 * resource strings or its ClassId is "ParkingSlotEntry"; all others keep the base look. Picked
 * entries get the input_border drawable, left padding, 15 dip text centred vertically and the
 * Gibson-Regular font from the app's assets. The check runs once, when an element is attached.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.RenderScripts;
using Android.Runtime;
using Android.Views;
using Java.Net;
using DranoZo.Helper;
using DranoZo.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;
using View = Android.Views.View;
using AColor = Android.Graphics.Color;

[assembly: ExportRenderer(typeof(Entry), typeof(DranoZo.Droid.Renderer.RoundedEntryRenderer))]
namespace DranoZo.Droid.Renderer
{
    public class RoundedEntryRenderer : EntryRenderer
    {
        private static readonly string _strModuleName = "RoundedEntryRenderer";

        public RoundedEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            try
            {
                base.OnElementChanged(e);
                var InputControl = Element;
                if (InputControl != null)
                {
                    // Exact string equality: an entry with Placeholder = AppResources.CardNumber
                    // matches, and any other placeholder matches only if its text is identical to
                    // one of these resource values.
                    if (InputControl.Placeholder == AppResources.RoutingNumberPlaceholder
                        || InputControl.Placeholder == AppResources.AccountNumberPlaceholder
                        || InputControl.Placeholder == AppResources.ConfirmAccountPlaceholder
                        || InputControl.Placeholder == AppResources.BankPlaceholder
                        || InputControl.Placeholder == AppResources.NameOnCard
                        || InputControl.Placeholder == AppResources.CardNumber
                        || InputControl.Placeholder == AppResources.ExpirationDate
                        || InputControl.Placeholder == AppResources.SecurityCode
                        || InputControl.Placeholder == AppResources.BankCity
                        || InputControl.Placeholder == AppResources.AddressLine1
                        || InputControl.Placeholder == AppResources.AddressLine2
                        || InputControl.Placeholder == AppResources.DateOfBirth
                        || InputControl.Placeholder == AppResources.SelectDateOfBirth
                        || InputControl.Placeholder == AppResources.AccountHolderName
                        || InputControl.Placeholder == AppResources.PostalCode
                        || InputControl.Placeholder == AppResources.Last4DigitSSN
                        || InputControl.Placeholder == AppResources.ExpirationMM
                        || InputControl.Placeholder == AppResources.ExpirationYY
                        || InputControl.Placeholder == AppResources.State
                        || InputControl.Placeholder == AppResources.YourCity
                        || InputControl.Placeholder == AppResources.YourPostalCode
                        || InputControl.Placeholder == AppResources.YourState
                        || InputControl.Placeholder == AppResources.YourAddress
                        || InputControl.Placeholder == AppResources.FullSSN
                        || InputControl.Placeholder == AppResources.SignFirstName
                        || InputControl.Placeholder == AppResources.SignLastName
                        || InputControl.ClassId=="ParkingSlotEntry")
                    {
                        // Both calls set the background, so the border drawable replaces this
                        // white colour.
                        Control.SetBackgroundColor(AColor.White);
                        Control?.SetBackgroundResource(Resource.Drawable.input_border);
                        // Padding is in pixels: 50 on the left, 10 on top, none on the right or
                        // bottom.
                        Control?.SetPadding(50, 10, 0, 0);
                        // Dip units scale the 15 with screen density, unlike the pixel padding
                        // above.
                        Control?.SetTextSize(Android.Util.ComplexUnitType.Dip, Convert.ToSingle(15));
                        Control.Gravity = GravityFlags.CenterVertical;
                        // The font is loaded from assets for each matching entry; a missing file
                        // throws and is reported by the catch below.
                        Typeface tf = Typeface.CreateFromAsset(Xamarin.Forms.Forms.Context.Assets, "Font/" + "Gibson-Regular.ttf");
                        Control.Typeface = tf;
                    }
                }


            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
    }
}
