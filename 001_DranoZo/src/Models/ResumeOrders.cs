/*
 * One order row for a resume screen, with its stored Orders object, state flags and label text.
 */
namespace DranoZo.Models
{
    public class ResumeOrders
    {
        public string OrderPartnerId { get; set; }
        public string CustomerName { get; set; }
        public string CustomerAddress { get; set; }
        public bool IsReturnToStore { get; set; }
        /// <summary>
        /// This holds the full stored order beside the flattened display fields.
        /// </summary>
        public Orders ResumeOrderObj { get; set; }
        public bool IsMarkedAsDelivered { get; set; }
        public bool IsOrderPicked { get; set; }

        public string LblMarkAsReturnToStore { get; set; }
        public string LblMarkAsDelivered { get; set; }
        public string PickUpAdress { get; set; }
    }
}
