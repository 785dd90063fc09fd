/*
 * Event handlers for a weekly earnings screen. The arrow handlers ask the view model for the next
 * or previous week's earnings. They then either redraw the week summary, bar graph, cash-out
 * button and payout list, or show a no-data message. Tapping a bar-column label swaps the summary
 * labels to one day's figures and lists that day's deliveries, and tapping the week title restores
 * the week view. The handlers share the view model, the selected week range and the
 * ThisWeekEarning.IsWeekUiLoaded flag, which records whether the day view is showing. A loading
 * dialog is shown before each load and hidden on success and in each catch block.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using DranoZo.Controls;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.ViewModels;
using Xamarin.Forms;

namespace DranoZo.ViewPages
{
    public partial class EarningsPage : ContentPage
    {
        /// <summary>
        /// Recolors only the GradientColorStack children of the grid and leaves any other child
        /// unchanged. A null grid or an empty Children collection does nothing. When isHighlight is
        /// true, the start and end colors differ, which draws a gradient. When it is false, both
        /// are set to the same value, which gives a solid fill.
        /// </summary>
        private void UnHighlightGridColumn(Grid grid, bool isHighlight)
        {
            if (grid != null && grid.Children?.Count > 0)
            {
                foreach (var item in grid.Children)
                {
                    if (item is GradientColorStack)
                    {
                        var colorStack = item as GradientColorStack;
                        if (colorStack != null)
                        {
                            if (isHighlight)
                            {
                                colorStack.StartColor = Color.FromHex("#2699FB");
                                colorStack.EndColor = Color.FromHex("#BCE0FD");
                            }
                            else
                            {
                                colorStack.StartColor = Color.FromHex("#2699FB");
                                colorStack.EndColor = Color.FromHex("#2699FB");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the selection on every tap, so no delivery row stays selected.
        /// </summary>
        private void ListDelInfo_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            ((ListView)sender).SelectedItem = null;
        }

        private async void RightArrow_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Forward navigation stops at the current week, judged by the end of the selected
                // range.
                if (Common.Instance.IsCurrentWeek(_SelectedWeekEnd))
                {
                    return;
                }

                WeekEarnings nextweek = null;

                Acr.UserDialogs.UserDialogs.Instance.ShowLoading(Resx.AppResources.MsgLoading);
                // Both the new start and the new end are computed from the selected start date,
                // not from the end date.
                var startDate = Common.Instance.GetNextWeekStartDate(_SelectedWeekStart);
                var endDate = Common.Instance.GetNextWeekEndDate(_SelectedWeekStart);
                // The view model is created here if it does not exist yet, so the load call below
                // always has an instance.
                if (vm == null)
                {
                    vm = new EarningsPageViewModel();
                }
                nextweek = await vm.LoadNextWeekEarningsData(startDate, endDate);
                // A week counts as having data only when its total amount is greater than zero. A
                // returned week with a zero total is shown the same way as a null result.
                if (nextweek != null && nextweek.DelTotalAmount > 0)
                {
                    stackLoadUI.IsVisible = true;
                    stackMessageDataNotAvailable.IsVisible = false;
                    vm.ThisWeekEarning = nextweek;
                    SetLabelText();
                    SetUiAttributes();
                    LoadCustomeEarningBarGraph();
                    // Week view: the day's delivery list is hidden and the payout list is shown.
                    listStack.IsVisible = false;
                    listStack_StripePayouts.IsVisible = true;
                    SetCasuOutButtonView();
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                }
                else
                {
                    // With no data, ThisWeekEarning still follows the requested week. A zero-total
                    // result is stored as it is. On a null result, the existing object's dates are
                    // moved to the new range instead.
                    if (nextweek != null)
                    {
                        vm.ThisWeekEarning = nextweek;
                    }
                    else if (vm.ThisWeekEarning != null)
                    {
                        vm.ThisWeekEarning.WeekStartDate = startDate;
                        vm.ThisWeekEarning.WeekEndDate = endDate;
                    }
                    // The selected range is advanced only here, in the no-data branch, so the next
                    // arrow tap starts from this week.
                    _SelectedWeekStart = startDate;
                    _SelectedWeekEnd = endDate;
                    SetNextPreviousButton(startDate, endDate);
                    // The title uses an abbreviated month and a two-digit day for both ends of the
                    // range, joined by " - ".
                    lblWeekTitle.Text = _SelectedWeekStart.ToString("MMM dd") + " - " + _SelectedWeekEnd.ToString("MMM dd");
                    stackLoadUI.IsVisible = false;
                    stackMessageDataNotAvailable.IsVisible = true;
                    lblMessageDataNotAvailable.Text = Resx.AppResources.NoEarningsAvailableMessage;
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                }
                // The payout list is reloaded in both branches.
                LoadPayoutList();
            }
            catch (Exception exp)
            {
                // Hides the loading dialog so it does not stay on screen after a failed load.
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Mirror of RightArrow_Tapped that moves one week back.
        /// </summary>
        private async void leftArrow_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Backward navigation is gated by the PreviousEarningPresent flag, not by a date.
                // If vm or ThisWeekEarning is null, the guard lets navigation go ahead.
                if (vm?.ThisWeekEarning != null && !vm.ThisWeekEarning.PreviousEarningPresent)
                {
                    return;
                }

                Acr.UserDialogs.UserDialogs.Instance.ShowLoading(Resx.AppResources.MsgLoading);
                var startDate = Common.Instance.GetPreviousWeekStartDate(_SelectedWeekStart);
                var endDate = Common.Instance.GetPreviousWeekEndDate(_SelectedWeekStart);

                if (vm == null)
                {
                    vm = new EarningsPageViewModel();
                }
                var prevweek = await vm.LoadPreviousWeekEarningsData(startDate, endDate);
                // Same rule as forward navigation: a null result or a zero total leads to the
                // no-data message.
                if (prevweek != null && prevweek.DelTotalAmount > 0)
                {
                    stackLoadUI.IsVisible = true;
                    stackMessageDataNotAvailable.IsVisible = false;
                    vm.ThisWeekEarning = prevweek;
                    SetLabelText();
                    SetUiAttributes();
                    LoadCustomeEarningBarGraph();
                    listStack.IsVisible = false;
                    listStack_StripePayouts.IsVisible = true;
                    SetCasuOutButtonView();
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                }
                else
                {
                    if (prevweek != null)
                    {
                        vm.ThisWeekEarning = prevweek;
                    }
                    else if (vm.ThisWeekEarning != null)
                    {
                        vm.ThisWeekEarning.WeekStartDate = startDate;
                        vm.ThisWeekEarning.WeekEndDate = endDate;
                    }
                    // Only the no-data branch moves the selected range here.
                    _SelectedWeekStart = startDate;
                    _SelectedWeekEnd = endDate;
                    SetNextPreviousButton(startDate, endDate);
                    lblWeekTitle.Text = _SelectedWeekStart.ToString("MMM dd") + " - " + _SelectedWeekEnd.ToString("MMM dd");
                    stackLoadUI.IsVisible = false;
                    stackMessageDataNotAvailable.IsVisible = true;
                    lblMessageDataNotAvailable.Text = Resx.AppResources.NoEarningsAvailableMessage;
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                }
                LoadPayoutList();
            }
            catch (Exception exp)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
        }

        private async void CashOut_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (vm == null)
                    return;
                // The confirm popup opens only when there is an unpaid amount greater than zero.
                // Otherwise the tap does nothing.
                if (vm.ThisWeekEarning != null && vm.ThisWeekEarning.DelUnPaidAmount > 0)
                {
                    // The page size is truncated to whole numbers, so a width of 411.7 becomes
                    // 411.
                    int w = (int)Application.Current.MainPage.Width;
                    int h = (int)Application.Current.MainPage.Height;
                    var popup = new ConfirmPayoutPopupPage(vm.ThisWeekEarning, w, h);
                    // The popup is pushed without animation.
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popup, false);
                }
            }
            catch (Exception exp)
            {
            }
        }

        private async void imgInfo_Tapped(object sender, EventArgs e)
        {
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new EarningNotePopup(), true);
        }

        /// <summary>
        /// The label's BindingContext supplies the tapped day's TodayEarnings. That day's amounts,
        /// counts, miles and hours overwrite the same labels that show the week totals.
        /// </summary>
        private async void OnColoumn_LabelClick(object sender, EventArgs e)
        {
            try
            {
                var mylabel = sender as Label;
                if (mylabel != null)
                {
                    Acr.UserDialogs.UserDialogs.Instance.ShowLoading(Resx.AppResources.MsgPbLoading);
                    var earnings = mylabel.BindingContext as TodayEarnings;
                    // Days without column data leave the view unchanged, and only the loading
                    // dialog is hidden.
                    if (earnings != null && earnings.ColumnSeriesAvailable)
                    {
                        // Marks the day view as showing. lblWeekTitle_Tapped checks this flag
                        // before it rebuilds the week view.
                        vm.ThisWeekEarning.IsWeekUiLoaded = true;
                        listStack.IsVisible = false;
                        listStack_StripePayouts.IsVisible = true;
                        SetBarColor(mylabel);
                        // Cash-out is hidden while a single day is shown.
                        btnCashOut.IsVisible = false;
                        lblWeekTotalAmount.Text = earnings.StrDelTotalAmount;
                        valueDelPay.Text = earnings.StrDelAmount;
                        valueDelTips.Text = earnings.StrDelTotalTipAmount;
                        valueAdditional.Text = earnings.StrDelExtraAmount;
                        valueWeekDeliveries.Text = Convert.ToString(earnings.DelCount);
                        valueWeekMiles.Text = GetMilesValue(earnings.DelTotalMiles);
                        valueWeekHours.Text = Convert.ToString(earnings.DelTotalHours);
                        listStack_StripePayouts.IsVisible = false;
                        // The delivery list becomes visible only when the day has deliveries.
                        // Otherwise listStack stays hidden.
                        if (earnings.Deliveries?.Count > 0)
                        {
                            var height = listDelInfo.RowHeight;
                            // The list height is set to RowHeight times the row count only when
                            // RowHeight is positive. For example, a RowHeight of 60 with 5
                            // deliveries gives 300.
                            if (height > 0)
                            {
                                var totalHeight = height * earnings.Deliveries.Count;
                                ListParentStack.HeightRequest = totalHeight;
                            }
                            // For today, the page title gets a "today" suffix. For any other day,
                            // the arrow buttons are refreshed for the selected week range.
                            if (earnings.TodayDate == DateTime.Today)
                            {
                                Title = Resx.AppResources.EarningsTitle + $" ({Resx.AppResources.EarningsToday})";
                            }
                            else
                            {
                                SetNextPreviousButton(_SelectedWeekStart, _SelectedWeekEnd);
                            }
                            listStack.IsVisible = true;

                            // Each tap builds a new collection from the day's deliveries and binds
                            // the list to it.
                            SelectedDayDeliveries = new ObservableCollection<DeliveryEarnings>(earnings.Deliveries);
                            listDelInfo.ItemsSource = SelectedDayDeliveries;
                        }
                        // Waits 400 ms before hiding the loading dialog, and only on the path
                        // where column data was available.
                        await Task.Delay(400);
                    }
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                }
            }
            catch (Exception exp)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Rebuilds the week view after a day was shown. It acts only when the week has data and
        /// IsWeekUiLoaded is true.
        /// </summary>
        private void lblWeekTitle_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (vm == null)
                {
                    return;
                }

                if (vm.ThisWeekEarning != null && vm.ThisWeekEarning.WeekDataAvailable && vm.ThisWeekEarning.IsWeekUiLoaded)
                {
                    Acr.UserDialogs.UserDialogs.Instance.ShowLoading(Resx.AppResources.MsgPbLoading);
                    // Resetting the flag makes a second title tap do nothing until another column
                    // is tapped.
                    vm.ThisWeekEarning.IsWeekUiLoaded = false;
                    stackLoadUI.IsVisible = true;
                    stackMessageDataNotAvailable.IsVisible = false;
                    SetLabelText();
                    SetUiAttributes();
                    LoadCustomeEarningBarGraph();
                    
                    listStack.IsVisible = false;
                    if (vm.ThisWeekEarning.PayoutList?.Count > 0)
                    {
                        listStack_StripePayouts.IsVisible = true;
                        var height = listStripePayouts.RowHeight;
                        // The payout list is sized the same way as the delivery list. For example,
                        // a RowHeight of 50 with 3 payouts gives 150.
                        if (height > 0)
                        {
                            var totalHeight = height * vm.ThisWeekEarning.PayoutList.Count;
                            ListStripePayoutsParentStack.HeightRequest = totalHeight;
                        }
                        // A new collection is built from the week's PayoutList and bound to the
                        // list.
                        _observablePayoutList = new ObservableCollection<StripePayout>(vm.ThisWeekEarning.PayoutList);
                        listStripePayouts.ItemsSource = _observablePayoutList;
                    }
                    else
                    {
                        // With no payouts, the container shrinks to a height of 10 and the payout
                        // list is hidden.
                        ListStripePayoutsParentStack.HeightRequest = 10;
                        listStack_StripePayouts.IsVisible = false;
                    }
                    // The cash-out button is set for the week view after the payout list is laid
                    // out.
                    SetCasuOutButtonView();
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                }
            }
            catch (Exception exp)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
        }

        private void listStripePayouts_ItemTapped(object sender, ItemTappedEventArgs e)
        {
        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Opens the cash-out note popup with animation.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new CashOutNotePopup(), true);
        }

        private async void btnSetUpPayment_Clicked(object sender, EventArgs e)
        {
            try
            {
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading(Resx.AppResources.MsgPbLoading);
                // The account-status action runs only when a network connection is available.
                // Otherwise an alert is shown instead.
                if (EssentialHelper.Instance.IsNetworkAvailable())
                {

                    // Passes null to the account-status action.
                    await Common.Instance.GetActionOnDriverAccountStatus(null);
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(Resx.AppResources.TitleAlert, Resx.AppResources.InterneterrorMsg, Resx.AppResources.Ok);
                }
                // The loading dialog is hidden only after the awaited call or alert returns, so it
                // stays up while the alert is open.
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
            catch (Exception exp)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
        }

    }
}
