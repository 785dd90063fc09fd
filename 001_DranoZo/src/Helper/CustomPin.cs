using Xamarin.Forms.Maps;

namespace DranoZo.Helper
{
    /// <summary>
    /// Map pin that also carries the job id, a job count and an urgency flag, so one pin can stand
    /// for several jobs.
    /// </summary>
    public class CustomPin:Pin
    {
        public string Id { get; set; }
        public int JobCount { get; set; }

        public bool IsPriorityUrgent { get; set; }
    }
}
