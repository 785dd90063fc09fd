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
        public int DelAmount { get; set; }
        public double DelExtraAmount { get; set; }
        public int DelTipAmount { get; set; }
        public int DelTotalAmount { get; set; }
    }
}
