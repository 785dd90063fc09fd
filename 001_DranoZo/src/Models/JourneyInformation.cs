/*
 * A display-side journey summary with start and end addresses, a position, distance, duration and
 * an ETA, all as strings.
 */
namespace DranoZo.Models
{
    public class JourneyInformation
    {
        /// <summary>
        /// Each string starts as string.Empty, so a new instance reads no nulls until a caller
        /// assigns one.
        /// </summary>
        public JourneyInformation()
        {
            JourneyStartPointAddress = string.Empty;
            JourneyEndPointAddress = string.Empty;
            Latitude = string.Empty;
            Longitude = string.Empty;
            Distance = string.Empty;
            Duration = string.Empty;
            ETAtime = string.Empty;
        }

        public string JourneyStartPointAddress { get; set; }
        public string JourneyEndPointAddress { get; set; }

        public string Latitude { get; set; }
        public string Longitude { get; set; }

        public string Distance { get; set; }
        public string Duration { get; set; }

        public string ETAtime { get; set; }
    }

}
