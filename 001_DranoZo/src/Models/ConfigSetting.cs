using SQLite;

namespace DranoZo.Models
{
    [Table("ConfigSetting")]
    public class ConfigSetting : BaseModel
    {
        [PrimaryKey]
        public int ConfigId { get; set; }
        public string Configkey { get; set; }
        public string Configvalue { get; set; }
    }
}
