/*
 * A driver score and image URL, both strings.
 */
namespace DranoZo.Models
{
    public class Score
    {
        public string DriverScore { get; set; }
        public string ImageUrl { get; set; }

    }
}
