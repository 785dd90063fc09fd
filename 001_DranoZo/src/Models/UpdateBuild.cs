namespace DranoZo.Models
{
    public class UpdateBuild
    {
        public bool UpdateAvaliable { get; set; }
        public bool ForceUpdate { get; set; }
        public string DownloadUrl { get; set; }
    }
}
