using SQLite;

namespace DranoZo.Models
{
    [Table("Faq")]
    public class Faq : BaseModel
    {
        [PrimaryKey]
        public int Id { get; set; }
        public string Question { get; set; }
        public string Answer { get; set; }
    }
}
