namespace DranoZo.Models
{
    public class StripePayout
    {
    }
}
