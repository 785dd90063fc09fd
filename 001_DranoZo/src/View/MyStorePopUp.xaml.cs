/*
 * Popup page showing one of two localized thank-you texts, chosen by the status string passed to
 * its constructor.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DranoZo.Resx;

namespace DranoZo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyStorePopUp : PopupPage
    {
        public MyStorePopUp(string resulttext)
        {
            // Must run before setting textthank, which it creates from the XAML.
            InitializeComponent();

            // Only the exact, case-sensitive "pending" picks MyStoreThank; any other value, null
            // included, gets MyStorePopUpThankYou.
            if (resulttext == "pending")
            {

                textthank.Text = AppResources.MyStoreThank;
            }
            else
            {
                textthank.Text = AppResources.MyStorePopUpThankYou;
            }
        }
    }
}
