namespace DranoZo.Models
{
    public class RequestedFeedback
    {
        public int Id { get; set; }
        public int JobId { get; set; }
        public string Comment { get; set; }
        public string DuplicateExplanation { get; set; }
        public string FeedbackTags { get; set; }
    }
}
