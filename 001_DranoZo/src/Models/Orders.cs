/*
 * A delivery order row stored in the SQLite table "Orders". It holds merchant, customer and
 * delivery addresses, delivery window times as strings, upload and waiting flags, and pickup and
 * delivery coordinates as doubles. It also holds earnings and bonus text and workflow strings.
 * Properties marked [Ignore] are display labels or in-memory lists that SQLite neither writes nor
 * reads back, so they are empty after a load until a caller fills them.
 */
using System.Collections.Generic;
using SQLite;

namespace DranoZo.Models
{
    [Table("Orders")]
    public class Orders : BaseModel
    {
        /// <summary>
        /// OrderID has no AutoIncrement, so the caller assigns it and a duplicate OrderID collides
        /// on the key.
        /// </summary>
        [PrimaryKey]
        public int OrderID { get; set; }
        /// <summary>
        /// The JobID link to a Job row is a plain column with no foreign-key attribute.
        /// </summary>
        public int JobID { get; set; }
        public int OrderSequenceId { get; set; }
        public string PartnerOrderId { get; set; }
        public string ParentPartnerOrderId { get; set; }
        public string OrderIndex { get; set; }
        /// <summary>
        /// These compliance and alcohol markers are strings, not bools.
        /// </summary>
        public string ColdChainCompliance { get; set; }
        public string ContainsAlcohol { get; set; }
        public string Priority { get; set; }
        public string Market { get; set; }
        public string Status { get; set; }

        /// <summary>
        /// This field starts as string.Empty.
        /// </summary>
        private string _orderStatusEventName = string.Empty;
        /// <summary>
        /// The getter turns a stored null into string.Empty and keeps it. For example, setting null
        /// and then reading returns "". When the row is saved through the property, the column also
        /// receives "" rather than NULL.
        /// </summary>
        public string OrderStatusEventName{ 
            get { 
                if(_orderStatusEventName == null) 
                    _orderStatusEventName = string.Empty;
                return _orderStatusEventName;
            } set {
                _orderStatusEventName = value;
            } 
        }
        public string EventStatus { get; set; }

        public int MerchantId { get; set; }
        public string MerchantName { get; set; }
        public string MerchantLocationType { get; set; }
        public string MerchantLocationId { get; set; }
        public string MerchantAddress1 { get; set; }
        public string MerchantAddress2 { get; set; }
        public string MerchantCity { get; set; }
        public string MerchantState { get; set; }
        public string MerchantZipCode { get; set; }
        public string MerchantCountryCode { get; set; }
        public string MerchantNote { get; set; }
        public string CustomerId { get; set; }
        /// <summary>
        /// Several name variants are stored side by side as separate columns, with no derivation
        /// between them.
        /// </summary>
        public string CustomeName_LastInitialName { get; set; }
        public string CustomerFirstName { get; set; }
        public string CustomerFirstNameWithTitle { get; set; }
        public string CustomerLastName { get; set; }
        public string CustomerPhone { get; set; }
        public string CustomerMaskPhoneNumber { get; set; }
        public string CustomerEmail { get; set; }
        public string DeliveryCustomerFirstName { get; set; }
        public string DeliveryCustomerLastName { get; set; }
        public string LblDropOffAddress { get; set; }
        public string DeliveryAddress { get; set; }

        public string DeliveryMapAddress { get; set; }
        public string DeliveryAddress2 { get; set; }
        public string DeliveryAddress1 { get; set; }
        public string DeliveryCity { get; set; }
        public string DeliveryState { get; set; }
        public string DeliveryZipCode { get; set; }
        public string DeliveryCountryCode { get; set; }
        /// <summary>
        /// Window times are stored as strings. The Lbl variants below are separate stored columns,
        /// not computed from these.
        /// </summary>
        public string DeliveryWindowStartAt { get; set; }
        public string DeliveryWindowEndtAt { get; set; }
        public string LblDeliveryWindowStartAt { get; set; }
        public string LblDeliveryWindowEndtAt { get; set; }
        public string DeliveryWindowDuration { get; set; }
        public string DeliveryNotes { get; set; }
        /// <summary>
        /// The "Actual" window pair is held apart from the planned one.
        /// </summary>
        public string ActualDeliveryWindowStartAt { get; set; }
        public string ActualDeliveryWindowEndtAt { get; set; }
        public string LabelOrderIndex { get; set; }
        public string OrderPid { get; set; }
        public string OrderStartTime { get; set; }
        public string OrderEndTime { get; set; }
        public string StoreZipCode { get; set; }
        public string StoreFullAddress { get; set; }
        public string OrderWithoutPartnerID { get; set; }
        public string PartnerIDLable { get; set; }
        public string Note { get; set; }
        public string OrderPickupbutton { get; set; }
        /// <summary>
        /// These flags record the signature upload, proof-photo upload and waiting at the door for
        /// this order.
        /// </summary>
        public bool IsSignatureUploded { get; set; }
        public bool IsOrderProofPhotoUploded { get; set; }
        public bool IsWatingAtCustomerDoor { get; set; }
        /// <summary>
        /// Coordinates are doubles here, while JobEvent and PickupPoint keep theirs as strings.
        /// </summary>
        public double DeliveryLatitude { get; set; }
        public double DeliveryLongitude { get; set; }
        public string DropoffAddress { get; set; }
        public string DropoffAddressNavigation { get; set; }
        public string PickupAddress { get; set; }
        public string PickupAddressNavigation { get; set; }
        public string PickupName { get; set; }
        public double PickupLatitude { get; set; }
        public double PickupLongitude { get; set; }
        public string PeakHourBonus { get; set; }
        public string CustomerSign { get; set; }
        public string ReturnNotes { get; set; }
        public string EarningEstimate { get; set; }
        public string BrandName { get; set; }
        /// <summary>
        /// This is the stored string column for pickup items; PickupItemsList below is ignored by
        /// SQLite, so it is not restored from this table.
        /// </summary>
        public string StrPickupItems { get; set; }
        /// <summary>
        /// The three workflow settings are strings.
        /// </summary>
        public string CustomerUnavailableWorkflow { get; set; }
        public string CustomerRefusedDeliveryWorkflow { get; set; }
        public string CustomerIsNotOverLegalAgeWorkflow { get; set; }
        public bool IsContactLessOrder { get; set; }
        public string ContactLessDeliveryMessage { get; set; }
        public string AlertTextMessageForRemovedDriver { get; set; }

        //IgnoreProperties
        [Ignore]
        public List<PickupItem> PickupItemsList { get; set; }
        [Ignore]
        public string LblStartTime { get; set; }
        [Ignore]
        public string LblEndTime { get; set; }
        [Ignore]
        public string LblCustomerAddress { get; set; }
        [Ignore]
        public string LblStoreAddress { get; set; }
        [Ignore]
        public string LblPeakHourBonus { get; set; }

        [Ignore]
        public string LblEarningEstimate { get; set; }
        [Ignore]
        public string LblPickUpAddress { get; set; }
        /// <summary>
        /// This flag has no [Ignore], so it is a stored column even though it sits among
        /// display-only members.
        /// </summary>
        public bool ShowCateringOrderPopup { get; set; }

        public string OrderPartnerType{get; set; }
        /// <summary>
        /// OrderPartnerType is stored, but this display flag is not.
        /// </summary>
        [Ignore]
        public bool IsShowOrderPartnerType{get; set; }
    }
}
