/*
 * Slot data read from JSON, where the four time fields use the short keys StartT, EndT, StartDT
 * and EndDT.
 */
using Newtonsoft.Json;

namespace DranoZo.Models
{
    public class PushNotificationGrainData
    {
        public string AreaIds { get; set; }
        public string SlotTime { get; set; }
        /// <summary>
        /// The JsonProperty attribute maps the short JSON key to the longer property name in both
        /// directions.
        /// </summary>
        [JsonProperty(PropertyName = "StartT")]
        public string StartTime { get; set; }
        [JsonProperty(PropertyName = "EndT")]
        public string EndTime { get; set; }
        [JsonProperty(PropertyName = "StartDT")]
        public string StartDateTime { get; set; }
        [JsonProperty(PropertyName = "EndDT")]
        public string EndDateTime { get; set; }
        public string SlotId { get; set; }
    }
}
