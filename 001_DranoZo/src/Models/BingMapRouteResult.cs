/*
 * Plain data classes whose snake_case property names match the keys of a directions JSON response,
 * so a name-based deserializer can fill them. GoogleDirectionClass is the root: it holds a status
 * string, geocoded waypoints and a list of Route. Each Route holds its bounds, an overview
 * polyline and a list of Leg. Each Leg holds a list of Step. Distances and durations at every
 * level pair a display text with an integer value. The classes hold no logic, so any missing key
 * simply leaves its property at its default.
 */
using System.Collections.Generic;

namespace DranoZo.Models
{
    public class Bounds
    {
        public Northeast northeast { get; set; }
        public Southwest southwest { get; set; }
    }

  
    /// <summary>
    /// Distance and Duration belong to a whole Leg; Step uses the separate but identically shaped
    /// Distance2 and Duration2.
    /// </summary>
    public class Distance
    {
        public string text { get; set; }
        public int value { get; set; }
    }

    public class Duration
    {
        public string text { get; set; }
        public int value { get; set; }
    }

    public class EndLocation
    {
        public double lat { get; set; }
        public double lng { get; set; }
    }

    public class StartLocation
    {
        public double lat { get; set; }
        public double lng { get; set; }
    }

    /// <summary>
    /// Same shape as Distance but a distinct type, so changing one does not change the other.
    /// </summary>
    public class Distance2
    {
        public string text { get; set; }
        public int value { get; set; }
    }

    public class Duration2
    {
        public string text { get; set; }
        public int value { get; set; }
    }

    public class EndLocation2
    {
        public double lat { get; set; }
        public double lng { get; set; }
    }

    /// <summary>
    /// Per-step geometry as one points string; Route carries its own OverviewPolyline with the same
    /// single field.
    /// </summary>
    public class Polyline
    {
        public string points { get; set; }
    }

    public class StartLocation2
    {
        public double lat { get; set; }
        public double lng { get; set; }
    }

    /// <summary>
    /// One step inside a Leg, with its own distance, duration, endpoints, instruction text, travel
    /// mode and maneuver.
    /// </summary>
    public class Step
    {
        public Distance2 distance { get; set; }
        public Duration2 duration { get; set; }
        public EndLocation2 end_location { get; set; }
        public string html_instructions { get; set; }
        public Polyline polyline { get; set; }
        public StartLocation2 start_location { get; set; }
        public string travel_mode { get; set; }
        public string maneuver { get; set; }
    }

    /// <summary>
    /// Leg-level totals and addresses sit beside the ordered steps that make up the leg.
    /// </summary>
    public class Leg
    {
        public Distance distance { get; set; }
        public Duration duration { get; set; }
        public string end_address { get; set; }
        public EndLocation end_location { get; set; }
        public string start_address { get; set; }
        public StartLocation start_location { get; set; }
        public List<Step> steps { get; set; }
        /// <summary>
        /// Untyped lists, so elements deserialize as generic objects rather than a model type.
        /// </summary>
        public List<object> via_waypoint { get; set; }
    }

    public class OverviewPolyline
    {
        public string points { get; set; }
    }

    public class Route
    {
        public Bounds bounds { get; set; }
        public string copyrights { get; set; }
        public List<Leg> legs { get; set; }
        public OverviewPolyline overview_polyline { get; set; }
        public string summary { get; set; }
        public List<object> warnings { get; set; }
        public List<object> waypoint_order { get; set; }
    }

    /// <summary>
    /// Callers should check status before reading routes, since a response may carry no routes.
    /// </summary>
    public class GoogleDirectionClass
    {
        public List<GeocodedWaypoint> geocoded_waypoints { get; set; }
        public List<Route> routes { get; set; }
        public string status { get; set; }
    }
}
