/*
 * Holds the driver app's shared settings in one static class. It holds literal keys, date and time
 * patterns, colours, status and event codes, endpoints, and a few mutable static fields that act
 * as app-wide state. The class runs no logic. Other code reads these members by name and matches
 * them by string equality elsewhere: a message key passed by both sender and subscriber, or a
 * status string compared with incoming data. Const members are compiled into each calling
 * assembly, so a changed value takes effect only where callers are rebuilt. The static fields and
 * properties have no locking, so a reader on any thread sees whatever was last assigned.
 */
using System;
using Xamarin.Forms.Maps;

namespace DranoZo.Helper
{
    /// <summary>
    /// Static, so it cannot be instantiated. Members are reached as AppConfig.Name and nested types
    /// as AppConfig.Colors.Red or AppConfig.DateTimeFormat.JobStartTime.
    /// </summary>
    public static class AppConfig
    {
        /// <summary>
        /// Lowercase literals. A check with == or string.Equals without a comparison option is
        /// case-sensitive, so "Yes" or "YES" would not equal str_yes.
        /// </summary>
        public const string str_yes = "yes";
        public const string str_no = "no";
        /// <summary>
        /// Identifies app photo directory
        /// </summary>
        public const string AppPhotoDir = "DranoZo";

        /// <summary>
        /// Delivery context kept as static auto-properties. The strings start as null and TimeSlot
        /// starts as DateTime.MinValue until assigned, so readers must handle the unset case. Being
        /// static, a value left from an earlier delivery stays until overwritten.
        /// </summary>
        public static string DeliveryId { get; set; }
        public static string DelyTime { get; set; }
        public static string DelyReason { get; set; }
        public static string ExceptionalEvent { get; set; }
        public static string OrderId { get; set; }
        public static string OPT { get; set; }
        public static DateTime TimeSlot { get; set; }
        /// <summary>
        /// Public mutable fields rather than properties. Every flag here starts false except
        /// IsPassword and IsNewPassword, which start true, so resetting to defaults is not simply
        /// clearing everything.
        /// </summary>
        public static bool ShouldStay = false;
        public static bool IsStartOrderEnable = false;
        /// <summary>
        /// The four minute-delay flags are separate booleans. Nothing in this class keeps more than
        /// one of them from being true at once, so code that picks a delay must clear the others
        /// itself.
        /// </summary>
        public static bool Is10mintDelay = false;
        public static bool Is20mintDelay = false;
        public static bool Is30mintDelay = false;
        public static bool Is40mintDelay = false;
        /// <summary>
        /// The delay-reason flags are independent in the same way: traffic, weather and emergency
        /// can all be true together unless callers clear them.
        /// </summary>
        public static bool IsTrafficDelay = false;
        public static bool IsBadWeather = false;
        public static bool IsEmergency = false;
        /// <summary>
        /// Starts true, unlike the flags around it. A reset to defaults must set this and
        /// IsNewPassword back to true.
        /// </summary>
        public static bool IsPassword = true;
        public static bool DelyTimeFlag = false;
        public static bool DelyReasonFlag = false;
        public static bool AvailableBusyFlag = false;
        public static bool IsListFlag = false;
        public static bool isMapFlag = false;
        public static bool IsNewPassword = true;

        #region DranoZo app login related configurations
        //---- AcceptLanguage  
        public const string DefaultCulture = "en-US"; //Pilot => US, Prod=> Addin language when required.       

        //------------- AppStates---------------
        public const string AppFlow_DriverDashboard = "DriverDashboard";
        public const string AppFlow_StoreDashboard = "StoreDashboard";
        /// <summary>
        /// Standard HTTP status codes: 401 is Unauthorized, 406 Not Acceptable and 417 Expectation
        /// Failed. They are ints, so they compare directly with a numeric status code.
        /// </summary>
        public const int Statuscode_UnauthorizedUser = 401;
        public const int Statuscode_InvalidAppVersion = 406;
        public const int Statuscode_ExpectationFailed = 417;
        /// <summary>
        /// Release names compared as exact strings. JalvaViaRelease's value differs from its member
        /// name, so anything matching on the string must use the value, not the name.
        /// </summary>
        public const string DevRelease = "Dev";
        public const string ProdRelease = "Prod";

        public const string QaRelease = "QA";
        public const string StagingRelease = "Staging";
        public const string PilotRelease = "Pilot";
        public const string DemoRelease = "Demo";
        public const string JalvaViaRelease = "WallMart";
        public const string LiveRelease = "Live";
        public const string BetaRelease = "Beta";
        public const string LoadTestRelease = "LoadTest";

        /// <summary>
        /// Plain ints with no unit attached; left padding is three times the right (60 against 20).
        /// </summary>
        public const int PaddingLeft = 60;
        public const int PaddingRight = 20;

        //---- Date display
        public class DateTimeFormat
        {
            /// <summary>
            /// 12-hour pattern: hh pads the hour to two digits and tt adds the culture's AM/PM
            /// designator. Under en-US, 14:05 formats as 02:05 PM.
            /// </summary>
            public const string JobStartTime = "hh:mm tt";
            /// <summary>
            /// MMM gives the current culture's abbreviated month name and dd a two-digit day, so
            /// the text follows the culture rather than always being English.
            /// </summary>
            public const string EaringReportTime = "MMM dd, yyyy";
            public const string EaringReportWeekTime = "dd MMM";

