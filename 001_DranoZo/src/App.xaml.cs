using System;
using System.Globalization;
using System.Threading.Tasks;
using DranoZo.Database;
using DranoZo.DependencyServices;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.Services.EventTrackerService;
using DranoZo.View;
using DranoZo.ViewModels;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DranoZo
{
    /// <summary>
    /// The Forms application. The platform head builds it with the database path; the state shared
    /// by pages, timers and services is kept in the static members below.
    /// </summary>
    public partial class App : Application
    {
        const string _strModuleName = "App";

        public static AppData Database;
        public static Driver CurrentDriver;
        public static ReleaseDetails ReleaseInfo;
        public static ConfigSettings AppConfigSetting;
        public static string AppLanguage = AppConfig.DefaultCulture;
        public static EventTracker EventTrackereventTracker;
        public static EventTracker eventTracker;

        public static AlaramHelper AcceptDeliveryTimer;
        public static AlaramHelper DeliveryWindowTimer;
        public static AlaramHelper EarlyDeliveryTimer;
        public static AlaramHelper ConfirmScheduleTimer;
        public static AlaramHelper AutoRefreshDeliveryTimer;

        public static Location UserCurrentLocation;
        public static PendingDeliveryData PendingDeliveryDetails;
        /// <summary>Set by the platform head from a tapped notification before the app starts.</summary>
        public static NotificationMessage NotificationMessageInfo;
        public static OngoingDelivery CurrentDilevery;
        public static OnGoingOrderViewModel OnGoingOrder;
        public static INavigation Inavigation;
        public static FreshChatPage FreshChatPopup;
        public static TimeSpan DeliveryRemaningTime;
        public static string OTP;
        public static int DriverSelectedRegionId;
        public static double heightScreen;

        public static bool IslocationPermissionAllow;
        public static bool IsLoginActionDone;
        public static bool IsFountainRegisterDriver;
        public static bool IsSyncJobList;
        public static bool UserBusyFlag;
        public static bool IsAppBackground;
        public static bool IsResumeDeliveryEventFired;
        public static bool IserRequestedDriverInvoice;
        public static bool IserRequestedFeedbackList;
        public static bool UserRequestedFeedbackList;
        public static bool IsDriverRestricted;

        public event EventHandler OnSleepHandler;
        public event EventHandler OnResumeHandler;

        public App(string dbPath)
        {
            InitializeComponent();
            // One database for the whole app: AppData.Instance (push handler, API queue) is the
            // same object as App.Database.
            Database = AppData.Instance = new AppData(dbPath);
            ReleaseInfo = new ReleaseDetails
            {
#if DEBUG
                Mode = AppConfig.DevRelease,
#else
                Mode = AppConfig.LiveRelease,
#endif
                Version = AppInfo.VersionString,
                BuildNumber = int.Parse(AppInfo.BuildString)
            };
            SetLanguage();
            EventTrackereventTracker = eventTracker = new EventTracker();

            CurrentDriver = Database.Driver.GetCurrentDataAsync().Result;
            if (CurrentDriver != null && !string.IsNullOrEmpty(CurrentDriver.DriverToken))
            {
                AppConfigSetting = new ConfigSettings().GetConfigSettingsFromLocalDB();
                PendingDeliveryDetails = GetPendingDelivery();
                MainPage = new NavigationPage(new MenuPage()) { BarBackgroundColor = Color.FromHex("#1B75BC"), BarTextColor = Color.White };
            }
            else
            {
                CurrentDriver = null;
                MainPage = new NavigationPage(new LoginPage());
            }
        }

        /// <summary>
        /// The language chosen on the settings page (stored as "Language"), else en-US, for the
        /// texts and the Accept-Language header.
        /// </summary>
        void SetLanguage()
        {
            try
            {
                string language = SecureStorage.GetAsync(AppConfig.PreferencesKey_Language).Result;
                AppLanguage = string.IsNullOrEmpty(language) ? AppConfig.DefaultCulture : language;
                var culture = new CultureInfo(AppLanguage);
                AppResources.Culture = culture;
                DependencyService.Get<ILocalize>()?.SetLocale(culture);
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// A delivery the signed-in driver left unfinished (app killed mid-delivery), with its job
        /// rebuilt from the saved details, so that the dashboard offers to resume it.
        /// </summary>
        static PendingDeliveryData GetPendingDelivery()
        {
            try
            {
                PendingDeliveryData pending = Database.OngoingDeliveryRepository.IsPendingDeliveryAvailable().Result;
                if (pending == null || !pending.IsPendingDeliveryAvailable || string.IsNullOrEmpty(pending.OngoingDeliveryData?.DeliveryDetails))
                    return null;
                pending.PendingJobViewModel = JsonConvert.DeserializeObject<JobViewModel>(pending.OngoingDeliveryData.DeliveryDetails);
                pending.DisplayResumePage = pending.PendingJobViewModel != null;
                return pending;
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
                return null;
            }
        }

        /// <summary>Keeps the restriction a feedback check found on the signed-in driver.</summary>
        public static Task Update_Driver_Is_Restricted(bool isRestricted, int feedbackId)
        {
            IsDriverRestricted = isRestricted;
            Common.Instance.WriteDriverActionLog(_strModuleName, nameof(Update_Driver_Is_Restricted), "Restricted : " + isRestricted, "FeedbackId : " + feedbackId);
            return Task.CompletedTask;
        }

        /// <summary>Copies the invoice check result onto the signed-in driver and saves it.</summary>
        public static async Task Update_Driver_Is_DriverInvoiceReportCheck_Response(DriverPaymentReportCheckResViewModel response)
        {
            if (response == null || CurrentDriver == null)
                return;
            IsDriverRestricted = response.IsDriverRestricted;
            CurrentDriver.DriverJobReportedToday = response.DriverJobReportedToday;
            CurrentDriver.JobAcceptanceRate = response.JobAcceptanceRate;
            await Database.Driver.UpdateAsync(CurrentDriver);
        }

        protected override void OnStart()
        {
            IsAppBackground = false;
        }

        protected override void OnSleep()
        {
            IsAppBackground = true;
            OnSleepHandler?.Invoke(this, EventArgs.Empty);
        }

        protected override void OnResume()
        {
            IsAppBackground = false;
            OnResumeHandler?.Invoke(this, EventArgs.Empty);
        }
    }
}
