/*
 * Replaces the default renderer for every Xamarin.Forms Editor on Android, giving it a bordered
 * background and the add-comment placeholder as a grey hint. An editor whose starting text equals
 * that placeholder gets comment_border and has its text cleared; any other editor gets
 * coment_border.
 */
using System;
using Android.Content;
using Android.Runtime;
using DranoZo.Droid.Renderer;
using DranoZo.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AColor = Android.Graphics.Color;

[assembly: ExportRenderer(typeof(Editor), typeof(RoundedEditorRenderer))]
namespace DranoZo.Droid.Renderer
{
    public class RoundedEditorRenderer : EditorRenderer
    {
        private static readonly string _strModuleName = "RoundedEditorRenderer";

        public RoundedEditorRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            try
            {
                base.OnElementChanged(e);
                var InputControl = Element;
                if (InputControl != null)
                {
                    var Value = InputControl.Text;
                    var HaveComment = false;
                    if (!string.IsNullOrEmpty(Value) && Value == AppResources.OrderDropConfirmationPageAddCommentPlaceholder)
                    {
                        HaveComment = true;
                    }
                    // Both calls set the background, so the drawable below replaces this white
                    // colour.
                    Control.SetBackgroundColor(AColor.White);
                    if (HaveComment)
                    {
                        Control?.SetBackgroundResource(Resource.Drawable.comment_border);
                    }
                    else
                    {
                        Control?.SetBackgroundResource(Resource.Drawable.coment_border);
                    }
                    Control.SetHintTextColor(AColor.Gray);
                    // Every editor gets this hint, not only those that started with the
                    // placeholder text.
                    Control.Hint = AppResources.OrderDropConfirmationPageAddCommentPlaceholder;
                    // Clears the initial text so the placeholder shows as a hint. Any other
                    // starting text is kept.
                    if (HaveComment)
                    {
                        e.NewElement.Text = null;
                    }
                }

            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
    }
}