            /// <summary>
            /// Same as JobStartTime without the space before tt, so 14:05 gives 02:05PM.
            /// TimeFormat_JustTime uses an unpadded 12-hour hour with no designator, so 02:05 and
            /// 14:05 both format as 2:05.
            /// </summary>
            public const string TimeFormat_TimeWithAMPM = "hh:mmtt";
            public const string TimeFormat_JustTime = "h:mm";

            /// <summary>
            /// HH is the 24-hour hour, MM is month and mm is minutes. Swapping case silently
            /// changes the field: 14:05 with hh becomes 02:05 and loses the afternoon.
            /// </summary>
            public const string LastSyncConfigSettingDateFormat = "yyyy-MM-dd HH:mm:ss";
            public const string LastFaqUpdateDateFormat = "yyyy-MM-dd HH:mm:ss";
            /// <summary>
            /// Omits seconds. DateTime.ParseExact with this pattern rejects a string that still
            /// carries seconds, and formatting with it drops them.
            /// </summary>
            public const string ManageSlotApiRequestDateFormat = "yyyy-MM-dd HH:mm";

            /// <summary>
            /// Date only, year first, so strings in this pattern sort in chronological order.
            /// </summary>
            public const string YMDDateFormat = "yyyy-MM-dd";
            public const string WeekStartDay = "MMM dd";
        }

        public static class Colors
        {
            /// <summary>
            /// Six-digit #RRGGBB hex strings with no alpha component, so each colour is fully
            /// opaque. Upper- and lower-case hex digits mean the same value.
            /// </summary>
            public const string Yellow = "#FFCC00";
            public const string BackGroundColor = "#34495E";
            public const string Pink = "#FF4E4E";
            public const string Red = "#F03232";
            public const string White = "#FFFFFF";
            public const string Darkgrey = "#A9A9A9";
            public const string Black = "#000000";
            public const string Gary = "#adadad";
            public const string Green = "#2d9203";
            public const string Blue = "#1B75BC";
            public const string LightGray = "#e5e5e5";
            public const string AppDefaultTextColor = "#8f8f8f";
        }
        #endregion

        #region ----- Start ***** App AppSecret -----------
        //PILOT
        public const string DevPrefix = "DEV_";
        /// <summary>
        /// Upper-case prefixes ending in an underscore. A test for PilotPrefix, with its
        /// underscore, does not match PILOTWMT_ values, but a test on PILOT alone would match both.
        /// </summary>
        public const string PilotPrefix = "PILOT_";
        public const string PilotWmtPrefix = "PILOTWMT_";
        public const string LivePrefix = "LIVE_";
        public const string StagingPrefix = "STAGING_";
        public const string LoadTestPrefix = "LOADTEST_";
        public const string BetaPrefix = "BETA_";

        /// <summary>
        /// App secrets per platform and environment (Android, iOS and UWP for pilot, dev and live).
        /// All three UWP entries hold the same value.
        /// </summary>
        public const string AppSecret_Android_Pilot = "{AppSecret_Android_Pilot}";
        public const string AppSecret_iOS_Pilot = "{AppSecret_iOS_Pilot}";
        public const string AppSecret_Uwp_pilot = "{Your App Secret}";

        //DEV Environment
        public const string AppSecret_Android_Dev = "{AppSecret_Android_Dev}";
        public const string AppSecret_iOS_Dev = "{AppSecret_iOS_Dev}";
        public const string AppSecret_Uwp_Dev = "{Your App Secret}";

        //LIVE Environment
        public const string AppSecret_Android_Live = "{AppSecret_Android_Live}";
        public const string AppSecret_iOS_Live = "{AppSecret_iOS_Live}";
        public const string AppSecret_Uwp_Live = "{Your App Secret}";

        //HockeyAPP Keys
        public const string HOCKEYAPP_ANDROID_APPID = "{HockeyApp_Android_AppId}";
        public const string HOCKEYAPP_IOS_APPID = "{HockeyApp_iOS_AppId}";
        #endregion

        #region Get & Save data ( User Actions/api excution logs and local database file names

        //App Session
        public const string AppDirName = "DranoZoData";
        /// <summary>
        /// The log and database names are bare file names with no folder part, so callers must join
        /// them with a directory path. AppDirName and AppPhotoDir are two different folder names.
        /// </summary>
        public const string userActionFileLogPath = "DranoZoUserActionLog.txt";
        public const string webApiExcutionLogFilePath = "DranoZoApiExcutionLog.txt";
        public const string AppDbName = "DranoZo.sqlite";


        //-------------- Data sync parametes -------Start------------------
        /// <summary>
        /// This date format is used to bind data and, received from server service. Where as in server date In standered format (MM-DD-YYYY => us format)
        /// </summary>
        public const string UtcDateFormatOfApp = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// Month first, day second. A US-format string parsed with UtcDateFormatOfApp fails,
        /// because its leading two-digit month cannot be read as a four-digit year. Converting
        /// between the two means ParseExact with one pattern and ToString with the other,
        /// preferably with an invariant culture.
        /// </summary>
        public const string UsStanderedDateFormat = "MM-dd-yyyy HH:mm:ss";

        public const string DranozoGoogleMapiOSKey = "{GoogleMaps_iOS_ApiKey}";
        public const string strGoogleServerDirKey = "{GoogleDirections_ServerApiKey}";

