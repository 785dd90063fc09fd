/*
 * A token stored in the SQLite table "NotificationSetting" both as raw bytes and as a string.
 */
using SQLite;

namespace DranoZo.Models
{
    [Table("NotificationSetting")]
    public class NotificationSetting : BaseModel
    {
        public byte[] TokenByteArray { get; set; }
        public string TokenString { get; set; }
    }
}
