/*
 * Holds a driver profile record and maps it into the app's Driver model. GetDriverDetails copies
 * fields across, fills defaults for empty values, and picks the profile image and the first
 * vehicle. It derives the contractor flag, the area string and the area JSON through private
 * helpers. GetDriverDetails and both area helpers write their input to the driver action log
 * first. The three string properties with explicit backing fields never return null:
 * ApplicationFlow falls back to "StoreDashboard" and the two base URLs to an empty string.
 */
using DranoZo.Models;
using System.Collections.Generic;
using Xamarin.Forms.Maps;
using DranoZo.Validation;
using Xamarin.Forms;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace DranoZo.ViewModels
{
    public class DriverViewModel : ValidatableBase
    {
        #region Properties
        public int driverid { get; set; }
        public string firstname { get; set; }
        public string lastname { get; set; }
        public string mobileno { get; set; }
        public string address { get; set; }
        public string driverratings { get; set; }
        public string status { get; set; }
        public string dateofbirth { get; set; }
        public string Aspnetuserid { get; set; }
        public string gender { get; set; }
        public string emergencycontactname { get; set; }
        public string emergencycontactno { get; set; }
        public string photo { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        public string zip { get; set; }
        public string currentstatus { get; set; }
        public string email { get; set; }
        public string password { get; set; }
        public string ssno { get; set; }
        public string driverlicenseno { get; set; }
        public string licensevalidtill { get; set; }
        public string licenseissuedby { get; set; }
        public List<AreaViewModel> Area { get; set; }
        public List<ImgesViewModel> Images { get; set; }
        public string Address1 { get; set; }
        public string ProfileImage { get; set; }
        public string VehicleType { get; set; }
        public string VehicleMake { get; set; }
        public string VehicleModel { get; set; }
        public string VehicleColor { get; set; }
        public string VehicleLicensePlateNo { get; set; }
        public string VehicleId { get; set; }
        public string Region { get; set; }
        public List<Vehicle> Vehicles { get; set; }
        public string TimeZoneName { get; set; }
        public bool LogsEnabled { get; set; }
        public string AgentCode { get; set; }
        public string CountryCode { get; set; }
        public string DriverType { get; set; }

        public string _applicationFlow = "StoreDashboard";
        /// <summary>
        /// Null or empty reads as "StoreDashboard", so callers never see an empty flow.
        /// </summary>
        public string ApplicationFlow
        {
            get
            {
                if (string.IsNullOrEmpty(_applicationFlow))
                {
                    return "StoreDashboard";
                }
                else
                {
                    return _applicationFlow;
                }
            }
            set
            {
                _applicationFlow = value;
            }
        }

        public string _eventServiceBaseURL = "";
        /// <summary>
        /// Never returns null, because a null backing value reads as an empty string.
        /// </summary>
        public string EventServiceBaseURL
        {
            get
            {
                if (string.IsNullOrEmpty(_eventServiceBaseURL))
                {
                    return "";
                }
                else
                {
                    return _eventServiceBaseURL;
                }
            }
            set
            {
                _eventServiceBaseURL = value;
            }
        }

        public string _driverServiceBaseURL = "";
        /// <summary>
        /// Never returns null, because a null backing value reads as an empty string.
        /// </summary>
        public string DriverServiceBaseURL
        {
            get
            {
                if (string.IsNullOrEmpty(_driverServiceBaseURL))
                {
                    return "";
                }
                else
                {
                    return _driverServiceBaseURL;
                }
            }
            set
            {
                _driverServiceBaseURL = value;
            }
        }

        public DateTime WorkStartTime { get; set; }
        public DateTime WorkEndTime { get; set; }
        #endregion

        public bool isBankDetailsAvailable { get; set; }
        public bool isDebitCardInfoAvailable { get; set; }

        #region Private Fields

        private const string _strModuleName = "DriverViewModel";
        #endregion


        /// <summary>
        /// Returns a new Driver built from item, or null if the object initializer throws; an
        /// exception after that point returns the partly filled driver. A null item is logged as
        /// "null", then fails on the first field read, so the result is null.
        /// </summary>
        public Driver GetDriverDetails(DriverViewModel item)
        {
            // SerializeForLog removes password and ssno from the logged JSON.
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "GetDriverDetails", "DriverDetails : " + SerializeForLog(item), "");
            Driver driver = null;
            try
            {
                driver = new Driver
                {
                    FirstName = item.firstname,
                    LastName = item.lastname,
                    Address = item.address,
                    BirthDate = item.dateofbirth,
                    CurrentStatus = item.currentstatus,
                    Driverid = item.driverid,
                    Email = item.email,
                    Emergencycontactname = item.emergencycontactname,
                    Emergencycontactno = item.emergencycontactno,
                    FullName = item.firstname + " " + item.lastname,
                    Gender = item.gender,
                    MobileNumber = item.mobileno,
                    DriverRatings = item.driverratings,
                    Licensevalidtill = item.licensevalidtill,
                    Driverlicenseno = item.driverlicenseno,
                    Ssno = item.ssno,
                    city = item.city,
                    state = item.state,
                    zip = item.zip,
                    Licenseissuedby = item.licenseissuedby,
                    Address1 = item.Address1,
                    SelectedAreas = GetCsvAreas(item.Area),
                    SelectedAreasObject = GetAreasSerilizeObject(item.Area),
                };
                // The token is carried over from the driver already held in App.CurrentDriver, not
                // taken from item, so mapping a new record keeps the existing token. With no
                // current driver, the token is empty.
                driver.DriverToken = (App.CurrentDriver != null) ? App.CurrentDriver.DriverToken : "";  // Get the Driver Access Token For Api calls 
                driver.TimeZoneName = string.IsNullOrEmpty(item.TimeZoneName) ? string.Empty : item.TimeZoneName;
                driver.LogsEnabled = item.LogsEnabled;
                // Null becomes empty, while an empty string passes through unchanged.
                driver.AgentCode = (item.AgentCode == null) ? string.Empty : item.AgentCode;
                // An empty type defaults to "Dranozo", but the contractor check reads the raw
                // value, so empty is never a contractor.
                driver.DriverType = string.IsNullOrEmpty(item.DriverType) ? "Dranozo" : item.DriverType;
                driver.IsContractorDriver = CheckIsContractorDriver(item.DriverType);
                driver.ApplicationFlow = string.IsNullOrEmpty(item.ApplicationFlow) ? "StoreDashboard" : item.ApplicationFlow;
                driver.DriverServiceBaseUrl = item.DriverServiceBaseURL;
                driver.EventServiceBaseURL = item.EventServiceBaseURL;
                // Working hours are fixed at 06:00 and 22:00 on today's local date. The item's own
                // WorkStartTime and WorkEndTime are not read.
                driver.WorkStartTime = new DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day, 6, 0, 0);
                driver.WorkEndTime = new DateTime(System.DateTime.Now.Year, System.DateTime.Now.Month, System.DateTime.Now.Day, 22, 0, 0);
                driver.CountryCode = item.CountryCode;

                if (item.Images != null && item.Images.Count > 0)
                {
                    // Matches type "profile" case-insensitively and requires a non-empty URL. The
                    // query runs in the foreach below, where a null type throws after the Driver
                    // was built, so the partly filled driver is still returned.
                    var ProfileImg = from x in item.Images
                                     where x.type.ToLower().Equals("profile") && !System.String.IsNullOrEmpty(x.imageurl)
                                     select x;
                    foreach (ImgesViewModel img in ProfileImg)
                    {
                        // With several matches, the last one wins.
                        driver.ProfileImage = img.imageurl;
                    }
                }
                if (item.Vehicles != null && item.Vehicles.Count > 0)
                {
                    // Only the first vehicle is copied, and its Vehicleid is stored as text.
                    driver.VehicleType = item.Vehicles[0].Type;
                    driver.VehicleMake = item.Vehicles[0].Make;
                    driver.VehicleModel = item.Vehicles[0].Model;
                    driver.VehicleColor = item.Vehicles[0].Color;
                    driver.VehicleLicensePlateNo = item.Vehicles[0].Licenseplatenumber;
                    driver.VehicleId = item.Vehicles[0].Vehicleid.ToString();
                }
            }
            catch (System.Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return driver;
        }

        /// <summary>
        /// Builds the log text by converting item to a JObject, deleting the "password" and "ssno"
        /// keys, and serializing the rest compactly. The removed key names match the property names
        /// as written.
        /// </summary>
        private static string SerializeForLog(DriverViewModel item)
        {
            if (item == null)
            {
                return "null";
            }
            var json = JObject.FromObject(item);
            json.Remove("password");
            json.Remove("ssno");
            return json.ToString(Formatting.None);
        }

        /// <summary>
        /// Joins the Areaid values with '@' in list order: ids "3" and "7" give "3@7", and a null
        /// list gives "". The check looks at the string built so far, so leading null or empty ids
        /// are dropped: "" followed by "5" gives "5".
        /// </summary>
        private string GetCsvAreas(List<AreaViewModel> list)
        {
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "GetCsvAreas", "Getting Areas from  AreaViewModel list: " + JsonConvert.SerializeObject(list), "");
            string areas = "";
            if (list != null)
            {
                foreach (AreaViewModel area in list)
                {
                    if (string.IsNullOrEmpty(areas))
                    {
                        areas = area.Areaid;
                    }
                    else
                    {
                        areas += '@' + area.Areaid;
                    }
                }
            }
            return areas;
        }
        /// <summary>
        /// Returns the list as JSON. It returns "" for a null list and "" if serialization throws.
        /// </summary>
        private string GetAreasSerilizeObject(List<AreaViewModel> list)
        {
            string areasObject = "";
            try
            {
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "GetAreasSerilizeObject", "Getting Areas Serialized list: " + JsonConvert.SerializeObject(list), "");
                if (list != null)
                {
                    areasObject = JsonConvert.SerializeObject(list);
                }
            }
            catch (Exception ex)
            {
                areasObject = string.Empty;
            }
            return areasObject;
        }
        /// <summary>
        ///  IsContractorDriver
        /// </summary>
        /// <returns></returns>
        private bool CheckIsContractorDriver(string driverType)
        {
            bool isContractorDriver = false;
            try
            {
                if (!string.IsNullOrEmpty(driverType))
                {
                    if (driverType.ToLower().Equals("contractor") == true)
                    {
                        isContractorDriver = true;
                    }
                    else
                    {
                        isContractorDriver = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return isContractorDriver;
        }
    }
}
