/*
 * Builds the lists behind three separate day, month and year pickers and selects today's date in
 * them by looking up matching strings. The constructor fills the lists once. SetTodayDate then
 * turns today's day, month name and year into positions in those lists and assigns them to the
 * pickers passed in. Those positions are only right when the pickers display these same lists in
 * this order. The Selected* and SelectedDate properties only store values and raise change
 * notifications through SetProperty.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using DranoZo.Validation;
using Xamarin.Forms;

namespace DranoZo.ViewModels
{
    public class DateDropDownPickerPopUpViewModel : ValidatableBase
    {
        #region Fields
        ObservableCollection<string> _dayItems;
        ObservableCollection<string> _monthItems;
        ObservableCollection<string> _yearItems;       
        int _selectedDay;
        int _selectedMonth;
        int _selectedYear;
        DateTime _selectedDate;
        #endregion

        #region Properties
        // Picker Item Lists       
        public ObservableCollection<string> DayItems
        {
            get { return _dayItems; }
            set { SetProperty(ref _dayItems, value); }
        }

        // Picker Item Lists
        public ObservableCollection<string> MonthItems
        {
            get { return _monthItems; }
            set { SetProperty(ref _monthItems, value); }
        }

        // Picker Item Lists
        public ObservableCollection<string> YearItems
        {
            get { return _yearItems; }
            set { SetProperty(ref _yearItems, value); }
        }

        // Dat Pciker Selected Items 
        public int SelectedDay
        {
            get { return _selectedDay; }
            set { SetProperty(ref _selectedDay, value); }
        }

        // Dat Pciker Selected Items
        public int SelectedMonth
        {
            get { return _selectedMonth; }
            set { SetProperty(ref _selectedMonth, value); }
        }

        // Dat Pciker Selected Items
        public int SelectedYear
        {
            get { return _selectedYear; }
            set { SetProperty(ref _selectedYear, value); }
        }

        // Selected Date Value
        public DateTime SelectedDate
        {
            get { return _selectedDate; }
            set { SetProperty(ref _selectedDate, value); }
        }
        #endregion

        #region Private Fields

        /// <summary>
        /// Field initializers run before the constructor body, so the year range is fixed from the
        /// clock at the moment the instance is created.
        /// </summary>
        readonly DateTime MaxDate = DateTime.Now;
        readonly DateTime MinDate = new DateTime(1900, 1, 1);

        #endregion

        #region Constructor
        //Constructor
        public DateDropDownPickerPopUpViewModel()
        {
            try
            {
                // Years run from MinDate.Year up to the current year inclusive, newest first. The
                // count is current year − 1900 + 1, so the last entry is always "1900".
                YearItems = new ObservableCollection<string>(Enumerable.Range(MinDate.Year, MaxDate.Year - MinDate.Year + 1).Reverse().Select(year => year.ToString()));
                // Full month names come from the current culture, with index 0 holding month 1.
                // SetTodayDate looks them up with the same call, so both must run under the same
                // culture.
                MonthItems = new ObservableCollection<string>(Enumerable.Range(1, 12).Select(month => CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(month)));               
                // There are always 31 day entries whatever the month, so nothing here stops a day
                // such as 31 being chosen with a 30-day month.
                DayItems = new ObservableCollection<string>(Enumerable.Range(1, 31).Select(day => day.ToString()));
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Set Today's Date in Picker
        /// </summary>
        public void SetTodayDate(Picker Dpicker, Picker Mpicker, Picker Ypicker)
        {
            // Any exception, such as a null picker, is swallowed, and pickers not yet assigned
            // keep their previous selection.
            try
            {
                // Set Today Date Initially
                DateTime Td = System.DateTime.Now;

                // Day Index
                int DIndex = _dayItems.IndexOf(string.Format("{0}", Td.Day));

                // Month Index
                string MonthName = CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(Td.Month);
                // IndexOf returns -1 when the name is not found, for example after a culture
                // change. The picker then gets SelectedIndex -1, which means no selection.
                int MIndex = _monthItems.IndexOf(MonthName);

                // Year Index
                int YIndex = _yearItems.IndexOf(string.Format("{0}", Td.Year));

                // Set Indices
                Dpicker.SelectedIndex = DIndex;
                Mpicker.SelectedIndex = MIndex;
                Ypicker.SelectedIndex = YIndex;
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
