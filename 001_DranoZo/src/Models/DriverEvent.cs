using SQLite;

namespace DranoZo.Models
{
    [Table("DriverEvent")]
    public class DriverEvent : BaseModel
    {
        [PrimaryKey]
        public int EventId { get; set; }
        public string EventName { get; set; }
    }
}
