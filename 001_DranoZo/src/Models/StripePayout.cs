namespace DranoZo.Models
{
    public class StripePayout
    {
        public string PayOutInfo { get; set; }
        public string StrPayOutDateTime { get; set; }
        public string Amount { get; set; }
        public string Status { get; set; }
    }
}
