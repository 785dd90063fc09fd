namespace DranoZo.Models
{
    public class Southwest
    {
    }
}
