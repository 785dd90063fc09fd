/*
 * Payload of a notification. It holds title and body text, job and order identifiers, pickup and
 * delivery details, and slot data as comma-free strings. It also carries prompt metadata and a
 * typed list of OrderInfo. Two times appear twice, as a received string and as a DateTime named
 * Local. The IsLocalNotify and PushNotificationInTray flags describe how the message is shown.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace DranoZo.Models
{
    public class NotificationMessage
    {
        public string Title { get; set; }
        public string Body { get; set; }
        public string Message { get; set; }
        public int JobId { get; set; }
        public int OrderId { get; set; }
        public int OrderCount { get; set; }
        public string PickAddress { get; set; }
        public string PartnerName { get; set; }

        /// <summary>
        /// DelByDateTime is the string form; DelByLocalDateTime is a separate typed field, and
        /// nothing in this class converts one into the other.
        /// </summary>
        public string DelByDateTime { get; set; }
        public DateTime DelByLocalDateTime { get; set; }
        public string DelItemCount { get; set; }
        public string DelDistance { get; set; }
        public string Orders { get; set; }

        public string NotifyCode { get; set; }
        public string ExtraInfo { get; set; }
        public string NotifyTenure { get; set; }
        public string PromptType { get; set; }
        public string SlotRange { get; set; }

        /// <summary>
        /// Slot ids and range are single strings rather than lists.
        /// </summary>
        public string SlotIds { get; set; }
        public string DriverId { get; set; }
        /// <summary>
        /// The same string and DateTime pairing as the deliver-by time above.
        /// </summary>
        public string PromptDateTime { get; set; }
        public DateTime PromptLocalDateTime { get; set; }
        public string DriverData { get; set; }
        public bool IsLocalNotify { get; set; }

        public string GuaranteedAmount { get; set; }
        public string SlotNotificationType { get; set; }
        public string BookingDate  { get; set; }
        public string DelPartnerType { get; set; }
        public string Bonus { get; set; }

        /// <summary>
        /// This is the typed order list, separate from the Orders string field.
        /// </summary>
        public List<OrderInfo> OrderList { get; set; }
        public bool PushNotificationInTray { get; set; }
    }
}
