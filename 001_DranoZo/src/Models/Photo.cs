/*
 * A photo record stored in the SQLite table "Photo". It holds identifiers, file locations, type, a
 * creation time, upload status and remark, extra and rating text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using SQLite;
namespace DranoZo.Models
{
    [Table("Photo")]
    public class Photo : BaseModel
    {
        /// <summary>
        /// ImageId is a string key supplied by the caller, and a duplicate collides.
        /// </summary>
        [PrimaryKey]
        public string ImageId { get; set; }
        public string ImageName { get; set; }
        /// <summary>
        /// DriverId and OrderId are strings, while JobId is an int.
        /// </summary>
        public string DriverId { get; set; }
        public long PhotoMasterId { get; set; }
        public int JobId { get; set; }
        public string OrderId{ get; set; }
        public string BaseLocation { get; set; }
        public string RelLocation { get; set; }
        public string ImageType { get; set; }
        public string ImagePath { get; set; }
        public string System_Name { get; set; }
        /// <summary>
        /// CreatedDate is nullable, so it may be unset.
        /// </summary>
        public DateTime? CreatedDate { get; set; }
        public string UploadStatus { get; set; }

        public string ImageRemark { get; set; }
        public string ExtraInfo { get; set; }
        public string RatingInfo { get; set; }
    }
}
