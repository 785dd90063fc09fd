using System;
using DranoZo.ServiceMessages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : MasterDetailPage
    {
        /// <summary>
        /// Module name passed with the screen-tracking event as the source of the "Menu" screen
        /// view.
        /// </summary>
        string _strModuleName;

        public MenuPage()
        {
            _strModuleName = "MenuPage";

            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            if (App.CurrentDriver == null)
            {
                // Loads the current driver only when none is cached on App, blocking the
                // constructor on the async result until it arrives.
                App.CurrentDriver = App.Database.Driver.GetCurrentDataAsync().Result;
            }
            App.EventTrackereventTracker.SendScreenName("Menu", _strModuleName);
            // Wrapping the dashboard in a NavigationPage gives the detail pane its own navigation
            // bar, blue with white text.
            Detail = new NavigationPage(new MyDashboardPage()){
                BarBackgroundColor = Color.FromHex("#1B75BC"),
                BarTextColor = Color.FromHex("#FFFFFF")
            };
            
            // Shares this page's navigation stack through App.Inavigation.
            App.Inavigation = this.Navigation;
            WiredUpMessages();

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        void WiredUpMessages()
        {
            // Each "MasterDetailPageMessage" closes the menu pane and clears the job-list sync
            // flag.
            MessagingCenter.Subscribe<IntentMessage>(this, "MasterDetailPageMessage", (message) =>
            {
                IsPresented = false;
                App.IsSyncJobList = false;
                // Only a string result exactly equal to "RefreshList" sets the flag back to true;
                // any other result leaves it false.
                if (message.Result is String)
                {
                    string strValue = Convert.ToString(message.Result);
                    if (!String.IsNullOrEmpty(strValue) && strValue.Equals("RefreshList"))
                    {
                        App.IsSyncJobList = true;
                    }
                }
            });
        }
    }
}
