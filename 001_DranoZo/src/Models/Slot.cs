/*
 * A booking slot stored in the SQLite table "Slot". It holds its region and area, booking counts,
 * and the driver's booking and status. The same time appears in several forms: raw strings, typed
 * DateTime values and display text. Nothing in this class keeps those forms consistent.
 */
using System;
using SQLite;

namespace DranoZo.Models
{
    [Table("Slot")]
    public class Slot:BaseModel
    {
        public long SlotId { get; set; }
        public long BookingId { get; set; }
        public DateTime BookingDate { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        /// <summary>
        /// These counts are ints, while DriverWaitingListCount below is a string.
        /// </summary>
        public int BookingsAllowed { get; set; }
        public int BookedCount { get; set; }
        public int WaitingListCount { get; set; }
        public long DriverBookingId { get; set; }
        public long DriverId { get; set; }
        public string Status { get; set; }
        public DateTime AllotmentDate { get; set; }
        public string StartTimeText { get; set; }
        public string EndTimeText { get; set; }
        public string FullTimeText { get; set; }
        public string StatusText { get; set; }
        /// <summary>
        /// These typed start and end values are separate from the StartTime and EndTime strings
        /// above.
        /// </summary>
        public DateTime StartDateTime { get; set; }
        public DateTime EndDateTime { get; set; }
        public string StartDateTimeText { get; set; }
        public string EndDateTimeText { get; set; }
        public string DriverWaitingListCount { get; set; }
        public bool IsCurrentDateSlot { get; set; }
        public long RegionId { get; set; }

        public long AreaId { get; set; }     
    }
}
