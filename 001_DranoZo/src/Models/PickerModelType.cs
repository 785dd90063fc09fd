/*
 * Which date parts a picker shows, from full day, month and year down to one part.
 */
namespace DranoZo.Models
{
    public enum PickerModelType
    {
        DayMonthYear
        , DayMonth
        , MonthYear
       , Day
       , Month
       , Year
    }
}
