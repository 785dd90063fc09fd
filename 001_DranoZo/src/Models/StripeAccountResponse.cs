namespace DranoZo.Models
{
    public class StripeAccountResponse
    {
    }
}
