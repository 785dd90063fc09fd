namespace DranoZo.ViewModels
{
    /// <summary>
    /// Result of the driver invoice/payment check: restriction, payment deduction and cancellation
    /// shift flags, with the counters copied onto the current driver.
    /// </summary>
    public class DriverPaymentReportCheckResViewModel
    {
        public bool IsDriverRestricted { get; set; }
        public bool CanDriverAcceptPayment { get; set; }
        public bool IsPaymentDeducted { get; set; }
        public bool IsPaymentDeductedFirstTime { get; set; }
        public bool IsDriverOnCancellationShift { get; set; }
        public bool IsDriverOnCancellationShiftFirstTime { get; set; }
        public int DriverJobReportedToday { get; set; }
        public double JobAcceptanceRate { get; set; }
    }
}
