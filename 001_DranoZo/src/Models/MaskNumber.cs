/*
 * Links an order id to a customer number; both are strings.
 */
namespace DranoZo.Models
{
    public class MaskNumber
    {
        public string OrderId { get; set; }
        public string CustomerNumber { get; set; }
       
    }
}
