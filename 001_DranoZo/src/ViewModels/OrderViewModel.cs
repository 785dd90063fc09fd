/*
 * Models an order received for the driver and turns it into the flat Orders record kept in the
 * local database. InsertOrderInfo_InLocalDb calls OrderVmToOrders, which copies the nested
 * merchant, customer and delivery objects field by field. Along the way it substitutes "", "0", 0
 * or "Yes" for missing values and calls RemovePartnerOrderIdSuffix and GetDeliveryMapAddress.
 * SetOrderDeliveryAddressPosition can afterwards geocode an Orders record whose delivery
 * coordinates are still 0,0, using the map address built here. Most methods log through
 * Common.Instance, mail any exception they catch and return a fallback value instead of throwing.
 */
using Newtonsoft.Json;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Services;
using DranoZo.Validation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DranoZo.ViewModels
{
    /// <summary>
    /// Only Id, PeakHourBonus and Customer_sign are set through SetProperty; every other property
    /// is a plain auto-property.
    /// </summary>
    public class OrderViewModel : ValidatableBase
    {
        #region Private Variable

        /// <summary>
        /// Module tag passed as the first argument to every log and exception-mail call in this
        /// class.
        /// </summary>
        private readonly string _strModuleName = "OrderViewModel";
        /// <summary>
        /// Backing field for Id; it starts empty, so OrderId stays 0 until a non-empty Id is
        /// assigned.
        /// </summary>
        private string id = string.Empty;
        /// <summary>
        /// Stored as given; the PeakHourBonus getter substitutes "0" when this is null or empty.
        /// </summary>
        private string peakHourBonus = string.Empty;
        private string customer_sign = string.Empty;

        #endregion

        /// <summary>
        /// Address shape shared by the merchant and the delivery information; GetDeliveryMapAddress
        /// and GetDeliveryAddress join address1, address2, city, state, zipcode and country_code in
        /// that order.
        /// </summary>
        public class Address
        {
            public string address2 { get; set; }
            public string address1 { get; set; }
            public string city { get; set; }
            public string state { get; set; }
            public string zipcode { get; set; }
            public string country_code { get; set; }
        }
        /// <summary>
        /// OrderVmToOrders parses code, not id, into Orders.MerchantId and stores notes as a JSON
        /// string in MerchantNote.
        /// </summary>
        public class MerchantViewModel
        {
            public string name { get; set; }
            public string code { get; set; }
            public string id { get; set; }
            public string location_type { get; set; }
            public string location_id { get; set; }
            public Address address { get; set; }
            public List<Notes> notes { get; set; }
        }
        /// <summary>
        /// Used twice: as the order's Customer, from which Id, email and phone are copied, and as
        /// Delivery_Information.customer, from which the first and last names are copied.
        /// </summary>
        public class CustomerViewModel
        {
            public string Id { get; set; }
            public string first_name { get; set; }
            public string last_name { get; set; }
            public string phone { get; set; }
            public string MaskPhone { get; set; }
            public string email { get; set; }
        }
        /// <summary>
        /// Its address fills the Delivery* fields of the stored order and, through
        /// GetDeliveryMapAddress, DeliveryMapAddress; its notes are stored as JSON in
        /// DeliveryNotes.
        /// </summary>
        public class DeliveryInformation
        {
            public CustomerViewModel customer { get; set; }
            public Address address { get; set; }
            public DeliveryWindow delivery_window { get; set; }
            public List<Notes> notes { get; set; }
        }
        /// <summary>
        /// Times are kept as strings and copied unparsed; start_at and end_at seed both the
        /// scheduled and the actual delivery window of the stored order.
        /// </summary>
        public class DeliveryWindow
        {
            public string start_at { get; set; }
            public string duration { get; set; }
            public string end_at { get; set; }
        }
        /// <summary>
        /// Key/value note pairs; GetNotes replaces a null or empty key or value with string.Empty.
        /// </summary>
        public class Notes
        {
            public string key { get; set; }
            public string value { get; set; }
        }
        public class StatusViewModel
        {
            public string name { get; set; }
        }



        public class ActualDeliveryInformation
        {
            public string start_at { get; set; }
            public string end_at { get; set; }
        }

        /// <summary>
        /// Setting a non-empty Id also refreshes OrderId with the integer that
        /// Common.Instance.ConvertStringToInt returns for it. A null or empty Id is still stored,
        /// but OrderId keeps its previous value.
        /// </summary>
        public string Id
        {
            get
            {
                return id;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    OrderId = Common.Instance.ConvertStringToInt(value);
                }
                SetProperty(ref id, value);
            }
        }
        public int OrderId { get; set; }
        public string partner_order_id { get; set; }
        public string parent_partner_order_id { get; set; }
        public string Cold_chain_compliance { get; set; }
        public string Contains_alcohol { get; set; }
        public string Priority { get; set; }
        public string Market { get; set; }
        public MerchantViewModel Merchant { get; set; }
        public CustomerViewModel Customer { get; set; }
        public DeliveryInformation Delivery_Information { get; set; }
        public StatusViewModel Status { get; set; }
        public string jobId { get; set; }
        public string OrderWithoutPartnerID { get; set; }
        public string Dropoff_address { get; set; }
        public string Dropoff_address_navigation { get; set; }
        public string Dropoff_latitude { get; set; }
        public string Dropoff_longitude { get; set; }
        public string Pickup_latitude { get; set; }
        public string Pickup_longitude { get; set; }
        public string Pickup_address { get; set; }
        public string Pickup_address_navigation { get; set; }
        public string PickupItems { get; set; }
        public List<PickupItem> PickupItemList { get; set; }
        /// <summary>
        /// When non-empty, this list replaces the one that OrderVmToOrders parses from the
        /// PickupItems JSON string.
        /// </summary>
        public List<PickupItem> PickupListItems { get; set; }
        public string Brand_name { get; set; }
        /// <summary>
        /// Never returns null or empty: a missing bonus reads as "0".
        /// </summary>
        public string PeakHourBonus
        {
            get
            {
                if (string.IsNullOrEmpty(peakHourBonus))
                {
                    return "0";
                }
                else
                {
                    return peakHourBonus;
                }
            }
            set
            {
                SetProperty(ref peakHourBonus, value);
            }
        }
        public string Customer_sign
        {
            get
            {
                return customer_sign;
            }
            set
            {
                SetProperty(ref customer_sign, value);
            }
        }
        public List<Notes> Return_Notes { get; set; }
        public string Guarantee_rate { get; set; }
        public string CustomerUnavailableWorkflow { get; set; }
        public string CustomerRefusedDeliveryWorkflow { get; set; }
        public string CustomerIsNotOverLegalAgeWorkflow { get; set; }
        public bool ShowCateringOrderPopup { get; set; }
        public string OrderPartnerType { get; set; }
        public bool IsContactLessOrder { get; set; }
        public string ContactLessDeliveryMessage { get; set; }
        public string AlertTextMessageForRemovedDriver { get; set; }

        /// <summary>
        /// InsertOrderInfo_InLocalDb() method is used for insert order data into Local DataBase.
        /// </summary>
        public int InsertOrderInfo_InLocalDb(OrderViewModel orderDetails, int jobId, int orderSequenceNo)
        {
            // Logs the full order as JSON together with the job and sequence numbers; this call
            // sits outside the try block, so an exception from it is not caught here.
            Common.Instance.WriteDriverActionLog(_strModuleName, "InsertOrderInfo_InLocalDb", "orderDetails : " + JsonConvert.SerializeObject(orderDetails) + "jobId:" + jobId + "orderSequenceNo :" + orderSequenceNo, "");
            // -1 is returned whenever the conversion or the insert throws.
            int OrderDetailsId = -1;
            try
            {
                // OrderVmToOrders also rewrites orderDetails.partner_order_id, so the caller's
                // object comes back with the suffix removed.
                Orders orders = OrderVmToOrders(orderDetails, jobId, orderSequenceNo);
                if (orders != null)
                {
                    // Blocks on the asynchronous insert through .Result and returns its integer
                    // outcome; a failure surfaces as an exception caught below.
                    OrderDetailsId = App.Database.Order.InsertAsync(orders).Result;
                }
            }
            catch (Exception e)
            {
                Common.Instance.SendExceptionMail(_strModuleName, e);
            }
            return OrderDetailsId;
        }
        /// <summary>
        /// Copies the order into a new Orders record, flattening the merchant, customer and
        /// delivery sub-objects and defaulting empty values. Every step runs inside one try block,
        /// so an exception, such as a null Status or a non-numeric coordinate, stops the copy at
        /// that line. The record is still returned, never null, with the remaining fields left
        /// unfilled.
        /// </summary>
        public Orders OrderVmToOrders(OrderViewModel orderDetails, int jobId, int orderSequenceNo = 0)
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "OrderVmToOrders", "orderDetails : " + JsonConvert.SerializeObject(orderDetails) + "jobId:" + jobId + "orderSequenceNo :" + orderSequenceNo, "");

            Orders orders = new Orders();
            try
            {
                // Pre-set so both delivery address fields are empty strings, not null, when
                // Delivery_Information or its address is missing.
                orders.DeliveryAddress = "";
                orders.DeliveryMapAddress = "";
                // Parses the raw id field again rather than reusing OrderId.
                orders.OrderID = Common.Instance.ConvertStringToInt(orderDetails.id);
                orders.JobID = jobId;
                orders.OrderSequenceId = orderSequenceNo;
                orders.ParentPartnerOrderId = orderDetails.parent_partner_order_id;

                // With a parent id present, the part from the first underscore on is cut, e.g.
                // "P100_2" becomes "P100". The trimmed value is also written back into
                // orderDetails.
                string strPartnerOrderId = RemovePartnerOrderIdSuffix(orderDetails.partner_order_id, orderDetails.parent_partner_order_id);
                orderDetails.partner_order_id = strPartnerOrderId;
                orders.PartnerOrderId = orderDetails.partner_order_id;

                orders.ColdChainCompliance = orderDetails.Cold_chain_compliance;
                orders.ContainsAlcohol = orderDetails.Contains_alcohol;
                orders.Priority = orderDetails.Priority;
                orders.Market = String.IsNullOrEmpty(orderDetails.Market) ? "" : orderDetails.Market;
                // Status must be set; a null Status throws here, and the catch leaves every later
                // field unfilled.
                orders.Status = orderDetails.Status.name;
                // Parsed with the invariant culture so a dot decimal such as "12.5" reads the same
                // under any device locale. An empty value becomes 0, which
                // SetOrderDeliveryAddressPosition takes to mean the address still needs geocoding.
                orders.DeliveryLatitude = string.IsNullOrEmpty(orderDetails.Dropoff_latitude) ? 0 : Convert.ToDouble(orderDetails.Dropoff_latitude, CultureInfo.InvariantCulture);
                orders.DeliveryLongitude = string.IsNullOrEmpty(orderDetails.Dropoff_longitude) ? 0 : Convert.ToDouble(orderDetails.Dropoff_longitude, CultureInfo.InvariantCulture);
                orders.DropoffAddress = String.IsNullOrEmpty(orderDetails.Dropoff_address) ? string.Empty : orderDetails.Dropoff_address;
                orders.DropoffAddressNavigation = String.IsNullOrEmpty(orderDetails.Dropoff_address_navigation) ? string.Empty : orderDetails.Dropoff_address_navigation;
                orders.PeakHourBonus = String.IsNullOrEmpty(orderDetails.PeakHourBonus) ? "0" : orderDetails.PeakHourBonus;
                // A missing signature setting defaults to "Yes".
                orders.CustomerSign = String.IsNullOrEmpty(orderDetails.Customer_sign) ? "Yes" : orderDetails.Customer_sign;
                orders.EarningEstimate = String.IsNullOrEmpty(orderDetails.Guarantee_rate) ? "" : orderDetails.Guarantee_rate;
                orders.BrandName = String.IsNullOrEmpty(orderDetails.Brand_name) ? "" : orderDetails.Brand_name;
                // The three workflow flags default to "0" when empty.
                orders.CustomerRefusedDeliveryWorkflow = string.IsNullOrEmpty(orderDetails.CustomerRefusedDeliveryWorkflow) ? "0" : orderDetails.CustomerRefusedDeliveryWorkflow;
                orders.CustomerUnavailableWorkflow = string.IsNullOrEmpty(orderDetails.CustomerUnavailableWorkflow) ? "0" : orderDetails.CustomerUnavailableWorkflow;
                orders.CustomerIsNotOverLegalAgeWorkflow = string.IsNullOrEmpty(orderDetails.CustomerIsNotOverLegalAgeWorkflow) ? "0" : orderDetails.CustomerIsNotOverLegalAgeWorkflow;
                orders.ShowCateringOrderPopup = orderDetails.ShowCateringOrderPopup;
                orders.OrderPartnerType = orderDetails.OrderPartnerType;
                orders.IsContactLessOrder = orderDetails.IsContactLessOrder;
                orders.ContactLessDeliveryMessage = orderDetails.ContactLessDeliveryMessage;
                orders.AlertTextMessageForRemovedDriver = orderDetails.AlertTextMessageForRemovedDriver;
                if (orderDetails.Merchant != null)
                {
                    // An empty code gives MerchantId 0; the merchant address fields are copied
                    // only when an address object exists and are otherwise left unset.
                    orders.MerchantId = string.IsNullOrEmpty(orderDetails.Merchant.code) ? 0 : Common.Instance.ConvertStringToInt(orderDetails.Merchant.code);
                    orders.MerchantName = String.IsNullOrEmpty(orderDetails.Merchant.name) ? "" : orderDetails.Merchant.name;
                    orders.MerchantLocationId = string.IsNullOrEmpty(orderDetails.Merchant.location_id) ? "" : orderDetails.Merchant.location_id;
                    orders.MerchantLocationType = string.IsNullOrEmpty(orderDetails.Merchant.location_type) ? "" : orderDetails.Merchant.location_type;
                    // Notes are stored as a JSON array of key/value pairs, the shape GetNotes
                    // reads back.
                    orders.MerchantNote = orderDetails.Merchant.notes == null ? "" : JsonConvert.SerializeObject(orderDetails.Merchant.notes);
                    if (orderDetails.Merchant.address != null)
                    {
                        orders.MerchantAddress1 = string.IsNullOrEmpty(orderDetails.Merchant.address.address1) ? "" : orderDetails.Merchant.address.address1;
                        orders.MerchantAddress2 = string.IsNullOrEmpty(orderDetails.Merchant.address.address2) ? "" : orderDetails.Merchant.address.address2;
                        orders.MerchantState = string.IsNullOrEmpty(orderDetails.Merchant.address.state) ? "" : orderDetails.Merchant.address.state;
                        orders.MerchantZipCode = string.IsNullOrEmpty(orderDetails.Merchant.address.zipcode) ? "" : orderDetails.Merchant.address.zipcode;
                        orders.MerchantCountryCode = String.IsNullOrEmpty(orderDetails.Merchant.address.country_code) ? "" : orderDetails.Merchant.address.country_code;
                    }
                }
                if (orderDetails.Customer != null)
                {
                    orders.CustomerId = string.IsNullOrEmpty(orderDetails.Customer.Id) ? "" : orderDetails.Customer.Id;
                    orders.CustomerEmail = string.IsNullOrEmpty(orderDetails.Customer.email) ? "" : orderDetails.Customer.email;
                    orders.CustomerPhone = string.IsNullOrEmpty(orderDetails.Customer.phone) ? "" : orderDetails.Customer.phone;
                }
                if (orderDetails.Delivery_Information != null)
                {
                    if (orderDetails.Delivery_Information.customer != null)
                    {
                        // The delivery customer's names fill both the Customer* and the
                        // DeliveryCustomer* fields; the Customer* pair feeds the short display
                        // name built at the end.
                        orders.CustomerFirstName = orderDetails.Delivery_Information.customer.first_name;
                        orders.CustomerLastName = orderDetails.Delivery_Information.customer.last_name;
                        orders.DeliveryCustomerFirstName = orderDetails.Delivery_Information.customer.first_name;
                        orders.DeliveryCustomerLastName = orderDetails.Delivery_Information.customer.last_name;
                    }
                    if (orderDetails.Delivery_Information.delivery_window != null)
                    {
                        orders.DeliveryWindowStartAt = orderDetails.Delivery_Information.delivery_window.start_at;
                        orders.DeliveryWindowEndtAt = orderDetails.Delivery_Information.delivery_window.end_at;
                        orders.DeliveryWindowDuration = orderDetails.Delivery_Information.delivery_window.duration;
                        // The actual window starts out equal to the scheduled one.
                        orders.ActualDeliveryWindowStartAt = orderDetails.Delivery_Information.delivery_window.start_at;
                        orders.ActualDeliveryWindowEndtAt = orderDetails.Delivery_Information.delivery_window.end_at;
                    }

                    orders.DeliveryNotes = orderDetails.Delivery_Information.notes == null ? "" : Common.Instance.JsonConvertSerializeObject(orderDetails.Delivery_Information.notes);
                    if (orderDetails.Delivery_Information.address != null)
                    {
                        // DeliveryAddress and DeliveryAddress1 both receive address1.
                        orders.DeliveryAddress = orderDetails.Delivery_Information.address.address1;
                        // Called only when the address object exists, so the fallback inside
                        // GetDeliveryMapAddress can read its fields; a non-empty
                        // Dropoff_address_navigation still takes precedence.
                        orders.DeliveryMapAddress = GetDeliveryMapAddress(orderDetails);
                        orders.DeliveryAddress2 = orderDetails.Delivery_Information.address.address2;
                        orders.DeliveryCity = orderDetails.Delivery_Information.address.city;
                        orders.DeliveryAddress1 = orderDetails.Delivery_Information.address.address1;
                        orders.DeliveryState = orderDetails.Delivery_Information.address.state;
                        orders.DeliveryZipCode = orderDetails.Delivery_Information.address.zipcode;
                        orders.DeliveryCountryCode = string.IsNullOrEmpty(orderDetails.Delivery_Information.address.country_code) ? string.Empty : orderDetails.Delivery_Information.address.country_code;
                    }
                }
                orders.PickupAddress = orderDetails.Pickup_address;
                orders.PickupAddressNavigation = orderDetails.Pickup_address_navigation;
                // Pickup coordinates follow the same rule as the drop-off ones: an empty value
                // means 0, and parsing is culture-invariant.
                orders.PickupLatitude = string.IsNullOrEmpty(orderDetails.Pickup_latitude) ? 0 : Convert.ToDouble(orderDetails.Pickup_latitude, CultureInfo.InvariantCulture);
                orders.PickupLongitude = string.IsNullOrEmpty(orderDetails.Pickup_longitude) ? 0 : Convert.ToDouble(orderDetails.Pickup_longitude, CultureInfo.InvariantCulture);
               
                // ReturnNotes is left unassigned when there are no return notes.
                if (orderDetails.Return_Notes != null)
                {
                    orders.ReturnNotes = orderDetails.Return_Notes == null ? "" : JsonConvert.SerializeObject(orderDetails.Return_Notes);
                }
                // The raw JSON is kept in StrPickupItems and also parsed into PickupItemsList,
                // with every item marked as checked.
                if (!String.IsNullOrEmpty(orderDetails.PickupItems))
                {
                    orders.StrPickupItems = orderDetails.PickupItems;
                    List<PickupItem> lstPickupItems = JsonConvert.DeserializeObject<List<PickupItem>>(orderDetails.PickupItems);
                    orders.PickupItemsList = lstPickupItems.Select(c => { c.IsChecked = true; return c; }).ToList();
                }

                // A non-empty PickupListItems replaces the list parsed above, while StrPickupItems
                // keeps the JSON text. A null list makes the ?.Count comparison false, so it is
                // skipped.
                if (orderDetails.PickupListItems?.Count > 0)
                {
                    orders.PickupItemsList = orderDetails.PickupListItems.Select(c => { c.IsChecked = true; return c; }).ToList();
                }

                // Builds a short name from the first name and the upper-cased first letter of the
                // last name, e.g. "ab" and "cd" give "ab C". With no last name it is just the
                // first name, and with no first name it stays unset.
                if (!String.IsNullOrEmpty(orders.CustomerFirstName))
                {
                    orders.CustomeName_LastInitialName = (orders.CustomerFirstName ?? "");
                    if (orders.CustomerLastName?.Length > 0)
                    {
                        orders.CustomeName_LastInitialName = orders.CustomeName_LastInitialName + " " + Convert.ToString(orders.CustomerLastName[0]).ToUpper();
                    }
                }
            }
            catch (Exception e)
            {
                // The partially filled record is still returned after the exception is mailed.
                Common.Instance.SendExceptionMail(_strModuleName, e);
            }

            return orders;
        }

        /// <summary>
        /// Turns a JSON array of notes back into a list that is never null. Empty input, the JSON
        /// literal null and text that fails to parse each yield an empty list; in the last case the
        /// exception is mailed first.
        /// </summary>
        public List<Notes> GetNotes(string strData)
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "GetNotes", "Data :" + strData, "");
            List<Notes> lstReturnNotes = new List<Notes>();
            try
            {
                if (!string.IsNullOrEmpty(strData))
                {
                    lstReturnNotes = JsonConvert.DeserializeObject<List<Notes>>(strData);
                    if (lstReturnNotes != null && lstReturnNotes.Count > 0)
                    {
                        foreach (Notes objNotes in lstReturnNotes)
                        {
                            if (string.IsNullOrEmpty(objNotes.key))
                            {
                                objNotes.key = string.Empty;
                            }
                            if (string.IsNullOrEmpty(objNotes.value))
                            {
                                objNotes.value = string.Empty;
                            }
                        }
                    }
                    else if (lstReturnNotes == null)
                    {
                        lstReturnNotes = new List<Notes>();
                    }
                }
            }
            catch (Exception e)
            {
                Common.Instance.SendExceptionMail(_strModuleName, e);
            }

            return lstReturnNotes;
        }

        /// <summary>
        /// Looks up coordinates only when the record has a DeliveryMapAddress and both coordinates
        /// are exactly 0, the value OrderVmToOrders assigns to missing ones. A found location is
        /// written into orderVM in memory, not saved here, and the method returns true. A record
        /// that already has coordinates, a failed lookup or an exception returns false.
        /// </summary>
        public async Task<bool> SetOrderDeliveryAddressPosition(Orders orderVM)
        {
            bool blnGetGeoLoc = false;
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "SetOrderDeliveryAddressPosition", "Orders :" + JsonConvert.SerializeObject(orderVM), "");

                if (orderVM != null && !string.IsNullOrEmpty(orderVM.DeliveryMapAddress) && orderVM.DeliveryLatitude == 0 && orderVM.DeliveryLongitude == 0)
                {
                    Location objLocation = await DranoZo.Helper.Geolocalisation.GeoEssentials.Instance.GetLocationFromAddress(orderVM.DeliveryMapAddress);
                    if (objLocation != null)
                    {
                        orderVM.DeliveryLatitude = objLocation.Latitude;
                        orderVM.DeliveryLongitude = objLocation.Longitude;
                        blnGetGeoLoc = true;
                    }
                }
            }
            catch (Exception e)
            {
                Common.Instance.SendExceptionMail(_strModuleName, e);
            }

            return blnGetGeoLoc;
        }
        /// <summary>
        /// With a non-empty parent id, keeps the text before the first underscore, e.g. "A1_2_3"
        /// becomes "A1". An id without an underscore, or an empty parent id, is returned unchanged.
        /// Any exception, such as a null partner id alongside a parent id, returns the input as is
        /// without mailing.
        /// </summary>
        public string RemovePartnerOrderIdSuffix(string strPartnerOrderId, string strParentPartnerOrderId)
        {
            string strtEditedPartnerOrderId = strPartnerOrderId;
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "RemovePartnerOrderIdSuffix", "strPartnerOrderId : " + strPartnerOrderId + "strParentPartnerOrderId : " + strParentPartnerOrderId,"");

                if (!string.IsNullOrEmpty(strParentPartnerOrderId))
                {
                    int intUnderscoreIdx = strPartnerOrderId.IndexOf("_", StringComparison.Ordinal);
                    if (intUnderscoreIdx > -1)
                    {
                        strtEditedPartnerOrderId = strPartnerOrderId.Substring(0, intUnderscoreIdx);
                    }
                }
            }
            catch (System.Exception)
            {
                strtEditedPartnerOrderId = strPartnerOrderId;
            }
            return strtEditedPartnerOrderId;
        }

        /// <summary>
        /// If Dropoff_address_navigation is empty then combine the Array Values of delivery_information.Address
        /// </summary>
        public string GetDeliveryMapAddress(OrderViewModel orderVM)
        {
            var strDeliveryAddress = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(orderVM.Dropoff_address_navigation))
                {
                    strDeliveryAddress = orderVM.Dropoff_address_navigation;
                    Common.Instance.WriteDriverActionLog(_strModuleName, "GetDeliveryMapAddress", "address: " + strDeliveryAddress, "Delivery address is set from order dropoff_address");
                }
                else
                {
                    // This branch needs Delivery_Information and its address to be non-null;
                    // otherwise the exception is mailed and an empty string is returned.
                    var objAddress = orderVM.Delivery_Information.address;
                    var addressValues = new string[]
                    {
                objAddress.address1, objAddress.address2, objAddress.city, objAddress.state, objAddress.zipcode, objAddress.country_code
                    };

                    // Empty parts are dropped so no blank segments appear, e.g. "A", null, "B",
                    // "C", "D", "" join to "A, B, C, D".
                    strDeliveryAddress = string.Join(", ", addressValues.Where(s => !string.IsNullOrEmpty(s)));
                    Common.Instance.WriteDriverActionLog(_strModuleName, "GetDeliveryMapAddress", "address: " + strDeliveryAddress, "Delivery address is set from order Address object concat(address1,address2,city,state,zipcode, country)");
                }
            }
            catch (Exception e)
            {
                Common.Instance.SendExceptionMail(_strModuleName, e);
            }
            return strDeliveryAddress;
        }

        /// <summary>
        /// If Dropoff_Address is empty then combine the Array Values of delivery_information.Address
        /// </summary>
        public string GetDeliveryAddress(OrderViewModel orderVM)
        {
            var strDeliveryAddress = string.Empty;
            try
            {
                // Works like GetDeliveryMapAddress except that Dropoff_address is preferred, and
                // nothing is logged when it is used.
                if (!string.IsNullOrEmpty(orderVM.Dropoff_address))
                {
                    strDeliveryAddress = orderVM.Dropoff_address;
                }
                else
                {
                    // The fallback join matches GetDeliveryMapAddress, including its need for a
                    // non-null Delivery_Information address.
                    var objAddress = orderVM.Delivery_Information.address;
                    var addressValues = new string[]
                    {
                objAddress.address1, objAddress.address2, objAddress.city, objAddress.state, objAddress.zipcode, objAddress.country_code
                    };

                    strDeliveryAddress = string.Join(", ", addressValues.Where(s => !string.IsNullOrEmpty(s)));
                    Common.Instance.WriteDriverActionLog(_strModuleName, "GetDeliveryMapAddress", "address: " + strDeliveryAddress, "Delivery address is set from order Address object concat(address1,address2,city,state,zipcode, country)");
                }
            }
            catch (Exception e)
            {
                Common.Instance.SendExceptionMail(_strModuleName, e);
            }
            return strDeliveryAddress;
        }



    }
}
