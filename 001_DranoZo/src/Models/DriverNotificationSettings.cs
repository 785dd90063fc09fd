namespace DranoZo.Models
{
    public class DriverNotificationSettings
    {
        public int DriverId { get; set; }
        public string Key { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsReadOnly { get; set; }
    }
}
