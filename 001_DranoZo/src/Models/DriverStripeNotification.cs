namespace DranoZo.Models
{
    /// <summary>
    /// The driver's payout set-up as the server holds it: the Stripe account, its verification,
    /// the bank account and the instant-pay card.
    /// </summary>
    public class DriverStripeNotification
    {
        public string StripeAccountId { get; set; }
        public string VerificationStatus { get; set; }
        public string CardId { get; set; }
        public bool CashOutEnable { get; set; }
        public PersonalInfo StripeAccountDetails { get; set; }
        public StripeBankDetails StripeBankDetails { get; set; }
        public StripeCardDetails StripeCardDetails { get; set; }
    }

    public class StripeBankDetails
    {
        public string AccountHolderName { get; set; }
        public string BankName { get; set; }
        public string AccountNumber { get; set; }
        public string RoutingNumber { get; set; }
    }

    public class StripeCardDetails
    {
        public string NameOnCard { get; set; }
        public string CardType { get; set; }
        public string CardNumber { get; set; }
        public string Month { get; set; }
        public string Year { get; set; }
        public string SecurityCode { get; set; }
    }
}
