using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DranoZo.General;
using DranoZo.ModelClasses;
using DranoZo.ServiceClasses;
using DranoZo.Resx;

namespace DranoZo.ViewPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EarningsPage : ContentPage
    {
    }
}
