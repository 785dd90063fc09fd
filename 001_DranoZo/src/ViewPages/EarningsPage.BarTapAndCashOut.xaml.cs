/*
 * Responds to taps on the earnings chart bars and to cash-out results for the earnings page. A bar
 * tap marks that bar as selected, shows that day's totals and summary, and lists its deliveries,
 * sizing the list to fit. A cash-out message clears the week's unpaid amount, adds any returned
 * payout to the week's payout list and refreshes the cash-out view. Both handlers use the same
 * loading dialog and hide it when they fail.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DranoZo.Models;
using DranoZo.ViewModels;
using Acr.UserDialogs;
using DranoZo.Helper;
using DranoZo.ServiceMessages;

namespace DranoZo.ViewPages
{
    public partial class EarningsPage : ContentPage
    {
        async void SetBarColor(object sender, EventArgs e)
        {
            try
            {
                UserDialogs.Instance.ShowLoading(Resx.AppResources.MsgPbLoading);

                var casualUnSelectedColor = (Color)
                    Xamarin.Forms.Application.Current.Resources["GradientBarColoumnStartColor"];

                var selectedButton = sender as StackLayout;

                // A bar already showing the highlight color counts as the current selection, so
                // tapping it again skips all of the work below.
                if (selectedButton != null && selectedButton.BackgroundColor != casualUnSelectedColor)
                {
                    listStack.IsVisible = false;
                    listStack_StripePayouts.IsVisible = true;

                    // The tapped bar's own color is set after this call, so it overrides anything
                    // this call gives that bar.
                    SetBarColor(selectedButton);

                    selectedButton.BackgroundColor = casualUnSelectedColor;

                    var weekData = selectedButton.BindingContext as TodayEarnings;

                    // If the bar has no data or no series, the payouts list stays shown and the
                    // delivery list stays hidden.
                    if (weekData != null && weekData.ColumnSeriesAvailable)
                    {
                        vm.ThisWeekEarning.IsWeekUiLoaded = true;

                        if (weekData.TodayDate == DateTime.Today)
                        {
                            Title = Resx.AppResources.EarningsTitle + " (" + Resx.AppResources.EarningsToday + ")";
                        }
                        else
                        {
                            SetNextPreviousButton(_SelectedWeekStart, _SelectedWeekEnd);
                        }

                        btnCashOut.IsVisible = false;

                        lblWeekTotalAmount.Text = weekData.StrDelTotalAmount;

                        valueDelPay.Text = weekData.StrDelAmount;
                        valueDelTips.Text = weekData.StrDelTotalTipAmount;
                        valueAdditional.Text = weekData.StrDelExtraAmount;

                        // Summary 
                        valueWeekDeliveries.Text = Convert.ToString(weekData.DelCount);
                        valueWeekMiles.Text = GetMilesValue(weekData.DelTotalMiles);
                        valueWeekHours.Text = Convert.ToString(weekData.DelTotalHours);

                        // Payouts are shown above only as a fallback. A bar with data hides them
                        // again, so only the delivery list can appear.
                        listStack_StripePayouts.IsVisible = false;

                        if (weekData.Deliveries?.Count > 0)
                        {
                            var rowHeight = listDelInfo.RowHeight;
                            if (rowHeight > 0)
                            { 
                                // The list is sized to show every row without scrolling. For
                                // example, a row height of 60 with 5 deliveries gives a height of
                                // 300.
                                var parentHeightNew = rowHeight * weekData.Deliveries.Count;
                                ListParentStack.HeightRequest = parentHeightNew;
                            }

                            listStack.IsVisible = true;

                            SelectedDayDeliveries = new ObservableCollection<DeliveryEarnings>(weekData.Deliveries);

                            listDelInfo.ItemsSource = SelectedDayDeliveries;
                        }
                    }
                    // This runs only when the tap is accepted. It keeps the loading dialog on
                    // screen for at least 400 ms.
                    await Task.Delay(400);
                }

                UserDialogs.Instance.HideLoading();
            }
            catch (Exception)
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        async void SubscribeMessage(IntentMessage message)
        {
            try
            {
                if (message != null && message.Result is CashOutResponse)
                {
                    var response = (CashOutResponse)message.Result;

                    if (response.RequestSuccessStatus)
                    {
                        // The unpaid amount is cleared on any successful response, even one with
                        // no payout attached.
                        vm.ThisWeekEarning.DelUnPaidAmount = 0;
                        if (response.Payout != null)
                        {
                            // The list is created on first use, so the first payout can always be
                            // added.
                            if (vm.ThisWeekEarning.PayoutList == null)
                                vm.ThisWeekEarning.PayoutList = new List<StripePayout>();

                            vm.ThisWeekEarning.PayoutList.Add(response.Payout);

                            LoadPayoutList();
                        }

                        SetCasuOutButtonView();
                    }

                    // The dialog is hidden for any cash-out response, whether it succeeded or not.
                    // Other kinds of message leave it unchanged.
                    UserDialogs.Instance.HideLoading();
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                // The exception is reported together with this page's module name.
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
    }
}
