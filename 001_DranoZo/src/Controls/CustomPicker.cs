/*
 * Picker subclass that adds a bindable string Image property, defaulting to empty, with no change
 * callback; the class itself only stores the value.
 */
using Xamarin.Forms;

namespace DranoZo.Controls
{
    public class CustomPicker : Picker
    {
        public static readonly BindableProperty ImageProperty = BindableProperty.Create(
           propertyName: "Image",
           returnType: typeof(string),
           declaringType: typeof(CustomPicker),
           defaultValue: string.Empty,
           propertyChanged: null
       );
        public string Image
        {
            set { SetValue(ImageProperty, value); }
            get { return (string)GetValue(ImageProperty); }
        }
    }
}
