using System;

namespace DranoZo.Models
{
    /// <summary>
    /// The value a date picker popup works on: which part it picks and the date picked.
    /// </summary>
    public class DayMonthYearModel
    {
        public DayMonthYearModel(PickerModelType pickerModelType)
        {
            PickerModelType = pickerModelType;
        }

        public PickerModelType PickerModelType { get; set; }
        public DateTime SelectedDate { get; set; }
    }
}
