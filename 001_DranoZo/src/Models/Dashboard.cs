namespace DranoZo.Models
{
    public class Dashboard
    {
    }
}
