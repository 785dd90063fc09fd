/*
 * Maps a flag that is true when the driver is not busy to an image file name: false gives the red
 * radio image, while true or null keeps the outline circle.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DranoZo.Converters
{
    internal class DriverBusyStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string strFileName = "circleoutline.png";
            if (value != null)
            {
                // A value that is not a bool throws here when it is unboxed.
                bool IsDriverNotBusy = (bool)value;
                if (IsDriverNotBusy == false)
                {
                    strFileName = "radiobuttonred.png";
                }
            }
            return strFileName;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
