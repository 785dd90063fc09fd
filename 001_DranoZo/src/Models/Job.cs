/*
 * A job row stored in the SQLite table "Job". It keeps start and end times and the status fields
 * as strings, arrival and upload flags, and a pickup point. It also holds a set of per-job
 * settings under a Setting_ prefix.
 */
using SQLite;

namespace DranoZo.Models
{
    [Table("Job")]
    public class Job : BaseModel
    {
        /// <summary>
        /// JobId has no AutoIncrement, so the caller must assign it before insert, and a second row
        /// with the same JobId collides on the key.
        /// </summary>
        [PrimaryKey]
        public int JobId { get; set; }
        public string JobStart { get; set; }
        public string JobEnd { get; set; }
        public int OrderCount { get; set; }
        public string JobStatus { get; set; }
        public string JobEventStatus { get; set; }
        public string JobIndex { get; set; }
        public string JobButtonAccept { get; set; }
        public bool IsArrivedAtStore { get; set; }
        public bool isspecialdelivery { get; set; }
        public bool IsOrderReturnProofPhotoUploded { get; set; }
        public bool IsOrderReturnSignatureUploded { get; set; }

        /// <summary>
        /// These mirror several JobSettings columns under a Setting_ prefix.
        /// Setting_WaitingTimeAtCustomerDoor corresponds by name to DriverWaitTimeAtCustomerDoor
        /// there. Nothing here keeps the two in step.
        /// </summary>
        public int Setting_ColdChainComplianceWindowTime { get; set; }
        public bool Setting_IsAutoReturnStart { get; set; }
        public int Setting_WaitingTimeAtCustomerDoor { get; set; }
        public int Setting_EnrouteToPickupBeaconTime { get; set; }
        public int Setting_EnrouteToDeliveryBeaconTime { get; set; }
        public int Setting_EnrouteToReturnBeaconTime { get; set; }
        public bool Setting_DetectEarlyDeliveriesAndShowMessage { get; set; }
        /// <summary>
        /// Bonus and rate are kept as strings, not numbers.
        /// </summary>
        public string PeakHourBonus { get; set; }
        public string PickupAddress { get; set; }
        public string PickupPointId { get; set; }
        public string PickupPointName { get; set; }
        public string GuaranteeRate { get; set; }

    }
}
