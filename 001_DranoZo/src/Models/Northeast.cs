namespace DranoZo.Models
{
    public class Northeast
    {
    }
}
