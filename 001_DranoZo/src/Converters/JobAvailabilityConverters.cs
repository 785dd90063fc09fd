using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace DranoZo
{
    /// <summary>
    /// True when there are jobs: a true flag, a count above zero or a non-empty list.
    /// </summary>
    public class JobAvailableConverter : IValueConverter
    {
        internal static bool HasJobs(object value)
        {
            switch (value)
            {
                case bool flag: return flag;
                case int count: return count > 0;
                case ICollection list: return list.Count > 0;
                case IEnumerable items: return items.GetEnumerator().MoveNext();
                default: return false;
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return HasJobs(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// The opposite of JobAvailableConverter, for the "no jobs" message.
    /// </summary>
    public class JobNotAvailableConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !JobAvailableConverter.HasJobs(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
