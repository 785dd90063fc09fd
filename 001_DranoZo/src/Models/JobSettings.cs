/*
 * Per-job settings stored in the SQLite table "JobSettings" and linked by JobId. Most are integer
 * times or counts and boolean switches. The signature-panel settings are ints rather than bools,
 * and the early-delivery policy is a string. MaxDistanceToleranceForArrivedAtStore is a 64-bit
 * integer.
 */
using System;
using SQLite;
namespace DranoZo.Models
{
    [Table("JobSettings")]
    public class JobSettings : BaseModel
    {
        /// <summary>
        /// JobId carries no PrimaryKey attribute here, so this class does not itself make it unique
        /// per job.
        /// </summary>
        public int JobId { get; set; }

        public int ColdChainComplianceWindowTime { get; set; }
        public bool IsAutoReturnStart { get; set; }
        public int DriverWaitTimeAtCustomerDoor { get; set; }
        public int EnrouteToPickupBeaconTime { get; set; }
        public int EnrouteToDeliveryBeaconTime { get; set; }
        public int EnrouteToReturnBeaconTime { get; set; }
        public bool EnrouteToPickupBeaconEnabled { get; set; }
        public bool EnrouteToDeliveryBeaconEnabled { get; set; }
        /// <summary>
        /// Named with "TimeEnabled" unlike its two sibling flags.
        /// </summary>
        public bool EnrouteToReturnBeaconTimeEnabled { get; set; }
        public int DriverCanPickupBeforeTime { get; set; }
        public int AcceptDeliveryBeforeStartTime { get; set; }
        public bool DetectEarlyDeliveriesAndShowMessage { get; set; }
        /// <summary>
        /// This is a string policy value that sits beside the boolean
        /// DetectEarlyDeliveriesAndShowMessage.
        /// </summary>
        public string DetectEarlyDeliveriesPreventORAllow { get; set; }
        public int EarningAmountPageTimeoutSeconds { get; set; }
        public int LegalDrinkingAge { get; set; }
        /// <summary>
        /// These are ints, not bools, despite the "Show" names.
        /// </summary>
        public int ShowSignaturePanelonReturnScreen { get; set; }
        public int ShowSignaturePanelonDeliveredScreen { get; set; }
        public bool DisableOrderReturnsWorkflow { get; set; }
        public bool EnablePickupNotReadyWorkflow { get; set; }
        public int DriverWaitTimeAtPickupLoc { get; set; }
        public bool ParkingSlotRequired { get; set; }
        /// <summary>
        /// Int64, unlike the int time settings above.
        /// </summary>
        public Int64 MaxDistanceToleranceForArrivedAtStore { get; set; }

    }
}
