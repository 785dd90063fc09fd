using SQLite;

namespace DranoZo.Models
{
    [Table("Stats")]
    public class Stats : BaseModel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
    }
}
