// Stand-in for Xamarin.Forms.Maps' Geocoder: no geocoding service can be reached, so an address resolves
// from a table that tests or the host fill (KnownAddresses), or directly when it is written as "lat,lon".
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Forms.Maps
{
    public class Geocoder
    {
        /// <summary>Addresses this device can resolve (case-insensitive), e.g. filled from the server's seed data.</summary>
        public static ConcurrentDictionary<string, Position> KnownAddresses { get; } =
            new ConcurrentDictionary<string, Position>(StringComparer.OrdinalIgnoreCase);

        public Task<IEnumerable<Position>> GetPositionsForAddressAsync(string address)
        {
            var found = new List<Position>();
            if (!string.IsNullOrWhiteSpace(address))
            {
                string key = address.Trim();
                if (KnownAddresses.TryGetValue(key, out Position known))
                    found.Add(known);
                else if (TryParseCoordinates(key, out Position parsed))
                    found.Add(parsed);
            }
            return Task.FromResult<IEnumerable<Position>>(found);
        }

        static bool TryParseCoordinates(string text, out Position position)
        {
            position = default(Position);
            var parts = text.Split(',');
            if (parts.Length != 2)
                return false;
            if (!double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double lat) ||
                !double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double lon) ||
                Math.Abs(lat) > 90 || Math.Abs(lon) > 180)
                return false;
            position = new Position(lat, lon);
            return true;
        }
    }
}