        /// <summary>
        /// string.Format fills {0} with the origin and {1} with the destination and leaves the key
        /// empty. For example, origins "12.9,77.6" and "13.0,77.7" give
        /// origin=12.9,77.6&amp;destination=13.0,77.7&amp;key= with the key still to be appended.
        /// </summary>
        public const string strGoogleDirectionUrl = "https://maps.googleapis.com/maps/api/directions/json?origin={0}&destination={1}&key=";
        /// <summary>
        /// Takes four arguments and fills the key from {3}. {2} sits directly after the destination
        /// with no separator, so whatever is passed there must carry its own &amp; and parameter
        /// name if it adds a query parameter; an empty string leaves the query unchanged.
        /// </summary>
        public const string strGoogleDirectionUrl_withOnepoint = "https://maps.googleapis.com/maps/api/directions/json?origin={0}&destination={1}{2}&key={3}";

        //FreshChat
        public const string strFreshChatToken = "{FreshChatToken}";


        /// <summary>
        /// Ends with a slash, so relative paths joined to it should not start with another slash.
        /// </summary>
        public const string locationUpdateBaseUrl = "http://203.0.113.30:8082/";

        public const string strException = "Exception";
        public const string strTextSource = "Source";
        public const string strTextDestination = "Destination";

        /// <summary>
        /// User-facing texts written in English as literals, so they do not change with
        /// DefaultCulture or the language preference.
        /// </summary>
        public const string strUnableToConnect = "Unable to connect server!,Please try after sometime";
        public const string Msg = "Message";
        public const string LocationMsg = "Application need location service. Please turn on location service.";

        public const string Ok = "Ok"; 
        #endregion
        #region DranoZo app session
        //------------- AppStates---------------
        public const string AppStart = "START";
        /// <summary>
        /// Upper-case lifecycle markers, compared as exact strings like the other codes here.
        /// </summary>
        public const string AppSleep = "SLEEP";
        public const string AppResume = "RESUME";
        #endregion
        #region  Notification Kyes & Code

        public const string BlinkIDAndroidLicenseKey = "{BlinkID_Android_LicenseKey}";
        public const string BlinkIDiOSLicenseKey = "{BlinkID_iOS_LicenseKey}";

        //Note : For iOS- Don't change this but if you change also update in info.plist => NSAppTransportSecurity! Currently pilot and live bundle id not exists in azure NotificationHUB Application(Policies)

        public const string iOSDebuag_ListenConnectionString = "Endpoint=sb://dev-notificationhub.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey={Dev_SharedAccessKey}";
        /// <summary>
        /// Each listen connection string goes with the hub name beside it. A hub name is resolved
        /// inside the namespace named in its connection string, so the debug string must be used
        /// with the debug hub and the live string with the live hub.
        /// </summary>
        public const string iOSDebuag_NotificationHubName = "dranozoDevelopment_NotificationHub";

        public const string LIVE_ListenConnectionString = "Endpoint=sb://prod-notificationhub.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey={Live_SharedAccessKey}";
        public const string LIVE_NotificationHubName = "DranozoProdNotificationHub";

        /// <summary>
        /// Keys for reading fields from push payloads and intent extras. Lookups use the exact,
        /// case-sensitive string, so "Data" with a capital D is not "data", and any key renamed
        /// here must still match what the sender puts in the payload.
        /// </summary>
        public const string IntentExtraKey_Notification = "notification";
        public const string IntentExtraKey_Body = "body";
        public const string IntentExtraKey_Data = "Data";
        public const string IntentExtraKey_Title = "title";
        public const string IntentExtraKey_Message = "message";
        public const string IntentExtraKey_Aps = "aps"; //IOS
        public const string IntentExtraKey_URL = "url";
        public const string IntentExtraKey_Alert = "alert";
        public const string IntentExtraKey_Badge = "badge";
        public const string IntentExtraKey_JobId = "jid";
        public const string IntentExtraKey_OrderId = "orderid";
        public const string IntentExtraKey_NotificationCode = "ncd";
        public const string IntentExtraKey_ExtraInfo = "extrainfo";
        public const string IntentExtraKey_Type = "type";
        public const string IntentExtraKey_SlotRange = "srng";//= 1 week,1 day,2 days
        public const string IntentExtraKey_SlotIds = "slotids";
        public const string IntentExtraKey_DriverID = "did";
        public const string IntentExtraKey_NotifyTenure = "tnr";//= week,day
        public const string IntentExtraKey_PromptType = "ptyp";
        public const string IntentExtraKey_DriverData = "ddt";
        public const string IntentExtraKey_PromptDateTime = "pdt";
        public const string IntentExtraKey_SlotNotificationType = "sntyp";
        public const string IntentExtraKey_OrderCount = "ordercount";
        public const string IntentExtraKey_OrderIds = "orderids";
        public const string IntentExtraKey_PartnerName = "pnm";
        public const string IntentExtraKey_PickupAddress = "padr";
        public const string IntentExtraKey_DropAddress = "dropadr";
        public const string IntentExtraKey_DeliveryByDateTime = "delbydt";
        public const string IntentExtraKey_DeliveryItemCount = "itmcnt";
        public const string IntentExtraKey_DelPartnerType = "ptype";
        public const string IntentExtraKey_DeliveryDistance = "deldist";
        public const string IntentExtraKey_Orders = "ordr";
        public const string IntentExtraKey_IsiOSLocalNotification = "isioslocalnotification";
        public const string IntentExtraKey_GuaranteedAmount = "guaramt";
        public const string IntentExtraKey_BookingDate = "bdt";
        public const string IntentExtraKey_Bonus = "bns";
        public const string IntentExtraKey_LocalNotify = "localnotify";



