/*
 * A connection log entry stored in the SQLite table "SignalRConnectionPerformanceLog". SQLite
 * assigns LogId on insert, and the timestamp is kept as a string.
 */
using SQLite;
namespace DranoZo.Models
{
    [Table("SignalRConnectionPerformanceLog")]
    public class SignalRConnectionPerformanceLog:BaseModel
    {
        [PrimaryKey, AutoIncrement]
        public int LogId { get; set; }

        public int DriverId { get; set; }

        public string DeviceDetails { get; set; }

        public string ConnectionKey { get; set; }

        public string LogDateTime { get; set; }

        public string CommunicationType { get; set; }

        public string ExtraDetails { get; set; }

    }
}
