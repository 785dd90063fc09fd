using System;
using System.Collections.Generic;


namespace DranoZo.Helper
{
    public class ConfigSettings
    {
        const string _strModuleName = "ConfigSettings";

        public double GetJobListAsyncTime { get; set; }

        /// <summary>
        /// To Get driver location info 
        /// </summary>
        public double EnrouteForDeliveryBeaconTime { get; set; }

        /// <summary>
        /// To Get driver location info 
        /// </summary>
        public double EnrouteForPickupBeaconTime { get; set; }

        /// <summary>
        /// To Get driver location info 
        /// </summary>
        public double ReturnEnrouteForStoreBeaconTime { get; set; }
        /// <summary>
        /// To Filter List by job by time in hours
        /// </summary>
        public double JobListFilterTimeRange { get; set; }

        /// <summary>
        /// To Filter List by given area
        /// </summary>
        public int AreaSelectionCount { get; set; }

        /// <summary>
        /// To Max no of slots available for driver in aday
        /// </summary>
        public int MaxSlotsBookPerDayCount { get; set; }

        /// <summary>
        /// To get google api map
        /// </summary>
        public string GoogleApiKey { get; set; }

        /// <summary>
        /// To get terms and condition
        /// </summary>
        public string TermsAndCondition { get; set; }

        /// <summary>
        /// To get number of records to be retained in activity log
        /// </summary>
        public int RetainNoOfRecordsInLog { get; set; }

        /// <summary>
        /// The standard delivery duration in minutes required for city orders
        /// </summary>
        public int StandardDeliveryTimeForCity { get; set; }

        /// <summary>
        /// The standard delivery duration in minutes required for Rural orders
        /// </summary>
        public int StandardDeliveryTimeForRural { get; set; }

        public bool AutoStartReturnJourneyCity { get; set; }

        public bool AutoStartReturnJourneyRural { get; set; }

        /// <summary>
        /// Support url to raise issues foe driver
        /// </summary>
        public string SupportUrl { get; set; }

        /// <summary>
        /// Bank Terms and Conditions Url
        /// </summary>
        public string BankTermsAndConditionsUrl { get; set; }

        public string FreshChatBaseUrl { get; set; }

        /// <summary>
        /// Define the fixed area radius of geofence in meters
        /// </summary>
        public double GeoFenceAreaRadius { get; set; }

        /// <summary>
        /// to update driver in active background with frequency in seconds
        /// </summary>
        public int UpdateDriverLocationTimeInterval { get; set; }

        /// <summary>
        /// to get radius for driver map view
        /// </summary>
        public double MobileDashBoardMapViewRadius { get; set; }

        public string EarningNoteSupportUrl { get; set; }

        public string MobileStripeKey { get; set; }

        public string MobileSignUpUrl { get; set; }

