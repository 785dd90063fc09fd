namespace DranoZo.Models
{
    public class TimeManagement
    {
    }
}
