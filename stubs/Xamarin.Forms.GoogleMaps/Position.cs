// Stand-in for Xamarin.Forms.GoogleMaps (package not served by the registry): Position, Distance, MapSpan, Bounds and CameraPosition, which compute as the package's do.
using System;

namespace Xamarin.Forms.GoogleMaps
{
    public struct Position : IEquatable<Position>
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public bool Equals(Position other) => Latitude == other.Latitude && Longitude == other.Longitude;
        public override bool Equals(object obj) => obj is Position other && Equals(other);
        public override int GetHashCode() => (Latitude.GetHashCode() * 397) ^ Longitude.GetHashCode();
        public static bool operator ==(Position left, Position right) => left.Equals(right);
        public static bool operator !=(Position left, Position right) => !left.Equals(right);
        public override string ToString() => Latitude + "," + Longitude;
    }

    public struct Distance : IEquatable<Distance>
    {
        internal const double MetersPerMile = 1609.344;
        internal const double MetersPerKilometer = 1000.0;
        /// <summary>Mean earth radius used for all great-circle and span maths.</summary>
        internal const double EarthRadiusKm = 6371.0;

        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }
        public double Kilometers => Meters / MetersPerKilometer;
        public double Miles => Meters / MetersPerMile;

        public static Distance FromMeters(double meters) => new Distance(meters);
        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * MetersPerKilometer);
        public static Distance FromMiles(double miles) => new Distance(miles * MetersPerMile);

        /// <summary>Great-circle (haversine) distance between two positions.</summary>
        public static Distance BetweenPositions(Position a, Position b)
        {
            double lat1 = a.Latitude * Math.PI / 180, lat2 = b.Latitude * Math.PI / 180;
            double dLat = lat2 - lat1, dLon = (b.Longitude - a.Longitude) * Math.PI / 180;
            double h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return FromKilometers(2 * EarthRadiusKm * Math.Asin(Math.Min(1.0, Math.Sqrt(h))));
        }

        public bool Equals(Distance other) => Meters == other.Meters;
        public override bool Equals(object obj) => obj is Distance other && Equals(other);
        public override int GetHashCode() => Meters.GetHashCode();
        public static bool operator ==(Distance left, Distance right) => left.Equals(right);
        public static bool operator !=(Distance left, Distance right) => !left.Equals(right);
    }

    /// <summary>A map region: a centre and its height/width in degrees.</summary>
    public sealed class MapSpan
    {
        internal const double KmPerDegree = Distance.EarthRadiusKm * Math.PI / 180.0;
        readonly Distance? _radius;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(Math.Max(latitudeDegrees, 0), 90.0);
            LongitudeDegrees = Math.Min(Math.Max(longitudeDegrees, 0), 180.0);
        }

        MapSpan(Position center, double latitudeDegrees, double longitudeDegrees, Distance radius)
            : this(center, latitudeDegrees, longitudeDegrees)
        {
            _radius = radius;
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        /// <summary>Distance from the centre to the nearest edge.</summary>
        public Distance Radius
        {
            get
            {
                if (_radius.HasValue)
                    return _radius.Value;
                double latKm = LatitudeDegrees / 2 * KmPerDegree;
                double lonKm = LongitudeDegrees / 2 * KmPerDegree * Math.Cos(Center.Latitude * Math.PI / 180);
                return Distance.FromKilometers(Math.Min(latKm, lonKm));
            }
        }

        /// <summary>The span whose nearest edge lies <paramref name="radius"/> from <paramref name="center"/>.</summary>
        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            double latDegrees = 2 * radius.Kilometers / KmPerDegree;
            double cos = Math.Cos(center.Latitude * Math.PI / 180);
            double lonDegrees = cos <= 1e-9 ? 180.0 : 2 * radius.Kilometers / (KmPerDegree * cos);
            return new MapSpan(center, latDegrees, lonDegrees, radius);
        }
    }

    /// <summary>A latitude/longitude rectangle given by its south-west and north-east corners.</summary>
    public sealed class Bounds
    {
        public Bounds(Position southWest, Position northEast)
        {
            SouthWest = southWest;
            NorthEast = northEast;
        }

        public Position SouthWest { get; }
        public Position NorthEast { get; }
        public Position NorthWest => new Position(NorthEast.Latitude, SouthWest.Longitude);
        public Position SouthEast => new Position(SouthWest.Latitude, NorthEast.Longitude);
    }

    /// <summary>Where the map camera looks: target, zoom level (Google scale), bearing and tilt.</summary>
    public sealed class CameraPosition
    {
        public CameraPosition(Position target, double zoom, double bearing = 0, double tilt = 0)
        {
            Target = target;
            Zoom = zoom;
            Bearing = bearing;
            Tilt = tilt;
        }

        public Position Target { get; }
        public double Zoom { get; }
        public double Bearing { get; }
        public double Tilt { get; }
    }
}
