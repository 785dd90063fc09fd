/*
 * Empty base page that derives from ContentPage and adds nothing to it.
 */
using Xamarin.Forms;

namespace DranoZo.View.Base
{
    public class BasePage : ContentPage
    {
        public BasePage()
        {
        }
    }
}
