using System;

namespace DranoZo.Models
{
    public class DeliveryEarnings
    {
        public string PartnerName { get; set; }
        public string DelDate { get; set; }
        public DateTime DelStartTime { get; set; }
        public string DelMiles { get; set; }
        public string DelCurrency { get; set; }
        public double DelAmount { get; set; }
        public double DelExtraAmount { get; set; }
        public double DelTipAmount { get; set; }
        public double DelTotalAmount { get; set; }
    }
}
