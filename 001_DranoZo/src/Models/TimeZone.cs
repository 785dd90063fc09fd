using SQLite;

namespace DranoZo.Models
{
    [Table("TimeZone")]
    public class TimeZone : BaseModel
    {
        [PrimaryKey]
        public int TimeZoneId { get; set; }
        public string TimeZoneName { get; set; }
    }
}
