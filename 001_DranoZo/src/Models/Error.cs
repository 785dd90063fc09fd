namespace DranoZo.Models
{
    public class Error
    {
        public string Key { get; set; }
        public string Message { get; set; }
    }
}
