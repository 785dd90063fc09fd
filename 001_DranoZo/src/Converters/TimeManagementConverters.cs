using System;
using System.Collections;
using System.Globalization;
using DranoZo.Models;
using Xamarin.Forms;

namespace DranoZo
{
    /// <summary>
    /// Colours and icons of the slot calendar, matching what TimeMangementPage sets when a slot's
    /// status changes: booked slots green, scheduled and cancelled ones in their resource colours,
    /// waiting list yellow, open slots grey; a slot that has ended (IsCurrentDateSlot) is greyed.
    /// </summary>
    static class SlotLook
    {
        internal static readonly Color Unselected = Color.FromHex("#DCDCDC");

        internal static Color Resource(string key, Color fallback)
        {
            object value = null;
            return Application.Current != null && Application.Current.Resources.TryGetValue(key, out value) && value is Color color ? color : fallback;
        }

        internal static bool IsBooked(string status) => status == "Confirmed" || status == "Scheduled" || status == "WaitingList";
    }

    /// <summary>Selected area (bool) yellow, others grey.</summary>
    public class CurrentAreaBgColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is bool selected && selected ? Color.Yellow : SlotLook.Unselected;
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>Selected day (bool) orange, others grey.</summary>
    public class CurrentDateBgColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is bool selected && selected ? Color.Orange : SlotLook.Unselected;
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Alternating row colours: the row's item is looked up in the ItemsSource of the ListView
    /// given as parameter; odd rows are light grey.
    /// </summary>
    public class RowBgColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int index = -1;
            if ((parameter as ListView)?.ItemsSource is IList items)
                index = items.IndexOf(value);
            return index % 2 == 1 ? Color.FromHex("#F2F2F2") : Color.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>Time label background: grey once the slot has ended.</summary>
    public class TimeManagementBgColorSlot : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is bool ended && ended ? Color.LightGray : Color.Transparent;
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>Status text colour: grey once the slot has ended.</summary>
    public class TimeManagmentSlotTimeStausColor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is bool ended && ended ? Color.Gray : Color.Black;
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>Status box colour by the slot's status keyword.</summary>
    public class TimeManagementSlotStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value as string)
            {
                case "Confirmed": return Color.FromHex("#27c24c");
                case "Scheduled": return SlotLook.Resource("ScheduledSlotColor", Color.LightGray);
                case "Cancel": return SlotLook.Resource("CancelSlotStatusColor", Color.LightGray);
                case "WaitingList": return Color.Yellow;
                default: return Color.LightGray;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>Status icon by the slot's status keyword.</summary>
    public class TimeManagementSlotStatusImage : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value as string)
            {
                case "Confirmed": return "timetick.png";
                case "Cancel": return "close.png";
                case "WaitingList": return "future.png";
                default: return "clocktime.png";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// The delete icon shows for a slot the driver holds (confirmed, scheduled or waiting list)
    /// that has not ended yet.
    /// </summary>
    public class TimeManagementSoltDelete : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => value is Slot slot && !slot.IsCurrentDateSlot && SlotLook.IsBooked(slot.Status);
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }
}
