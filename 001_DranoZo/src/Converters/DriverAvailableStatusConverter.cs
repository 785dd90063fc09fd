/*
 * Maps a driver's availability flag to an image file name for a one-way binding: true gives the
 * green radio image, while false or null keeps the outline circle.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DranoZo.Converters
{
    public class DriverAvailableStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string strFileName = "circleoutline.png";
            if(value !=null)
            {
                // A value that is not a bool throws here when it is unboxed.
                bool IsDriverAvailable = (bool)value;
                if(IsDriverAvailable == true)
                {
                    strFileName = "radiobuttongreen.png";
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
