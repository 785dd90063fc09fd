using System;
using System.Globalization;
using DranoZo.Models;
using Xamarin.Forms;

namespace DranoZo
{
    /// <summary>
    /// True when the order's cold chain compliance is "yes", so its timer shows.
    /// </summary>
    public class ColdChainComplianceDisplayTimerConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Equals(value as string, "yes", StringComparison.OrdinalIgnoreCase);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Text of a pickup checklist row: the item count and name, e.g. "2 x Milk".
    /// </summary>
    public class PickuItemTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is PickupItem item)
                return item.ItemCount > 0 ? $"{item.ItemCount} x {item.Name}" : item.Name;
            return value?.ToString() ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
