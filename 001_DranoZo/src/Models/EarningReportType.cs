using System.Collections.Generic;

namespace DranoZo.Models
{
    public class EarningReportType
    {
        public List<EarningReport> Daily { get; set; }
        public List<EarningReport> Weekly { get; set; }
    }
}
