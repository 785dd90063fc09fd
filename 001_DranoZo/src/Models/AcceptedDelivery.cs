using SQLite;
using System;
using System.Collections.Generic;

namespace DranoZo.Models
{
    [Table("AcceptedDelivery")]
    public class AcceptedDelivery : BaseModel
    {
        [PrimaryKey]
        public int JobId { get; set; }
        public string DriverId { get; set; }
        public string PartnerName { get; set; }
        public string DelPartnerType { get; set; }
        public string PickAddress { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string DelDistance { get; set; }
        public string DelItemCount { get; set; }
        public string Bonus { get; set; }
        public string GuaranteedAmount { get; set; }
        public DateTime DelByDateTime { get; set; }
        public DateTime PromptDateTime { get; set; }
        public DateTime PromptLocalDateTime { get; set; }
        public int NotifyTenure { get; set; }
        public string Orders { get; set; }
        public string ResponseMessage { get; set; }
        [Ignore]
        public List<OrderInfo> OrderList { get; set; }
        [Ignore]
        public List<string> OrderIds { get; set; }
    }
}
