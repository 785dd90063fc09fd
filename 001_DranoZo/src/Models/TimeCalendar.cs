namespace DranoZo.Models
{
    public class TimeCalendar
    {
    }
}
