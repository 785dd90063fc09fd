namespace DranoZo.Models
{
    public class BankInfo
    {
        public string AcccountId { get; set; }
        public string AccountHolderName { get; set; }
        public string AccountNumber { get; set; }
        public string ConfirmAccountNumber { get; set; }
        public string RoutingNumber { get; set; }
        public string BankId { get; set; }
        public string BankToken { get; set; }
    }
}
