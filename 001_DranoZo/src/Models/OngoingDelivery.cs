/*
 * State of the delivery in progress, stored in the SQLite table "OngoingDelivery". It tracks the
 * current order, completion and expiry flags, order counters and the current screen name. It also
 * keeps timing windows, an age check, a signature image as bytes, the last position as strings,
 * and comment, rating and return-reason text.
 */
using System;
using SQLite;

namespace DranoZo.Models
{
    [Table("OngoingDelivery")]
    public class OngoingDelivery : BaseModel
    {
        /// <summary>
        /// DriverId is the key, so the table holds at most one row per driver and a second delivery
        /// for that driver collides on the key.
        /// </summary>
        [PrimaryKey]
        public int DriverId { get; set; }
        public int DeliveryId { get; set; }
        public int CurrentOrderId { get; set; }
        public bool IsDeliveryComplete { get; set; }
        public bool IsCurrentOrderComplete { get; set; }
        public bool IsBeconServiceRunning { get; set; }
        public bool IsOrderExpired { get; set; }
        /// <summary>
        /// CompleteOrderCount counts against OrderCount; nothing here stops it from exceeding
        /// OrderCount.
        /// </summary>
        public int OrderCount { get; set; }
        public int CompleteOrderCount { get; set; }
        public string CurrentUIScreen { get; set; }
        public string DeliveryDetails { get; set; }
        public DateTime DeliveryStartTime { get; set; }
        public DateTime DeliveryEndTime { get; set; }
        public DateTime DeliveryWindowStartTime { get; set; }
        public DateTime DeliveryWindowEndTime { get; set; }
        /// <summary>
        /// Despite the name, this is a DateTime, not a number.
        /// </summary>
        public DateTime DeliveryReciverAge { get; set; }
        public bool IsAboveLegalAge { get; set; }
        public bool IsDeliveryJourneyStart { get; set; }
        /// <summary>
        /// The signature image is kept as raw bytes in the row.
        /// </summary>
        public byte[] SignatureImageByte { get; set; }
        public string LastLat { get; set; }
        public string LastLon { get; set; }
        public string EdtComment { get; set; }
        public string RatingCount { get; set; }
        public string ExceptionalEvant { get; set; }

        public string ReturnSelectedReasonString { get; set; }
    }
}
