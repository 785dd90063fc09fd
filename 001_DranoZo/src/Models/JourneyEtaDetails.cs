/*
 * An ETA snapshot stored in the SQLite table "JourneyEtaDetails". It holds a job, driver and
 * order, a position, and distance and duration strings. The capture time, delivery start and
 * expected door-arrival time are typed DateTime values.
 */
using System;
using SQLite;
namespace DranoZo.Models
{
    [Table("JourneyEtaDetails")]
    public class JourneyEtaDetails : BaseModel
    {
        /// <summary>
        /// There is no AutoIncrement, so JourneyEtaId must be supplied by the caller.
        /// </summary>
        [PrimaryKey]
        public int JourneyEtaId { get; set; }
        public string EventName { get; set; }
        public int JobId { get; set; }
        public int DriverId { get; set; }
        public int OrderId { get; set; }
        public string ExceptionalEvent { get; set; }
        public DateTime EtaCatchDatetime { get; set; }

        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string JourneyDistance { get; set; }
        public string Duration { get; set; }

        //Job summary
        public string JobStatus { get; set; }
        public string OrderStatus { get; set; }

        /// <summary>
        /// This is the integer form alongside the Duration string.
        /// </summary>
        public int DurationValue { get; set; }
        public DateTime DeliveryStartTime { get; set; }
        public DateTime AtcustomDoorExpectedTime { get; set; }

    }

}
