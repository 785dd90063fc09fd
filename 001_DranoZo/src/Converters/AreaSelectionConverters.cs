using System;
using System.Globalization;
using Xamarin.Forms;

namespace DranoZo.Converters
{
    /// <summary>
    /// Area rows of MyStoresPage: a selected area ("true", as AreaViewModel.IsSelected holds it,
    /// or true) shows the tick, others the empty circle.
    /// </summary>
    public class ImageConverter : IValueConverter
    {
        internal static bool IsSelected(object value) => value is bool flag ? flag : string.Equals(value as string, "true", StringComparison.OrdinalIgnoreCase);

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => IsSelected(value) ? "tick.png" : "circleoutline.png";
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>A selected area's name is blue, others black.</summary>
    public class TextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => ImageConverter.IsSelected(value) ? Color.FromHex("#1B75BC") : Color.Black;
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
