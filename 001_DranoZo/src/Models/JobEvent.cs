/*
 * A row in the SQLite table "JobEvent" that records one named event against a job, driver and
 * order. Each row carries its own time, position, distance and duration as strings. It also holds
 * a snapshot of job and order summary fields, and an IsEventFired flag.
 */
using SQLite;

namespace DranoZo.Models
{
    [Table("JobEvent")]
    public class JobEvent : BaseModel
    {
        /// <summary>
        /// AutoIncrement lets SQLite assign EventId on insert, so new events should leave it at 0.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int EventId { get; set; }
        public string EventName { get; set; }
        public int JobId { get; set; }
        public int DriverId { get; set; }
        public int OrderId { get; set; }
        public string ExceptionalEvent { get; set; }
        /// <summary>
        /// The event time is stored as a string, not a DateTime.
        /// </summary>
        public string EventDatetime { get; set; }

        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string Distance { get; set; }
        public string Duration { get; set; }

        //Job summary
        public string OrderCount { get; set; }
        public string JobStatus { get; set; }
        public string OrderStatus { get; set; }
        public string DriverReplaced { get; set; }
        public string CustomerMaskNumbers { get; set; }
        //order summary   
        public bool IsEventFired { get; set; }

        public string OrderEarningAmount { get; set; }

        /// <summary>
        /// This is the integer companion to the Duration string above.
        /// </summary>
        public int DurationValue { get; set; }

        public string ReceiverDetails { set; get; }
        public string Parkingslot { get; set; }
        public string PickupAddress { get; set; }
        public string PickupAddressNavigation { get; set; }
        public string DropoffAddress { get; set; }
        public string DropoffAddressNavigation { get; set; }
        public string PartnerCode { get; set; }

    }

}
