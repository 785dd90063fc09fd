namespace DranoZo.Models
{
    public class DriverFees
    {
        public int DeliveryFee { get; set; }
        public string MobileDeliveryEarning { get; set; }
        public string MobileExtras { get; set; }
        public string MobileTips { get; set; }
        public string TotalAmount { get; set; }
    }
}
