/*
 * Plain data class for a job's fee breakdown, with no behaviour.
 */
namespace DranoZo.ViewModels
{
    public class JobFeeResponseViewModel
    {
        /// <summary>
        /// The amounts are nullable decimals, so a missing value stays null rather than becoming
        /// zero.
        /// </summary>
        public decimal? DeliveryFee { get; set; }
        public decimal? MileageFee { get; set; }
        public decimal? OtherFee { get; set; }
        public decimal? ReturnFee { get; set; }
        public decimal? PeakHourBonus { get; set; }
        public int OrderCount { get; set; }
        public decimal? TotalTip { get; set; }
        /// <summary>
        /// TotalEarned, CurrencySymbol and the three Mobile fields are strings, held apart from the
        /// decimal amounts.
        /// </summary>
        public string TotalEarned { get; set; }
        public decimal? BaseRate { get; set; }
        public decimal? GuaranteeRate { get; set; }
        public decimal? ExtraRate { get; set; }
        public decimal? TipPaid { get; set; }
        public decimal? TipToBePaid { get; set; }
        public bool IsBatchProcessed { get; set; }
        public bool IsTipProcessed { get; set; }
        public decimal? MileageRate { get; set; }
        public string CurrencySymbol { get; set; }

        public string MobileDeliveryEarning { get; set; }

        public string MobileTips { get; set; }

        public string MobileExtras { get; set; }
    }
}
