using SQLite;

namespace DranoZo.Models
{
    [Table("DeviceInformation")]
    public class DeviceInformation : BaseModel
    {
        [PrimaryKey]
        public string DeviceID { get; set; }
        public string Platform { get; set; }
        public string Model { get; set; }
        public string OSVersion { get; set; }
        public string AppVersion { get; set; }
        public string ExtraInfo { get; set; }
    }
}
