/*
 * Bundles the flags, stored delivery row and job view model used to decide whether a pending
 * delivery is resumed.
 */
namespace DranoZo.Models
{
    public class PendingDeliveryData
    {
        public bool IsPendingDeliveryAvailable { get; set; }
        public OngoingDelivery OngoingDeliveryData { get; set; }
        public ViewModels.JobViewModel PendingJobViewModel { get; set; }

        public bool DisplayResumePage { get; set; }

    }
}
