using Xamarin.Forms;

namespace DranoZo.Controls
{
    /// <summary>
    /// Label whose text the Android renderer paints with a left-to-right gradient from
    /// TextColor1 to TextColor2.
    /// </summary>
    public class GradientLabel : Label
    {
        public static readonly BindableProperty TextColor1Property = BindableProperty.Create(nameof(TextColor1), typeof(Color), typeof(GradientLabel), Color.Default);
        public static readonly BindableProperty TextColor2Property = BindableProperty.Create(nameof(TextColor2), typeof(Color), typeof(GradientLabel), Color.Default);

        public Color TextColor1 { get => (Color)GetValue(TextColor1Property); set => SetValue(TextColor1Property, value); }
        public Color TextColor2 { get => (Color)GetValue(TextColor2Property); set => SetValue(TextColor2Property, value); }
    }
}