        //***starting notification code -
        public const string NotifyCode_BulkNotification = "BulkSMS";
        /// <summary>
        /// Notification codes are plain strings in mixed styles: most PascalCase, banking
        /// lowercase.
        /// </summary>
        public const string NotifyCode_BookingSlotsAvailable = "NotifyDriver";
        public const string NotifyCode_PreviousDaySlotsAvailable = "PreviousDayNotification";
        public const string NotifyCode_ReplaceDriver = "ReplaceDriver";
        public const string NotifyCode_PeakHour = "PeakHour";
        public const string NotifyCode_ConfirmSlot = "ConfirmSlot";
        public const string NotifyCode_NewDeliveryArrive = "NewDeliveryArrive";
        /// <summary>
        /// NewDeliveryArrive and NewDeliveryArrive_Display are distinct values. An equality test on
        /// one never matches the other, while StartsWith on NewDeliveryArrive would match both.
        /// </summary>
        public const string NotifyCode_NewDeliveryArriveDisplay = "NewDeliveryArrive_Display";
        public const string NotifyCode_Banking = "banking";
        public const string NotifyCode_DriverOffline = "DriverOffline";
        public const string NotifyCode_RemovedDriver = "RemovedDriver";
        //***End notification code -
        #endregion

        #region Notification related constants
        public const int NOTIFICATION_ID = 1000;
        /// <summary>
        /// On Android 8 and later every notification is posted to a channel. The channel is found
        /// by this id string, while the title is only its user-visible name.
        /// </summary>
        public const string CHANNEL_ID = "dranozo_notification";
        public const string COUNT_KEY = "count";
        public const string NOTIFICATION_CHANNEL_TITLE = "Notification title";
        #endregion

        #region Driver Status switch and Current Status(Available or Busy)

        /// <summary>
        /// Lowercase driver states, unlike the capitalised DriverAvailable and DriverBusy tracker
        /// values and the upper-case lblAvailable and lblBusy labels. Under case-sensitive
        /// comparison the three spellings are not interchangeable.
        /// </summary>
        public const string DriverStatus_Available = "available";
        public const string DriverStatus_Busy = "busy";

        public const string DriverType_Contractor = "contractor";
        public const string DriverType_Dranozo = "dranozo";

        /// <summary>
        /// OnDemand switch button
        /// </summary>
        public const string OnDemandScheduling_DEV = "OnDemandScheduling_Development";
        /// <summary>
        /// One setting name per environment; the value's suffix differs from the constant's, for
        /// example PROD maps to Production.
        /// </summary>
        public const string OnDemandScheduling_PROD = "OnDemandScheduling_Production";
        public const string OnDemandScheduling_PILOT = "OnDemandScheduling_Pilot";
        public const string OnDemandScheduling_STAGING = "OnDemandScheduling_Staging";
        public const string OnDemandScheduling_LOADTEST = "OnDemandScheduling_Loadtest";


        public const string ServiceName_DriverGpsLocationBeats = "DriverGpsLocationBeats";



        public const string RegisterHomeAddress = "HomeAddress";
        /// <summary>
        /// A single char, so it can be passed straight to string.Split. Any text holding more than
        /// one @ splits into more parts, as A@B@C yields three.
        /// </summary>
        public const char AreaSplitChar = '@';

        //Preference Key
        public const string PreferencesKey_iOSdevicetoken = "iOSdevicetoken";
        /// <summary>
        /// A preference value is stored and read back under the same key, so renaming a key leaves
        /// older data under the old name and reads fall back to their default. The stored key can
        /// differ from the member name: PreferencesKey_IsDriverAvailable uses IsAvailable.
        /// </summary>
        public const string PreferencesKey_IsDriverAvailable = "IsAvailable";
        public const string PreferencesKey_LastConfigSettingUpdateDate = "LastConfigSettingUpdateDate";
        public const string PreferencesKey_LastUploadDeviceInfoDate = "LastUploadDeviceInfoDate";
        public const string PreferencesKey_LastFaqUpdateDate = "LastFaqUpdateDate";
        public const string PreferencesKey_Language = "Language";
        /// <summary>
        /// Another key whose stored name differs from the member name,
        /// LastBankDetailsStatusCheckedDate; keep the value when renaming the member.
        /// </summary>
        public const string PreferencesKey_LastBankDetailsValidationStatus_Checked = "LastBankDetailsStatusCheckedDate";
        public const string PreferencesKey_loadDeliveryList = "loadDeliveryList";
        public const string PreferencesKey_ActionOnSuggestedDelivery = "ActionOnSuggestedDelivery";




        public const string lblAvailable = "AVAILABLE";
        public const string lblBusy = "BUSY";
        /// <summary>
        /// File names include their extension and must match the bundled image resources exactly.
        /// </summary>
        public const string ImageNotselectedRadioButton = "circleoutline.png";
        public const string ImageRadiobuttonGreen = "radiobuttongreen.png";
        public const string ImageRadiobuttonRed = "radiobuttonred.png";

        #endregion

