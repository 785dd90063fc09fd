/*
 * Reports the logged-in driver's coordinates to the back office at a set interval through
 * RestService.UpdateDriverCurrentLocation. StartLocationBeconTimer reads the interval from
 * App.AppConfigSetting with SetBeconTimeInterval and builds an AlaramHelper whose callback is
 * UpdateDriverBeconData. That callback passes the work to UpdateLocation on a background task
 * unless the driver is in an ongoing job. On iOS the location comes from App.UserCurrentLocation;
 * on other platforms it comes from GeoEssentials. The timer is private to this singleton, so
 * StopLocationBeconTimer is the only shown way to end it.
 */
using DranoZo.Helper;
using DranoZo.Helper.Geolocalisation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DranoZo.Services
{
    public class DriverGpsLocationBeatsTimer
    {
        private const string _strModuleName = "DriverGpsLocationBeatsTimer";
        private AlaramHelper _driverGpsPositionTimer { get; set; }
        /// <summary>
        /// Interval in seconds; 30 until SetBeconTimeInterval overwrites it from the app settings.
        /// </summary>
        private double _beconTime = 30;
        /// <summary>
        /// Both flags stay true here and are passed unchanged to AlaramHelper at every start.
        /// </summary>
        public bool _isRepetingTimer = true;
        private bool _isInvokeActionFromStart = true;
        private int driverId;
        private static volatile DriverGpsLocationBeatsTimer _instance;
        private static object _syncRoot = new Object();

        Dictionary<string, string> errorProperties;

        public DriverGpsLocationBeatsTimer()
        {
            // Holds the app version and build number under one fixed key, built once when the
            // singleton is created.
            errorProperties = new Dictionary<string, string>();
            errorProperties.Add("EventBeconTimer :: App version ", App.ReleaseInfo.Version + " || " + App.ReleaseInfo.BuildNumber.ToString());
        }

        public static DriverGpsLocationBeatsTimer Instance
        {
            get
            {
                // Double-checked locking: only the first caller that finds no instance under the
                // lock creates one; volatile makes it visible to other threads.
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new DriverGpsLocationBeatsTimer();
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Method Name :     StartLocationBeconTimer()
        /// Purpose     :     Start location updating timer when driver logged in
        /// </summary>
        /// <param name="none"></param>
        /// <returns>none</returns>
        public void StartLocationBeconTimer()
        {
            try
            {
                bool IsDriverLoggedIn = App.CurrentDriver != null && App.CurrentDriver.Driverid > 0;
                // True when there is no timer or it is inactive, that is, when a new timer may be
                // created.
                bool IsTimerRunning = (_driverGpsPositionTimer == null || !_driverGpsPositionTimer.IsTimerActive);
                bool IsDriverRecordAvailable = App.CurrentDriver != null && !string.IsNullOrEmpty(App.CurrentDriver.DriverServiceBaseUrl);
                // Starting also needs a driver with a positive id and a non-empty
                // DriverServiceBaseUrl; otherwise nothing happens and a later call can try again.
                if (IsTimerRunning && IsDriverLoggedIn && IsDriverRecordAvailable)
                {
                    // The interval is read just before the timer is built, so a changed setting
                    // takes effect only at the next start after a stop.
                    SetBeconTimeInterval();
                    _driverGpsPositionTimer = new AlaramHelper(TimeSpan.FromSeconds(_beconTime), UpdateDriverBeconData, _isRepetingTimer, _isInvokeActionFromStart);
                    _driverGpsPositionTimer.Start();
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Method Name :     StopLocationBeconTimer()
        /// Purpose     :     Stop location updating timer
        /// </summary>
        /// <param name="none"></param>
        /// <returns>none</returns>
        public void StopLocationBeconTimer()
        {
            try
            {
                if (_driverGpsPositionTimer != null)
                {
                    _driverGpsPositionTimer.Stop();
                    // After this, any callback that still runs finds the field null and skips the
                    // upload.
                    _driverGpsPositionTimer = null;
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Method Name :     UpdateDriverBeconData()
        /// Purpose     :     Update lat long in backoffice every time.
        /// </summary>
        /// <param name="none"></param>
        /// <returns>none</returns>
        public void UpdateDriverBeconData()
        {
            // Uploads are skipped while the local OngoingDeliveryRepository reports the driver in
            // a job; the timer keeps running.
            bool IsInJob = App.Database.OngoingDeliveryRepository.IsDriverInJob();
            if (_driverGpsPositionTimer != null && !IsInJob)
            {
                // The task is not awaited, so the tick returns at once and a slow upload can
                // overlap the next tick.
                Task.Run(async () =>
                {
                    await UpdateLocation();
                });
            }
        }

        public async Task UpdateLocation()
        {
            try
            {
                if (EssentialHelper.Instance.IsNetworkAvailable() && App.CurrentDriver != null)
                {
                    Location location = null;

                    // iOS reuses the stored App.UserCurrentLocation instead of querying; if it is
                    // null, nothing is sent.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        location = App.UserCurrentLocation;
                    }
                    else
                    {
                        location = await GeoEssentials.Instance.GetLocationForBeconEvent(false);
                    }
                    // No request is made without a location, so a failed lookup sends nothing
                    // rather than 0,0.
                    if (location != null)
                    {
                        double lat = location == null ? 0 : location.Latitude;
                        double lon = location == null ? 0 : location.Longitude;
                        await RestService.Instance.UpdateDriverCurrentLocation(lat, lon);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        //This function will set the becon Timer Time Intarvel On the basis of App Setting 
        private void SetBeconTimeInterval()
        {
            try
            {
                if (App.AppConfigSetting != null)
                {
                    // The setting is used as the interval on every start.
                    _beconTime = App.AppConfigSetting.UpdateDriverLocationTimeInterval;
                }
                else
                {
                    // Without settings, this start uses the default of 30 seconds, and a settings
                    // refresh is started in the background without waiting for it.
                    _beconTime = 30;
                    Task.Run(async () =>
                    {
                        await Common.Instance.UpdateConfigSettingsAsync();
                    });
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex); 
            }
        }
    }
}
