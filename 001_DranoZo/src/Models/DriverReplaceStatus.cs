namespace DranoZo.Models
{
    public class DriverReplaceStatus
    {
        public bool Status { get; set; }
        public string Message { get; set; }
    }
}
