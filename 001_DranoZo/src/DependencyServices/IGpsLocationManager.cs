/*
 * Checks location permission and asynchronously requests the current location, which reports
 * success as a boolean.
 */
using System.Threading.Tasks;

namespace DranoZo.DependencyServices
{
    public interface IGpsLocationManager
    {
        bool IsLocationPermissionGranted();
        Task<bool>  GetCurrentLocation();
    }
}
