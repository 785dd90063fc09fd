/*
 * Tracks whether the current driver is marked available and derives two bindable status color
 * strings from that flag. The constructor seeds the flag from App.CurrentDriver.CurrentStatus.
 * Every assignment to IsAvailable recolors both indicators and saves the flag to secure storage.
 */
using System;
using System.Threading.Tasks;
using DranoZo.Helper;
using DranoZo.Resx;
using DranoZo.Validation;
using Xamarin.Essentials;

namespace DranoZo.ViewModels
{
    /// <summary>
    /// Class MenuPageMasterViewModel.
    /// </summary>
    public class MenuPageMasterViewModel : ValidatableBase
    {
        /// <summary>
        /// Both colors start at the same neutral value. The constructor always assigns IsAvailable,
        /// so both are replaced before the view can read them.
        /// </summary>
        bool isAvailable=false;
        string availableStatusColor = "#8f8f8f";
        string busyStatusColor = "#8f8f8f";

        public MenuPageMasterViewModel()
        {
            // Only the exact lowercase string "available" counts as available. Any other status,
            // including null, gives false.
            if (App.CurrentDriver.CurrentStatus=="available")
            {
                IsAvailable = true;
            }
            else
            {
                IsAvailable = false;
            }
        }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is available.
        /// </summary>
        /// <value><c>true</c> if this instance is available; otherwise, <c>false</c>.</value>
        public bool IsAvailable
        {
            get
            {
                return isAvailable;
            }
            set
            {
                if(value)
                {
                    AvailableStatusColor = "#2d9203";
                    BusyStatusColor = "#8f8f8f";
                }
                else
                {
                    AvailableStatusColor = "#8f8f8f";
                    BusyStatusColor = "#F03232";
                }
                SetProperty(ref isAvailable, value);
                // The flag is saved as "True" or "False" (Convert.ToString of a bool) on a
                // background task that is not awaited, so the setter returns before the write
                // finishes.
                Task.Run(async () =>
                {
                  await SecureStorage.SetAsync("IsAvailable",Convert.ToString(value));
                });
            }
        }
        public string AvailableStatusColor
        {
            get
            {
                return availableStatusColor;
            }
            set
            {
                SetProperty(ref availableStatusColor, value);
            }
        }
        public string BusyStatusColor
        {
            get
            {
                return busyStatusColor;
            }
            set
            {
                SetProperty(ref busyStatusColor, value);
            }
        }
    }
}
