/*
 * Constructs the account info page, loading its XAML-declared layout through InitializeComponent.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DranoZo.Models;

namespace DranoZo.ViewPages
{
    public partial class AccountInfo : ContentPage
    {
        public AccountInfo()
        {
            InitializeComponent();
        }
    }
}
