/*
 * A settings page where the user picks an API environment and confirms it with a button. On
 * confirmation, the picker's index is mapped to a mode string. SetAppBuildParameter then writes
 * that mode, a version label and a fixed build number into the shared App.ReleaseInfo, and the
 * page pops back to the root page. Any exception raised while setting these values goes to
 * Common.Instance.SendExceptionMail instead of being rethrown.
 */
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Resx;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SetApiEnvironment : ContentPage
	{
		int selectedIndex;

		private readonly string _strModuleName = "SetApiEnvironment";

		public SetApiEnvironment()
		{
			InitializeComponent();

			// Index 0 is a prompt entry, so the default selection set below is not a real
			// environment.
			ApiTypePicker.Items.Insert(0, AppResources.SelectType);
			ApiTypePicker.Items.Insert(1, "DEV");
			ApiTypePicker.Items.Insert(2, "PILOT");
			ApiTypePicker.Items.Insert(3, "LOADTEST");
			ApiTypePicker.Items.Insert(4, "STAGE");
			ApiTypePicker.SelectedIndex = 0;
		}

		public void pickerVehicleType_SelectedIndexChanged(object sender, EventArgs e)
		{
		}

		public async void Button_Clicked(object sender, EventArgs e)
		{
			if (ApiTypePicker != null && ApiTypePicker.SelectedIndex > 0)
			{
				// Picker labels differ from mode strings. For example, "STAGE" at index 4 becomes
				// "Staging", which is the spelling SetAppBuildParameter compares against.
				switch (ApiTypePicker.SelectedIndex)
				{
					case 1:
						SetAppBuildParameter("Dev");
						break;
					case 2:
						SetAppBuildParameter("Pilot");
						break;
					case 3:
						SetAppBuildParameter("LoadTest");
						break;
					case 4:
						SetAppBuildParameter("Staging");
						break;
					default:
						break;
				}
				// This only runs for index 1 to 4, so a click while the prompt is selected does
				// nothing.
				await Application.Current.MainPage.Navigation.PopToRootAsync();
			}
		}

		private void SetAppBuildParameter(string buildMode)
		{
			try
			{
				if (App.ReleaseInfo == null)
				{
					App.ReleaseInfo = new ReleaseDetails();
				}

				App.ReleaseInfo.Mode = buildMode;
				App.ReleaseInfo.Version = "ForceChangeTO: " + buildMode;

				// Comparisons are case-sensitive, and a mode matching no branch keeps its previous
				// BuildNumber.
				if (App.ReleaseInfo.Mode.Equals("Dev"))
				{
					App.ReleaseInfo.BuildNumber = 48;
				}
				else if (App.ReleaseInfo.Mode.Equals("Pilot"))
				{
					App.ReleaseInfo.BuildNumber = 629;
				}
				else if (App.ReleaseInfo.Mode.Equals("Live"))
				{
					App.ReleaseInfo.BuildNumber = 1025;
				}
				else if (App.ReleaseInfo.Mode.Equals("TalraVex"))
				{
					App.ReleaseInfo.BuildNumber = 1501;
				}
				else if (App.ReleaseInfo.Mode.Equals("Staging"))
				{
					App.ReleaseInfo.BuildNumber = 2003;
				}
				else if (App.ReleaseInfo.Mode.Equals("Beta"))
				{
					App.ReleaseInfo.BuildNumber = 2500;
				}
				else if (App.ReleaseInfo.Mode.Equals("LoadTest"))
				{
					App.ReleaseInfo.BuildNumber = 3018;
				}
			}
			catch (Exception ex)
			{
				Common.Instance.SendExceptionMail(_strModuleName, ex);
			}

		}

	}
}
