/*
 * A region stored in the SQLite table "Region", with a time-zone name and a daily booking window
 * held as TimeSpan values.
 */
using System;
using SQLite;
namespace DranoZo.Models
{
    [Table("Region")]
    public class Region:BaseModel
    {
        public long RegionId { get; set; }
        public string RegionName { get; set; }
        public string TimeZoneName { get; set; }
        public TimeSpan BookingStartTime { get; set; }
        public TimeSpan BookingEndTime { get; set; }
        public string Description { get; set; }
    }
}
