/*
 * A popup page that shows pickup instructions bound to a PickupInstructionsViewModel. The
 * constructor logs the load, builds the XAML, fills the checkbox label and the Close button from
 * localized resources, binds the view model and then reports the screen name. Tapping the check
 * image flips whether the driver sees this page and saves the driver record. Close pops the popup.
 */
using Rg.Plugins.Popup.Services;
using DranoZo.Helper;
using DranoZo.Resx;
using System;
using DranoZo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class InstructionSlidesPage : Rg.Plugins.Popup.Pages.PopupPage
	{
		#region Instance Variables
		PickupInstructionsViewModel _viewModel;
		readonly string _strModuleName = "InstructionSlidesPage";
		#endregion

		#region Constructors
		public InstructionSlidesPage()
		{
            Common.Instance.WriteDriverActionLog(_strModuleName, "InstructionSlidesPage", "InstructionSlides Page  loading", "", false);
            InitializeComponent();
            _viewModel = new PickupInstructionsViewModel();
			NavigationPage.SetBackButtonTitle(this, string.Empty);
			Title = "pickup instructions";
			textDontaskmeagain.Text = AppResources.InstructionSlidePageDontShowAgain;
            btnClose.Text = AppResources.Close;
            BindingContext = _viewModel;
            App.EventTrackereventTracker.SendScreenName(Title, _strModuleName);
        }
        #endregion

        #region Overriden Methods
        protected override void OnAppearing()
		{
            Common.Instance.WriteDriverActionLog(_strModuleName, "OnAppearing", "OnAppearing event called", "", false);
            base.OnAppearing();
		}

		protected override bool OnBackButtonPressed()
		{
			// Returning false leaves the back press unhandled here, so default back handling
			// applies.
			return false;
		}
		#endregion

		#region Events
		void checkButton_Clicked(System.Object sender, System.EventArgs e)
		{
			try
			{
                Common.Instance.WriteDriverActionLog(_strModuleName, "checkButton_Clicked", "Check Button Clicked event called for toggle", "", false);
                // The image's current source stands in for the checkbox state. Checkedbox.jpg
                // means it is checked, so the tap unchecks it and allows the page again. Any other
                // source gets checked and turns the page off.
                if (imgCheck.Source.ToString().Contains("checkedbox.jpg"))
				{
					imgCheck.Source = "check.jpg";
					App.CurrentDriver.IsAllowInstructionPage = true;
				}
                else
				{
					imgCheck.Source = "checkedbox.jpg";
					App.CurrentDriver.IsAllowInstructionPage = false;
                }
                // Saves the whole current driver record with the updated flag.
                App.Database.Driver.InsertAsync(App.CurrentDriver);
            }
			catch (Exception ex)
			{
                Common.Instance.SendExceptionMail(_strModuleName, ex);
			}
		}

		void btnClose_Clicked(System.Object sender, System.EventArgs e)
		{
			Common.Instance.WriteDriverActionLog(_strModuleName, "btnClose_Clicked", "Button close clicked event called", "", false);
            // The pop runs on the main thread, and false turns off the close animation.
            Device.BeginInvokeOnMainThread(async () =>
			{
                await PopupNavigation.Instance.PopAsync(false);
			});
		}
        #endregion
    }
}