        #region App Pages
        /// <summary>
        /// Page identifiers compared as strings. The value for AppPage_ThankyouPage is capitalised
        /// ThankYouPage, unlike the member name.
        /// </summary>
        public const string AppPage_StoreRoutePage = "StoreRoutePage";
        public const string AppPage_PickUpPackagePage = "PickUpPackagePage";
        public const string AppPage_OrderDetailsPage = "OrderDetailsPage";
        public const string AppPage_OrderProofPage = "OrderProofPage";
        public const string AppPage_OrderReturnProofPage = "OrderReturnProofPage";
        public const string AppPage_ThankyouPage = "ThankYouPage";
        public const string AppPage_ConfirmVehicleDetails = "ConfirmVehicleDetails";
        public const string AppPage_JobPickupJourneyDetailsPage = "JobPickupJourneyDetailsPage";
        public const string AppPage_OrderReturnJourneyDetailsPage = "OrderReturnJourneyDetailsPage";
        public const string AppPage_OrderReturnReasonPage = "OrderReturnReasonPage";
        public const string AppPage_EarlyDeliveryCountdownPopup = "EarlyDeliveryCountdownPopup";



        #endregion

        #region App Constants
        /// <summary>
        /// Reason texts are lowercase with spaces, while the cancellation codes below use
        /// underscores. The two families cannot be compared against each other.
        /// </summary>
        public const string strCustomerRefusal = "customer refusal";
        public const string strCustomerUnavailable = "customer unavailable";
        public const string strCancelledByRetailer = "cancelled by retailer";
        public const string strOrderExpired = "order expired";
        public const string RefreshList = "RefreshList";
        public const string PartnerCancelled = "partner_cancelled";
        public const string DranozoCancelled = "dranozo_cancelled";
        public const string DranozoRemovedDriver = "removed_driver";
        #endregion

        #region Image names
        /// <summary>
        /// Every vehicle image name below begins with Vehicle, and the profile image begins with
        /// Driver. A case-sensitive StartsWith on these search keys therefore selects exactly that
        /// group.
        /// </summary>
        public const string DriverImageSearchKey = "Driver";
        public const string VehicleImageSearchKey = "Vehicle";

        public const string ImgName_DriverProfile = "DriverProfile";
        public const string ImgName_VehicleFront = "VehicleFront";
        public const string ImgName_VehicleRegisterPlate = "VehicleRegisterPlate";
        public const string ImgName_VehicleLeftSide = "VehicleLeftSide";
        public const string ImgName_VehicleRightSide = "VehicleRightSide";
        public const string ImgName_VehicleRear = "VehicleRear";

        public const string ImgName_OrderReturnSignatureproof = "OrderReturnSignatureproof";
        /// <summary>
        /// Case differs between related names. OrderReturnSignatureproof contains Signatureproof
        /// with a capital S, so a case-sensitive Contains("signatureproof") finds the delivery
        /// proof but not the return proof.
        /// </summary>
        public const string ImgName_OrderSignatureproof = "signatureproof";
        public const string ImgName_OrderPhotoproof = "photoproof";
        public const string ImgName_OrderReturnPhotoproof = "OrderReturnPhotoproof";
        public const string ImgName_OrderAlcoholproof = "alcoholproof";
        public const string ImgName_StripeProof = "StripeProof";
        public const string ImgName_ContactLessDeliveryProof = "contactlessdeliveryproof";
        public const string ImgType_Profile = "profile";
        #endregion

        #region WebRequest parameters
        //---- webservice request parameters
        public const string AppToken = "{AppToken}";
        /// <summary>
        /// HTTP header names compare case-insensitively on the wire, but header values are sent
        /// exactly as given. The build number travels under a header named Version.
        /// </summary>
        public const string RequestHeaderKey_AppToken = "AppToken";
        public const string RequestHeaderKey_UserToken = "UserToken";
        public const string RequestHeaderKey_AcceptLanguage = "Accept-Language";
        public const string RequestHeaderKey_MobileAppBuildNumber = "Version";

        /// <summary>
        /// Mixed-case status strings; an exact comparison treats "complete" and "Complete" as
        /// different.
        /// </summary>
        public const string ApiStatusInProgress = "InProgress";
        public const string ApiStatusComplete = "Complete";
        /// <summary>
        /// 1 selects GET and 2 selects POST; any other value matches neither constant.
        /// </summary>
        public const int GetRequestMode = 1;
        public const int PostRequestMode = 2;

        #endregion

        #region Drive status
        /// <summary>
        /// Same value as JobStatus_New and OrderStatus_New, so "new" alone does not say which kind
        /// of record it came from.
        /// </summary>
        public const string DriverStatusNew = "new";
        #endregion

        #region App tracker
        /// <summary>
        /// Display-style names with spaces and capitals, separate from the lowercase
        /// driverlogin-style event keys further down.
        /// </summary>
        public const string DriverAvailable = "Available";
        public const string DriverBusy = "Busy";
        public const string DriverLoginEvent = "Driver Login";
        public const string DriverLogoutEvent = "Driver Logout";
        public const string DriverAvailableEvent = "Driver Available";
        public const string DriverBusyEvent = "Driver Busy";
        #endregion

