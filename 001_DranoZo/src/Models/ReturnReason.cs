/*
 * A return reason stored in the SQLite table "ReturnReason", with a language and display text.
 */
using SQLite;
namespace DranoZo.Models
{
    [Table("ReturnReason")]
    public class ReturnReason : BaseModel
    {
        public int ReturnReasonId { get; set; }
        public string Reason { get; set; }
        public string Language { get; set; }
        public string DisplayText { get; set; }

    }
}
