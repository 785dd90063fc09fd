using System;
using DranoZo.Resx;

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
        public string BrandName { get; set; }
        public string StrDelTimeMiles { get; set; }
        public string StrDelAmount { get; set; }
        public string StrDelTipAmount { get; set; }
        public string StrDelExtraAmount { get; set; }
        public string StrDelTotalAmount { get; set; }
        public string StrlblDelDelivery => AppResources.Delivery;
        public string StrlblTips => AppResources.EarningsTips;
        public string StrlblAdditional => AppResources.EarningsExtras;
    }
}
