// Stand-in for Xamarin.Essentials' Location and DistanceUnits (the served package's device API throws off-device): distances are real (haversine).
using System;

namespace Xamarin.Essentials
{
    public enum DistanceUnits
    {
        Kilometers,
        Miles
    }

    public class Location
    {
        const double EarthRadiusKm = 6371.0;
        const double KilometersPerMile = 1.609344;

        public Location()
        {
        }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
            Timestamp = DateTimeOffset.UtcNow;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public DateTimeOffset Timestamp { get; set; }

        /// <summary>Great-circle distance (haversine on a 6371 km sphere).</summary>
        public static double CalculateDistance(Location locationStart, Location locationEnd, DistanceUnits units)
        {
            if (locationStart == null) throw new ArgumentNullException(nameof(locationStart));
            if (locationEnd == null) throw new ArgumentNullException(nameof(locationEnd));
            return CalculateDistance(locationStart.Latitude, locationStart.Longitude, locationEnd.Latitude, locationEnd.Longitude, units);
        }

        public static double CalculateDistance(double latitudeStart, double longitudeStart, double latitudeEnd, double longitudeEnd, DistanceUnits units)
        {
            double lat1 = latitudeStart * Math.PI / 180, lat2 = latitudeEnd * Math.PI / 180;
            double dLat = lat2 - lat1, dLon = (longitudeEnd - longitudeStart) * Math.PI / 180;
            double h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            double km = 2 * EarthRadiusKm * Math.Asin(Math.Min(1.0, Math.Sqrt(h)));
            return units == DistanceUnits.Miles ? km / KilometersPerMile : km;
        }

        public override string ToString() => "Latitude: " + Latitude + ", Longitude: " + Longitude;
    }
}
