using System;
using System.Collections.Generic;

namespace DranoZo.Models
{
    /// <summary>
    /// A week's earnings as the server computes them, one entry per day, with the week's payouts.
    /// </summary>
    public class WeekEarnings
    {
        public DateTime WeekStartDate { get; set; }
        public DateTime WeekEndDate { get; set; }
        public string WeekTitle { get; set; }
        public int DelCount { get; set; }
        public int DelTotalHours { get; set; }
        public string DelTotalMiles { get; set; }
        public string DelCurrency { get; set; }
        public double DelTotalAmount { get; set; }
        public double DelUnPaidAmount { get; set; }
        public string StrDelAmount { get; set; }
        public string StrDelTotalTipAmount { get; set; }
        public string StrDelExtraAmount { get; set; }
        public string StrDelTotalAmount { get; set; }
        public string StrDelUnPaidAmount { get; set; }
        public bool WeekDataAvailable { get; set; }
        public bool PreviousEarningPresent { get; set; }
        public bool IsWeekUiLoaded { get; set; }
        public bool CashOutEnable { get; set; }
        public bool SetupPaymentDone { get; set; }
        public bool StripePayoutEnable { get; set; }
        public List<TodayEarnings> Deliveries { get; set; }
        public List<StripePayout> PayoutList { get; set; }
    }
}
