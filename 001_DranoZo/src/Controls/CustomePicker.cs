/*
 * Picker subclass that adds no members or behavior of its own.
 */
using Xamarin.Forms;

namespace DranoZo.Controls
{
    public class CustomePicker : Picker
    {
        public CustomePicker() : base()
        {
        }
    }
}
