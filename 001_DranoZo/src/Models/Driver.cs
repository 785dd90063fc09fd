using SQLite;
using System;

namespace DranoZo.Models
{
    /// <summary>
    /// The signed-in driver's profile, kept as the single row of the Driver table.
    /// </summary>
    [Table("Driver")]
    public class Driver : BaseModel
    {
        [PrimaryKey]
        public int Driverid { get; set; }
        public string DriverToken { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
        public string Contact { get; set; }
        public string MobileNumber { get; set; }
        public string MobileNo { get; set; }
        public string DriverPhone { get; set; }
        public string CountryCode { get; set; }
        public string Address { get; set; }
        public string Address1 { get; set; }
        public string city { get; set; }
        public string state { get; set; }
        public string zip { get; set; }
        public string BirthDate { get; set; }
        public string Gender { get; set; }
        public string Ssno { get; set; }
        public string Status { get; set; }
        public string CurrentStatus { get; set; }
        public string OnbordStatus { get; set; }
        public string BackgroundStatus { get; set; }
        public string DriverRatings { get; set; }
        public string DriverType { get; set; }
        public string AgentCode { get; set; }
        public string RegionId { get; set; }
        public string TimeZoneName { get; set; }
        public string SelectedAreas { get; set; }
        public string SelectedAreasObject { get; set; }
        public string Driverlicenseno { get; set; }
        public string Licenseissuedby { get; set; }
        public string Licensevalidtill { get; set; }
        public string Emergencycontactname { get; set; }
        public string Emergencycontactno { get; set; }
        public string ProfileImage { get; set; }
        public string VehicleId { get; set; }
        public string VehicleType { get; set; }
        public string VehicleMake { get; set; }
        public string VehicleModel { get; set; }
        public string VehicleColor { get; set; }
        public string VehicleLicensePlateNo { get; set; }
        public string ApplicationFlow { get; set; }
        public string DriverServiceBaseUrl { get; set; }
        public string EventServiceBaseURL { get; set; }
        public string AppUpdateUrl { get; set; }
        public int AppBuildNumber { get; set; }
        public string AppBuildVersion { get; set; }
        public DateTime WorkStartTime { get; set; }
        public DateTime WorkEndTime { get; set; }
        public int DriverJobReportedToday { get; set; }
        public double JobAcceptanceRate { get; set; }
        public bool Is_driver_online { get; set; }
        public bool OnlineStatusChanged { get; set; }
        public bool IsContractorDriver { get; set; }
        public bool IsRememberMe { get; set; }
        public bool IsNotificationHubRegister { get; set; }
        public bool IsAppFlowChanged { get; set; }
        public bool IsAppUpdateAvailable { get; set; }
        public bool IsAllowEditVehicleDetails { get; set; }
        public bool IsAllowInstructionPage { get; set; }
        public bool IsShowPermissionAlert { get; set; }
        /// <summary>The driver's action log is uploaded: the server's LogsEnabled.</summary>
        [Ignore]
        public bool IsTrackDriverLog { get => LogsEnabled; set => LogsEnabled = value; }
        public bool LogsEnabled { get; set; }
        public string CreatedBy { get; set; }
        public string CreatedOn { get; set; }
        public string UpdatedBy { get; set; }
        public string UpdatedOn { get; set; }
    }
}