        /// <summary>
        /// Builds a settings object from the locally stored config rows. Returns null when the
        /// table is empty or when any read throws, so callers must handle a null result.
        /// </summary>
        public ConfigSettings GetConfigSettingsFromLocalDB()
        {
            ConfigSettings config = null;

            try
            {
                // Blocks on the async query with .Result, so this method must not run where
                // blocking the calling thread would deadlock or freeze the UI.
                List<Models.ConfigSetting> configDetails = App.Database.ConfigSetting.GetDataAsync().Result;

                // An empty table means no settings at all: no defaults are applied and null is
                // returned.
                if (configDetails != null && configDetails.Count > 0)
                {
                    config = new ConfigSettings();
                    // Always zero here; no config key is read for this value.
                    config.JobListFilterTimeRange = 0.0;
                    // A missing or unparsable key yields whatever ConvertToDouble returns for that
                    // input; no default is applied to this value.
                    config.EnrouteForDeliveryBeaconTime = Common.Instance.ConvertToDouble(App.Database.ConfigSetting.FindByConfigKeyAsync("UpdateDriverLocationDeliveryInProgress"));
                    config.GetJobListAsyncTime = Common.Instance.ConvertToDouble(App.Database.ConfigSetting.FindByConfigKeyAsync("RefreshDeliveryList"));
                    config.AreaSelectionCount = Common.Instance.ConvertStringToInt(App.Database.ConfigSetting.FindByConfigKeyAsync("AreaSelectionCount"));
                    config.MaxSlotsBookPerDayCount = Common.Instance.ConvertStringToInt(App.Database.ConfigSetting.FindByConfigKeyAsync("MaxSlotsDriverCanBookPerDay"));
                    config.TermsAndCondition = App.Database.ConfigSetting.FindByConfigKeyAsync("TermsAndCondition");

                    /// To get number of records to be retained in activity log
                    string number = App.Database.ConfigSetting.FindByConfigKeyAsync("RetainNoOfRecordsInLog");
                    config.RetainNoOfRecordsInLog = Common.Instance.ConvertStringToInt(number);
                    config.GeoFenceAreaRadius = Common.Instance.ConvertToDouble(App.Database.ConfigSetting.FindByConfigKeyAsync("GeofencingAreaInMeters"));
                    config.FreshChatBaseUrl = App.Database.ConfigSetting.FindByConfigKeyAsync("FreshChatBaseUrl");
                    config.SupportUrl = App.Database.ConfigSetting.FindByConfigKeyAsync("SupportUrl");
                    config.BankTermsAndConditionsUrl = App.Database.ConfigSetting.FindByConfigKeyAsync("BankingTermsAndConditionsUrl");
                    string numberTime = App.Database.ConfigSetting.FindByConfigKeyAsync("UpdateDriverLocationTimeInterval");
                    config.UpdateDriverLocationTimeInterval = Common.Instance.ConvertStringToInt(numberTime);
                    string mapRadius = App.Database.ConfigSetting.FindByConfigKeyAsync("MobileDashBoardMapViewRadius");

                    // Defaults to 1.0 when the key is missing or empty.
                    if (string.IsNullOrEmpty(mapRadius))
                    {
                        config.MobileDashBoardMapViewRadius = 1.0;
                    }
                    else
                    {
                        config.MobileDashBoardMapViewRadius = Common.Instance.ConvertToDouble(mapRadius);
                    }
                    // Clamps a parsed value below 1.0 (for example 0 or -5) up to 1.0, so the map
                    // view radius is never under 1.0.
                    if (config.MobileDashBoardMapViewRadius < 1.0)
                    {
                        config.MobileDashBoardMapViewRadius = 1.0;
                    }
                    string googleApiKey = App.Database.ConfigSetting.FindByConfigKeyAsync("GoogleApiKey");
                    // Falls back to a fixed placeholder text when no key is stored, so
                    // GoogleApiKey is never null or empty.
                    if (!string.IsNullOrEmpty(googleApiKey))
                    {
                        config.GoogleApiKey = googleApiKey;
                    }
                    else
                    {
                        config.GoogleApiKey = "YOUR_GOOGLE_API_KEY";
                    }

                    config.EarningNoteSupportUrl = App.Database.ConfigSetting.FindByConfigKeyAsync("EarningNoteSupportUrl");
                    config.MobileStripeKey = App.Database.ConfigSetting.FindByConfigKeyAsync("MobileStripeKey");
                    // These values are fixed defaults and are not read from the local database.
                    config.StandardDeliveryTimeForCity = 60;
                    config.StandardDeliveryTimeForRural = 60;
                    config.AutoStartReturnJourneyCity = true;
                    config.AutoStartReturnJourneyRural = true;
                    config.EnrouteForPickupBeaconTime = 30;
                    config.ReturnEnrouteForStoreBeaconTime = 30;
                    config.MobileSignUpUrl = App.Database.ConfigSetting.FindByConfigKeyAsync("MobileDriverRegistrationLink");
                    
                    /// Rest Location update in active background frequency default in seconds
                    if (config.UpdateDriverLocationTimeInterval < 1)
                    {
                        // Any stored value below 1 second, including 0 from a failed parse,
                        // becomes 30 seconds.
                        config.UpdateDriverLocationTimeInterval = 30;
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure the partly built object is discarded: config is only returned if no
                // exception escaped, otherwise null.
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }

            return config;
        }
    }
}
