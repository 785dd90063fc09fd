namespace DranoZo.Models
{
    public class AreaZip
    {
        public string AreaId { get; set; }
        public string ZipId { get; set; }
        public string Zipcode { get; set; }
    }
}
