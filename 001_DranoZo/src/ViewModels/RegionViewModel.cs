/*
 * Carries one region's id, name, time zone name, booking start and end times, description and the
 * list of areas it contains.
 */
using System;
using System.Collections.Generic;

namespace DranoZo.ViewModels
{
    public class RegionViewModel
    {
        public Int64 RegionId { get; set; }

        public string RegionName { get; set; }
        public string TimeZoneName { get; set; }

        public DateTime BookingStartTime { get; set; }
        public DateTime BookingEndTime { get; set; }
        public string Description { get; set; }
        public List<AreaViewModel> Regionarea { get; set; }
    }
}
