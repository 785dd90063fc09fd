using Xamarin.Forms;

namespace DranoZo.View
{
    /// <summary>
    /// Onboarding step that EssentialHelper.RedirectUserPage shows for the driver's onboarding
    /// status: a plain page with its title and one line of text.
    /// </summary>
    public class GoOnlinePage : ContentPage
    {
        public GoOnlinePage()
        {
            Title = "Go online";
            Content = new StackLayout
            {
                Padding = 20,
                Children = { new Label { Text = "You are ready to go online.", HorizontalTextAlignment = TextAlignment.Center } }
            };
        }
    }
}
