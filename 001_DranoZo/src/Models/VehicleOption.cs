using SQLite;

namespace DranoZo.Models
{
    [Table("VehicleOption")]
    public class VehicleOption : BaseModel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string VehicleTypeOptions { get; set; }
        public string VehicleColorOptions { get; set; }
    }
}
