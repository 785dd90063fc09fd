using SQLite;

namespace DranoZo.Models
{
    [Table("BookingDay")]
    public class BookingDay : BaseModel
    {
        [PrimaryKey]
        public int BookingId { get; set; }
    }
}
