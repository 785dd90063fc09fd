/*
 * Describes one booking day, deriving short weekday and month-day labels from the BookingDate text
 * and holding that day's slots.
 */
using ImageCircle.Forms.Plugin.Abstractions;
using Newtonsoft.Json;
using DranoZo.Helper;
using DranoZo.Models;
using System;
using System.Collections.ObjectModel;

namespace DranoZo.ViewModels
{
    public class BookingDayViewModel
    {
        public long BookingId { get; set; }
        public string BookingDate { get; set; }
        /// <summary>
        /// Parsed with Convert.ToDateTime in the current culture on every read; a null BookingDate
        /// yields the labels of DateTime.MinValue, while unparseable text throws FormatException.
        /// </summary>
        public string Day
        {
            get
            {
                return Convert.ToDateTime(BookingDate).ToString("ddd");
            }
        }
        public string Date
        {
            get
            {
                return Convert.ToDateTime(BookingDate).ToString("MMM dd");
            }
        }
        public bool DateBgColor { get; set; } = false;
        public ObservableCollection<Slot> Slots { get; set; }
    }
}
