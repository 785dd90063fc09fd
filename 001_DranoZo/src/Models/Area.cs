using SQLite;

namespace DranoZo.Models
{
    [Table("Area")]
    public class Area : BaseModel
    {
        [PrimaryKey]
        public long AreaID { get; set; }
        public string AreaName { get; set; }
        public string AreaZip { get; set; }
        public string Description { get; set; }
        public string IsSelected { get; set; }
        public int RegionId { get; set; }
    }
}
