// Stand-in for Xamarin.Essentials' Geolocation, GeolocationRequest and Geocoding: the device location is the one a
// test sets (Geolocation.DeviceLocation) or the setting DRANOZO_DEVICE_LOCATION="lat,lon" gives; addresses resolve
// from a table tests or the host fill (Geocoding.KnownAddresses) or when written as "lat,lon".
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum GeolocationAccuracy
    {
        Default,
        Lowest,
        Low,
        Medium,
        High,
        Best
    }

    public class GeolocationRequest
    {
        public GeolocationRequest()
        {
        }

        public GeolocationRequest(GeolocationAccuracy accuracy)
        {
            DesiredAccuracy = accuracy;
        }

        public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
        {
            DesiredAccuracy = accuracy;
            Timeout = timeout;
        }

        public GeolocationAccuracy DesiredAccuracy { get; set; } = GeolocationAccuracy.Default;
        public TimeSpan Timeout { get; set; }
    }

    public static class Geolocation
    {
        /// <summary>The environment variable giving the device location as "lat,lon".</summary>
        public const string DeviceLocationVariable = "DRANOZO_DEVICE_LOCATION";

        /// <summary>Where the device is; when null, the setting DRANOZO_DEVICE_LOCATION. Neither: no fix (null).</summary>
        public static Location DeviceLocation { get; set; }

        /// <summary>A location fix; null when none can be had. Needs the LocationWhenInUse permission.</summary>
        public static Task<Location> GetLocationAsync(GeolocationRequest request)
        {
            if (Permissions.GetStatus(typeof(Permissions.LocationWhenInUse)) != PermissionStatus.Granted)
                throw new PermissionException("LocationWhenInUse permission was not granted: " + Permissions.GetStatus(typeof(Permissions.LocationWhenInUse)));
            Location current = DeviceLocation;
            if (current == null && !Coordinates.TryParse(Environment.GetEnvironmentVariable(DeviceLocationVariable), out current))
                return Task.FromResult<Location>(null);
            return Task.FromResult(new Location(current.Latitude, current.Longitude));
        }
    }

    public static class Geocoding
    {
        /// <summary>Addresses this device can resolve (case-insensitive).</summary>
        public static ConcurrentDictionary<string, Location> KnownAddresses { get; } =
            new ConcurrentDictionary<string, Location>(StringComparer.OrdinalIgnoreCase);

        public static Task<IEnumerable<Location>> GetLocationsAsync(string address)
        {
            if (address == null)
                throw new ArgumentNullException(nameof(address));
            var found = new List<Location>();
            string key = address.Trim();
            if (KnownAddresses.TryGetValue(key, out Location known))
                found.Add(new Location(known.Latitude, known.Longitude));
            else if (Coordinates.TryParse(key, out Location parsed))
                found.Add(parsed);
            return Task.FromResult<IEnumerable<Location>>(found);
        }
    }

    static class Coordinates
    {
        public static bool TryParse(string text, out Location location)
        {
            location = null;
            if (string.IsNullOrWhiteSpace(text))
                return false;
            var parts = text.Split(',');
            if (parts.Length != 2 ||
                !double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double lat) ||
                !double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double lon) ||
                Math.Abs(lat) > 90 || Math.Abs(lon) > 180)
                return false;
            location = new Location(lat, lon);
            return true;
        }
    }
}