        #region Important config keys
        /// <summary>
        /// Settings are looked up by these value strings, not by the member names.
        /// confiKey_DriverLocationBeacon reads UpdateDriverLocationDeliveryInProgress, and
        /// confiKey_JobFilterTimerange reads FetchDeliveryBeforeStartTime; keep the spelling and
        /// case exactly as written.
        /// </summary>
        public const string confiKey_DriverLocationBeacon = "UpdateDriverLocationDeliveryInProgress";
        public const string confiKey_EnrouteForPickupBeacon = "EnrouteForPickupBeaconTime";
        public const string confiKey_ReturnEnrouteForStoreBeacon = "ReturnEnrouteForStoreBeconTime";
        public const string confiKey_JobFilterTimerange = "FetchDeliveryBeforeStartTime";
        public const string confiKey_RefreshDeliveryList = "RefreshDeliveryList";
        public const string confiKey_AreaSelectionCount = "AreaSelectionCount";
        public const string confiKey_StdDeliveryTimeCity = "StdDeliveryTimeCity";
        public const string confiKey_StdDeliveryTimeRural = "StdDeliveryTimeRural";
        public const string confiKey_AutoStartReturnJourneyCity = "AutoStartReturnJourneyCity";
        public const string confiKey_AutoStartReturnJourneyRural = "AutoStartReturnJourneyRural";
        public const string confiKey_LateDeliveryAlert = "LateDeliveryAlert";
        public const string confiKey_MaxSlotsDriverCanBookPerDay = "MaxSlotsDriverCanBookPerDay";
        public const string confiKey_GoogleKey = "GoogleApiKey";
        public const string confiKey_TermsAndCondition = "TermsAndCondition";
        public const string confiKey_RetainNoOfRecordsInLog = "RetainNoOfRecordsInLog";
        public const string confiKey_SupportUrl = "SupportUrl";
        public const string confiKey_BankTermsAndConditionsUrl = "BankingTermsAndConditionsUrl";
        public const string confiKey_FreshChatBaseUrl = "FreshChatBaseUrl";
        public const string confiKey_GeofencingAreaInMeters = "GeofencingAreaInMeters";
        public const string confiKey_UpdateDriverLocationTimeInterval = "UpdateDriverLocationTimeInterval";
        public const string confiKey_MobileDashBoardMapViewRadius = "MobileDashBoardMapViewRadius";
        public const string confiKey_EarningNoteSupportUrl = "EarningNoteSupportUrl";
        public const string confiKey_MobileStripeKey = "MobileStripeKey";
        public const string confiKey_MobileDriverRegistrationLink = "MobileDriverRegistrationLink";
        #endregion

        #region APIEndpoints
        public class AppPackages
        {
            /// <summary>
            /// The production id is a prefix of the other two. StartsWith on Producation matches
            /// all three packages, while equality matches only production.
            /// </summary>
            public const string Development = "com.dranozo.app.dev";
            public const string QualityAssurance = "com.dranozo.app.qa";
            public const string Producation = "com.dranozo.app";
        }

        public class APIEndpoints
        {
            /// <summary>
            /// Each base ends in a slash. System.Uri joins a relative path onto a base without one
            /// by dropping the base's last segment, so removing the slash would cut off v1api.
            /// </summary>
            public const string DevelopmentURL = @"https://dev-api.example/v1api/";
            public const string QaURL = @"https://203.0.113.10:85/v1api/";
            public const string StagingURL = @"https://stage-api.example/v1api/";
            public const string PilotURL = @"https://pilot-driver-api.example/v1api/";
            public const string DemoURL = @"http://203.0.113.20:83/v1api/";
            public const string JalvaViaURL = @"https://pilot-partner-api.example/v1api/";
            public const string LiveURL = @"https://live-driver-api.example/v1api/";
            public const string BetaURL = @"https://beta-api.example/v1api/";
            public const string LoadTestUrl = @"https://loadtest-driver-api.example/v1api/";


            public const string LiveEventURL = @"https://live-events-api.example/v1api/";
            public const string DEVEventURL = @"https://dev-api.example/v1api/";
            public const string PilotEventURL = @"https://pilot-events-api.example/v1api/";
            public const string LoadtestEventURL = @"https://loadtest-events-api.example/v1api/";
            public const string StageEventURL = @"https://stage-events-api.example/v1api/";
            /// <summary>
            /// Location upload bases end in api/ rather than v1api/, so they take different
            /// relative paths from the endpoints above.
            /// </summary>
            public const string LocationUploadURL_Dev = @"https://dev-dtm.example/api/";
            public const string LocationUploadURL_Loadtest = @"https://qa-dtm.example/api/";
            public const string LocationUploadURL_Pilot = @"https://pilot-dtm.example/api/";
            public const string LocationUploadURL_Live = @"https://live-dtm.example/api/";
        }


        #endregion

        #region UserAction
        public static class UserAction
        {
            /// <summary>
            /// Free-text labels for user action logs. Some contain spaces, as in msgLogin and
            /// pinClick, so they are not identifiers.
            /// </summary>
            public const string scLogin = "LoginScreen";
            public const string scHome = "HomeScreen";
            public const string actionLogin = "Login";
            public const string msgLogin = "user login";

            public const string pinClick = "pin clicked";
        }
        #endregion

        #region Service Message (Sent by page => MessageCenter)
        /// <summary>
        /// Plain English message texts written as literals, not culture-dependent.
        /// </summary>
        public const string Error_FailedToLogin = "Failed to login";
        public const string TryAgain = "Oops something went wrong please try again";


