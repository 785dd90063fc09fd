namespace DranoZo.Models
{
    public class Datum
    {
    }
}
