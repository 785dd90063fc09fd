using System;
using System.Collections.Generic;

namespace DranoZo.Models
{
    public class ConfirmSlotNotificationResponse
    {
        public string DriverId { get; set; }
        public string BookingDate { get; set; }
        public string PromptType { get; set; }
        public string SlotNotificationType { get; set; }
        public int NotificationDisplayTime { get; set; }
        public DateTime PromptDateTime { get; set; }
        public List<long> LstSlotIds { get; set; }
        public List<string> LstSlotRange { get; set; }
        public List<PushNotificationGrainData> LstDriverData { get; set; }
    }
}
