using SQLite;

namespace DranoZo.Models
{
    [Table("Vehicle")]
    public class Vehicle : BaseModel
    {
        [PrimaryKey]
        public int Vehicleid { get; set; }
        public string Type { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        public string Color { get; set; }
        public string Licenseplatenumber { get; set; }
    }
}
