namespace DranoZo.Models
{
    public class DriverOrders
    {
        public string JobStartsIn { get; set; }
    }
}
