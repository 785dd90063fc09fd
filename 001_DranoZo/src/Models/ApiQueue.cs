using SQLite;
using System;

namespace DranoZo.Models
{
    [Table("ApiQueue")]
    public class ApiQueue : BaseModel
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int MethodCode { get; set; }
        public string MethodName { get; set; }
        public string RequestUrl { get; set; }
        public string RequestParams { get; set; }
        public string Headers { get; set; }
        public string UserToken { get; set; }
        public string Status { get; set; }
        public string DateTime { get; set; }
    }
}
