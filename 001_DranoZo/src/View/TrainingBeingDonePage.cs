using Xamarin.Forms;

namespace DranoZo.View
{
    /// <summary>
    /// Onboarding step that EssentialHelper.RedirectUserPage shows for the driver's onboarding
    /// status: a plain page with its title and one line of text.
    /// </summary>
    public class TrainingBeingDonePage : ContentPage
    {
        public TrainingBeingDonePage()
        {
            Title = "Training";
            Content = new StackLayout
            {
                Padding = 20,
                Children = { new Label { Text = "Your training is being prepared.", HorizontalTextAlignment = TextAlignment.Center } }
            };
        }
    }
}
