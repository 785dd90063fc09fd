/*
 * Lets a driver pick a delay time and a delay reason for the current order, then send both to the
 * server as a "delaynotification" job event. Choices are kept in AppConfig's static flags and
 * strings, not in page fields, so they are still there when the page is shown again;
 * DisplayPreviousSelectedOption repaints the buttons from them on each OnAppearing.
 * SendDelayNotification needs both a time and a reason, joins them into AppConfig.ExceptionalEvent
 * and posts it through RestService. On success it opens OrderDetailsPage; on a failed status that
 * carries a Result it clears every choice and hands off to CancelDeliveryByStore. While the page
 * is visible it listens on MessagingCenter for countdown ticks and job cancel or update messages.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using DranoZo.Controls;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.ServiceMessages;
using DranoZo.Services;
using DranoZo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.View
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DelayNotificationPage : ContentPage
	{
		
		/// <summary>
		/// Module name passed to every log and exception-mail call, so entries from this page can
		/// be grouped.
		/// </summary>
		private readonly string _strModuleName;
		/// <summary>
		/// May be null; the constructor skips the timer and delivery setup when it is, but later
		/// calls through it are not guarded.
		/// </summary>
		private DranoZo.ViewModels.JobViewModel _jobViewModel;
		/// <summary>
		/// May be null; OnAppearing then skips the map and hides the timer row, and
		/// SendDelayNotification does nothing.
		/// </summary>
		private DranoZo.Models.Orders _currentOrder;
		/// <summary>
		/// Set only on the Android branch of SetGoogleMap; the iOS branch adds its map without
		/// keeping a reference here.
		/// </summary>
		private DranoZo.Controls.CustomMap map;

		public DelayNotificationPage(JobViewModel viewModel, Orders currentOrder)
		{
			_strModuleName = "DelayNotificationPage";
			// Serializes both constructor arguments into the log before any control exists, so the
			// log holds the exact input even if InitializeComponent throws.
			Common.Instance.WriteDriverActionLog(_strModuleName, "DelayNotificationPage", "Delay NotificationPage page loading", " CurrentOrder : " + JsonConvert.SerializeObject(currentOrder) + " JobViewModel : " + JsonConvert.SerializeObject(viewModel), false);
			InitializeComponent();
			// SelectOptions finds the pressed button by comparing its Text with these strings, so
			// the text set here is also the key for each choice.
			btn10Mint.Text = AppResources.TenMin;
			btn20Mint.Text = AppResources.TwentyMin;
			btn30mint.Text = AppResources.ThirtyMin;
			btn40mint.Text = AppResources.FourtyMin;
			btnTraffic.Text = AppResources.Traffic;
			btnWeather.Text = AppResources.BadWeather;
			btnEmergency.Text = AppResources.Emergency;
			btnSendNotification.Text = AppResources.DelayNotificationSendNotification;
			_jobViewModel = viewModel;
			_currentOrder = currentOrder;
			if (_jobViewModel != null)
			{
				DeliveryTimeWindow.Instance.StartDeliveryWindowTimer(_jobViewModel);
				// The returned awaitable is not awaited; GetAwaiter alone does not block, so the
				// constructor goes on while delivery details are set.
				Common.Instance.SetOngoingDeliveryDetails(_jobViewModel, "OrderDetailsPage", _jobViewModel.ListOfOrders, false, false, true, false, -1, "", "", "", "", "", null, default(DateTime), "").GetAwaiter();
			}
			StackMap.BackgroundColor = Color.FromHex("#adadad");
			// The map frame takes a fixed share of the main page height; a 700-unit page gives 700
			// / 3.5 = 200.
			MapFrame.HeightRequest = Application.Current.MainPage.Height / 3.5;
			NavigationPage.SetBackButtonTitle(this, string.Empty);
			App.EventTrackereventTracker.SendScreenName("Delay Notification", _strModuleName);
		}

		protected override void OnAppearing()
		{
			Common.Instance.WriteDriverActionLog(_strModuleName, "OnAppearing", "OnAppearing event called", "", false);
			base.OnAppearing();
			SubscribeMessage();
			// Adds a map only when StackMap is empty, so coming back to the page does not stack a
			// second map on top of the first.
			if (StackMap.Children.Count < 1 && _currentOrder != null)
			{
				SetGoogleMap(StackMap, _currentOrder.DeliveryMapAddress);
			}
			if (_currentOrder != null)
			{
				// Shows the countdown row only when ColdChainCompliance is "yes" in any letter
				// case; null or empty hides it.
				TimerStack.IsVisible = !string.IsNullOrEmpty(_currentOrder.ColdChainCompliance) && _currentOrder.ColdChainCompliance.ToLower().Equals("yes");
				Title = AppResources.TitleDeliverBy + " " + _currentOrder.LblDeliveryWindowEndtAt;
				textOrderCustomerLocation.Text = AppResources.OrderCustomerLocation;
				textDelayNotification.Text = AppResources.OrderDelayNotification;
				StackMap.BackgroundColor = Color.FromHex("#adadad");
			}
			else
			{
				TimerStack.IsVisible = false;
			}
			// Runs last so the buttons show the choices held in AppConfig, including ones made on
			// an earlier visit.
			DisplayPreviousSelectedOption();
		}

		protected override void OnDisappearing()
		{
			Common.Instance.WriteDriverActionLog(_strModuleName, "OnDisappearing", "OnDisappearing event called", "", false);
			UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
			base.OnDisappearing();
			UserDialogs.Instance.HideLoading();
			// Unsubscribing here pairs with SubscribeMessage in OnAppearing, so countdown and
			// cancel messages reach this page only while it is visible.
			UnsubscribeMessage();
		}

		protected override void OnSizeAllocated(double width, double height)
		{
			Common.Instance.WriteDriverActionLog(_strModuleName, "OnSizeAllocated", "OnSizeAllocated Width :" + width.ToString() + "Height: " + height.ToString(), "", false);
			base.OnSizeAllocated(width, height);
		}

		private void DelayTime_Clicked(object sender, EventArgs e)
		{
			Common.Instance.WriteDriverActionLog(_strModuleName, "DelayTime_Clicked", "Delay Time Clicked", "", false);
			try
			{
				if (sender is Button button)
				{
					string selectedOption = button.Text;
					// Group 1 is the delay time; the button's text decides which time is chosen.
					SelectOptions(1, selectedOption);
				}
			}
			catch (Exception ex)
			{
				Common.Instance.SendExceptionMail(_strModuleName, ex, "");
			}
		}

		private void DelayReason_Clicked(object sender, EventArgs e)
		{
			Common.Instance.WriteDriverActionLog(_strModuleName, "DelayReason_Clicked", "Delay Reason Clicked", "", false);
			try
			{
				if (sender is Button button)
				{
					string selectedOption = button.Text;
					// Group 2 is the delay reason, matched the same way by button text.
					SelectOptions(2, selectedOption);
				}
			}
			catch (Exception ex)
			{
				Common.Instance.SendExceptionMail(_strModuleName, ex, "");
			}
		}

		private async void btnSendNotification_Clicked(object sender, EventArgs e)
		{
			Common.Instance.WriteDriverActionLog(_strModuleName, "BtnSendNotification_Clicked", "Button Send Notification Clicked", "", false);
			// SendDelayNotification catches its own exceptions, so this async void handler does
			// not let one escape.
			await SendDelayNotification();
		}

		private async void ChatIcon_Clicked(object sender, EventArgs e)
		{
			try
			{
				Common.Instance.WriteDriverActionLog(_strModuleName, "ChatIcon_Clicked", "Chat Icon Clicked", "", false);
				if (sender is Image)
				{
					Common.Instance.OpenChat(null);
				}
			}
			catch (Exception ex)
			{
				Common.Instance.SendExceptionMail(_strModuleName, ex, "");
			}
		}

		private void SupportIcon_Clicked(object sender, EventArgs e)
		{
			try
			{
				Common.Instance.WriteDriverActionLog(_strModuleName, "SupportIcon_Clicked", "Support Icon Clicked", "", false);
				Common.Instance.SendEventToFirebase("support_clicked", "support_screen: " + Title);
				string supportUrl = Common.Instance.GetSupportUrl();
				if (Uri.TryCreate(supportUrl, UriKind.Absolute, out Uri uriResult) && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps))
				{
					Xamarin.Essentials.Launcher.OpenAsync(new Uri(supportUrl));
				}
			}
			catch (Exception ex)
			{
				Common.Instance.SendExceptionMail(_strModuleName, ex, "");
			}
		}

		/// <summary>
		/// If neither a time nor a reason was chosen, no branch matches and the method returns
		/// without any alert.
		/// </summary>
		private async Task SendDelayNotification()
		{
			try
			{
				if (_currentOrder != null)
				{
					// Only a time chosen: asks for a reason and sends nothing.
					if (AppConfig.DelyTimeFlag && !AppConfig.DelyReasonFlag)
					{
						await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.DelayNotificationPleaseSelectDelayReason, AppResources.Ok);
						return;
					}
					// Only a reason chosen: asks for a time and sends nothing.
					if (!AppConfig.DelyTimeFlag && AppConfig.DelyReasonFlag)
					{
						await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.DelayNotificationPleaseSelectDelay, AppResources.Ok);
						return;
					}
					if (AppConfig.DelyTimeFlag && AppConfig.DelyReasonFlag)
					{
						if (EssentialHelper.Instance.IsNetworkAvailable())
						{
							UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
							string eventTime = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);
							if (AppConfig.DelyTime != null && AppConfig.DelyReason != null)
							{
								// Joins the two choices with "$", e.g. "20 min" and "Traffic" give
								// "20 min$Traffic". If either is null, ExceptionalEvent keeps
								// whatever value it held before.
								AppConfig.ExceptionalEvent = AppConfig.DelyTime + "$" + AppConfig.DelyReason;
							}
							// Built only for the log line below; the parts are joined with no
							// separator, and missing location gives "0" for latitude and
							// longitude.
							string requestParams = string.Concat(new object[] { "delaynotification", _currentOrder.JobID, App.CurrentDriver.Driverid, _currentOrder.OrderID, AppConfig.ExceptionalEvent, eventTime, App.UserCurrentLocation == null ? "0" : App.UserCurrentLocation.Latitude.ToString(), App.UserCurrentLocation == null ? "0" : App.UserCurrentLocation.Longitude.ToString() });
							Common.Instance.WriteDriverActionLog(_strModuleName, "btnSendNotification_Clicked", "baseUrl/Event", "requestparams:" + requestParams, false);
							string latitude = App.UserCurrentLocation == null ? "0" : Convert.ToString(App.UserCurrentLocation.Latitude);
							string longitude = App.UserCurrentLocation == null ? "0" : Convert.ToString(App.UserCurrentLocation.Longitude);
							// The request sends the same values as the logged string, plus the
							// driver token, the order and the view model.
							ResponseViewModel<JobEventResponseViewModel> eventResponse = await RestService.Instance.JobEvents_ResponseAsync("delaynotification", _currentOrder.JobID, App.CurrentDriver.Driverid, _currentOrder.OrderID, AppConfig.ExceptionalEvent, eventTime, App.CurrentDriver.DriverToken, latitude, longitude, "", "", "", _currentOrder, _jobViewModel, false);
							if (eventResponse != null)
							{
								Common.Instance.WriteDriverActionLog(_strModuleName, "btnSendNotification_Clicked", "baseurl/Event", "eventResponse : " + JsonConvert.SerializeObject(eventResponse), false);
								if (eventResponse.Status)
								{
									// Index 0 of StackMap is the map added in SetGoogleMap; it is
									// removed before leaving the page. The AppConfig choices are
									// not cleared on this path.
									Common.Instance.RemoveChildViewFromStackLayout(StackMap, 0, true);
									Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.DelayNotificationActionLog, eventResponse.Message, "", false);
									await Application.Current.MainPage.Navigation.PushAsync(new OrderDetailsPage(_jobViewModel, false));
									// Loading is hidden only after PushAsync has finished.
									UserDialogs.Instance.HideLoading();
								}
								else if (eventResponse.Result != null)
								{
									// A failed status that carries a Result: every delay choice in
									// AppConfig is reset so the next visit starts blank, then the
									// Result goes to CancelDeliveryByStore.
									AppConfig.Is10mintDelay = false;
									AppConfig.Is20mintDelay = false;
									AppConfig.Is30mintDelay = false;
									AppConfig.Is40mintDelay = false;
									AppConfig.IsBadWeather = false;
									AppConfig.IsEmergency = false;
									AppConfig.IsTrafficDelay = false;
									AppConfig.IsStartOrderEnable = false;
									AppConfig.DelyTime = null;
									AppConfig.DelyReason = null;
									AppConfig.ExceptionalEvent = null;
									AppConfig.DelyTimeFlag = false;
									AppConfig.DelyReasonFlag = false;
									UserDialogs.Instance.HideLoading();
									Common.Instance.RemoveChildViewFromStackLayout(StackMap, 0, true);
									// A null message is passed on as an empty string.
									string message = string.IsNullOrEmpty(eventResponse.Message) ? "" : eventResponse.Message;
									await _jobViewModel.CancelDeliveryByStore(eventResponse.Result, _jobViewModel, false, message, "");
								}
								else
								{
									UserDialogs.Instance.HideLoading();
								}
								// This log line runs for both a successful response and a store
								// cancellation. A failed status with a null Result changes no
								// state, only hides the loading dialog and writes this log.
								string responseLog = string.Concat(new object[] { "Status:", eventResponse.Status, ":: ", "Result:", eventResponse.Result, "Message:", eventResponse.Message });
								Common.Instance.WriteDriverActionLog(_strModuleName, "btnSendNotification_Clicked", "baseUrl/Event", responseLog, false);
								return;
							}
							else
							{
								// A null response only hides the loading dialog; no alert is
								// shown.
								UserDialogs.Instance.HideLoading();
							}
						}
						else
						{
							// No network: the alert is shown and nothing is sent; the loading
							// dialog was never shown on this path, so hiding it changes nothing.
							await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
							UserDialogs.Instance.HideLoading();
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Hides any loading dialog left open by a step that threw before reaching its own
				// HideLoading call.
				UserDialogs.Instance.HideLoading();
				Common.Instance.SendExceptionMail(_strModuleName, ex, "");
			}
		}

		private void SetGoogleMap(StackLayout StackMap, string strDestination)
		{
			Common.Instance.WriteDriverActionLog(_strModuleName, "SetGoogleMap", "Device : " + Device.RuntimePlatform + " Destination : " + strDestination, "", false);
			// The map route runs from the driver's current location to the order's delivery
			// address; platforms other than iOS and Android get no map.
			string source = Common.Instance.GetLatLongAddressString();
			switch (Device.RuntimePlatform)
			{
				case "iOS":
					{
						MapFrame.HeightRequest = Application.Current.MainPage.Height / 3.5;
						// Uses MapFrame.Height, the size from the last layout pass, not the
						// HeightRequest set on the line above.
						double height = MapFrame.Height;
						double width = StackMap.Width;
						float mapHeight = (float)height;
						float mapWidth = (float)width;
						// This map type takes its size as floats, so the double sizes are cast
						// first.
						CustomeGoogleMap googleMap = new CustomeGoogleMap(source, strDestination, mapHeight, mapWidth, "", "")
						{
							VerticalOptions = LayoutOptions.FillAndExpand,
							HorizontalOptions = LayoutOptions.FillAndExpand,
							WidthRequest = width,
							HeightRequest = height
						};
						StackMap.Children.Add(googleMap);
						StackMap.BackgroundColor = Color.FromHex("#adadad");
						break;
					}
				case "Android":
					{
						MapFrame.HeightRequest = Application.Current.MainPage.Height / 3.5;
						double height = MapFrame.Height;
						double width = StackMap.Width;
						map = new CustomMap(source, strDestination, "", "")
						{
							IsShowingUser = true,
							VerticalOptions = LayoutOptions.FillAndExpand,
							HorizontalOptions = LayoutOptions.FillAndExpand,
							WidthRequest = width,
							HeightRequest = height,
							MapType = Xamarin.Forms.Maps.MapType.Street
						};
						// Clears any existing first child before adding, so StackMap holds a
						// single map.
						Common.Instance.RemoveChildViewFromStackLayout(StackMap, 0, true);
						StackMap.Children.Add(map);
						StackMap.BackgroundColor = Color.FromHex("#adadad");
						break;
					}
			}
		}

		/// <summary>
		/// Clears every flag and greys every button in the chosen group, then lights only the
		/// button whose text matches. For example, pressing the 20-minute button sets DelyTime to
		/// "20 min" and Is20mintDelay to true and turns btn20Mint green. The stored values are
		/// fixed English strings, whatever the localized button text is.
		/// </summary>
		private void SelectOptions(int OptionNo, string SelectedOption)
		{
			Common.Instance.WriteDriverActionLog(_strModuleName, "SelectOptions", "OptionNo :" + OptionNo.ToString() + " SelectedOption : " + SelectedOption, "", false);
			if (OptionNo == 1)
			{
				AppConfig.Is10mintDelay = false;
				AppConfig.Is20mintDelay = false;
				AppConfig.Is30mintDelay = false;
				AppConfig.Is40mintDelay = false;
				btn10Mint.BackgroundColor = Color.FromHex("#e5e5e5");
				btn20Mint.BackgroundColor = Color.FromHex("#e5e5e5");
				btn30mint.BackgroundColor = Color.FromHex("#e5e5e5");
				btn40mint.BackgroundColor = Color.FromHex("#e5e5e5");
				if (SelectedOption.Equals(btn10Mint.Text))
				{
					AppConfig.DelyTime = "10 min";
					AppConfig.Is10mintDelay = true;
					btn10Mint.BackgroundColor = Color.FromHex("#2d9203");
				}
				else if (SelectedOption.Equals(btn20Mint.Text))
				{
					AppConfig.DelyTime = "20 min";
					AppConfig.Is20mintDelay = true;
					btn20Mint.BackgroundColor = Color.FromHex("#2d9203");
				}
				else if (SelectedOption.Equals(btn30mint.Text))
				{
					AppConfig.DelyTime = "30 min";
					AppConfig.Is30mintDelay = true;
					btn30mint.BackgroundColor = Color.FromHex("#2d9203");
				}
				else if (SelectedOption.Equals(btn40mint.Text))
				{
					AppConfig.DelyTime = "40 min";
					AppConfig.Is40mintDelay = true;
					btn40mint.BackgroundColor = Color.FromHex("#2d9203");
				}
				// Set even when the text matched no button, so the time counts as chosen with
				// DelyTime left at its earlier value.
				AppConfig.DelyTimeFlag = true;
			}
			else if (OptionNo == 2)
			{
				AppConfig.IsBadWeather = false;
				AppConfig.IsTrafficDelay = false;
				AppConfig.IsEmergency = false;
				btnTraffic.BackgroundColor = Color.FromHex("#e5e5e5");
				btnWeather.BackgroundColor = Color.FromHex("#e5e5e5");
				btnEmergency.BackgroundColor = Color.FromHex("#e5e5e5");
				if (SelectedOption.Equals(btnTraffic.Text))
				{
					AppConfig.DelyReason = "Traffic";
					AppConfig.IsTrafficDelay = true;
					btnTraffic.BackgroundColor = Color.FromHex("#2d9203");
				}
				else if (SelectedOption.Equals(btnWeather.Text))
				{
					AppConfig.DelyReason = "BadWeather";
					AppConfig.IsBadWeather = true;
					btnWeather.BackgroundColor = Color.FromHex("#2d9203");
				}
				else if (SelectedOption.Equals(btnEmergency.Text))
				{
					AppConfig.DelyReason = "Emergency";
					AppConfig.IsEmergency = true;
					btnEmergency.BackgroundColor = Color.FromHex("#2d9203");
				}
				// Set the same way for the reason group, matched or not.
				AppConfig.DelyReasonFlag = true;
			}
		}

		private void SubscribeMessage()
		{
			// Removing first means repeated OnAppearing calls never register a handler twice.
			UnsubscribeMessage();
			MessagingCenter.Subscribe<IntentMessage>(this, "StartCountDown", async (message) =>
			{
				try
				{
					// Result must be a TimeSpan, or the cast throws and the catch sends a mail.
					// Only minutes and seconds are shown, each two digits: 1 min 5 s gives
					// "01:05", and 1 h 2 min 3 s gives "02:03".
					TimeSpan remaining = (TimeSpan)message.Result;
					string countDown = remaining.Minutes.ToString("D2") + ":" + remaining.Seconds.ToString("D2");
					CountDownTime.Text = countDown;
					// Every tick passes the formatted countdown on to the view model along with
					// the current order.
					await _jobViewModel.MoveToReturnReasonPage(countDown, _jobViewModel, _currentOrder, true);
				}
				catch (Exception ex)
				{
					Common.Instance.SendExceptionMail(_strModuleName, ex, "");
				}
			});
			MessagingCenter.Subscribe<IntentMessage>(this, "JobCancelOrUpdate", async (message) =>
			{
				// Result must be a JobEventResponseViewModel; it goes straight to
				// CancelDeliveryByStore with empty message strings.
				JobEventResponseViewModel jobEventResponse = (JobEventResponseViewModel)message.Result;
				await _jobViewModel.CancelDeliveryByStore(jobEventResponse, _jobViewModel, false, "", "");
			});
		}

		private void UnsubscribeMessage()
		{
			MessagingCenter.Unsubscribe<IntentMessage>(this, "StartCountDown");
			MessagingCenter.Unsubscribe<IntentMessage>(this, "JobCancelOrUpdate");
		}

		private void DisplayPreviousSelectedOption()
		{
			Common.Instance.WriteDriverActionLog(_strModuleName, "DisplayPreviousSelectedOption", "Diplaying previously selected options", "", false);
			// Greys every button first, so each group shows at most one green button.
			btn10Mint.BackgroundColor = Color.FromHex("#e5e5e5");
			btn20Mint.BackgroundColor = Color.FromHex("#e5e5e5");
			btn30mint.BackgroundColor = Color.FromHex("#e5e5e5");
			btn40mint.BackgroundColor = Color.FromHex("#e5e5e5");
			btnTraffic.BackgroundColor = Color.FromHex("#e5e5e5");
			btnWeather.BackgroundColor = Color.FromHex("#e5e5e5");
			btnEmergency.BackgroundColor = Color.FromHex("#e5e5e5");
			if (AppConfig.DelyTimeFlag)
			{
				// The else-if order decides which button is lit if more than one time flag is
				// true; the 10-minute flag wins.
				if (AppConfig.Is10mintDelay)
				{
					btn10Mint.BackgroundColor = Color.FromHex("#2d9203");
				}
				else if (AppConfig.Is20mintDelay)
				{
					btn20Mint.BackgroundColor = Color.FromHex("#2d9203");
				}
				else if (AppConfig.Is30mintDelay)
				{
					btn30mint.BackgroundColor = Color.FromHex("#2d9203");
				}
				else if (AppConfig.Is40mintDelay)
				{
					btn40mint.BackgroundColor = Color.FromHex("#2d9203");
				}
			}
			if (AppConfig.DelyReasonFlag)
			{
				// The reason group follows the same rule, checking traffic first, then bad
				// weather, then emergency.
				if (AppConfig.IsTrafficDelay)
				{
					btnTraffic.BackgroundColor = Color.FromHex("#2d9203");
				}
				else if (AppConfig.IsBadWeather)
				{
					btnWeather.BackgroundColor = Color.FromHex("#2d9203");
				}
				else if (AppConfig.IsEmergency)
				{
					btnEmergency.BackgroundColor = Color.FromHex("#2d9203");
				}
			}
		}
	}
}
