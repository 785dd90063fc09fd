namespace DranoZo.Models
{
    public class DebitCardInfo
    {
        public string NameOnCard { get; set; }
        public string DebitCardToken { get; set; }
    }
}
