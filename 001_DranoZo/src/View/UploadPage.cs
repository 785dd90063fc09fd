using Xamarin.Forms;

namespace DranoZo.View
{
    /// <summary>
    /// Onboarding step that EssentialHelper.RedirectUserPage shows for the driver's onboarding
    /// status: a plain page with its title and one line of text.
    /// </summary>
    public class UploadPage : ContentPage
    {
        public UploadPage()
        {
            Title = "Upload your documents";
            Content = new StackLayout
            {
                Padding = 20,
                Children = { new Label { Text = "Your documents are needed before you can drive.", HorizontalTextAlignment = TextAlignment.Center } }
            };
        }
    }
}
