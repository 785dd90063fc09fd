/*
 * A pickup location stored in the SQLite table "PickupPoint". It holds an address, a job count and
 * its coordinates as strings. It also carries an in-memory list of available jobs that is excluded
 * from both JSON and SQLite.
 */
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using SQLite;
using Newtonsoft.Json;
using DranoZo.ViewModels;

namespace DranoZo.Models
{
    [Table("PickupPoint")]
    public class PickupPoint : BaseModel
    {
        /// <summary>
        /// SQLite assigns id on insert; PointId is a separate string identifier.
        /// </summary>
        [AutoIncrement, PrimaryKey]
        public int id { get; set; }
        public string PointId { get; set; }
        public string name { get; set; }
        public string pickupAddress { get; set; }
        public string pickupAddressNavigation { get; set; }
        public string city { get; set; }
        public string state{ get; set; }
        public string zipcode{ get; set; }
        public int availableJobCount { get; set; }
        public string latitude { get; set; }
        public string longitude{ get; set; }
        /// <summary>
        /// With both attributes, this list never round-trips through JSON or the table and is null
        /// after either load.
        /// </summary>
        [JsonIgnore]
        [Ignore]
        public List<JobViewModel> ListOfAvailableJob { get; set; }

    }
}
