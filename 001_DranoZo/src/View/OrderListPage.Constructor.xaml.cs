/*
 * Builds the order list page's controls from its XAML, then fills a label with the store name read
 * through ProtectedStoreId.
 */
using DranoZo.Services;
using DranoZo.Utils;
using DranoZo.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OrderListPage : ContentPage
	{
		public OrderListPage()
		{
			// This must run first, because it creates labelStoreName, which the constructor writes
			// to on the next lines.
			InitializeComponent();
			ProtectedStoreId prot_Store = new ProtectedStoreId();
			labelStoreName.Text = prot_Store.GetStoreName();
		}
	}
}