        #region UI Messages
        /// <summary>
        /// Xamarin.Forms MessagingCenter delivers only to subscribers registered with the same
        /// message string and sender type. A mismatch fails silently with no callback. Distinct
        /// keys with similar values, such as DriverStatus and DriverDashboardDriverStatus, reach
        /// different subscribers.
        /// </summary>
        public const string serviceMsg_CallPclFunction = "CallPclFunction";
        public const string serviceMsg_UpdateOutForDeliveryJouerneyInfo = "OutForDeliveryJouerneyInfo";
        public const string serviceMsg_UpdateDashBoardDriverStatus = "DriverStatus";
        public const string serviceMsg_StorePinClick = "StorePinClick";
        public const string serviceMsg_MasterDetailPageMessage = "MasterDetailPageMessage";
        public const string serviceMsg_VoiceActionStartDelay = "VoiceActionStartDelay";
        public const string serviceMsg_DisposeMap = "DisposeMap";
        public const string serviceMsg_UpdateReturnOrderJouerneyInfo = "ReturnOrderJouerneyInfo";
        public const string serviceMsg_UpdateJobPickupJouerneyInfo = "UpdateJobPickupJouerneyInfo";
        public const string serviceMsg_UpdateSlotList = "UpdateSlotList";
        public const string serviceMsg_UpdateDriverLocation = "UpdateDriverLocation";
        public const string serviceMsg_UpdateDriverProfilePhoto = "UpdateDriverProfilePhoto";
        public const string serviceMsg_UpdateDriverDashBoardDriverStatus = "DriverDashboardDriverStatus";
        public const string serviceMsg_StartUpdateDriverLocation = "StartUpdateDriverLocation";
        public const string serviceMsg_StopUpdateDriverLocation = "StopUpdateDriverLocation";
        public const string serviceMsg_HideTimeSlotMenus = "HideTimeSlotMenus";
        public const string serviceMsg_SMSRecieved = "SmsRecieved";
        public const string serviceMsg_ClearAppCache = "ClearAppCache";
        public const string serviceMsg_BringAppBackGroundToForGround = "BringAppBackGroundToForGround";


        #endregion

        #region Order/job status code "Sent by azure notification"
        /// <summary>
        /// Job and order statuses share new, confirmed, out_for_delivery, delivered and cancelled,
        /// but not the return codes. A job's ReturnJob never equals OrderStatus_ReturnToStore's
        /// ReturnOrder.
        /// </summary>
        public const string JobStatus_New = "new";
        public const string JobStatus_Cancelled = "cancelled";
        public const string JobStatus_DriverReplaced = "DriverReplaced";
        public const string JobStatus_Confirmed = "confirmed";
        public const string JobStatus_OutFordelivery = "out_for_delivery";
        public const string JobStatus_Delivered = "delivered";
        public const string JobStatus_ReturnToStore = "ReturnJob";


        public const string OrderStatus_New = "new";
        public const string OrderStatus_Confirmed = "confirmed";
        /// <summary>
        /// Order statuses add picked and order_Ongoing; note the capital O inside order_Ongoing
        /// when comparing.
        /// </summary>
        public const string OrderStatus_Picked = "picked";
        public const string OrderStatus_OutForDelivery = "out_for_delivery";
        public const string OrderStatus_Ongoing = "order_Ongoing";
        public const string OrderStatus_Delivered = "delivered";
        public const string OrderStatus_ReturnToStore = "ReturnOrder";
        public const string OrderStatus_Cancelled = "cancelled";

        /// <summary>
        /// Slot statuses are PascalCase, while the slot operations below are lowercase; each must
        /// be compared with its own family.
        /// </summary>
        public const string SlotStatus_Open = "Open";
        public const string SlotStatus_Confirmed = "Confirmed";
        public const string SlotStatus_WaitingList = "WaitingList";
        public const string SlotStatus_Scheduled = "Scheduled";
        public const string SlotStatus_Available = "Available";
        public const string SlotStatus_Cancel = "Cancel";

        public const string SlotOpration_Alot = "alot";
        public const string SlotOpration_Cancel = "cancel";
        #endregion

        #region Event Keys "Sent by driver application"
        /// <summary>
        /// Several event keys equal status values (confirmed, out_for_delivery, delivered). A
        /// string alone does not say whether it is an event or a status, so the reader must know
        /// which field it came from.
        /// </summary>
        public const string EventKey_Confirmed = "confirmed";
        public const string EventKey_Rejected = "rejected_by_driver";
        public const string EventKey_Outfordelivery = "out_for_delivery";
        public const string EventKey_Delivered = "delivered";
        public const string EventKey_OrderPicked = "orderpicked";
        public const string EventKey_Dealynotification = "delaynotification";

        public const string EventKey_AbnormalTermination = "abnormaltermination";
        public const string EventKey_EnrouteToPickup = "enroute_to_pickup";
        public const string EventKey_ArrivedAtStore = "arrived_at_store";
        public const string EventKey_GeofenceAtPickup = "geofence_atpickup";
        public const string EventKey_GeofenceAtReturn = "geofence_atReturn";
        public const string EventKey_EnrouteToDelivery = "enroute_to_delivery";
        public const string EventKey_OrderExpired = "order_expired";
        public const string EventKey_CustomerRefused = "customer_refused";

