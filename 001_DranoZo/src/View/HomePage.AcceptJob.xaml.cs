/*
 * Handles a tap on a job's Accept button by logging it and, when the button is bound to a Job and
 * the page uses the home view model, swapping the job list for the order list with Start Job
 * shown.
 */
namespace DranoZo.View {
	public partial class HomePage : global::Xamarin.Forms.ContentPage {
		async void Accept_Clicked (object sender)
		{
			try {
				DranoZo.Helper.Common.Instance.WriteDriverActionLog (this._strModuleName, "Accept_Clicked", "Accept button Clicked", "", false); 
				// A non-Button sender or non-Job binding context yields null.
				var jobSection = (sender as global::Xamarin.Forms.Button)?.BindingContext as DranoZo.Models.Job; 
				var viewModel = this.BindingContext as DranoZo.ViewModels.HomePageViewModel;
				// Nothing changes unless both casts succeed.
				if (jobSection != null && viewModel != null)
				{ 
					this.joblist.IsVisible = false; 
					this.oredrlist.IsVisible = true; 
					this.textTitle.Text = DranoZo.Resx.AppResources.MyJobTitleMyOrder; 
					this.StartJob.IsVisible = true; 
					this.stackSwitch.IsVisible = false; 
					this.StartJob.Text = DranoZo.Resx.AppResources.StartJob;
					this.stackUserUnavailable.IsVisible = false;
					this.jobselctionStatck.IsVisible = true;
				}
			}
			catch (global::System.Exception e)
			{
				// Any failure is reported by mail, and toggles already applied stay.
				DranoZo.Helper.Common.Instance.SendExceptionMail (this._strModuleName, e, "", "D:\\NorlelixData\\Projects\\Dranozo_2017\\DranoZo\\DranoZo\\View\\HomePage.xaml.cs", "Accept_Clicked", 88);
			}
		}
	}
}
