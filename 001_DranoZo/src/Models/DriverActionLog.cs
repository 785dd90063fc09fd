using SQLite;

namespace DranoZo.Models
{
    [Table("DriverActionLog")]
    public class DriverActionLog : BaseModel
    {
        [PrimaryKey, AutoIncrement]
        public int ActionLogId { get; set; }
        public int DriverId { get; set; }
        public string ModuleName { get; set; }
        public string MethodName { get; set; }
        public string Message { get; set; }
        public string ExtraInfo { get; set; }
        public string ActionDateTime { get; set; }
    }
}
