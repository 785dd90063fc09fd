/*
 * Parses a typed date string and, when it parses, pushes the date into a day-month-year picker
 * model.
 */
using DranoZo.Models;
using Xamarin.Forms;

namespace DranoZo.ViewModels
{
    public class DatePickerPopUpViewModel
    {
        public string ManualDate { get; set; }

        public Command ManualDateCommand
        {
            get
            {
                return new Command(() =>
                {
                    var ManualDOB = ManualDate;
                    // TryParse uses the current culture. Text that does not parse leaves the
                    // picker's date unchanged.
                    if (System.DateTime.TryParse(ManualDOB, out System.DateTime SelectedDate))
                    {
                        DatePicker.SelectedDate = SelectedDate;
                    }
                });
            }
        }
        public DayMonthYearModel DatePicker { get; } = new DayMonthYearModel(PickerModelType.DayMonthYear);
    }
}
