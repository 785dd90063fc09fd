/*
 * Styles RoundedButton controls on Android by choosing a background drawable from the button's
 * text or ClassId when an element is attached. Buttons whose text is one of a fixed set of labels
 * get list_shadow. Other buttons get btn_border unless their ClassId is in an exclusion list, in
 * which case they keep the base renderer's background.
 */
using System;
using Android.Accounts;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Net;
using Org.Json;
using DranoZo.Controls;
using DranoZo.Droid.Renderer;
using DranoZo.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using ColorDrawable = Android.Graphics.Drawables.ColorDrawable;

[assembly: ExportRenderer(typeof(RoundedButton), typeof(RoundedButtonRenderer))]
namespace DranoZo.Droid.Renderer
{
    public class RoundedButtonRenderer : ButtonRenderer
    {
        private static readonly string _strModuleName = "RoundedButton";

        public RoundedButtonRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            try
            {
                base.OnElementChanged(e);
                // Stops Android from upper-casing the button text, so it shows as written.
                Control?.SetAllCaps(false);
                // Comparison is exact; only the first label comes from resources, so other labels
                // match only their English text as written here.
                if (e.NewElement.Text == AppResources.OrderDelay10mint || e.NewElement.Text == "20 min" || e.NewElement.Text == "30 min"
                    || e.NewElement.Text == "40 min" || e.NewElement.Text == "Traffic" || e.NewElement.Text == "Bad Weather" || e.NewElement.Text == "Emergency" || e.NewElement.Text == "Front"
                    || e.NewElement.Text == "Rear" || e.NewElement.Text == "Left Side" || e.NewElement.Text == "Right Side"|| e.NewElement.Text == "Register Plate")
                {
                    Control?.SetBackgroundResource(Resource.Drawable.list_shadow);
                    return;
                }
                else if (e.NewElement.ClassId != "AddBankAccount" && e.NewElement.ClassId != "Submit" && e.NewElement.ClassId != "Edit" && e.NewElement.ClassId != "EditBankAccount" 
                    && e.NewElement.ClassId != "SetUpInstantPay" && e.NewElement.ClassId != "CashUptoDate" && e.NewElement.ClassId != "CashOut" 
                    && e.NewElement.ClassId != "SetUpBankAccount" && e.NewElement.ClassId != "EditInstantPay" && e.NewElement.ClassId != "Continue" 
                    && e.NewElement.ClassId != "CateringDelBtnNo" && e.NewElement.ClassId != "Help" && e.NewElement.ClassId != "TakePhoto")
                {
                    Control?.SetBackgroundResource(Resource.Drawable.btn_border);
                }
            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
    }
}
