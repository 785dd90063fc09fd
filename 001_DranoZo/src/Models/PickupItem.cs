/*
 * A pickup item with its count; IsChecked is left out of JSON.
 */
using Newtonsoft.Json;
using SQLite;

namespace DranoZo.Models
{
    public class PickupItem
    {
        public string Name { get; set; }
        public int  ItemCount { get; set; }

        /// <summary>
        /// JsonIgnore keeps this selection state out of JSON serialization.
        /// </summary>
        [JsonIgnore]
        public bool IsChecked { get; set; }
    }
}
