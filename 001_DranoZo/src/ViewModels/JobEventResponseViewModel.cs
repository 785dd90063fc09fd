/*
 * Plain data class for one job event, with ids, location and timing values, status strings and a
 * nested fee breakdown; it has no behaviour.
 */
using System;

namespace DranoZo.ViewModels
{
    public class JobEventResponseViewModel
    {
		public int EventId { get; set; }
		public string EventName { get; set; }
		public int JobId { get; set; }
		public int DriverId { get; set; }
		public int OrderId { get; set; }
		public string ExceptionalEvent { get; set; }
		public string EventDatetime { get; set; }
		public string Latitude { get; set; }
		public string Longitude { get; set; }
		public string Distance { get; set; }
		public string Duration { get; set; }
		public string OrderCount { get; set; }
		public string JobStatus { get; set; }
		public string OrderStatus { get; set; }
		public string DriverReplaced { get; set; }
		public string CustomerMaskNumbers { get; set; }
		public bool IsEventFired { get; set; }
		/// <summary>
		/// Nested fee details, which stay null unless assigned.
		/// </summary>
		public JobFeeResponseViewModel JobFee { get; set; }
		/// <summary>
		/// Eta and DurationValue are typed, while Duration, Distance and EventDatetime are kept as
		/// strings.
		/// </summary>
		public DateTime Eta { get; set; }
		public int DurationValue { get; set; }
        public string CancelledBy { get; set; }
    }
}
