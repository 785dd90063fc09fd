using Xamarin.Forms;

namespace DranoZo.View
{
    /// <summary>
    /// Onboarding step that EssentialHelper.RedirectUserPage shows for the driver's onboarding
    /// status: a plain page with its title and one line of text.
    /// </summary>
    public class BankAccountPage : ContentPage
    {
        public BankAccountPage()
        {
            Title = "Bank account";
            Content = new StackLayout
            {
                Padding = 20,
                Children = { new Label { Text = "Add the bank account your earnings are paid into.", HorizontalTextAlignment = TextAlignment.Center } }
            };
        }
    }
}
