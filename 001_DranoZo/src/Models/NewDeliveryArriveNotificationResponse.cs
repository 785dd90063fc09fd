/*
 * The data of a new-delivery prompt. It holds the job, driver, display time, pickup and partner,
 * the deliver-by time, and the item count, distance, addresses, guaranteed amount and coordinates.
 * Most of these are strings; JobId, the display time and the two DateTime fields are typed.
 */
using System;

namespace DranoZo.Models
{
   public class NewDeliveryArriveNotificationResponse
   {        
        public int JobId { get; set; }
        public string DriverId { get; set; }
        public int NotificationDisplayTime { get; set; }
        public string ResponseMessage { get; set; }
        public DateTime PromptDateTime { get; set; }
        public string PickupAddress { get; set; }
        public string PartnerName { get; set; }
        public DateTime DeliveryByDateTime { get; set; }
        public string DeliveryItemCount { get; set; }
        public string DeliveryDistance { get; set; }
        /// <summary>
        /// There are two single address fields plus a separate list string.
        /// </summary>
        public string DeliveryAddress_1 { get; set; }
        public string DeliveryAddress_2 { get; set; }
        public string DeliveryAddressList { get; set; }
        public string GuaranteedAmount { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
    }
}