        public const string EventKey_ReturnStarted = "return_started";
        public const string EventKey_ReturnEnrouteToStore = "return_enroute_to_store";
        public const string EventKey_ReturnAtStore = "return_at_store";
        public const string EventKey_ReturnDelivered = "return_delivered";
        public const string EventKey_DeliveryProofUploaded = "delivery_proof_uploaded";
        public const string EventKey_AppRecoveredFromCrash = "app_recovered_from_crash";

        public const string EventKey_DriverCancelPickup = "driver_cancelled_pickup";
        public const string EventKey_GeofenceCustomerDropoff = "geofence_customer_dropoff";
        public const string EventKey_AtDropoff = "at_dropoff";
        public const string EventKey_closeOrder = "close_order";
        public const string EventKey_DriverPickupNotReady = "pickup_not_ready";
        /// <summary>
        /// Login, logout and availability keys run words together without underscores, unlike most
        /// event keys here. Matching needs this exact form.
        /// </summary>
        public const string EventKey_driverLogin = "driverlogin";
        public const string EventKey_driverLogout = "driverlogout";
        public const string EventKey_driveravailable = "driveravailable";
        public const string EventKey_driverbusy = "driverbusy";
        public const string EventKey_DriverReplaced = "driver_replaced";
        public const string EventKey_EarlyDeliveryPrevented = "early_delivery_prevented";
        public const string EventKey_EarlyDeliveryAllowed = "early_delivery_allowed";

        #endregion

        #region Message used to comunicate (to/fro) from PCL<=>Native. Mainly to control native<=>pcl UI Interaction in android.  MessageCenter.BeginInvokeOnMainThread() => UI UPDATE REQUEST (Because PCL can only process request on backgroundthread)MessageCenter.GetLastestInstance.SubscribeMessage => Callback when request change on data.
        /// <summary>
        /// Keys passed between shared and platform code. As with the UI message keys, sender and
        /// subscriber must use the identical string.
        /// </summary>
        public const string MessageKey_StartCountDown = "StartCountDown";
        public const string MessageKey_StopCountDown = "StopCountDown";
        public const string MessageKey_DeliverAcceptCountDown = "DeliverAcceptCountDown";
        public const string MessageKey_ConfirmScheduleCountDown = "ConfirmScheduleCountDown";
        public const string MessageKey_StartWatingCountDown = "StartWatingCountDown";
        public const string MessageKey_StopWatingCountDown = "StopWatingCountDown";
        public const string MessageKey_JobCancelOrUpdate = "JobCancelOrUpdate";
        public const string MessageKey_EarlyDeliveryWatingCountDown = "EarlyDeliveryWatingCountDown";
        public const string MessageKey_DeliveryArriveCountDown = "DeliveryArriveCountDown";
        public const string MessageKey_GetParkingSlotInfo = "GetParkingSlotInfo";
        public const string MessageKey_CashOutProcessResponse = "CashOutProcessResponse";
        public const string MessageKey_SetDriverOffline = "SetDriverOffline";
        public const string MessageKey_StartLocationBeatsService = "StartLocationBeatsService";
        public const string MessageKey_StopLocationBeatsService = "StopLocationBeatsService";
        public const string MessageKey_CheckSMSPermission = "CheckSMSPermission";
        public const string MessageKey_OpenPermissionSetting = "OpenPermissionSetting";
        public const string MessageKey_Android_API29 = "Android_API29";
        public const string MessageKey_StartSmsRetriever = "StartSmsRetriever";
        /// <summary>
        /// The value is spelled GenrateAndroidHashKey, differently from the member name. Anything
        /// matching the literal must use the value.
        /// </summary>
        public const string MessageKey_GenerateAndroidHashKey = "GenrateAndroidHashKey";
        public const string MessageKey_AndroidHashKey = "AndroidHashKey";
        public const string MessageKey_AndroidOTP = "AndroidOTP";
        public const string MessageKey_EditProfileButtonUI = "EditProfileButtonUI";
        public const string MessageKey_DatePickerDate = "DatePickerDate";
        #endregion

        #endregion
        #region Service constants

        public const long LongRunningServiceID = 171;
        /// <summary>
        /// Stored state key in lowercase with underscores, separate from the Pascal-case preference
        /// keys above.
        /// </summary>
        public const string LOCATION_BEATS_SERVICE_STARTED_KEY = "has_service_been_started";

        /// <summary>
        /// An Intent reaches a service or receiver only when its action string matches exactly. The
        /// code that sends these actions and the filter or handler that accepts them must share
        /// these values.
        /// </summary>
        public const string ACTION_START_SERVICE = "DranozoApp.action.START_SERVICE";
        public const string ACTION_STOP_SERVICE = "DranozoApp.action.STOP_SERVICE";
        public const string ACTION_MAIN_ACTIVITY = "DranozoApp.action.MAIN_ACTIVITY";
        public const string ACTION_RESTART_TIMER = "DranozoApp.action.RESTART_TIMER";
        /// <summary>
        /// Kept distinct from NOTIFICATION_ID (10000 against 1000). On Android, posting a
        /// notification with an id already in use replaces that notification, so equal ids would
        /// let one hide the other.
        /// </summary>
        public const int SERVICE_RUNNING_NOTIFICATION_ID = 10000;
        /// <summary>
        /// Action string for the keep-alive broadcast; a receiver's intent filter must list this
        /// same value to get it.
        /// </summary>
        public const string BroadcastIntentFilter_keepAliveService = "com.xamarin.Broadcast";

        #endregion
    }
}
