/*
 * A popup page that shows location-permission instructions, laid out from the page width and
 * height passed to its constructor. The constructor stores those sizes, calls LoadUI to pad the
 * parent layout on the left and right, then picks the label text by runtime platform. On platforms
 * other than Android and iOS, this code leaves the label text unset.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.ViewPages
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LocationPermissionDisclosurePage : PopupPage
    {
        private const string _strModuleName = "LocationPermissionDisclosurePage";
        private int _pageWidth;
        private int _pageHeight;

        public LocationPermissionDisclosurePage(int pageWidth, int pageHeight)
        {
            InitializeComponent();
            _pageWidth = pageWidth;
            _pageHeight = pageHeight;
            // The sizes must be stored first, because LoadUI reads them.
            LoadUI();
            if (Device.RuntimePlatform == "Android")
            {
                lblText.Text = Resx.AppResources.LocationpermissionInstructionAndroidMessage;
            }
            else if (Device.RuntimePlatform == "iOS")
            {
                lblText.Text = Resx.AppResources.LocationpermissionInstructioniOSMessage;
            }
          
        }
        private void LoadUI()
        {
            try
            {
                var iPopUPWidth = _pageWidth * 0.88;

                // The 12% of width left over is split evenly between the two sides. For example, a
                // 400-wide page gives a 352-wide popup and 24 of padding on each side.
                var xPadding = (_pageWidth - iPopUPWidth) / 2;
                var yPadding = (_pageHeight - iPopUPWidth) / 2;

                ParentLayout.Padding = new Thickness(xPadding, 0, xPadding, 0);
            }
            catch (Exception Ex)
            {
               
            }
        }
        private void NoThanksButton_Clicked(System.Object sender, System.EventArgs e)
        {
        }

        private void TurnOnButton_Clicked(System.Object sender, System.EventArgs e)
        {
        }
    }
}
