using Acr.UserDialogs;
using DranoZo.DependencyServices;
using DranoZo.DependencyServices.Devices;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.ServiceMessages;
using DranoZo.Services;
using DranoZo.View;
using DranoZo.ViewModels;
using DranoZo.ViewPages;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DranoZo.Helper
{
    /// <summary>
    /// The helpers shared by every page: the driver action log and exception reports, config and
    /// lookup sync, the ongoing-delivery record and its resume, account-status routing, app update,
    /// support and chat links, and small conversions.
    /// </summary>
    public class Common
    {
        const string _strModuleName = "Common";
        const string _dateFormat = "yyyy-MM-dd HH:mm:ss";
        const string _dateFormatMilliseconds = "yyyy-MM-dd HH:mm:ss.fff";
        static readonly string[] _pickupScreens = { AppConfig.AppPage_StoreRoutePage, AppConfig.AppPage_ConfirmVehicleDetails, AppConfig.AppPage_PickUpPackagePage };
        static readonly string[] _returnScreens = { "OrderReturnReasonPage", "OrderReturnJourneyDetailsPage", AppConfig.AppPage_OrderReturnProofPage };
        static readonly string[] _paymentPages = { "PaymentSetUpPage", "YourBankInfo", "AddBankAccountPage", "AddDebitDetailsPage", "EditDailyPayPage", "AccountInfo", "EditYourInfo", "EditBankAccountInfo" };

        static readonly object syncRoot = new object();
        static volatile Common instance;
        // Set while an exception report is being sent, so a failure inside the report does not
        // report itself again.
        static int _sendingException;

        public static Common Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new Common();
                    }
                }
                return instance;
            }
        }

        public PushNotificationUtility PushNotificationHelper { get; } = new PushNotificationUtility();

        /// <summary>A week, Monday 00:00 to Sunday 23:59:59.</summary>
        public class WeekRange
        {
            public DateTime LastWeekStart { get; set; }
            public DateTime LastWeekEnd { get; set; }
        }

        /// <summary>The week before the current one.</summary>
        public static WeekRange ExpectedDate
        {
            get
            {
                DateTime start = Instance.GetPreviousWeekStartDate(Instance.GetCurrentWeekStartDate());
                return new WeekRange { LastWeekStart = start, LastWeekEnd = start.AddDays(7).AddSeconds(-1) };
            }
        }

        #region Logs and reports

        /// <summary>
        /// Keeps one line of what the driver did: in the DriverActionLog table (uploaded by
        /// UploadDriverLog) and in the platform log file (the API log file when isApiLog).
        /// </summary>
        public void WriteDriverActionLog(string moduleName, string methodName, string message, string extraInfo = "", bool isApiLog = false)
        {
            try
            {
                string time = ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);
                string line = string.Format("{0} {1}.{2}: {3} {4}", time, moduleName, methodName, message, extraInfo);
                WriteOutputLog(line);
                var fileLog = DependencyService.Get<IUserActionLog>();
                if (fileLog != null)
                {
                    if (isApiLog)
                        fileLog.WriteApiExcutionLog(line);
                    else
                        fileLog.WriteUserActionLog(line);
                }
                if (App.Database?.DriverActionLog != null)
                {
                    App.Database.DriverActionLog.InsertAsync(new DriverActionLog
                    {
                        DriverId = App.CurrentDriver == null ? 0 : App.CurrentDriver.Driverid,
                        ModuleName = moduleName,
                        MethodName = methodName,
                        Message = message,
                        ExtraInfo = extraInfo,
                        ActionDateTime = time
                    });
                }
            }
            catch (Exception ex)
            {
                WriteOutputLog("WriteDriverActionLog " + ex.Message);
            }
        }

        /// <summary>
        /// Reports an exception to the server (POST Exception) with where it happened. Never
        /// throws; a report that fails is only written to the output log.
        /// </summary>
        public void SendExceptionMail(string moduleName, Exception exception, string extraInfo = "", string filePath = "", string methodName = "", int lineNumber = 0)
        {
            WriteOutputLog("SendExceptionMail " + moduleName + " " + exception);
            if (exception == null || App.ReleaseInfo == null || Interlocked.Exchange(ref _sendingException, 1) == 1)
                return;
            try
            {
                var report = new
                {
                    DriverId = App.CurrentDriver == null ? 0 : App.CurrentDriver.Driverid,
                    ModuleName = moduleName,
                    MethodName = methodName,
                    FileName = filePath,
                    LineNumber = lineNumber,
                    ExceptionMessage = exception.Message,
                    StackTrace = exception.ToString(),
                    ExtraInfo = extraInfo,
                    App.ReleaseInfo.Platform,
                    AppVersion = App.ReleaseInfo.Version,
                    App.ReleaseInfo.BuildNumber,
                    ExceptionDateTime = ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow)
                };
                if (string.IsNullOrEmpty(RestService.Instance.ServerBaseUrl))
                    return;
                Task.Run(async () =>
                {
                    try { await RestService.Instance.SendExceptionMailAsync(report); }
                    catch (Exception ex) { WriteOutputLog("SendExceptionMail " + ex.Message); }
                });
            }
            catch (Exception ex)
            {
                WriteOutputLog("SendExceptionMail " + ex.Message);
            }
            finally
            {
                Interlocked.Exchange(ref _sendingException, 0);
            }
        }

        public void WriteOutputLog(string message)
        {
            System.Diagnostics.Debug.WriteLine(message);
        }

        /// <summary>An analytics event with one value.</summary>
        public void SendEventToFirebase(string eventName, string value)
        {
            try
            {
                DependencyService.Get<IFirebaseAnalytics>()?.SendEvent(eventName, "info", value ?? "");
            }
            catch (Exception ex)
            {
                WriteOutputLog("SendEventToFirebase " + ex.Message);
            }
        }

        /// <summary>The same analytics event once for each order of the job.</summary>
        public void SendMultipleEventToFirebase(JobViewModel jobViewModel, string eventName)
        {
            if (jobViewModel?.ListOfOrders == null)
                return;
            foreach (var order in jobViewModel.ListOfOrders.Where(o => o != null))
                SendEventToFirebase(eventName, "delivery_id: " + jobViewModel.JobId + " order_id: " + order.OrderID);
        }

        /// <summary>
        /// Sends the stored action log to the server (POST MobileLogHistory) when the driver's logs
        /// are tracked, and drops the rows the server took.
        /// </summary>
        public async Task UploadDriverLog()
        {
            try
            {
                Driver driver = App.CurrentDriver;
                if (driver == null || !(driver.LogsEnabled || driver.IsTrackDriverLog) || !EssentialHelper.Instance.IsNetworkAvailable())
                    return;
                List<DriverActionLog> logs = await App.Database.DriverActionLog.GetDriverActionLogListByDriverID(driver.Driverid);
                if (logs == null || logs.Count == 0)
                    return;
                var response = await RestService.Instance.PostDriverActionLog(logs);
                if (response != null && response.Status)
                    await App.Database.DriverActionLog.DeleteMultipleActionLog(logs);
            }
            catch (Exception ex)
            {
                SendExceptionMail(_strModuleName, ex);
            }
        }

        #endregion

        #region Device

        /// <summary>Sends this device's details (POST Device) after a login and keeps them.</summary>
        public async Task UploadDeviceInfo()
        {
            try
            {
                if (App.CurrentDriver == null)
                    return;
                DeviceInformation device = GetDeviceInformation();
                var response = await RestService.Instance.PostDeviceInFormation(App.CurrentDriver.Driverid.ToString(), device, App.CurrentDriver.DriverToken);
                if (response != null && response.Status)
                {
                    await App.Database.DeviceInformation.DeleteDeviceInformation();
                    await App.Database.DeviceInformation.InsertAsync(device);
                    await SecureStorage.SetAsync(AppConfig.PreferencesKey_LastUploadDeviceInfoDate, DateTime.UtcNow.ToString(_dateFormat, CultureInfo.InvariantCulture));
                }
            }
            catch (Exception ex)
            {
                SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>The dashboard's upload of the device details: at most once a day.</summary>
        public async Task UploadDeviceInformation()
        {
            string last = await SecureStorage.GetAsync(AppConfig.PreferencesKey_LastUploadDeviceInfoDate);
            if (DateTime.TryParseExact(last, _dateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime lastDate) && lastDate.Date == DateTime.UtcNow.Date)
                return;
            await UploadDeviceInfo();
        }

        DeviceInformation GetDeviceInformation()
        {
            string deviceId = SecureStorage.GetAsync("DeviceId").Result;
            if (string.IsNullOrEmpty(deviceId))
            {
                deviceId = Guid.NewGuid().ToString();
                SecureStorage.SetAsync("DeviceId", deviceId).Wait();
            }
            return new DeviceInformation
            {
                DeviceID = deviceId,
                Model = Device.Idiom.ToString(),
                Platform = App.ReleaseInfo?.Platform ?? Device.RuntimePlatform,
                OSVersion = Environment.OSVersion.VersionString,
                AppVersion = App.ReleaseInfo == null ? "" : App.ReleaseInfo.Version + " (" + App.ReleaseInfo.BuildNumber + ")",
                ExtraInfo = GetIPAddress()
            };
        }

        /// <summary>One line describing the device and the app build.</summary>
        public string GetDeviceInfo()
        {
            try
            {
                DeviceInformation device = GetDeviceInformation();
                return string.Format("Model : {0}, Platform : {1}, OS : {2}, App : {3}", device.Model, device.Platform, device.OSVersion, device.AppVersion);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        public string GetIPAddress()
        {
            try
            {
                return DependencyService.Get<IIpAddressManager>()?.GetIpAddress() ?? "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        public Task<bool> CheckInternetStatus()
        {
            return Task.FromResult(EssentialHelper.Instance.IsNetworkAvailable());
        }

        /// <summary>The push token this device registered with (NotificationSetting table).</summary>
        public NotificationSetting GetNotificationToken()
        {
            return App.Database.NotificationSetting.GetAppSettingsAsync().Result;
        }

        /// <summary>The push tags of the signed-in driver: the driver id.</summary>
        public List<string> GetTagList()
        {
            return App.CurrentDriver == null ? new List<string>() : new List<string> { App.CurrentDriver.Driverid.ToString() };
        }

        /// <summary>
        /// The location service's beat: sends the given position (else the last known one) to the
        /// tracking service, or only says the driver is awake when there is none.
        /// </summary>
        public async Task UpdateLocationAsync(Location position)
        {
            try
            {
                if (App.CurrentDriver == null)
                    return;
                Location location = position ?? App.UserCurrentLocation;
                if (location != null)
                {
                    App.UserCurrentLocation = location;
                    await RestService.Instance.DriverLocationServiceAsync(location.Latitude, location.Longitude);
                }
                else
                {
                    await RestService.Instance.NotifyServerDriverAwake();
                }
            }
            catch (Exception ex)
            {
                SendExceptionMail(_strModuleName, ex);
            }
        }

        #endregion

        #region Conversions

        public int ConvertStringToInt(string value)
        {
            return int.TryParse(value?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int result) ? result : 0;
        }

        public double ConvertToDouble(string value)
        {
            return double.TryParse(value?.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double result) ? result : 0;
        }

        /// <summary>Metres (as sent by the beacon) to miles with two decimals.</summary>
        public string ConvertMeterToMiles(string meters)
        {
            return (ConvertToDouble(meters) / 1609.344).ToString("0.##", CultureInfo.InvariantCulture);
        }

        /// <summary>A UTC time as the server takes it: "yyyy-MM-dd HH:mm:ss".</summary>
        public string ConvertUtcWithTimeZoneFormat(DateTime utcTime)
        {
            return utcTime.ToString(_dateFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>A UTC time with milliseconds: "yyyy-MM-dd HH:mm:ss.fff".</summary>
        public string ConvertUtcWithMillisecondTImeZoneFormat(DateTime utcTime)
        {
            return utcTime.ToString(_dateFormatMilliseconds, CultureInfo.InvariantCulture);
        }

        /// <summary>A UTC date-time string from the server read as a UTC DateTime (MinValue if unreadable).</summary>
        public DateTime ConvertTimeZoneDatetimeStringToDateTime(string value)
        {
            if (!string.IsNullOrEmpty(value) && DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime result))
                return DateTime.SpecifyKind(result, DateTimeKind.Utc);
            return DateTime.MinValue;
        }

        public DateTime ConvertUTCToLocalTimeZone(DateTime utcTime)
        {
            if (utcTime == DateTime.MinValue)
                return utcTime;
            return DateTime.SpecifyKind(utcTime, DateTimeKind.Utc).ToLocalTime();
        }

        public string JsonConvertSerializeObject(object value)
        {
            try
            {
                return JsonConvert.SerializeObject(value, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        public string SetStringFromObj(object value)
        {
            return value == null ? null : JsonConvert.SerializeObject(value);
        }

        public T GetObjFromString<T>(string value)
        {
            return string.IsNullOrEmpty(value) ? default(T) : JsonConvert.DeserializeObject<T>(value);
        }

        public Uri UrlToUri(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
                return null;
            url = url.Trim();
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
                return uri;
            return Uri.TryCreate("http://" + url, UriKind.Absolute, out uri) ? uri : null;
        }

        public async Task<byte[]> ConvertImageSourceToByteArray(ImageSource source)
        {
            if (source is FileImageSource file && File.Exists(file.File))
                return File.ReadAllBytes(file.File);
            if (source is StreamImageSource streamSource && streamSource.Stream != null)
            {
                using (Stream stream = await streamSource.Stream(CancellationToken.None))
                using (var memory = new MemoryStream())
                {
                    await stream.CopyToAsync(memory);
                    return memory.ToArray();
                }
            }
            return null;
        }

        #endregion

        #region Weeks (Monday to Sunday)

        public DateTime GetCurrentWeekStartDate()
        {
            DateTime today = DateTime.Today;
            return today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
        }

        public DateTime GetCurrentWeekEndDate()
        {
            return GetCurrentWeekStartDate().AddDays(7).AddSeconds(-1);
        }

        public DateTime GetNextWeekStartDate(DateTime weekStart)
        {
            return weekStart.Date.AddDays(7);
        }

        public DateTime GetNextWeekEndDate(DateTime weekStart)
        {
            return weekStart.Date.AddDays(14).AddSeconds(-1);
        }

        public DateTime GetPreviousWeekStartDate(DateTime weekStart)
        {
            return weekStart.Date.AddDays(-7);
        }

        public DateTime GetPreviousWeekEndDate(DateTime weekStart)
        {
            return weekStart.Date.AddSeconds(-1);
        }

        /// <summary>True when the week ending on weekEnd is the current week (or a later one).</summary>
        public bool IsCurrentWeek(DateTime weekEnd)
        {
            return weekEnd.Date >= GetCurrentWeekEndDate().Date;
        }

        public string GetWeekDateWithTimeZoneFormate(DateTime date)
        {
            return date.ToString(AppConfig.DateTimeFormat.YMDDateFormat, CultureInfo.InvariantCulture);
        }

        #endregion

        #region Server messages and resources

        /// <summary>The texts of the server's key messages: the resource text for each code, else the message.</summary>
        public string GetValueFromKeyMessage(List<ResponseMessage> messages)
        {
            if (messages == null)
                return string.Empty;
            return string.Join("\n", messages.Where(m => m != null)
                .Select(m => GetResourceText(m.Code, m.Message, m.Parameter))
                .Where(s => !string.IsNullOrEmpty(s)));
        }

        /// <summary>The texts of the server's errors: the resource text for each key, else the message.</summary>
        public string GetValueFromKeyError(List<Error> errors)
        {
            if (errors == null)
                return string.Empty;
            return string.Join("\n", errors.Where(e => e != null)
                .Select(e => string.IsNullOrEmpty(e.Message) ? GetResourceText(e.Key, "", null) : e.Message)
                .Where(s => !string.IsNullOrEmpty(s)));
        }

        string GetResourceText(string key, string fallback, string parameter)
        {
            string text = string.IsNullOrEmpty(key) ? null : AppResources.ResourceManager.GetString(key, AppResources.Culture);
            if (string.IsNullOrEmpty(text))
                return fallback;
            return string.IsNullOrEmpty(parameter) || !text.Contains("{0}") ? text : text.Replace("{0}", parameter);
        }

        /// <summary>The resource text of a key (the key itself when there is none).</summary>
        public string GetValueFromResourceKey(string key)
        {
            if (string.IsNullOrEmpty(key))
                return key;
            return AppResources.ResourceManager.GetString(key, AppResources.Culture) ?? key;
        }

        /// <summary>The resource key whose text is the given value (the value itself when none).</summary>
        public string GetKeyFromResourceValue(string value)
        {
            return FindResourceKey(value) ?? value;
        }

        public string GetResxNameByValue(string value)
        {
            return FindResourceKey(value) ?? value;
        }

        string FindResourceKey(string value)
        {
            if (string.IsNullOrEmpty(value))
                return null;
            foreach (CultureInfo culture in new[] { AppResources.Culture ?? CultureInfo.CurrentUICulture, CultureInfo.InvariantCulture })
            {
                var set = AppResources.ResourceManager.GetResourceSet(culture, true, true);
                if (set == null)
                    continue;
                foreach (DictionaryEntry entry in set)
                {
                    if (value.Equals(entry.Value as string))
                        return (string)entry.Key;
                }
            }
            return null;
        }

        public string GetLocationPermissionMessage()
        {
            return Device.RuntimePlatform == Device.iOS ? AppResources.LocationpermissionInstructioniOSMessage : AppResources.AndroidLocationPermissionMessage;
        }

        #endregion

        #region Config and lookups

        /// <summary>
        /// Reads the settings from the server (POST Configuration) into the ConfigSetting table and
        /// App.AppConfigSetting. Without an answer the stored settings are used.
        /// </summary>
        public async Task UpdateConfigSettingsAsync()
        {
            try
            {
                var response = await RestService.Instance.GetConfigSettings();
                if (response != null && response.Status && response.Result != null && response.Result.Count > 0)
                {
                    await App.Database.ConfigSetting.InsertAllAsync(response.Result);
                    await SecureStorage.SetAsync(AppConfig.PreferencesKey_LastConfigSettingUpdateDate, DateTime.UtcNow.ToString(_dateFormat, CultureInfo.InvariantCulture));
                }
                App.AppConfigSetting = new ConfigSettings().GetConfigSettingsFromLocalDB() ?? App.AppConfigSetting;
            }
            catch (Exception ex)
            {
                SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>Makes sure App.AppConfigSetting is loaded: from the table, else from the server.</summary>
        public async Task UpdateConfigSettingsVariableAsync()
        {
            if (App.AppConfigSetting == null)
                App.AppConfigSetting = new ConfigSettings().GetConfigSettingsFromLocalDB();
            if (App.AppConfigSetting == null)
                await UpdateConfigSettingsAsync();
        }

        /// <summary>A value kept in the device storage under the key ("0" when none).</summary>
        public string GetPreferenceConfig(string key)
        {
            string value = SecureStorage.GetAsync(key).Result;
            return string.IsNullOrEmpty(value) ? "0" : value;
        }

        /// <summary>The states: stored ones, fetched from the server when none are stored or when refresh.</summary>
        public async Task<List<State>> GetStateListAsync(bool isRefresh = false)
        {
            List<State> states = await App.Database.State.GetDataAsync();
            if (isRefresh || states == null || states.Count == 0)
            {
                var response = await RestService.Instance.GetStateListAsync();
                if (response != null && response.Status && response.Result != null)
                {
                    await App.Database.State.InsertAllAsync(response.Result);
                    states = response.Result;
                }
            }
            return states ?? new List<State>();
        }

        public string GetStateCode(State state)
        {
            return state == null ? "" : (string.IsNullOrEmpty(state.StateCode) ? state.StateName : state.StateCode);
        }

        /// <summary>Position in the state list of a state given by code or name (-1 when absent).</summary>
        public async Task<int> GetSelectedStateIndex(string state)
        {
            List<State> states = await GetStateListAsync();
            return states.FindIndex(s => string.Equals(s.StateCode, state, StringComparison.OrdinalIgnoreCase) || string.Equals(s.StateName, state, StringComparison.OrdinalIgnoreCase));
        }

        public async Task GetTimeZoneAsync(bool isRefresh)
        {
            try
            {
                var stored = await App.Database.TimeZone.GetDataAsync();
                if (!isRefresh && stored != null && stored.Count > 0)
                    return;
                var response = await RestService.Instance.GetTimeZoneListAsync();
                if (response != null && response.Status && response.Result != null)
                {
                    await App.Database.TimeZone.DeleteTimeZoneRecord();
                    await App.Database.TimeZone.InsertAllAsync(response.Result);
                }
            }
            catch (Exception ex)
            {
                SendExceptionMail(_strModuleName, ex);
            }
        }

        public async Task GetRegionAsync(bool isRefresh)
        {
            try
            {
                var stored = await App.Database.Region.GetDataAsync();
                if (!isRefresh && stored != null && stored.Count > 0)
                    return;
                var response = await RestService.Instance.GetRegionListAsync();
                if (response != null && response.Status && response.Result != null)
                {
                    await App.Database.Region.DeleteRegionRecord();
                    await App.Database.Region.InsertAllAsync(response.Result);
                }
            }
            catch (Exception ex)
            {
                SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>The return reasons: from the server when refresh (else stored first), kept in the table.</summary>
        public async Task<List<ReturnReason>> GetReturnReasonsAsync(bool isRefresh)
        {
            List<ReturnReason> reasons = null;
            try
            {
                reasons = await App.Database.ReturnReason.GetDataAsync();
                if (isRefresh || reasons == null || reasons.Count == 0)
                {
                    var response = await RestService.Instance.GetReturnReasonListAsync();
                    if (response != null && response.Status && response.Result != null)
                    {
                        await App.Database.ReturnReason.DeleteReturnReasonRecord();
                        await App.Database.ReturnReason.InsertAllAsync(response.Result);
                        reasons = response.Result;
                    }
                }
            }
            catch (Exception ex)
            {
                SendExceptionMail(_strModuleName, ex);
            }
            return reasons ?? new List<ReturnReason>();
        }

        public async Task<List<string>> GetVehicleTypeAsync()
        {
            await LoadVehicleOptionsAsync();
            return App.Database.VehicleOption.GetVehicleTypeList() ?? new List<string>();
        }

        public async Task<List<string>> GetVehicleColorAsync()
        {
            await LoadVehicleOptionsAsync();
            return App.Database.VehicleOption.GetVehicleColorList() ?? new List<string>();
        }

        /// <summary>Fetches the vehicle types and colours once and keeps them in the VehicleOption table.</summary>
        async Task LoadVehicleOptionsAsync()
        {
            try
            {
                var types = App.Database.VehicleOption.GetVehicleTypeList();
                var colors = App.Database.VehicleOption.GetVehicleColorList();
                if (types != null && types.Count > 0 && colors != null && colors.Count > 0)
                    return;
                string token = GetDriverToken();
                var typeResponse = await RestService.Instance.GetVehicleTypeListAsync(token);
                var colorResponse = await RestService.Instance.GetVehicleColorListAsync(token);
                if (typeResponse?.Result != null && colorResponse?.Result != null)
                    App.Database.VehicleOption.InsertVehicleOptionInfo(typeResponse.Result.ToList(), colorResponse.Result.ToList());
            }
            catch (Exception ex)
            {
                SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// The areas the driver chose (Area rows marked selected), else the areas stored on the
        /// signed-in driver at login.
        /// </summary>
        public List<AreaViewModel> GetDriverSelectedArea()
        {
            List<Area> areas = App.Database.Area.GetSelectedAreaAsync().Result ?? new List<Area>();
            if (areas.Count == 0 && !string.IsNullOrEmpty(App.CurrentDriver?.SelectedAreasObject))
                return GetObjFromString<List<AreaViewModel>>(App.CurrentDriver.SelectedAreasObject) ?? new List<AreaViewModel>();
            return areas.Select(a => new AreaViewModel { Areaid = a.AreaID.ToString(), AreaName = a.AreaName, Description = a.Description, Regionid = a.RegionId }).ToList();
        }

        public string GetDriverToken()
        {
            return App.CurrentDriver == null ? "" : App.CurrentDriver.DriverToken ?? "";
        }

        public bool GetDriverProfilePendingStatus()
        {
            Driver driver = App.CurrentDriver;
            if (driver == null)
                return false;
            string mobile = driver.MobileNo ?? driver.MobileNumber ?? driver.DriverPhone;
            return new[] { driver.FirstName, driver.LastName, driver.Email, mobile, driver.VehicleType, driver.VehicleMake, driver.VehicleModel, driver.VehicleColor, driver.VehicleLicensePlateNo }
                .All(v => !string.IsNullOrWhiteSpace(v));
        }

        #endregion

        #region Links, chat and update

        public string GetSupportUrl()
        {
            return App.AppConfigSetting?.SupportUrl ?? "";
        }

        public string GetBankTermsAndConditionsUrl()
        {
            return App.AppConfigSetting?.BankTermsAndConditionsUrl ?? "";
        }

        /// <summary>The chat page address for the driver, job, order and last event (empty without a chat base address).</summary>
        public string GetFreshChatUrl(int jobId, int orderId, string eventName)
        {
            string baseUrl = App.AppConfigSetting?.FreshChatBaseUrl;
            if (string.IsNullOrEmpty(baseUrl))
                return "";
            Driver driver = App.CurrentDriver;
            return string.Format("{0}{1}driverId={2}&driverName={3}&jobId={4}&orderId={5}&event={6}", baseUrl, baseUrl.Contains("?") ? "&" : "?",
                driver?.Driverid ?? 0, Uri.EscapeDataString(driver?.FullName ?? ""), jobId, orderId, Uri.EscapeDataString(eventName ?? ""));
        }

        /// <summary>Opens the chat page for the order (else the ongoing delivery) as a modal page.</summary>
        public void OpenChat(Orders order = null)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    OngoingDelivery ongoing = App.CurrentDilevery ?? App.Database.OngoingDeliveryRepository.GetPendingDeliveryDetails().Result;
                    int jobId = order?.JobID ?? ongoing?.DeliveryId ?? 0;
                    int orderId = order?.OrderID ?? ongoing?.CurrentOrderId ?? 0;
                    string url = GetFreshChatUrl(jobId, orderId, "chat");
                    if (App.FreshChatPopup == null)
                        App.FreshChatPopup = new FreshChatPage(url);
                    else
                        App.FreshChatPopup.LoadChatView(url);
                    if (App.Inavigation == null)
                        App.Inavigation = Application.Current.MainPage.Navigation;
                    if (!App.Inavigation.ModalStack.Contains(App.FreshChatPopup))
                        await App.Inavigation.PushModalAsync(App.FreshChatPopup);
                }
                catch (Exception ex)
                {
                    SendExceptionMail(_strModuleName, ex);
                }
            });
        }

        /// <summary>Turn-by-turn directions from the current position to the destination in the maps app.</summary>
        public void StartNavigationCurrentToDestination(string destination)
        {
            try
            {
                string url = string.Format("https://www.google.com/maps/dir/?api=1&origin={0}&destination={1}&travelmode=driving",
                    Uri.EscapeDataString(GetLatLongAddressString()), Uri.EscapeDataString(destination ?? ""));
                Launcher.OpenAsync(new Uri(url));
                WriteDriverActionLog(_strModuleName, nameof(StartNavigationCurrentToDestination), AppResources.StartNavigationActionLog, destination);
            }
            catch (Exception ex)
            {
                SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>The current position as "latitude,longitude" (empty when unknown).</summary>
        public string GetLatLongAddressString()
        {
            Location location = App.UserCurrentLocation;
            return location == null ? "" : string.Format(CultureInfo.InvariantCulture, "{0},{1}", location.Latitude, location.Longitude);
        }

        /// <summary>Copies the text to the clipboard and says so.</summary>
        public async Task<bool> HandellipboardGestureRecognizer(Label label, string text, bool isPickupAddress)
        {
            try
            {
                if (string.IsNullOrEmpty(text))
                    return false;
                await Clipboard.SetTextAsync(text);
                WriteDriverActionLog(_strModuleName, nameof(HandellipboardGestureRecognizer), "Copied " + (isPickupAddress ? "pickup" : "drop-off") + " text", text);
                DevicesHelper.Instance.ShowToasMessage(AppResources.MsgCopyText, 2000);
                return true;
            }
            catch (Exception ex)
            {
                SendExceptionMail(_strModuleName, ex);
                return false;
            }
        }

        /// <summary>
        /// Tells a driver whose build the server no longer accepts (406) to update, and opens the
        /// store. Returns true once the driver was sent to the store.
        /// </summary>
        public async Task<bool> ApplicationUpdateAlert(string message)
        {
            try
            {
                UserDialogs.Instance.HideLoading();
                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, string.IsNullOrEmpty(message) ? AppResources.UpdateAppMessage : message, AppResources.LabelUpdate);
                // Only the dashboard and the menu's check keep a download address; else the server is asked for it.
                string url = App.CurrentDriver?.AppUpdateUrl;
                if (string.IsNullOrEmpty(url))
                    url = (await RestService.Instance.UpdateApplicationVersionAsync())?.Result?.DownloadUrl;
                DevicesHelper.Instance.OpenAppStore(url ?? "");
                return true;
            }
            catch (Exception ex)
            {
                SendExceptionMail(_strModuleName, ex);
                return false;
            }
        }

        public Task<bool> ApplicationUpdateAlert(bool isForceUpdate)
        {
            return ApplicationUpdateAlert(AppResources.UpdateAppMessage);
        }

        /// <summary>
        /// Asks the server (MobileVersion/CheckUpdate) whether a newer build exists; offers it (or
        /// requires it when forced) and opens the store.
        /// </summary>
        public async Task CheckForAppUpdate(bool isShowLoading, bool isShowMessage)
        {
            try
            {
                if (isShowLoading)
                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                var response = await RestService.Instance.UpdateApplicationVersionAsync();
                UserDialogs.Instance.HideLoading();
                UpdateBuild build = response?.Result;
                if (build != null && build.UpdateAvaliable)
                {
                    if (App.CurrentDriver != null)
                    {
                        App.CurrentDriver.IsAppUpdateAvailable = true;
                        App.CurrentDriver.AppUpdateUrl = build.DownloadUrl;
                    }
                    bool update = true;
                    if (build.ForceUpdate)
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.UpdateAppMessage, AppResources.LabelUpdate);
                    else
                        update = await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.UpdateAppMessage, AppResources.LabelUpdate, AppResources.LabelCancel);
                    if (update)
                        DevicesHelper.Instance.OpenAppStore(build.DownloadUrl ?? "");
                }
                else if (isShowMessage && (response == null || !string.IsNullOrEmpty(response.Message)))
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, response == null ? AppResources.cannotConnectToServer : response.Message, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                SendExceptionMail(_strModuleName, ex);
            }
        }

        #endregion

        #region Pages

        /// <summary>Removes the first page of the given type name from the navigation stack, the one shown too.</summary>
        public void RemovePage(string pageName)
        {
            try
            {
                if (string.IsNullOrEmpty(pageName))
                    return;
                INavigation navigation = Application.Current.MainPage.Navigation;
                var stack = navigation.NavigationStack;
                var page = stack.FirstOrDefault(p => p.GetType().Name == pageName);
                if (page != null)
                    navigation.RemovePage(page);
            }
            catch (Exception ex)
            {
                SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>Drops the payout set-up pages left under a new PaymentSetUpPage, so back returns to the menu.</summary>
        public void RemoveUnwantedPage()
        {
            try
            {
                INavigation navigation = Application.Current.MainPage.Navigation;
                foreach (var page in navigation.NavigationStack.Where(p => _paymentPages.Contains(p.GetType().Name)).ToList())
                    navigation.RemovePage(page);
            }
            catch (Exception ex)
            {
                SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Removes the child at the index (a map being replaced). With isAndroidOnly it does so on
        /// Android only.
        /// </summary>
        public void RemoveChildViewFromStackLayout(StackLayout layout, int index, bool isAndroidOnly)
        {
            if (layout == null || (isAndroidOnly && Device.RuntimePlatform != Device.Android))
                return;
            if (index >= 0 && layout.Children.Count > index)
                layout.Children.RemoveAt(index);
        }

        public void RemoveChildViewFromStackLayout(StackLayout layout)
        {
            layout?.Children.Clear();
        }

        /// <summary>Lets go of the delivery maps and proof pictures once a delivery is done.</summary>
        public void ReleaseBitmapAndMapMemoery()
        {
            MessagingCenter.Send(new IntentMessage(), AppConfig.serviceMsg_DisposeMap);
            GC.Collect();
        }

        #endregion

        #region Pictures

        public Task<ImageSource> CatchProofImageAsync(string fileName, int width, int height)
        {
            return TakePhotoAsync(fileName, "StripeProof", 0, "");
        }

        public Task<ImageSource> CatchProfileImageFromCameraAsync(string fileName, int jobId, string orderId)
        {
            return TakePhotoAsync(fileName, "DriverProfile", jobId, orderId);
        }

        /// <summary>Takes a picture and keeps it in the Photo table under its name.</summary>
        async Task<ImageSource> TakePhotoAsync(string fileName, string imageType, int jobId, string orderId)
        {
            try
            {
                await CrossMedia.Current.Initialize();
                if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.AllowCameraPermissionMessage, AppResources.Ok);
                    return null;
                }
                return await StorePhotoAsync(fileName, imageType, jobId, orderId, AppConfig.AppPhotoDir);
            }
            catch (Exception ex)
            {
                SendExceptionMail(_strModuleName, ex);
                return null;
            }
        }

        /// <summary>Takes the picture into the given folder and keeps it in the Photo table; null when the user backs out.</summary>
        internal async Task<ImageSource> StorePhotoAsync(string fileName, string imageType, int jobId, string orderId, string directory)
        {
            var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions { Directory = directory, Name = fileName + ".jpg" });
            if (file == null)
                return null;
            string path = file.Path;
            file.Dispose();
            await App.Database.Photo.InsertAsync(new Photo
            {
                ImageId = fileName,
                ImageName = fileName,
                System_Name = fileName,
                ImagePath = path,
                ImageType = imageType,
                JobId = jobId,
                OrderId = orderId,
                DriverId = Convert.ToString(App.CurrentDriver?.Driverid),
                CreatedDate = DateTime.Now,
                UploadStatus = "Pending"
            });
            return ImageSource.FromFile(path);
        }

        #endregion

        #region Account

        /// <summary>
        /// The server no longer takes the driver's token (signed in elsewhere): drop the session
        /// and the stored delivery data and go back to the login page.
        /// </summary>
        public async Task LogOutUserAfterTokenChanged()
        {
            try
            {
                WriteDriverActionLog(_strModuleName, nameof(LogOutUserAfterTokenChanged), "Token changed, driver logged out");
                UpdateDriverLocationBeconTimer.Instance.StopLocationBeconTimer();
                DriverGpsLocationBeatsTimer.Instance.StopLocationBeconTimer();
                AutoRefreshDeliveriesTimer.Instance.StopAutoRefreshDeliveryTimer();
                App.AutoRefreshDeliveryTimer?.Stop();
                await App.Database.Job.DeleteJobRecord();
                await App.Database.JobEvent.DeleteEventsRecord();
                await App.Database.PickupPoint.DeletePickupPointRecord();
                await App.Database.Order.DeleteOrderRecord();
                await App.Database.OngoingDeliveryRepository.DeleteOngoingDeliveryRecord();
                await App.Database.AcceptedDelivery.DeleteAllAcceptedDel();
                await App.Database.Driver.DeleteDriverRecord();
                try
                {
                    var notificationService = DependencyService.Get<INotificationService>();
                    if (notificationService != null)
                        await notificationService.UnRegisterNotificationHub();
                }
                catch (Exception ex)
                {
                    WriteOutputLog("UnRegisterNotificationHub " + ex.Message);
                }
                MessagingCenter.Send(new IntentMessage(), AppConfig.MessageKey_StopLocationBeatsService);
                App.AppConfigSetting = null;
                App.CurrentDriver = null;
                App.PendingDeliveryDetails = null;
                App.CurrentDilevery = null;
                App.OnGoingOrder = null;
                Device.BeginInvokeOnMainThread(() =>
                {
                    UserDialogs.Instance.HideLoading();
                    Application.Current.MainPage = new NavigationPage(new LoginPage());
                });
            }
            catch (Exception ex)
            {
                SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// The driver's payout account state (PaymentInformation/GetDriverForStripeNotification)
        /// decides the page: the payout set-up page, and on top of it the verification popup while
        /// the account is unverified.
        /// </summary>
        public async Task GetActionOnDriverAccountStatus(NotificationMessage notification = null)
        {
            try
            {
                if (App.CurrentDriver == null)
                    return;
                if (!EssentialHelper.Instance.IsNetworkAvailable())
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                    return;
                }
                WriteDriverActionLog(_strModuleName, nameof(GetActionOnDriverAccountStatus), "Account status", notification == null ? "" : JsonConvertSerializeObject(notification));
                var response = await RestService.Instance.GetDriverStripeNotificationDetails();
                UserDialogs.Instance.HideLoading();
                if (response == null)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.cannotConnectToServer, AppResources.Ok);
                }
                else if (response.StatusCode == AppConfig.Statuscode_UnauthorizedUser)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.TokenExpiredMessage, AppResources.Ok);
                    await LogOutUserAfterTokenChanged();
                }
                else if (response.StatusCode == AppConfig.Statuscode_InvalidAppVersion)
                {
                    await ApplicationUpdateAlert(response.Message);
                }
                else if (response.Status && response.Result != null)
                {
                    DriverStripeNotification account = response.Result;
                    await Application.Current.MainPage.Navigation.PushAsync(new PaymentSetUpPage(account));
                    if (!string.IsNullOrEmpty(account.StripeAccountId) && "unverified".Equals(account.VerificationStatus, StringComparison.OrdinalIgnoreCase))
                    {
                        Page main = Application.Current.MainPage;
                        await PopupNavigation.Instance.PushAsync(new VerifyBankingPopup(account, (int)main.Width, (int)main.Height));
                    }
                }
                else
                {
                    string message = GetValueFromKeyError(response.Errors);
                    if (string.IsNullOrEmpty(message))
                        message = GetValueFromKeyMessage(response.KeyMessage);
                    if (string.IsNullOrEmpty(message))
                        message = string.IsNullOrEmpty(response.Message) ? AppResources.cannotConnectToServer : response.Message;
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, message, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                SendExceptionMail(_strModuleName, ex);
            }
        }

        #endregion

        #region Deliveries

        /// <summary>
        /// Saves where the driver is in the delivery (the page to resume on, the job with its
        /// orders and the proof entered so far) in the OngoingDelivery table, one row per driver.
        /// </summary>
        public async Task SetOngoingDeliveryDetails(JobViewModel jobViewModel, string currentUIScreen, List<Orders> orders,
            bool isCurrentOrderComplete = false, bool isDeliveryComplete = false, bool isBeconServiceRunning = false, bool isOrderExpired = false,
            int currentOrderId = -1, string lastLat = "", string lastLon = "", string edtComment = "", string ratingCount = "",
            string exceptionalEvent = "", byte[] signatureImageByte = null, DateTime deliveryReciverAge = default(DateTime), string returnCodeText = "")
        {
            try
            {
                if (jobViewModel == null || App.CurrentDriver == null)
                    return;
                if (orders != null)
                    jobViewModel.ListOfOrders = orders;
                OngoingDelivery stored = await App.Database.OngoingDeliveryRepository.GetPendingDeliveryDetails();
                if (stored != null && stored.DeliveryId != jobViewModel.JobIdInt)
                {
                    await App.Database.OngoingDeliveryRepository.DeleteOngoingDeliveryRecord();
                    stored = null;
                }
                List<Orders> list = orders ?? new List<Orders>();
                Orders current = list.FirstOrDefault(o => o != null && o.Status != AppConfig.OrderStatus_Delivered && o.Status != AppConfig.OrderStatus_Cancelled && o.Status != AppConfig.OrderStatus_ReturnToStore);
                var ongoing = new OngoingDelivery
                {
                    DriverId = App.CurrentDriver.Driverid,
                    DeliveryId = jobViewModel.JobIdInt,
                    CurrentOrderId = currentOrderId >= 0 ? currentOrderId : (current?.OrderID ?? stored?.CurrentOrderId ?? 0),
                    CurrentUIScreen = currentUIScreen,
                    DeliveryDetails = JsonConvertSerializeObject(jobViewModel),
                    IsCurrentOrderComplete = isCurrentOrderComplete,
                    IsDeliveryComplete = isDeliveryComplete,
                    IsBeconServiceRunning = isBeconServiceRunning,
                    IsOrderExpired = isOrderExpired,
                    OrderCount = list.Count,
                    CompleteOrderCount = list.Count(o => o != null && o.Status == AppConfig.OrderStatus_Delivered),
                    IsDeliveryJourneyStart = !_pickupScreens.Contains(currentUIScreen),
                    DeliveryStartTime = stored == null ? DateTime.UtcNow : stored.DeliveryStartTime,
                    DeliveryEndTime = isDeliveryComplete ? DateTime.UtcNow : default(DateTime),
                    LastLat = lastLat,
                    LastLon = lastLon,
                    EdtComment = edtComment,
                    RatingCount = ratingCount,
                    ExceptionalEvant = exceptionalEvent,
                    SignatureImageByte = signatureImageByte ?? stored?.SignatureImageByte,
                    DeliveryReciverAge = deliveryReciverAge,
                    IsAboveLegalAge = stored != null && stored.IsAboveLegalAge,
                    ReturnSelectedReasonString = string.IsNullOrEmpty(returnCodeText) ? stored?.ReturnSelectedReasonString : returnCodeText
                };
                // A finished job leaves nothing to resume, and the driver is no longer in a job.
                if (isDeliveryComplete)
                    await App.Database.OngoingDeliveryRepository.DeleteOngoingDeliveryRecord();
                else
                    await App.Database.OngoingDeliveryRepository.InsertAsync(ongoing);
                App.CurrentDilevery = ongoing;
            }
            catch (Exception ex)
            {
                SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>Keeps the receiver's legal-age answer (or a proof upload's success) on the ongoing delivery.</summary>
        public void SetOngoingDeliveryDetails(bool isAboveLegalAge)
        {
            UpdateOngoingDelivery(o => o.IsAboveLegalAge = isAboveLegalAge);
        }

        /// <summary>Keeps the signature drawn so far (null when cleared) on the ongoing delivery.</summary>
        public void SetOngoingDeliveryDetails(byte[] signatureImageByte)
        {
            UpdateOngoingDelivery(o => o.SignatureImageByte = signatureImageByte);
        }

        void UpdateOngoingDelivery(Action<OngoingDelivery> change)
        {
            try
            {
                OngoingDelivery ongoing = App.Database.OngoingDeliveryRepository.GetPendingDeliveryDetails().Result;
                if (ongoing == null)
                    return;
                change(ongoing);
                App.Database.OngoingDeliveryRepository.UpdateAsync(ongoing).Wait();
                App.CurrentDilevery = ongoing;
            }
            catch (Exception ex)
            {
                SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>True when the saved screen is past the pickup (the orders are on board).</summary>
        public bool IsOrderPicked(string currentUIScreen)
        {
            return !string.IsNullOrEmpty(currentUIScreen) && !_pickupScreens.Contains(currentUIScreen);
        }

        /// <summary>True when the saved screen belongs to returning an order to the store.</summary>
        public bool IsOrderReturned(string currentUIScreen)
        {
            return _returnScreens.Contains(currentUIScreen);
        }

        /// <summary>
        /// Once per start: a delivery left unfinished opens the page that offers to resume it.
        /// Returns true when that page was opened.
        /// </summary>
        public async Task<bool> PendingDeliveryAlert(PendingDeliveryData pendingDelivery)
        {
            try
            {
                if (pendingDelivery == null || !pendingDelivery.IsPendingDeliveryAvailable || !pendingDelivery.DisplayResumePage
                    || pendingDelivery.PendingJobViewModel == null || pendingDelivery.OngoingDeliveryData == null)
                    return false;
                pendingDelivery.DisplayResumePage = false;
                OngoingDelivery ongoing = pendingDelivery.OngoingDeliveryData;
                WriteDriverActionLog(_strModuleName, nameof(PendingDeliveryAlert), "Pending delivery found", "JobId : " + ongoing.DeliveryId + " Screen : " + ongoing.CurrentUIScreen);
                await Application.Current.MainPage.Navigation.PushAsync(new OrderTerminatePage(pendingDelivery.PendingJobViewModel, ongoing, ongoing.CurrentOrderId));
                return true;
            }
            catch (Exception ex)
            {
                SendExceptionMail(_strModuleName, ex);
                return false;
            }
        }

        /// <summary>
        /// Opens the page saved for the interrupted delivery, with the orders saved with it (else the stored Order rows), and
        /// restarts the delivery beacon when it was running. False for an unknown screen.
        /// </summary>
        public async Task<bool> ResumePage(string currentUIScreen, JobViewModel jobViewModel, bool isEnrouteToDeliveryBeconRunning, bool isOrderExpired, OngoingDelivery ongoing)
        {
            try
            {
                if (jobViewModel == null || ongoing == null)
                    return false;
                if (jobViewModel.ListOfOrders == null || jobViewModel.ListOfOrders.Count == 0)
                    jobViewModel.ListOfOrders = await App.Database.Order.GetOrderListByJobId(jobViewModel.JobIdInt);
                Orders first = jobViewModel.ListOfOrders?.FirstOrDefault();
                string storeAddress = first == null ? "" : (first.PickupLatitude != 0 && first.PickupLongitude != 0
                    ? string.Format(CultureInfo.InvariantCulture, "{0},{1}", first.PickupLatitude, first.PickupLongitude) : first.PickupAddress);
                Page page;
                switch (currentUIScreen)
                {
                    case AppConfig.AppPage_StoreRoutePage: page = new StoreRoutePage(jobViewModel, storeAddress, true); break;
                    case AppConfig.AppPage_ConfirmVehicleDetails: page = new ConfirmVehicleDetailsPage(jobViewModel, storeAddress, true); break;
                    case AppConfig.AppPage_PickUpPackagePage: page = new JobPickUpPage(jobViewModel, true); break;
                    case AppConfig.AppPage_OrderDetailsPage: page = new OrderDetailsPage(jobViewModel, true); break;
                    case AppConfig.AppPage_OrderProofPage:
                        page = new OrderDropConfirmationPage(jobViewModel, ongoing.LastLat, ongoing.LastLon, ongoing.EdtComment, ongoing.RatingCount,
                            ongoing.ExceptionalEvant, ongoing.SignatureImageByte, ongoing.DeliveryReciverAge, ongoing.IsAboveLegalAge);
                        break;
                    case AppConfig.AppPage_OrderReturnProofPage: page = new OrderReturnToStorePage(jobViewModel); break;
                    case AppConfig.AppPage_ThankyouPage: page = new ThankYouPage(jobViewModel); break;
                    case "OrderReturnReasonPage": page = new OrderReturnReasonPage(jobViewModel, ongoing.CurrentOrderId, isOrderExpired, "", ongoing.ReturnSelectedReasonString ?? ""); break;
                    case "OrderReturnJourneyDetailsPage": page = new OrderReturnJourneyDetailsPage(jobViewModel, ongoing.CurrentOrderId); break;
                    default: return false;
                }
                if (isEnrouteToDeliveryBeconRunning)
                    UpdateDriverLocationBeconTimer.Instance.StartLocationBeconTimer(jobViewModel, App.IslocationPermissionAllow);
                App.CurrentDilevery = ongoing;
                await Application.Current.MainPage.Navigation.PushAsync(page);
                return true;
            }
            catch (Exception ex)
            {
                SendExceptionMail(_strModuleName, ex);
                return false;
            }
        }

        /// <summary>
        /// The job's orders read again, only when the server's count is above the orders held;
        /// null otherwise, so the orders held (and labelled by the page) stay.
        /// </summary>
        public async Task<List<Orders>> IsNewOrderAvailable(JobViewModel jobViewModel, int orderCount)
        {
            if (orderCount <= (jobViewModel?.ListOfOrders?.Count ?? 0))
                return null;
            return await ReadJobOrders(jobViewModel, orderCount);
        }

        /// <summary>
        /// Reads the job again from the server (GET Jobs/{id}); when it has orders, they are stored
        /// and the job's stored orders are returned. Null when the job could not be read.
        /// </summary>
        async Task<List<Orders>> ReadJobOrders(JobViewModel jobViewModel, int orderCount)
        {
            try
            {
                if (jobViewModel == null || App.CurrentDriver == null)
                    return null;
                var response = await RestService.Instance.GetJobByIdAsync(jobViewModel.JobId, App.CurrentDriver.DriverToken);
                if (response == null || response.Result == null || response.Result.Orders == null)
                    return null;
                WriteDriverActionLog(_strModuleName, nameof(IsNewOrderAvailable), "Orders on server : " + response.Result.Orders.Count, "Expected : " + orderCount);
                for (int i = 0; i < response.Result.Orders.Count; i++)
                {
                    OrderViewModel order = response.Result.Orders[i];
                    order.InsertOrderInfo_InLocalDb(order, jobViewModel.JobIdInt, i);
                }
                var orders = await App.Database.Order.GetOrderListByJobId(jobViewModel.JobIdInt);
                // The customers' masked numbers come with the job's events, not with the job: keep those already known.
                foreach (var o in orders ?? new List<Orders>())
                {
                    o.CustomerMaskPhoneNumber = o.CustomerMaskPhoneNumber ?? jobViewModel.ListOfOrders?.FirstOrDefault(x => x.OrderID == o.OrderID)?.CustomerMaskPhoneNumber;
                    // Each order shows the job's window, as the job list and the order list label them.
                    o.LblDeliveryWindowStartAt = jobViewModel.JobStart;
                    o.LblDeliveryWindowEndtAt = jobViewModel.JobEnd;
                }
                return orders;
            }
            catch (Exception ex)
            {
                SendExceptionMail(_strModuleName, ex);
                return null;
            }
        }

        /// <summary>
        /// After a cancellation: shows the message, reads the job's orders again and, when asked,
        /// drops the cancelled ones. Null when nothing could be read.
        /// </summary>
        public async Task<List<Orders>> fetcheNewOrder(JobViewModel jobViewModel, bool isShowMessage, bool isRemoveCancelledOrders, string message, bool isShowLoading = true)
        {
            try
            {
                if (isShowMessage && !string.IsNullOrEmpty(message))
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, message, AppResources.Ok);
                if (isShowLoading)
                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                List<Orders> orders = await ReadJobOrders(jobViewModel, jobViewModel?.ListOfOrders?.Count ?? 0);
                if (orders != null && isRemoveCancelledOrders)
                {
                    var cancelled = orders.Where(o => o.Status == AppConfig.OrderStatus_Cancelled).ToList();
                    if (cancelled.Count > 0)
                        await App.Database.Order.DeleteOrderListAsync(cancelled);
                    orders = orders.Except(cancelled).ToList();
                }
                return orders;
            }
            catch (Exception ex)
            {
                SendExceptionMail(_strModuleName, ex);
                return null;
            }
            finally
            {
                if (isShowLoading)
                    UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>Sets each order's display texts (customer label, note, partner id) for the pickup lists.</summary>
        public void UpdateOrderItem(List<Orders> orders)
        {
            if (orders == null)
                return;
            var orderViewModel = new OrderViewModel();
            for (int i = 0; i < orders.Count; i++)
            {
                Orders order = orders[i];
                if (order == null)
                    continue;
                order.CustomerFirstNameWithTitle = string.Format("{0} {1}: {2}", AppResources.JobPickupPageCustomer, i + 1, order.CustomeName_LastInitialName);
                if (!string.IsNullOrEmpty(order.StrPickupItems))
                {
                    order.PickupItemsList = JsonConvert.DeserializeObject<List<PickupItem>>(order.StrPickupItems);
                    order.PickupItemsList.ForEach(item => item.IsChecked = true);
                }
                if (!string.IsNullOrEmpty(order.MerchantNote))
                {
                    var notes = orderViewModel.GetNotes(order.MerchantNote).Where(n => !string.IsNullOrEmpty(n.value)).Select(n => " " + n.value);
                    order.Note = AppResources.JobPickupPageNote + string.Concat(notes);
                }
                order.PartnerIDLable = AppResources.JobPickupPageOrder + " #: " + order.PartnerOrderId;
            }
        }

        /// <summary>
        /// Puts the customers' masked phone numbers (JSON list of {OrderId, CustomerNumber}, or one
        /// number for every order) on the job's orders and stores them.
        /// </summary>
        public void GetCustomerMaskNumber(string maskNumbers, JobViewModel jobViewModel)
        {
            try
            {
                if (string.IsNullOrEmpty(maskNumbers) || jobViewModel?.ListOfOrders == null)
                    return;
                List<MaskNumber> numbers = maskNumbers.TrimStart().StartsWith("[")
                    ? JsonConvert.DeserializeObject<List<MaskNumber>>(maskNumbers)
                    : null;
                foreach (Orders order in jobViewModel.ListOfOrders.Where(o => o != null))
                {
                    string number = numbers == null ? maskNumbers
                        : numbers.FirstOrDefault(n => n.OrderId == order.OrderID.ToString())?.CustomerNumber;
                    if (!string.IsNullOrEmpty(number))
                        order.CustomerMaskPhoneNumber = number;
                }
                App.Database.Order.InsertEntitiesAsync(jobViewModel.ListOfOrders);
            }
            catch (Exception ex)
            {
                SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>The driver's pay for the finished job (Jobs/GetDriverFeesFromJobId), null when unknown.</summary>
        public async Task<DriverFees> LoadDeliveryFees(ResponseViewModel<JobEventResponseViewModel> eventResponse, string jobId)
        {
            try
            {
                var response = await RestService.Instance.GetDriverFeesByJobId(jobId);
                return response != null && response.Status ? response.Result : null;
            }
            catch (Exception ex)
            {
                SendExceptionMail(_strModuleName, ex);
                return null;
            }
        }

        /// <summary>
        /// On Android, an offer that arrived while the app was in the background (AcceptedDelivery
        /// table) is shown when the app comes back, unless the driver is in a delivery or another
        /// offer is open.
        /// </summary>
        public async Task CheckForNewDeliveryArriveForAndroid()
        {
            try
            {
                if (App.CurrentDriver == null || App.Database.OngoingDeliveryRepository.IsDriverInJob() || !PushNotificationHelper.IsShowPopup())
                    return;
                AcceptedDelivery delivery = await App.Database.AcceptedDelivery.GetAvailableDelivery();
                if (delivery == null)
                    return;
                await App.Database.AcceptedDelivery.DeleteAllAcceptedDel();
                Device.BeginInvokeOnMainThread(async () => await PopupNavigation.Instance.PushAsync(new NewDeliveryArrive(delivery)));
            }
            catch (Exception ex)
            {
                SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>The highest order id stored on the device (0 when none).</summary>
        public int LastOrderId()
        {
            var orders = App.Database.Order.GetDataAsync().Result;
            return orders == null || orders.Count == 0 ? 0 : orders.Max(o => o.OrderID);
        }

        #endregion

        #region Feedback

        /// <summary>No endpoint lists feedback requests for the driver, so there are none pending.</summary>
        public Task<List<RequestedFeedback>> GetRequestedFeedbackList()
        {
            return Task.FromResult(new List<RequestedFeedback>());
        }

        /// <summary>
        /// The rating in a feedback explanation: Key is the rating, or 6 for a "&gt; n" rating;
        /// Value is the number given.
        /// </summary>
        public KeyValuePair<int, int> ConvertFeedbackJson(string explanation)
        {
            if (string.IsNullOrEmpty(explanation))
                return new KeyValuePair<int, int>(0, 0);
            Match number = Regex.Match(explanation, @"\d+");
            int value = number.Success ? int.Parse(number.Value, CultureInfo.InvariantCulture) : 0;
            return new KeyValuePair<int, int>(explanation.Contains(">") ? 6 : value, value);
        }

        public string GetFeedbackStringById(string feedbackTags)
        {
            return JsonConvertSerializeObject(new { FeedbackTags = feedbackTags ?? "" });
        }

        public string GetFeedbackMessageToDisplay(int ratingKey)
        {
            return ratingKey == 6 ? AppResources.LowAcceptanceRateRestricted : AppResources.ThankyouTitle;
        }

        #endregion
    }
}
