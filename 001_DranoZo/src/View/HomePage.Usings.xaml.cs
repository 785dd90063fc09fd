using Newtonsoft.Json;
using DranoZo.CustomCell;
using DranoZo.DBHelper;
using DranoZo.Helper;
using DranoZo.Model;
using DranoZo.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HomePage : ContentPage
	{
	}
}
