using Xamarin.Forms;

namespace DranoZo.Controls
{
    /// <summary>
    /// Frame with its own radius per corner; the Android renderer applies it to the frame's
    /// background. Null keeps the frame's usual corners.
    /// </summary>
    public class CustomFrame : Frame
    {
        public static new readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CustomFrame), typeof(CornerRadius?), typeof(CustomFrame));

        public new CornerRadius? CornerRadius { get => (CornerRadius?)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }
}
