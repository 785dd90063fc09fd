/*
 * StackLayout that holds the gradient direction and its start and end colours as plain,
 * non-bindable properties; it does no drawing itself.
 */
using Xamarin.Forms;

namespace DranoZo.Controls
{
    public class GradientColorStack : StackLayout
    {
        public GradientColorStack()
        {
        }

        public bool IsVerticalGradient { get; set; }
        public Color StartColor { get; set; }
        public Color EndColor { get; set; }
    }
}
