using SQLite;
using System;

namespace DranoZo.Models
{
    [Table("EarningReport")]
    public class EarningReport : BaseModel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public double Earned { get; set; }
        public string StrEarned { get; set; }
        public string StrEarningDate { get; set; }
    }
}
