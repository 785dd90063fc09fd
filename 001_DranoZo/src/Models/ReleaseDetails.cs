/*
 * Describes the running app's platform, mode, version and build number.
 */
using Xamarin.Forms;

namespace DranoZo.Models
{
    public class ReleaseDetails
    {
        /// <summary>
        /// Platform is set only when Device.RuntimePlatform is "iOS" or "Android". On any other
        /// platform it stays null, while Mode and Version start empty and BuildNumber starts at 0.
        /// </summary>
        public ReleaseDetails()
        {
            if (Device.RuntimePlatform == "iOS")
            {
                Platform = "iOS";
            }
            else if (Device.RuntimePlatform == "Android")
            {
                Platform = "Android";
            }
            
            Mode = string.Empty;
            Version = string.Empty;
            BuildNumber = 0;
        }
        public string Platform { get; set; }
        public string Mode { get; set; }
        public string Version { get; set; }
        public int BuildNumber { get; set; }

    }
}
