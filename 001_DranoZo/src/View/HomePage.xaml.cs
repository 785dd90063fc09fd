/*
 * Code-behind for the driver's home screen. The constructor builds a HomePageViewModel, binds it,
 * points both list views at its JobList and hides every job control. The availability toggle then
 * shows or hides the job list. The checkbox image flips a shared flag, and Start Job pushes a
 * ConfirmationPage onto the app's main navigation. Both flags are static, so every HomePage
 * instance shares them and they keep their values when the page is rebuilt. Each handler logs the
 * driver action first and reports any caught exception by mail rather than letting it escape the
 * UI event.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DranoZo.ViewModels;
namespace DranoZo.View
{
    ///<Summary>
    /// Home Page View
    ///</Summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomePage : ContentPage
    {
        #region private Variable 
        /// <summary>
        /// ViewModel Object of Home Page
        /// </summary>
        private HomePageViewModel _vm;
        /// <summary>
        /// bool Variable type to check any show is checked or not.
        /// </summary>
        public static bool Ischecked;
        /// <summary>
        /// bool variable to check it is available or not
        /// </summary>
        public static bool Isavailable;
        /// <summary>
        /// readonly variable to maintain current page name.
        /// </summary>
        private readonly string _strModuleName = "HomePage";
        #endregion

        #region Constructor
        /// <summary>
        /// Both lists are given the same JobList collection, so a change in the view model shows in
        /// either list without rebinding.
        /// </summary>
        public HomePage()
        {
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "HomePage", "HomePage loading");
            InitializeComponent();
            _vm = new HomePageViewModel();
            BindingContext = _vm;
            joblist.ItemsSource = _vm.JobList;
            oredrlist.ItemsSource = _vm.JobList;
            textTitle.Text = Resx.AppResources.MyJobTitle;
            // The job views start hidden and only Anynonmous_Toggled can make the job list visible
            // again.
            oredrlist.IsVisible = false;
            StartJob.IsVisible = false;
            textUserUnavailableMsg.Text = Resx.AppResources.HomeDriverUnavailable;
            joblist.IsVisible = false;
            oredrlist.IsVisible = false;
            StartJob.IsVisible = false;
            jobselctionStatck.IsVisible = false;
        }
        #endregion
        #region bind fields to ui
        private void joblist_Tapped(object sender, EventArgs e)
        {
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "joblist_Tapped", "Job list item tapped");
            // Setting SelectedItem to null clears the selection highlight so the same row can be
            // tapped again; a sender that is not a ListView makes the cast throw into the catch.
            try
            {
                ((ListView)sender).SelectedItem = null;
            }
            catch (Exception exception)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, exception);
            }
        }

        private async void Accept_Clicked(object sender, EventArgs e)
        {
            
        }
        /// <summary>
        /// Method run when the check button is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void checkButton_Clicked(object sender, System.EventArgs e)
        {
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "Check Button Clicked", "check Button Clicked");
            try
            {
                // The cast uses as, so a sender that is not an Image gives null and the Source
                // assignment throws, which the catch then reports.
                var check = sender as Image;
                // When Ischecked is false the checked image is shown and the flag set; otherwise
                // both revert. Tapping twice returns the image and the flag to unchecked.
                if (!Ischecked)
                {
                    check.Source = "checkedbox.png";
                    Ischecked = true;
                }
                else
                {
                    check.Source = "uncheckbox.png";
                    Ischecked = false;
                }

            }
            catch (Exception exception)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, exception);
            }
        }

        private async void StartJob_Clicked(object sender, EventArgs e)
        {            
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "StartJob_Clicked", "Start Job Clicked");
            try
            {
                // Navigation comes from Application.Current.MainPage, not this page, so MainPage
                // must host a navigation stack or PushAsync throws into the catch.
                await Application.Current.MainPage.Navigation.PushAsync(new ConfirmationPage());
            }
            catch (Exception exception)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, exception);
            }

        }
        /// <summary>
        /// method to handle anynonmous toggled switch.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Anynonmous_Toggled(object sender, EventArgs e)
        {
            try
            {
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "Anynonmous_Toggled", "Anynonmous Toggled clicked");
                // Isavailable starts false, so the first toggle marks the driver available and
                // reveals only the job list; the order list and Start Job stay hidden.
                if (!Isavailable)
                {
                    textUserStatus.Text = Resx.AppResources.HomeAvailable;
                    Isavailable = true;
                    stackUserUnavailable.IsVisible = false;
                    joblist.IsVisible = true;
                    textUserUnavailableMsg.IsVisible = false;
                }
                else
                {
                    // Going unavailable hides every job view, including the order list and Start
                    // Job button, and shows the unavailable message again.
                    Isavailable = false;
                    stackUserUnavailable.IsVisible = true;
                    joblist.IsVisible = false;
                    oredrlist.IsVisible = false;
                    StartJob.IsVisible = false;
                    textUserUnavailableMsg.IsVisible = true;
                }
            }
            catch (Exception exception)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, exception);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // The close request is posted to the UI thread rather than run inside the back-button
            // callback.
            Device.BeginInvokeOnMainThread(() => {                        
                System.Diagnostics.Process.GetCurrentProcess().CloseMainWindow();

            });            
            // Returning true tells Xamarin.Forms the back press is handled, so this page is not
            // popped from the navigation stack.
            return true;
        }
        #endregion
    }
}
