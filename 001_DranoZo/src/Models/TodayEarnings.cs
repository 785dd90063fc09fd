using System;
using System.Collections.Generic;

namespace DranoZo.Models
{
    /// <summary>
    /// One day of a week's earnings, with the deliveries made that day.
    /// </summary>
    public class TodayEarnings
    {
        public DateTime TodayDate { get; set; }
        public int DelCount { get; set; }
        public int DelTotalHours { get; set; }
        public string DelTotalMiles { get; set; }
        public string DelCurrency { get; set; }
        public double DelAmount { get; set; }
        public double DelTipAmount { get; set; }
        public double DelExtraAmount { get; set; }
        public double DelTotalAmount { get; set; }
        public double DelUnPaidAmount { get; set; }
        public string StrDelAmount { get; set; }
        public string StrDelTotalTipAmount { get; set; }
        public string StrDelExtraAmount { get; set; }
        public string StrDelTotalAmount { get; set; }
        public bool ColumnSeriesAvailable { get; set; }
        public List<DeliveryEarnings> Deliveries { get; set; }
    }
}
