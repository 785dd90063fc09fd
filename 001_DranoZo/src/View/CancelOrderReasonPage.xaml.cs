/*
 * Shows a two-choice screen where a driver gives the reason for dropping an order: the order is
 * not ready, or they cannot do it. The constructor fills labels and an info message from the job
 * view model's start time and pickup wait setting. SetCancelOptions enables the "not ready" choice
 * only once that wait has passed, and runs on appear, on iOS resume, on each tap and on a failed
 * continue. The tapped image's ClassId becomes the selected reason. Continue then either posts a
 * "pickup_not_ready" job event and returns to MenuPage, or hands off to
 * JobViewModel.CancelDelivery.
 */
using System;
using Acr.UserDialogs;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.Services;
using DranoZo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CancelOrderReasonPage : ContentPage
	{
		/// <summary>
		/// Module name passed to analytics and exception mails so reports from this page can be
		/// told apart.
		/// </summary>
		readonly string _strModuleName;
		/// <summary>
		/// Holds the ClassId of the last tapped choice; empty means nothing has been picked yet,
		/// which Continue rejects.
		/// </summary>
		string _selectedReason;
		JobViewModel _jobViewModel;
		Orders _currentOrder;
		/// <summary>
		/// These two strings act as both the image ClassIds and the values compared in Continue, so
		/// they must stay in step; the "not ready" value is also sent as the reason in the job
		/// event call.
		/// </summary>
		readonly string OrderNotReadyReason;
		readonly string CantDoThisOrderReason;

		public CancelOrderReasonPage(JobViewModel jvm, Orders currentOrder)
		{
			_strModuleName = "CancelOrderReasonPage";
			_selectedReason = "";
			OrderNotReadyReason = "OrderNotReady";
			CantDoThisOrderReason = "CantDoThisOrder";

			InitializeComponent();
			Title = AppResources.ProblemWithThisOrder;

			NavigationPage.SetBackButtonTitle(this, string.Empty);

			//To set image ClassId
			imgCantDoThisOrder.ClassId = CantDoThisOrderReason;
			imgOrderNotReady.ClassId = OrderNotReadyReason;

			imgOrderNotReady.Source = "circleoutline.png";
			_selectedReason = string.Empty;

			//Set labels
			lblOrderNotReady.Text = AppResources.CancelOrderReasonOrderNotReady;
			lblOrderNotReady.TextColor = Color.FromHex("#696969");

			lblCantDoThisOrder.Text = AppResources.CancelOrderReasonCantDothisOrder;
			lblCantDoThisOrder.TextColor = Color.FromHex("#696969");

			btnContinue.Text = AppResources.LabelContinue;

			// With a null view model the fields stay null and the info label is left unset;
			// SetCancelOptions and Continue then depend on the catch blocks.
			if (jvm != null)
			{
				_jobViewModel = jvm;
				_currentOrder = currentOrder;

				int driverWaitTimeAtPickupLoc = _jobViewModel.Settings.DriverWaitTimeAtPickupLoc;
				// The wait ends at job start plus the wait in minutes, e.g. start 10:00 with a 15
				// minute wait gives 10:15, shown as "10:15 AM".
				var timerEndTime = _jobViewModel.JobStartDateTime.AddMinutes(driverWaitTimeAtPickupLoc);
				string newTime = timerEndTime.ToString("hh:mm tt");

				//Set message
				string strMessage = string.Format(AppResources.OrderNotReadyInstruction, newTime);
				lblOrderNotReadyInfo.Text = strMessage;
				lblOrderNotReadyInfo.TextColor = Color.FromHex("#696969");
			}

			//Setting Analytics
			App.EventTrackereventTracker.SendScreenName(Title, _strModuleName);
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			(Application.Current as App).OnResumeHandler += Handle_OnResumeHandler;
			SetCancelOptions();
		}
		void Handle_OnResumeHandler(object sender, System.EventArgs e)
		{
			// Only iOS re-checks the wait window on resume, so the enabled state catches up with
			// time passed in the background.
			if (Device.RuntimePlatform == Device.iOS)
			{
				SetCancelOptions();
			}
		}
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			(Application.Current as App).OnResumeHandler -= Handle_OnResumeHandler;
		}
		protected override bool OnBackButtonPressed()
		{
			return base.OnBackButtonPressed();
		}
		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
		}

		void RadioButtonTapped(object sender, EventArgs e)
		{
			var tappedImg = sender as Image;
			if (tappedImg != null)
			{
				// Re-checks the wait window before marking, so the enabled state is current when a
				// choice is made.
				SetCancelOptions();
				imgOrderNotReady.Source = "circleoutline.png";
				imgCantDoThisOrder.Source = "circleoutline.png";

				//Change img source for tapped img
				tappedImg.Source = "radiobuttongreen.png";

				// An image without a ClassId is marked but leaves the previous reason in place.
				if (!string.IsNullOrEmpty(tappedImg.ClassId))
				{
					_selectedReason = tappedImg.ClassId;
				}
			}
		}

		//When Btn continue is clicked
		async void btnContinue_Click(object sender, EventArgs e)
		{
			try
			{
				//When validations faild
				if (string.IsNullOrEmpty(_selectedReason))
				{
					SetCancelOptions();
					await DisplayAlert(AppResources.TitleAlert, AppResources.SelectOneOption, AppResources.Ok);
					return;
				}
				if (EssentialHelper.Instance.IsNetworkAvailable())
				{
					UserDialogs.Instance.ShowLoading(AppResources.MsgLoading);
					if (_selectedReason.Equals(OrderNotReadyReason))
					{
						// If the view model is null the lifted comparison is false, so the else
						// branch runs.
						if (_jobViewModel?.OrderPickupEnableTimeAtStore < DateTime.Now)
						{
							UserDialogs.Instance.HideLoading();
							// The loader is hidden so the confirm dialog is visible; it is shown
							// again only if the driver answers yes.
							if (await Application.Current.MainPage.DisplayAlert(AppResources.lblCancelOrder, AppResources.OrderNotReadyAlertMessage, AppResources.FlagYes, AppResources.FlagNo))
							{
								UserDialogs.Instance.ShowLoading(AppResources.MsgLoading);

								// When no location is known, "0" is sent for both coordinates.
								string lat = App.UserCurrentLocation == null ? "0" : App.UserCurrentLocation.Latitude.ToString();
								string lng = App.UserCurrentLocation == null ? "0" : App.UserCurrentLocation.Longitude.ToString();
								string strCurrentDateTime = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);

								//For API Call
								ResponseViewModel<JobEventResponseViewModel> objResJobEventVM = await RestService.Instance.JobEvents_ResponseAsync("pickup_not_ready", _jobViewModel.JobIdInt, App.CurrentDriver.Driverid, 0, OrderNotReadyReason, strCurrentDateTime, App.CurrentDriver.DriverToken, lat, lng, "", "", "", _currentOrder, _jobViewModel, false);
								if (objResJobEventVM != null)
								{
									if (objResJobEventVM.Status)
									{
										// On success the location beacon is stopped and the stored
										// ongoing delivery removed before moving to MenuPage, so
										// the job is not picked up again.
										UpdateDriverLocationBeconTimer.Instance.StopLocationBeconTimer();

										//Delete current ongoing record
										await App.Database.OngoingDeliveryRepository.DeleteOngoingDeliveryRecord();

										await Application.Current.MainPage.Navigation.PushAsync(new MenuPage());
										UserDialogs.Instance.HideLoading();
									}
									else
									{
										// An unauthorized status means the token is no longer
										// accepted: the driver is told and logged out, and no
										// other error text is shown.
										if (objResJobEventVM.StatusCode == AppConfig.Statuscode_UnauthorizedUser)
										{
											UserDialogs.Instance.HideLoading();
											await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.TokenExpiredMessage, AppResources.Ok);

											await Common.Instance.LogOutUserAfterTokenChanged();
											return;
										}
										string strKeyValue = string.Empty;
										// Detailed field errors take priority; the key message is
										// used only when the error list is null or empty.
										if (objResJobEventVM.Errors != null && objResJobEventVM.Errors.Count > 0)
										{
											strKeyValue = Common.Instance.GetValueFromKeyError(objResJobEventVM.Errors);
										}
										else
										{
											strKeyValue = Common.Instance.GetValueFromKeyMessage(objResJobEventVM.KeyMessage);
										}
										UserDialogs.Instance.HideLoading();
										if (!string.IsNullOrEmpty(strKeyValue))
										{
											await Application.Current.MainPage.DisplayAlert(AppResources.TitleError, strKeyValue, AppResources.Ok);
										}
									}
								}
								// Hides the loader on every path after the yes answer, including a
								// null response, which shows no message.
								UserDialogs.Instance.HideLoading();
							}
						}
						else
						{
							string strOrderPickupTimeMessage = AppResources.OrderPickupTimeMessage + "  " + _jobViewModel.OrderPickupEnableTimeAtStore.ToString("hh:mm tt");
							UserDialogs.Instance.HideLoading();
							await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, strOrderPickupTimeMessage, AppResources.Ok);
						}
					}
					else if (_selectedReason.Equals(CantDoThisOrderReason))
					{
						UserDialogs.Instance.HideLoading();
						// The second reason needs no time check; the cancel flow in the view model
						// takes over.
						await _jobViewModel.CancelDelivery(_jobViewModel);
					}
					else
					{
						UserDialogs.Instance.HideLoading();
					}
				}
				else
				{
					UserDialogs.Instance.HideLoading();
					await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
				}
			}
			catch (Exception ex)
			{
				UserDialogs.Instance.HideLoading();
				Common.Instance.SendExceptionMail(_strModuleName, ex);
			}
		}

		void SetCancelOptions()
		{
			try
			{
				//Calculate and check driver wait time at pickup location
				int driverWaitTimeAtPickupLoc = _jobViewModel.Settings.DriverWaitTimeAtPickupLoc;
				var timerEndTime = _jobViewModel.JobStartDateTime.AddMinutes(driverWaitTimeAtPickupLoc);

				// E.g. start 10:00, wait 15 minutes: at 10:20 the choice is enabled and the info
				// grid hidden; at 10:05 it is disabled, greyed and the info grid explains when it
				// opens.
				if (timerEndTime < DateTime.Now)
				{
					imgOrderNotReady.IsEnabled = true;
					imgOrderNotReady.Source = "circleoutline.png";
					lblOrderNotReady.TextColor = Color.FromHex("#696969");
					InfoGrid.IsVisible = false;
				}
				else
				{
					imgOrderNotReady.IsEnabled = false;
					imgOrderNotReady.Source = "circleoutline_disable.png";
					lblOrderNotReady.TextColor = Color.FromHex("#a9a9a9");
					InfoGrid.IsVisible = true;
				}
			}
			catch (Exception ex)
			{
				Common.Instance.SendExceptionMail(_strModuleName, ex);
			}
		}
	}
}
