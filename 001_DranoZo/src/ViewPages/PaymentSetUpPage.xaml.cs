/*
 * Lets a driver add or edit two payout methods: a bank account for direct deposit and daily pay.
 * The constructor fills localized texts, keeps the DriverStripeNotification it receives, wires the
 * daily-pay setup button and shows the banking status. Each OnAppearing reruns Init on that same
 * stored object to choose which buttons show and how they are styled. Setup buttons push their
 * pages at once, while edit buttons first fetch account details through RestService and pass the
 * result on. The click handlers catch their own exceptions, hide the loading dialog and report
 * through Common.Instance.SendExceptionMail.
 */
using System;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Extensions;
using DranoZo.Controls;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.Services;
using DranoZo.ServiceMessages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.ViewPages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PaymentSetUpPage : ContentPage
	{
		/// <summary>
		/// Set once in the constructor and read by Init and the bank setup handler; nothing here
		/// reassigns it, so every appearance rebuilds the layout from the state passed in at
		/// construction.
		/// </summary>
		private DriverStripeNotification _driverStripeNotification;
		private readonly string _strModuleName = "PaymentSetUpPage";   //Set Module Name for Exception StackTrace
        /// <summary>
        /// Texts are assigned before any state logic so that every label has localized text even
        /// when the later status and layout steps leave a control untouched.
        /// </summary>
        public PaymentSetUpPage (DriverStripeNotification driverStripeNotification, string removePageName = "")
		{
			try
			{
				InitializeComponent ();
                Common.Instance.RemoveUnwantedPage();
				lblDirectDeposit.Text = AppResources.DirectDeposit;
				btnSetUpBankAccount.Text = AppResources.SetUpBankAccount;
				lblInstantPayout.Text = AppResources.DailyPay;
				btnSetUpInstantPay.Text = AppResources.SetUpDailyPay;
				btnEditBankAccount.Text = AppResources.EditBankAccount;
				btnEditInstantPay.Text = AppResources.EditDailyPay;
				lblBankingStatus.Text = AppResources.BankingStatus;
				// Stored before SetBankStatus reads the argument, so the field is set even if that
				// call throws into the catch below.
				_driverStripeNotification = driverStripeNotification;
				btnSetUpInstantPay.Clicked += BtnSetUpInstantPay_Clicked;
				// Runs only here, not in OnAppearing, so the status label reflects the constructor
				// argument and does not change when the page reappears.
				SetBankStatus(driverStripeNotification.VerificationStatus);
				App.EventTrackereventTracker.SendScreenName("Payment Set Up", _strModuleName);

			}
			catch (Exception ex)
			{
				// Exceptions are reported, not rethrown, so the page is still created, with any
				// steps after the failing line skipped.
				Common.Instance.SendExceptionMail(_strModuleName, ex);
			}
        }
		protected override void OnAppearing()
        {
            base.OnAppearing();
			// Rebuilds the layout every time the page is shown, including when the user comes back
			// from a page pushed by one of the handlers.
			Init(_driverStripeNotification);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Picks one of three layouts. If both StripeAccountId and CardId are set, both edit
        /// buttons show; if only StripeAccountId is set, the bank can be edited and daily pay set
        /// up; otherwise both setup buttons show. A CardId without a StripeAccountId falls into the
        /// last case. A null argument changes nothing, and buttons are only ever made visible here,
        /// never hidden.
        /// </summary>
        private void Init(DriverStripeNotification driverStripeNotification)
		{
			try
			{
				if (driverStripeNotification != null)
				{
					// Applies in every branch, so the daily-pay frame can be hidden even when a
					// card is already on file.
					frmDailyPay.IsVisible = driverStripeNotification.CashOutEnable;
					if (!string.IsNullOrEmpty(driverStripeNotification.StripeAccountId) && !string.IsNullOrEmpty(driverStripeNotification.CardId))
					{
						Title = AppResources.PayoutMethod;
						btnEditBankAccount.IsVisible = true;
						lblDirectDepositInstruction.Text = AppResources.EditBankAccountFreeWeekly;
						btnEditBankAccount.Style = (Style)Xamarin.Forms.Application.Current.Resources["TransparentButtonStyleGB"];

                        btnEditInstantPay.IsVisible = true;
                        lblInstantPayoutInstruction.Text = AppResources.EditDailyPayDailyCashOut;
                        btnEditInstantPay.Style = (Style)Xamarin.Forms.Application.Current.Resources["TransparentButtonStyleGB"];

					}
					else if (!string.IsNullOrEmpty(driverStripeNotification.StripeAccountId))
					{
						Title = AppResources.PayoutMethod;
						btnEditBankAccount.IsVisible = true;
						lblDirectDepositInstruction.Text = AppResources.EditBankAccountFreeWeekly;
						btnEditBankAccount.Style = (Style)Xamarin.Forms.Application.Current.Resources["TransparentButtonStyleGB"];

						btnSetUpInstantPay.IsVisible = true;
						lblInstantPayoutInstruction.Text =AppResources.CashOutOnceDailyForFee;
						btnSetUpInstantPay.Style = (Style)Xamarin.Forms.Application.Current.Resources["BlueButtonStyle_GibsonRegular"];
					}
					else
					{
						Title = AppResources.AddPayoutMethod;
						btnSetUpBankAccount.IsVisible = true;
						lblDirectDepositInstruction.Text = AppResources.AddBankAccountToReceiveDirectDeposit;
						btnSetUpBankAccount.Style = (Style)Xamarin.Forms.Application.Current.Resources["BlueButtonStyle_GibsonRegular"];

						btnSetUpInstantPay.IsVisible = true;
						lblInstantPayoutInstruction.Text = AppResources.CashOutOnceDailyForFee;
						btnSetUpInstantPay.Style = (Style)Xamarin.Forms.Application.Current.Resources["TransparentButtonStyleGB"];
						// Set directly on the button, so the white text applies in addition to the
						// transparent style chosen on the line above.
						btnSetUpInstantPay.TextColor = Color.White;
					}
				}
			}
			catch (Exception ex)
			{
				Common.Instance.SendExceptionMail(_strModuleName, ex);
			}
		}

		/// <summary>
		/// Shows the label only for the statuses "unverified" or "pending", in any letter case. For
		/// example "Pending" becomes "PENDING" and the label reads the BankingStatus text, a space,
		/// then PENDING, both bold and white. Any other value, null or empty hides the label.
		/// </summary>
		private void SetBankStatus(string strStatus)
		{
			if (!string.IsNullOrEmpty(strStatus))
			{
				strStatus = strStatus.ToUpper();
				FormattedString str = new FormattedString();
				var labelBold = (Style)Xamarin.Forms.Application.Current.Resources["BoldFontGB"];

				str.Spans.Add(new Span { Text = AppResources.BankingStatus + " " ,ForegroundColor=Color.White,FontAttributes = FontAttributes.Bold, Style = labelBold });
		
				// The value was upper-cased above for display, so it is lowered again here to
				// compare against the lower-case names.
				if (strStatus.ToLower().Equals("unverified") || strStatus.ToLower().Equals("pending"))
				{
					
					str.Spans.Add(new Span { Text = strStatus ,ForegroundColor=Color.White,FontAttributes = FontAttributes.Bold, Style = labelBold });
                    // FormattedText replaces the plain Text set in the constructor, so the status
                    // word appears after the localized prefix.
                    lblBankingStatus.FormattedText = str;
				}
				else
				{
					lblBankingStatus.IsVisible = false;
				}
			}
			else
			{
				lblBankingStatus.IsVisible = false;
			}
		}


        /// <summary>
        /// Offline, the loading dialog is hidden before the alert so the two do not overlap.
        /// Online, YourBankInfo receives the stored notification, and the dialog is hidden only
        /// after the push finishes.
        /// </summary>
        private async void BtnSetUpBankAccount_Clicked(object sender, EventArgs e)
        {
            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);

                if (EssentialHelper.Instance.IsNetworkAvailable())
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new YourBankInfo(_driverStripeNotification));
                    UserDialogs.Instance.HideLoading();
                }

                else
                {
                    UserDialogs.Instance.HideLoading();
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.MsgCheckInternet, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

		/// <summary>
		/// Fetches the driver's Stripe account details before opening AccountInfo. On failure, an
		/// invalid-app-version code leads to the update alert; any other failure builds its message
		/// from Errors first, then KeyMessage, then Message, and falls back to
		/// cannotConnectToServer when that message is empty. Both failure paths broadcast
		/// "RefreshList".
		/// </summary>
		private async void BtnEditBankAccount_Clicked(object sender, EventArgs e)
		{
			try
			{
				UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);

				if (EssentialHelper.Instance.IsNetworkAvailable())
				{
					var response = await RestService.Instance.GetDriverStripeAccountDetails();
					if (response != null)
					{
						string strMessage = string.Empty;
						if (response.Status)
						{
							if (response.Result != null)
							{
								UserDialogs.Instance.HideLoading();
						        // Only a successful response with a Result navigates; a successful
						        // response with a null Result falls through with no alert.
						        await Application.Current.MainPage.Navigation.PushAsync(new AccountInfo(response.Result));
							}
						}
						else
						{

                              if(response.StatusCode == AppConfig.Statuscode_InvalidAppVersion)
                            {
                                UserDialogs.Instance.HideLoading();
                                await Common.Instance.ApplicationUpdateAlert(response.Message);
                                // Broadcast to subscribers of "MasterDetailPageMessage"; this page
                                // only sends and does not subscribe.
                                MessagingCenter.Send<IntentMessage>(new IntentMessage { Result = "RefreshList" }, "MasterDetailPageMessage");

                            }
                            else {
								if (response.Errors != null && response.Errors.Count > 0)
								{
									strMessage = Common.Instance.GetValueFromKeyError(response.Errors);
								}
								else if (response.KeyMessage != null && response.KeyMessage.Count > 0)
								{
									strMessage = Common.Instance.GetValueFromKeyMessage(response.KeyMessage);
								}
								else
								{
									strMessage = response.Message;
								}
								UserDialogs.Instance.HideLoading();
                                MessagingCenter.Send<IntentMessage>(new IntentMessage { Result = "RefreshList" }, "MasterDetailPageMessage");
								if (!string.IsNullOrEmpty(strMessage))
								{
									await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, strMessage, AppResources.Ok);
								}
								else
								{
									await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.cannotConnectToServer, AppResources.Ok);
								}

                            }
						}
					}
					// Reached on every online path that does not throw, so the dialog is also
					// closed for a null response or a null Result, which show nothing else.
					UserDialogs.Instance.HideLoading();
				}
				else
				{
					UserDialogs.Instance.HideLoading();
					await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.MsgCheckInternet, AppResources.Ok);
				}
			}
			catch (Exception ex)
			{
				UserDialogs.Instance.HideLoading();
				Common.Instance.SendExceptionMail(_strModuleName, ex);
			}
		}

		/// <summary>
		/// Returns before the loading dialog appears when the tapped button's background is
		/// transparent, so no dialog flashes. Otherwise it checks the network and pushes
		/// AddDebitDetailsPage, which takes no arguments from this page.
		/// </summary>
		private async void BtnSetUpInstantPay_Clicked(object sender, EventArgs e)
		{
			try
			{
                if (sender is Button button && button.BackgroundColor == Color.Transparent)
                {
                    return;
                }
                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);

                if (EssentialHelper.Instance.IsNetworkAvailable())
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new AddDebitDetailsPage());
                    UserDialogs.Instance.HideLoading();
                }

                else
                {
                    UserDialogs.Instance.HideLoading();
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.MsgCheckInternet, AppResources.Ok);
                }
			}
			catch (Exception ex)
			{
				UserDialogs.Instance.HideLoading();
				Common.Instance.SendExceptionMail(_strModuleName, ex);
			}
		}

		/// <summary>
		/// Same fetch, error order and "RefreshList" broadcast as the bank edit handler, but a
		/// successful Result opens EditDailyPayPage.
		/// </summary>
		private async void BtnEditInstantPay_Clicked(object sender, EventArgs e)
		{
			try
			{
				UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);

				if (EssentialHelper.Instance.IsNetworkAvailable())
				{
					var response = await RestService.Instance.GetDriverStripeAccountDetails();
					if (response != null)
					{
						string strMessage = string.Empty;
						if (response.Status)
						{
							if (response.Result != null)
							{
								UserDialogs.Instance.HideLoading();
							    await Application.Current.MainPage.Navigation.PushAsync(new EditDailyPayPage(response.Result));
							}
						}
						else
						{
                            if (response.StatusCode == AppConfig.Statuscode_InvalidAppVersion)
                            {
                                UserDialogs.Instance.HideLoading();
                                await Common.Instance.ApplicationUpdateAlert(response.Message);
                                MessagingCenter.Send<IntentMessage>(new IntentMessage { Result = "RefreshList" }, "MasterDetailPageMessage");

                            }
                            else
                            {
                                if (response.Errors != null && response.Errors.Count > 0)
                                {
                                    strMessage = Common.Instance.GetValueFromKeyError(response.Errors);
                                }
                                else if (response.KeyMessage != null && response.KeyMessage.Count > 0)
                                {
                                    strMessage = Common.Instance.GetValueFromKeyMessage(response.KeyMessage);
                                }
                                else
                                {
                                    strMessage = response.Message;
                                }
                                UserDialogs.Instance.HideLoading();
                                MessagingCenter.Send<IntentMessage>(new IntentMessage { Result = "RefreshList" }, "MasterDetailPageMessage");

                                if (!string.IsNullOrEmpty(strMessage))
                                {
                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, strMessage, AppResources.Ok);
                                }
                                else
                                {
                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.cannotConnectToServer, AppResources.Ok);
                                }

                            }
						}
					}
					// Closes the dialog on every online path that does not throw, including a null
					// response or a successful one with a null Result.
					UserDialogs.Instance.HideLoading();
				}
				else
				{
					UserDialogs.Instance.HideLoading();
					await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.MsgCheckInternet, AppResources.Ok);
				}
			}
			catch (Exception ex)
			{
				UserDialogs.Instance.HideLoading();
				Common.Instance.SendExceptionMail(_strModuleName, ex);
			}
		}
	}
}
