using SQLite;

namespace DranoZo.Models
{
    [Table("Announcements")]
    public class Announcements : BaseModel
    {
        [PrimaryKey]
        public int AnnouncementId { get; set; }
    }
}
