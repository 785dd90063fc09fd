namespace DranoZo.Models
{
    public class GeocodedWaypoint
    {
    }
}
