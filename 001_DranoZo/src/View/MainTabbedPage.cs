using Xamarin.Forms;

namespace DranoZo.View
{
    /// <summary>
    /// Where EssentialHelper.RedirectUserPage sends a driver who finished onboarding and is online:
    /// a tabbed page whose one tab is the dashboard.
    /// </summary>
    public class MainTabbedPage : TabbedPage
    {
        public MainTabbedPage()
        {
            Children.Add(new NavigationPage(new MyDashboardPage()) { Title = "Dashboard" });
        }
    }
}
