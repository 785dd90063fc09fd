namespace DranoZo.Models
{
    public class CashOutResponse
    {
        public bool RequestSuccessStatus { get; set; }
        public string Message { get; set; }
        public StripePayout Payout { get; set; }
    }
}
