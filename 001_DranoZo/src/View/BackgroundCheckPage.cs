using Xamarin.Forms;

namespace DranoZo.View
{
    /// <summary>
    /// Onboarding step that EssentialHelper.RedirectUserPage shows for the driver's onboarding
    /// status: a plain page with its title and one line of text.
    /// </summary>
    public class BackgroundCheckPage : ContentPage
    {
        public BackgroundCheckPage()
        {
            Title = "Background check";
            Content = new StackLayout
            {
                Padding = 20,
                Children = { new Label { Text = "Your background check is in progress.", HorizontalTextAlignment = TextAlignment.Center } }
            };
        }
    }
}
