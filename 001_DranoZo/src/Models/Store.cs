namespace DranoZo.Models
{
    public class Store
    {
    }
}
