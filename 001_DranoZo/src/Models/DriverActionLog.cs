using SQLite;

namespace DranoZo.Models
{
    [Table("DriverActionLog")]
    public class DriverActionLog : BaseModel
    {
        [PrimaryKey, AutoIncrement]
        public int ActionLogId { get; set; }
        public int DriverId { get; set; }
    }
}
