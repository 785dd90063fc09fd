namespace DranoZo.Models
{
    /// <summary>
    /// Both fields are strings; no database attributes, so used only inside payloads such as
    /// NotificationMessage.OrderList.
    /// </summary>
    public class OrderInfo
    {
        public string OrderId { get; set; }
        public string DelAddress { get; set; }
    }
}
