/*
 * A latitude and longitude pair held as doubles.
 */
namespace DranoZo.Models
{
    public class GpsLocation
    {
        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}
