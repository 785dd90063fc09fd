/*
 * DatePicker with a Placeholder text property. The EnterTextProperty bindable property is
 * registered under that name, but Placeholder itself is a plain auto-property that does not read
 * or write it.
 */
using Xamarin.Forms;

namespace DranoZo.Controls
{
    public class CustomDatePicker : DatePicker
    {            
        public string Placeholder { get; set; }

        public static readonly BindableProperty EnterTextProperty =
       BindableProperty.Create(propertyName: nameof(Placeholder),
                               returnType: typeof(string),
                               declaringType: typeof(CustomDatePicker),
                               defaultValue: default(string));

        public CustomDatePicker()
        {
        }
    }
}
