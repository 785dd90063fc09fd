/*
 * Drives the driver dashboard header: it greets the signed-in driver by name, shows an online or
 * offline label and color from the driver's current status, and starts loading dashboard figures
 * from the REST service. It reads App.CurrentDriver in the constructor, so a driver must be signed
 * in before an instance is created. Property setters raise change notifications through
 * SetProperty, except where noted below.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using DranoZo.Models;
using DranoZo.Services;
using DranoZo.Validation;
using Xamarin.Forms;

namespace DranoZo.ViewModels
{
    public class DriverDashboardPageViewModel : ValidatableBase
    {
        #region Fields
        private string drivername;
        private bool isConnected;
        private bool _isDriverOnline;
        private string availabilityStatus;
        private string statusColor;
        #endregion

        #region Properties

        public ObservableCollection<ContentView> DriverDashboardCarouselsSource { get; set; }
        public string Drivername
        {
            get { return drivername; }
            set { SetProperty(ref drivername, value); }
        }
        public bool IsConnected
        {
            get { return isConnected; }
            set
            {
                // The value is stored later on the main thread. Reading IsConnected right after
                // setting it from a background thread can therefore still return the old value.
                Device.BeginInvokeOnMainThread(() =>
                {
                    SetProperty(ref isConnected, value);
                });
            }
        }
        public bool IsDriverOnline
        {
            get { return _isDriverOnline; }
            set
            {
                // Raises PropertyChanged on every assignment, even when the value does not change.
                _isDriverOnline = value;
                OnPropertyChanged(nameof(IsDriverOnline));

            }
        }
        public string AvailabilityStatus
        {
            get { return availabilityStatus; }
            set { SetProperty(ref availabilityStatus, value); }
        }
        public string StatusColor
        {
            get { return statusColor; }
            set { SetProperty(ref statusColor, value); }
        }
        #endregion

        #region Private Fields

        private readonly string _strModuleName = "DriverDashboardPageViewModel";
        #endregion

        #region Constructor
        //Constructor
        public DriverDashboardPageViewModel()
        {
            DriverDashboardCarouselsSource = new ObservableCollection<ContentView>();
            Drivername = Resx.AppResources.MenuHiText + " " + App.CurrentDriver.FirstName + " " + App.CurrentDriver.LastName;
            // This is an exact, case-sensitive match, so any other value, including null, shows
            // the driver as offline.
            if (App.CurrentDriver.CurrentStatus == "available")
            {
                // Writes the backing fields directly, so no change notification is raised for
                // AvailabilityStatus or StatusColor here.
                availabilityStatus = Resx.AppResources.DriverOnline;
                statusColor = "#2d9203";
                IsDriverOnline = true;
            }
            else
            {
                availabilityStatus = Resx.AppResources.DriverOffline;
                statusColor = "#F03232";
                IsDriverOnline = false;
            }
            // The constructor cannot await, so the request runs on without being waited for, and
            // the constructor does not keep the returned Dashboard.
            GetDashboardData().GetAwaiter();

        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Reload Dashboard Graph Data
        /// </summary>
        /// 
        public async Task<Dashboard> GetDashboardData()
        {
            // Take Dashboard View Model Object
            Dashboard dashboard = new Dashboard();

            try
            {
                // Dashboard Response
                var response = await RestService.Instance.GetDashboard();
                // An empty Dashboard is returned unless the call reports Status true and carries a
                // Result.
                if (response != null && response.Status && response.Result != null)
                {
                    dashboard = response.Result;
                }
                return dashboard;
            }
            catch (Exception ex)
            {
                // Failures are reported by mail, and the caller still receives the empty
                // Dashboard.
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return dashboard;
        }

        #endregion
    }
}
