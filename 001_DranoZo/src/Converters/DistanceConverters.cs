using System;
using System.Globalization;
using Xamarin.Forms;

namespace DranoZo
{
    /// <summary>
    /// True once the route distance text has arrived, so the distance, duration and ETA show.
    /// </summary>
    public class DistanceAvailableConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrEmpty(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// True while there is no distance yet, so the "fetching distance" line shows.
    /// </summary>
    public class DistanceNotAvailableConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.IsNullOrEmpty(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
