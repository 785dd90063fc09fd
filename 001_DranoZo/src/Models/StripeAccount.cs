using System;

namespace DranoZo.Models
{
    public class StripeAccount
    {
        public string AccounId { get; set; }
        public string AccounToken { get; set; }
        public string DriverId { get; set; }
        public string AccountHolderName { get; set; }
        public DateTime? DateOfBirth { get; set; }
        public string SSNLast4 { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string IpAddress { get; set; }
    }
}
