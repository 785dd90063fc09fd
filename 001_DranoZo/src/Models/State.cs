/*
 * A state stored in the SQLite table "State". StateId is a caller-assigned primary key, with name,
 * description, country and code.
 */
using SQLite;
namespace DranoZo.Models
{
    [Table("State")]
    public class State : BaseModel
    {
        [PrimaryKey]
        public int StateId { get; set; }
        public string StateName { get; set; }
        public string StateDescription { get; set; }
        public string StateCountry { get; set; }
        public string StateCode { get; set; }
    }
}
