/*
 * Shows a driver the bookable time slots as three linked sections: a horizontal strip of days, a
 * list of areas, and the slot list for the chosen day. The constructor shows or hides the sections
 * depending on what the view model already holds, and marks the first day and first area as
 * selected. On its first appearance the page fetches days if it has none, loads the first day's
 * slots, and builds the day strip once. Tapping an area refetches its days and rebuilds the strip,
 * and tapping a day loads that day's slots. Tapping a slot books it after a remaining-count check,
 * and the delete icon cancels it. While the page is visible, an "UpdateSlotList" message reloads
 * the slots of the day it carries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using DranoZo.Controls;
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
  public partial class TimeMangementPage : ContentPage
    {
        /// <summary>
        /// Shared state for every handler: the day and area collections, the current day and area,
        /// and RemaingSlotCount, which SlotTapped checks before booking.
        /// </summary>
        private TimeManagementViewModel _viewModel;
        /// <summary>
        /// The day strip is built in code by LoadDaysScrollView and removed by
        /// RemoveDaysScrollView. It is null whenever no strip is attached, which is why each use
        /// checks it first.
        /// </summary>
        private TLScrollView _tLSDaysScrollView;
        private readonly string _strModuleName = "TimeMangementPage";
        /// <summary>
        /// True from construction until the first OnAppearing finishes. While it is true, LoadData
        /// loads the first day's slots and OnAppearing builds the day strip. Later appearances skip
        /// both, so no second strip is appended to stkdateList.
        /// </summary>
        private bool _isConstructorCall;

        /// <summary>
        /// The layout depends on what viewModel holds at construction. With at least one day and at
        /// least one area, the date, area and slot sections show and msgStack hides; otherwise
        /// msgStack shows alone.
        /// </summary>
        public TimeMangementPage(TimeManagementViewModel viewModel)
        {
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "TimeMangementPage", "TimeMangementPage Contructor loading", "", false);
            InitializeComponent();
            App.IsSyncJobList = false;
            _viewModel = viewModel;
            // Both collections must be non-null and non-empty. For example, five days with zero
            // areas still counts as no data and shows the "slots not available" message.
            var isHaveData = _viewModel.BookingDays != null && _viewModel.BookingDays.Count > 0 && _viewModel.RegisterAreas != null && _viewModel.RegisterAreas.Count > 0;
            if (isHaveData)
            {
                borderOne.IsVisible = true;
                borderTwo.IsVisible = true;
                borderThree.IsVisible = true;
                stkdateList.IsVisible = true;
                StackAreaList.IsVisible = true;
                textdate.IsVisible = true;
                stkrRemaingSlot.IsVisible = true;
                stkSlotList.IsVisible = true;
                msgStack.IsVisible = false;
                // DateBgColor drives the orange highlight of a day cell through
                // CurrentDateBgColorConverter, so the first day starts highlighted; the first
                // area likewise through IsSelectedBgColor.
                _viewModel.BookingDays[0].DateBgColor = true;
                _viewModel.RegisterAreas[0].IsSelectedBgColor = true;
                _viewModel.CurrentSelectedArea = _viewModel.RegisterAreas[0];
                _viewModel.CurrentSelectedDay = _viewModel.BookingDays[0];
            }
            else
            {
                borderOne.IsVisible = false;
                borderTwo.IsVisible = false;
                borderThree.IsVisible = false;
                stkdateList.IsVisible = false;
                StackAreaList.IsVisible = false;
                textdate.IsVisible = false;
                stkrRemaingSlot.IsVisible = false;
                stkSlotList.IsVisible = false;
                msgStack.IsVisible = true;
            }

            Title = AppResources.TimeManagementScheduleSlots;
            textdate.Text = AppResources.TimeManagementToday;
            textRemaingSlot.Text = AppResources.TimeManagementRemainingSlots;
            labelMessage.Text = AppResources.TimeManagementBookingSlotsNotAvailable;
            if (_viewModel.RegisterAreas != null && _viewModel.RegisterAreas.Count > 0)
            {
                // The selected area is the one flagged IsSelectedBgColor (the first one, above).
                // If no area carries the flag, CurrentSelectedArea ends up null.
                _viewModel.CurrentSelectedArea = _viewModel.RegisterAreas.Where(x => x.IsSelectedBgColor).FirstOrDefault(); 
            }
            // Set after the selection flags and current day/area are assigned, so the first
            // binding pass already sees the initial selection.
            BindingContext = _viewModel;
            // Tapping the "Today" text moves the highlight back to the first day in the strip and
            // reloads that day's slots.
            var txtTodays = new TapGestureRecognizer();
            txtTodays.Tapped += TxtTodays_Tapped;
            textdate.GestureRecognizers.Add(txtTodays);

            if (_viewModel.BookingDays != null && _viewModel.BookingDays.Count > 0)
            {
                // AppConfig.TimeSlot tracks the date of the selected day: the first day here, then
                // the tapped day in OnDayTapped_Tap. Convert.ToDateTime parses the BookingDate
                // string with the current culture.
                AppConfig.TimeSlot = Convert.ToDateTime(_viewModel.BookingDays[0].BookingDate);
            }
            // Set last, so the first OnAppearing does the one-time loading described at the field.
            _isConstructorCall = true;
            App.EventTrackereventTracker.SendScreenName(Title, _strModuleName);
        }

        /// <summary>
        /// Tap handler wired by the day-cell template in LoadDaysScrollView. The sender is the
        /// cell's StackLayout, and its BindingContext is the BookingDayViewModel of that day.
        /// </summary>
        async void OnDayTapped_Tap(object sender, EventArgs e)
        {
           
                try
                {
                    if (Helper.EssentialHelper.Instance.IsNetworkAvailable())
                    {
                        var sstack = (StackLayout)sender;
                        if (sstack != null)
                        {
                            UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                            
                                // Paints every cell in the strip's container with the unselected
                                // color first, then paints only the tapped cell orange. The tapped
                                // cell's DateBgColor flag is not set; it is colored directly.
                                RemoveSelectedBackground(sstack);
                                _viewModel.CurrentSelectedDay = sstack.BindingContext as BookingDayViewModel;
                                sstack.BackgroundColor = Color.Orange;
                            if (_viewModel.CurrentSelectedDay != null)
                            {
                                AppConfig.TimeSlot = Convert.ToDateTime(_viewModel.CurrentSelectedDay.BookingDate);
                                // The first day's flag is bound to its cell background, so
                                // clearing it stops the first cell from staying orange beside the
                                // tapped one.
                                _viewModel.BookingDays[0].DateBgColor = false;
                                if (_tLSDaysScrollView != null)
                                {
                                    // ItemsSource is given the same collection again after the
                                    // flag change.
                                    _tLSDaysScrollView.ItemsSource = _viewModel.BookingDays;
                                }
                                // AppConfig.TimeSlot is updated before the load, so it already
                                // holds the tapped date while the slots are fetched.
                                await LoadBookingDaySlots(_viewModel.CurrentSelectedDay);
                            }

                            // Reached only when nothing throws; the catch below hides the loading
                            // dialog on failure.
                            UserDialogs.Instance.HideLoading();
                            
                        }
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                    }


                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.HideLoading();
                    Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
                }
            
        }

        
        /// <summary>
        /// Switches to another area. The strip is dropped, that area's days are fetched, and the
        /// day list is refilled with the current date kept highlighted. The strip is then rebuilt
        /// and the current day's slots reloaded. If the area has no days, the slot sections hide
        /// and the message shows instead.
        /// </summary>
        async void OnAreaTapped(object sender, EventArgs e)
        {
            try
            {
                if (Helper.EssentialHelper.Instance.IsNetworkAvailable())
                {
                        UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                        var areastack = (StackLayout)sender;
                        // Removed before the fetch, so a strip exists afterwards only if the area
                        // returned days. With zero days, _tLSDaysScrollView is already null and
                        // the check below skips it. With a null result, the strip stays removed
                        // and the visible sections are left as they were.
                        RemoveDaysScrollView();

                        var selectedArea = areastack.BindingContext as AreaViewModel;
                        // CurrentSelectedArea is set before the fetch, even if selectedArea turns
                        // out null.
                        _viewModel.CurrentSelectedArea = selectedArea;
                        if (selectedArea != null)
                        {
                            var bookingDays = await _viewModel.FetchBookingDays(selectedArea.Areaid);
                            if (bookingDays != null)
                            {
                                if (bookingDays.Count > 0)
                                {
                                    // The existing ObservableCollection is cleared and refilled
                                    // instead of replaced, so anything already bound to
                                    // BookingDays sees the change.
                                    _viewModel.BookingDays.Clear();
                                    foreach (var bDay in bookingDays)
                                    {
                                        // Keeps the highlight on the date the driver had chosen:
                                        // any fetched day whose Date equals the current day's Date
                                        // is flagged, and all others are cleared. If none match,
                                        // LoadDaysScrollView flags the first day.
                                        if (bDay.Date == _viewModel.CurrentSelectedDay.Date)
                                        {
                                            bDay.DateBgColor = true;
                                        }
                                        else
                                        {
                                            bDay.DateBgColor = false;
                                        }
                                        _viewModel.BookingDays.Add(bDay);
                                    }

                                    // Same order as for days: the siblings are greyed and their
                                    // area flags cleared first, then only this area is flagged and
                                    // painted yellow.
                                    RemoveSelectedBackground(areastack);
                                    selectedArea.IsSelectedBgColor = true;
                                    areastack.BackgroundColor = Color.Yellow;

                                    await LoadDaysScrollView(_viewModel.BookingDays);

                                    borderThree.IsVisible = true;
                                    stkrRemaingSlot.IsVisible = true;
                                    stkSlotList.IsVisible = true;
                                    msgStack.IsVisible = false;
                                    // Slots are loaded for CurrentSelectedDay, which this handler
                                    // does not change; CurrentSelectedArea already points at the
                                    // new area.
                                    await LoadBookingDaySlots(_viewModel.CurrentSelectedDay);
                                }
                                else
                                {
                                    if (_tLSDaysScrollView != null)
                                    {
                                        _tLSDaysScrollView.ItemsSource = null;
                                    }

                                    // Clearing ItemsSource empties the slot list, so slots from
                                    // the previous area do not stay on screen under the "not
                                    // available" message.
                                    ListViewTimeSlot.ItemsSource = null;

                                    borderThree.IsVisible = false;
                                    stkrRemaingSlot.IsVisible = false;
                                    stkSlotList.IsVisible = false;
                                    msgStack.IsVisible = true;

                                    RemoveSelectedBackground(areastack);
                                    selectedArea.IsSelectedBgColor = true;
                                    areastack.BackgroundColor = Color.Yellow;
                                }


                            }
                        }
                        areastack = null;
                        selectedArea = null;
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                }
            }
            catch (Exception)
            {
                // Exceptions here are swallowed without logging. The finally block hides the
                // loading dialog on every path, including the offline branch.
                UserDialogs.Instance.HideLoading();
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Books a tapped slot. Past slots (IsCurrentDateSlot) are ignored. A cached
        /// RemaingSlotCount above zero books at once. Otherwise the count is fetched again from the
        /// server and recomputed before deciding. Example: MaxSlotsBookPerDayCount 3 and the server
        /// reports 2 allotted gives 1, so the slot is booked. If the server reports 3, the result
        /// is 0 and the max-booked alert shows.
        /// </summary>
        private async void SlotTapped(object sender, EventArgs e)
        {
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "SlotTapped", "Slot Tapped Event Called","", false);
            var stack = (StackLayout)sender;
            var selectedSlot = stack.BindingContext as Slot;

            // IsCurrentDateSlot is set in LoadBookingDaySlots when the slot's end time is already
            // past.
            if (selectedSlot != null && !selectedSlot.IsCurrentDateSlot)
            {
                // Without a loaded config, the tap only refreshes the settings and books nothing;
                // the driver has to tap again.
                if (App.AppConfigSetting != null)
                {
                    try
                    {
                        if (_viewModel.RemaingSlotCount > 0)
                        {
                            await slotopertion(selectedSlot, "alot", stack);
                            // Returning inside the try still runs the finally block, so the
                            // loading dialog is hidden after booking.
                            return;
                        }
                        else
                        {
                            UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                            // The slot's BookingDate is formatted as yyyy-MM-dd here, and
                            // LoadRemaningSlotsCount parses and normalizes it again.
                            var slotCount = await LoadRemaningSlotsCount(selectedSlot.BookingDate.ToString("yyyy-MM-dd"));
                            // The result can be negative if the server reports more allotted slots
                            // than the maximum; the check below treats zero and below alike as
                            // full.
                            _viewModel.RemaingSlotCount = App.AppConfigSetting.MaxSlotsBookPerDayCount - slotCount;
                        }

                        if (_viewModel.RemaingSlotCount > 0)
                        {
                            await slotopertion(selectedSlot, "alot", stack);
                            return;
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.MaxSlotBookedMessage, AppResources.Ok);
                            return;
                        }

                    }
                    catch (Exception ex)
                    {

                        UserDialogs.Instance.HideLoading();
                    }
                    finally
                    {
                        UserDialogs.Instance.HideLoading();
                    }
                }
                else
                {
                    await Helper.Common.Instance.UpdateConfigSettingsAsync();
                }
            }
        }


        /// <summary>
        /// Cancels a slot after confirmation. The sender is the delete Image inside a slot cell.
        /// Its StackLayout parent's grandparent is taken as the cell layout, and stays null if the
        /// image's parent is not a StackLayout.
        /// </summary>
        private async void DeleteSlot_Tapped(object sender, EventArgs e)
        {
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "DeleteSlot_Tapped", "Delete Slot Tapped Event Called", "", false);
            var deleteSlot = (Image)sender;
            StackLayout parent1 = null;
            var parent = deleteSlot.Parent as StackLayout;
            if (parent != null)
            {
                var parent2 = parent.Parent;
                parent1 = parent2.Parent as StackLayout;
            }

            var selectedSlot = deleteSlot.BindingContext as Slot;
            // Past slots cannot be cancelled. The prompt shows the slot's end date as MM/dd/yyyy
            // and its FullTimeText before asking Yes/No.
            if (!selectedSlot.IsCurrentDateSlot)
            {
                var message = "Slot Date: " + selectedSlot.EndDateTime.ToString("MM/dd/yyyy") + "\n" + "Slot Time: " + selectedSlot.FullTimeText + "\n" + AppResources.CanceledSlotMessage;
                var isyes = await DisplayAlert(AppResources.TitleAlert, message, AppResources.FlagYes, AppResources.FlagNo);
                if (isyes)
                {
                    // The operation string "cancel" (versus "alot" for booking) is passed through
                    // to AllocatSlotAsync to choose what the server does.
                    await slotopertion(selectedSlot, "cancel", parent1);
                }
            }
        }

        /// <summary>
        /// Handles the "Today" label. It recolors the strip so its first cell is orange and the
        /// rest are unselected, then loads the first day's slots. CurrentSelectedDay and
        /// AppConfig.TimeSlot are left unchanged.
        /// </summary>
        private async void TxtTodays_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (Helper.EssentialHelper.Instance.IsNetworkAvailable())
                {
                    Label txtTodays = sender as Label;
                    SelectTodaysDate(txtTodays);
                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                    // An empty day list shows the "slot not available" alert instead of loading
                    // anything.
                    if( _viewModel.BookingDays.Count>0)
                    {
                        await LoadBookingDaySlots(_viewModel.BookingDays[0]);
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.SlotNotAvailable, AppResources.Ok);
                    }
                    UserDialogs.Instance.HideLoading();
                
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Clears the selection after each tap so the ListView does not keep a row highlighted.
        /// </summary>
        private void lst_Tapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                ((ListView)sender).SelectedItem = null;
            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// The order matters. The config is loaded first because both the remaining-count
        /// calculation and SlotTapped need App.AppConfigSetting. Next, LoadData runs while
        /// _isConstructorCall is still true, so it loads the first day's slots. The strip is built
        /// once, then the flag is cleared.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "OnAppearing", "OnAppearing event called", "", false);
                base.OnAppearing();
                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                if (App.AppConfigSetting == null)
                {
                    await Helper.Common.Instance.UpdateConfigSettingsAsync();
                }
                await LoadData();
                if (_isConstructorCall)
                {
                    await LoadDaysScrollView(_viewModel.BookingDays);
                    _isConstructorCall = false;
                }
                UserDialogs.Instance.HideLoading();
                // If the driver's app flow changed, the token-expired alert is shown and the user
                // is logged out.
                if (App.CurrentDriver != null && App.CurrentDriver.IsAppFlowChanged)
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.TokenExpiredMessage, AppResources.Ok);
                    await Helper.Common.Instance.LogOutUserAfterTokenChanged();
                }
                // Subscribes after loading; SubscribeMessage unsubscribes first, so repeated
                // appearances never stack handlers.
                SubscribeMessage();
            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Unsubscribing while hidden stops "UpdateSlotList" messages from reloading slots on a
            // page that is not shown.
            UnsubscribeMessage();
        }

        /// <summary>
        /// Makes sure BookingDays is populated. A failed or empty fetch leaves an empty collection
        /// rather than null, so later Count checks and indexers do not hit a null. An existing
        /// collection instance is kept and refilled.
        /// </summary>
        private async Task LoadData()
        {
            try
            {
                if (_viewModel == null)
                    return;

                // A null BookingDays is fetched as well as an empty one.
                if (_viewModel.BookingDays == null || _viewModel.BookingDays.Count < 1)
                {
                    var bookingDays = await _viewModel.FetchBookingDays();
                    if (bookingDays != null && bookingDays.Count > 0)
                    {
                        if (_viewModel.BookingDays == null)
                        {
                            _viewModel.BookingDays = new System.Collections.ObjectModel.ObservableCollection<BookingDayViewModel>(bookingDays);
                        }
                        else
                        {
                            _viewModel.BookingDays.Clear();
                            foreach (var bday in bookingDays)
                            {
                                _viewModel.BookingDays.Add(bday);
                            }
                        }
                    }
                    else
                    {
                        _viewModel.BookingDays = new System.Collections.ObjectModel.ObservableCollection<BookingDayViewModel>();
                    }
                }

                // Runs only on the first appearance. Later appearances keep whatever slot list is
                // already shown.
                if (_viewModel.BookingDays?.Count > 0 && _isConstructorCall)
                {
                    await LoadBookingDaySlots(_viewModel.BookingDays[0]);
                }
            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Fetches the day's slots and replaces the day's Slots collection with them. It maps
        /// server status words to localized labels, marks slots whose end time has passed, binds
        /// the list, and recomputes RemaingSlotCount. When the fetch returns zero slots, nothing on
        /// the page changes.
        /// </summary>
        private async Task LoadBookingDaySlots(BookingDayViewModel bookingDayViewModel)
        {
            var Slots = await _viewModel.GetBookingDaySlotsAsync(bookingDayViewModel);
            if (Slots.Count > 0)
            {
                bookingDayViewModel.Slots = new System.Collections.ObjectModel.ObservableCollection<Slot>(Slots);

                foreach (Slot slot in bookingDayViewModel.Slots)
                {
                    // The comparisons are exact and case-sensitive. "Open" splits on
                    // BookingsAllowed: above zero reads as available, zero or less as waiting
                    // list. "Cancel" keeps the raw word, and any other status is left unchanged.
                    if (slot.StatusText.Equals("Open"))
                    {
                        if (slot.BookingsAllowed > 0)
                        {
                            slot.StatusText = AppResources.BookingSlotAvailable;
                        }
                        else
                        {
                            slot.StatusText = AppResources.BookingSlotWaitingList;
                        }
                    }
                    else if (slot.StatusText.Equals("WaitingList"))
                    {
                        slot.StatusText = AppResources.BookingSlotWaitingList;
                    }
                    else if (slot.StatusText.Equals("Confirmed"))
                    {
                        slot.StatusText = AppResources.BookingSlotConfirmed;
                    }
                    else if (slot.StatusText.Equals("Scheduled"))
                    {
                        slot.StatusText = AppResources.BookingSlotScheduled;
                    }
                    else if (slot.StatusText.Equals("Cancel"))
                    {
                        slot.StatusText = "Cancel";
                    }

                }

                foreach (var item in bookingDayViewModel.Slots)
                {
                    // Logs each slot's end time both as stored and converted to local time.
                    var datelog = item.EndDateTime.ToString("yyyy-MM-dd HH:mm:ss") + "    ::    " + item.EndDateTime.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");
                    Helper.Common.Instance.WriteOutputLog("SLOTS TIMING = " + datelog);
                    // Compares against local now. Example: a slot ending at 09:00 today, checked
                    // at 10:30, becomes IsCurrentDateSlot = true, and the tap and delete handlers
                    // then ignore it.
                    if (item.EndDateTime < DateTime.Now)
                    {
                        item.IsCurrentDateSlot = true;
                    }
                    else
                    {
                        item.IsCurrentDateSlot = false;
                    }
                }
                // The list is bound to the day's own collection, so later changes to that day's
                // Slots instance show in the list.
                ListViewTimeSlot.ItemsSource = bookingDayViewModel.Slots;

                if (App.AppConfigSetting != null)
                {
                    // Remaining equals the configured maximum minus the server's allotted count
                    // for this date, e.g. 4 − 1 = 3. The count is skipped entirely when the config
                    // is not loaded.
                    var slotCount = await LoadRemaningSlotsCount(bookingDayViewModel.BookingDate);
                    _viewModel.RemaingSlotCount = App.AppConfigSetting.MaxSlotsBookPerDayCount - slotCount;
                }


            }
        }

        /// <summary>
        /// Shared by booking ("alot") and cancelling ("cancel"). The request carries the current
        /// UTC time converted by the helper. On success, the day whose BookingDate matches the
        /// slot's date is reloaded, which also refreshes RemaingSlotCount. On failure, an error
        /// text is shown.
        /// </summary>
        private async Task slotopertion(Slot selectedSlot, string operation, StackLayout stakLayout = null)
        {
            try
            {
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "slotopertion", "Load Booking Days slots", "", false);
                if (selectedSlot != null)
                {
                    var BookingTime = Helper.Common.Instance.ConvertUtcWithTimeZoneFormat(DateTime.UtcNow);
                    if (Helper.EssentialHelper.Instance.IsNetworkAvailable())
                    {
                        // This string is used only for the log line below; selectedSlot
                        // contributes its ToString() output.
                        var requestParams = App.CurrentDriver.Driverid.ToString()
                            + BookingTime.ToString()
                            + selectedSlot + operation;
                        Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "slotopertion", "baseUrl/DriverBooking/BookOrCancelSlot/Operation", "requestparams:" + requestParams, false);
                        UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                        ResponseViewModel<Slot> response = await RestService.Instance.AllocatSlotAsync(App.CurrentDriver.Driverid.ToString(), BookingTime.ToString(), selectedSlot, App.CurrentDriver.DriverToken, operation);
                        if (response != null)
                        {
                            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "slotopertion", "baseUrl/DriverBooking/BookOrCancelSlot/Operation", "response:" + JsonConvert.SerializeObject(response), false);

                            if (response.Status)
                            {
                                var strDate = selectedSlot.BookingDate.Date.ToString("yyyy-MM-dd");
                                // Both sides are reduced to yyyy-MM-dd, so the time parts and the
                                // string format of BookingDate do not affect the match. If no day
                                // matches, nothing is reloaded.
                                BookingDayViewModel dayViewModel = _viewModel.BookingDays.Where(x => Convert.ToDateTime(x.BookingDate).ToString("yyyy-MM-dd").Equals(strDate)).FirstOrDefault();
                                if (dayViewModel != null)
                                {
                                    await LoadBookingDaySlots(dayViewModel);
                                }
                                UserDialogs.Instance.HideLoading();
                            }
                            else
                            {
                                // The error text is chosen in priority order: field Errors first,
                                // then KeyMessage, then Message. An empty result falls back to the
                                // generic cannot-connect text.
                                string err = string.Empty;
                                if (response.Errors != null && response.Errors.Count > 0)
                                {
                                    err = Helper.Common.Instance.GetValueFromKeyError(response.Errors);
                                }
                                else if (response.KeyMessage != null && response.KeyMessage.Count > 0)
                                {
                                    err = Helper.Common.Instance.GetValueFromKeyMessage(response.KeyMessage);
                                }
                                else
                                {
                                    err = response.Message;
                                }

                                UserDialogs.Instance.HideLoading();

                                if (!string.IsNullOrEmpty(err))
                                {
                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, err, AppResources.Ok);
                                }
                                else
                                {
                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.cannotConnectToServer, AppResources.Ok);
                                }
                            }

                            // Logged after the alert on both the success and failure paths.
                            string strResponse = "Status:" + response.Status + ":: " + "Result:" + response.Result +
                                            "Message:" + response.Message;
                            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "slotopertion", "baseUrl/DriverBooking/BookOrCancelSlot/Operation", strResponse, false);

                        }
                        else
                        {
                            // A null response only hides the loading dialog; no alert is shown.
                            UserDialogs.Instance.HideLoading();
                        }
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                        UserDialogs.Instance.HideLoading();
                    }

                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }


        /// <summary>
        /// Counts the driver's booked slots stored in the local database for the given date.
        /// Reading .Result blocks the calling thread until the query finishes. A null list counts
        /// as 0.
        /// </summary>
        private int GetSlotBookedCount(string datetime)
        {
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "GetSlotBookedCount", "Get Slot Booking Count", "", false);
            DateTime dt = Convert.ToDateTime(datetime);
            var tasks = App.Database.Slot.GetDriverBookedSlotsByDate(dt);
            List<Slot> sList = tasks.Result;
            if (sList != null)
            {
                return sList.Count;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Paints every sibling of the tapped view in its parent StackLayout with the unselected
        /// color. The IsSelectedBgColor flag is cleared only where a sibling is bound to an
        /// AreaViewModel, so day cells keep their DateBgColor flags.
        /// </summary>
        private void RemoveSelectedBackground(StackLayout Tapedstack)
        {
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "RemoveSelectedBackground", "Remove Selected Background for tapped stack", "", false);
            var outerstacklayout = (StackLayout)Tapedstack.Parent;
            if (outerstacklayout != null)
            {
                foreach (var innerstacklayout in outerstacklayout.Children)
                {
                    if (innerstacklayout != null)
                    {
                        var areaModel = innerstacklayout.BindingContext as AreaViewModel;
                        if (areaModel != null)
                        {
                            areaModel.IsSelectedBgColor = false;
                        }
                        innerstacklayout.BackgroundColor = Color.FromHex("#DCDCDC");
                    }
                }
            }
        }

        /// <summary>
        /// Treats the strip's Content as a StackLayout whose children follow BookingDays order, so
        /// child 0 is the first day. The label is used only in the log line.
        /// </summary>
        private void SelectTodaysDate(Label label)
        {
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "SelectTodaysDate", "Label :" + label.Text, "", false);
            if (_tLSDaysScrollView != null)
            {
                var stack = (StackLayout)_tLSDaysScrollView.Content;
                if (stack != null && stack.Children.Count > 0)
                {
                    for (int i = 0; i < stack.Children.Count; i++)
                    {
                        if (i == 0)
                        {
                            stack.Children[i].BackgroundColor = Color.Orange;
                        }
                        else
                        {
                            stack.Children[i].BackgroundColor = Color.FromHex("#DCDCDC");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new TLScrollView every time and appends it to stkdateList. Callers therefore
        /// either remove the old strip first (OnAreaTapped) or call this once (the first
        /// OnAppearing). A null or empty list builds nothing and leaves the field as it was.
        /// </summary>
        async Task LoadDaysScrollView(System.Collections.ObjectModel.ObservableCollection<BookingDayViewModel> list)
        {
            try
            {
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "LoadDaysScrollView", "Load data for Days in scrollview list : " + JsonConvert.SerializeObject(list), "", false);
                if (list != null && list.Count > 0)
                {
                    // Guarantees a highlighted day: if no day is flagged, the first one is.
                    if (list.Where(x => x.DateBgColor).FirstOrDefault() == null)
                    {
                        list[0].DateBgColor = true;
                    }

                    // Each cell is a 70-wide StackLayout whose background follows DateBgColor
                    // through CurrentDateBgColorConverter. It holds a two-row grid with equal star
                    // heights: Day on top and Date below. Its tap raises OnDayTapped_Tap.
                    DataTemplate datatmpl = new DataTemplate(() =>
                    {
                        var mainDayStack = new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            WidthRequest = 70,
                        };
                        mainDayStack.SetBinding(BackgroundColorProperty, "DateBgColor", converter: new CurrentDateBgColorConverter());
                        mainDayStack.ClassId = "stackTLSDaysList";

                        Grid gri = new Grid
                        {
                            RowDefinitions = {
                            new RowDefinition { Height = new GridLength(5, GridUnitType.Star) },
                            new RowDefinition { Height = new GridLength(5, GridUnitType.Star) },
                            },
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            RowSpacing = 0,
                            Padding = new Thickness(0),
                            Margin = new Thickness(0, 5, 5, 5),
                        };
                        var dayLabel = new Label
                        {
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Style = (Style)App.Current.Resources["SmallTextStyle"]
                        };
                        dayLabel.SetBinding(Label.TextProperty, "Day");
                        gri.Children.Add(dayLabel, 0, 0);

                        var dateLabel = new Label
                        {
                            HorizontalOptions = LayoutOptions.CenterAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Style = (Style)App.Current.Resources["SmallTextStyle"],
                            TextColor = Xamarin.Forms.Color.Black
                        };
                        dateLabel.SetBinding(Label.TextProperty, "Date");
                        gri.Children.Add(dateLabel, 0, 1);

                        TapGestureRecognizer tapDay = new TapGestureRecognizer();
                        tapDay.Tapped += OnDayTapped_Tap;
                        mainDayStack.GestureRecognizers.Add(tapDay);
                        mainDayStack.Children.Add(gri);

                        return new ViewCell { View = mainDayStack };
                    });
                    _tLSDaysScrollView = new TLScrollView
                    {
                        Orientation = Xamarin.Forms.ScrollOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        ClassId = "TLSDays",
                        ItemsSource = list,
                        ItemTemplate = datatmpl,
                    };
                    stkdateList.Children.Add(_tLSDaysScrollView);
                    await Task.Delay(100);
                }
            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        
        /// <summary>
        /// Detaches the strip from its parent and nulls the field, so every null-checked use skips
        /// the strip until LoadDaysScrollView builds a new one. Any exception is swallowed.
        /// </summary>
        private void RemoveDaysScrollView()
        {
            try
            {
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "RemoveDaysScrollView", "Remove Days Scroll View " , "", false);
                if (_tLSDaysScrollView != null)
                {
                    var parentStack = (StackLayout)_tLSDaysScrollView.Parent;
                    if (parentStack != null)
                    {
                       parentStack.Children.Remove(_tLSDaysScrollView);
                    }
                    _tLSDaysScrollView = null; ;
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Returns how many slots the server has already allotted to the driver on the date;
        /// callers subtract this from the configured maximum. Every failure yields 0: a failed
        /// status, a null or empty result, or an exception. A count of 0 makes the remaining count
        /// equal the maximum.
        /// </summary>
        private async Task<int> LoadRemaningSlotsCount(string BookingDate)
        {
            int count = 0;
            try
            {
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "LoadRemaningSlotsCount", "BookingDate : " + BookingDate, "", false);
                // An empty date falls back to the current time converted by the helper. Any other
                // value is parsed and cut to its date part as yyyy-MM-dd, so "yyyy-MM-dd HH:mm:ss"
                // input sends only the date.
                if (string.IsNullOrEmpty(BookingDate))
                {
                    BookingDate = Helper.Common.Instance.ConvertUtcWithTimeZoneFormat(DateTime.UtcNow);
                }
                else
                {
                    var dt = Convert.ToDateTime(BookingDate).Date;
                    BookingDate = dt.ToString("yyyy-MM-dd");
                }

                var response = await RestService.Instance.GetDriverAllottedSlotsByDate(App.CurrentDriver.DriverToken, App.CurrentDriver.Driverid, BookingDate);
                if (response != null && response.Status)
                {
                    if (response.Result != null && response.Result.Count > 0)
                    {
                        count = response.Result.Count;
                    }
                }

            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }

            return count;

        }

        /// <summary>
        /// An IntentMessage sent with the key "UpdateSlotList" reloads the slots of the
        /// BookingDayViewModel in its Result. Any other Result type only flashes the loading
        /// dialog.
        /// </summary>
        private void SubscribeMessage()
        {
            UnsubscribeMessage();
            MessagingCenter.Subscribe<DranoZo.ServiceMessages.IntentMessage>(this, "UpdateSlotList", async (message) =>
            {
                try
                {
                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                    var dayModel = message.Result as BookingDayViewModel;
                    if (dayModel != null)
                    {
                        await LoadBookingDaySlots(dayModel);
                    }
                    UserDialogs.Instance.HideLoading();
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.HideLoading();
                    Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
                }
            });
        }

        private void UnsubscribeMessage()
        {
            MessagingCenter.Unsubscribe<DranoZo.ServiceMessages.IntentMessage>(this, "UpdateSlotList");
        }


        /// <summary>
        /// Restyles a single slot cell directly, using controls found by name rather than through
        /// bindings. Action words are compared raw: "Available" and "Open" split on BookingsAllowed
        /// like the status mapping, an unmatched word changes nothing, and "Confirmed" waits one
        /// second after restyling. Exceptions, such as a named control that is not found, are
        /// swallowed.
        /// </summary>
        private async Task updateSlotUI(StackLayout stack, string action, Slot selectedSlot, bool isCancel)
        {
            try
            {

                var stkAction = stack.FindByName<StackLayout>("StackAction");
                var stkDelete = stack.FindByName<StackLayout>("stackDelete");
                var deleteImg = stkDelete.FindByName<Image>("iconDelete");
                if (action.Equals("Confirmed"))
                {
                    SetConfirmSlotUI(stack, selectedSlot);
                    await Task.Delay(1000);
                }
                else if (action.Equals("Scheduled"))
                {
                    SetScheduleSlotUI(stack, selectedSlot);
                }
                else if (action.Equals("Cancel"))
                {
                    SetCancelSlotUI(stack, selectedSlot);
                }
                else if (action.Equals("Available") || action.Equals("Open"))
                {
                    if (selectedSlot.BookingsAllowed > 0)
                    {
                        SetAvailableSlotUI(stack, selectedSlot);

                    }
                    else
                    {
                        SetWaitingListSlotUI(stack, selectedSlot, isCancel);
                    }
                }
                else if (action.Equals("WaitingList"))
                {
                    SetWaitingListSlotUI(stack, selectedSlot, isCancel);
                }

            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// The status text always reads waiting list. With isCancel true the cell looks like an
        /// open slot (light grey, clock icon, no delete); otherwise it turns yellow with the future
        /// icon and the delete icon shown.
        /// </summary>
        private void SetWaitingListSlotUI(StackLayout stack, Slot selectedSlot, bool iscancel)
        {
            var stkAction = stack.FindByName<StackLayout>("StackAction");
            var stkDelete = stack.FindByName<StackLayout>("stackDelete");
            var deleteImg = stkDelete.FindByName<Image>("iconDelete");
            var allSetImg = stkAction.FindByName<Image>("iconAllSet1");
            var statusText = stkAction.FindByName<Label>("textTime");
            statusText.Text = AppResources.BookingSlotWaitingList;
            if (iscancel)
            {
                deleteImg.IsVisible = false;
                stkAction.BackgroundColor = Color.LightGray;
                allSetImg.Source = "clocktime.png";
            }
            else
            {
                deleteImg.IsVisible = true;
                stkAction.BackgroundColor = Color.Yellow;
                allSetImg.Source = "future.png";
            }
        }

        /// <summary>
        /// Open slot: light grey background, clock icon, available text, delete hidden because
        /// there is nothing to cancel.
        /// </summary>
        private void SetAvailableSlotUI(StackLayout stack, Slot selectedSlot)
        {
            var stkAction = stack.FindByName<StackLayout>("StackAction");
            var stkDelete = stack.FindByName<StackLayout>("stackDelete");
            var deleteImg = stkDelete.FindByName<Image>("iconDelete");
            stkAction.BackgroundColor = Color.LightGray;
            var allSetImg = stkAction.FindByName<Image>("iconAllSet1");
            allSetImg.Source = "clocktime.png";
            var statusText = stkAction.FindByName<Label>("textTime");
            statusText.Text = AppResources.BookingSlotAvailable;
            deleteImg.IsVisible = false;
        }

        /// <summary>
        /// Confirmed slot: fixed green hex background, tick icon, delete shown so the booking can
        /// be cancelled.
        /// </summary>
        private void SetConfirmSlotUI(StackLayout stack, Slot selectedSlot)
        {
            var stkAction = stack.FindByName<StackLayout>("StackAction");
            stkAction.BackgroundColor = Color.FromHex("#27c24c");
            var stkDelete = stack.FindByName<StackLayout>("stackDelete");
            var deleteImg = stkDelete.FindByName<Image>("iconDelete");
            deleteImg.IsVisible = true;
            var allSetImg = stkAction.FindByName<Image>("iconAllSet1");
            allSetImg.Source = "timetick.png";
            var statusText = stkAction.FindByName<Label>("textTime");
            statusText.Text = AppResources.BookingSlotConfirmed;
        }

        /// <summary>
        /// Scheduled slot: background from the ScheduledSlotColor application resource, which must
        /// exist or the lookup throws. Clock icon, delete shown.
        /// </summary>
        private void SetScheduleSlotUI(StackLayout stack, Slot selectedSlot)
        {
            var stkAction = stack.FindByName<StackLayout>("StackAction");
            var stkDelete = stack.FindByName<StackLayout>("stackDelete");
            var deleteImg = stkDelete.FindByName<Image>("iconDelete");
            deleteImg.IsVisible = true;
            stkAction.BackgroundColor = (Color)App.Current.Resources["ScheduledSlotColor"];
            var allSetImg = stkAction.FindByName<Image>("iconAllSet1");
            allSetImg.Source = "clocktime.png";
            var statusText = stkAction.FindByName<Label>("textTime");
            statusText.Text = AppResources.BookingSlotScheduled;

        }

        /// <summary>
        /// Cancelled slot: background from the CancelSlotStatusColor resource and the close icon;
        /// delete is hidden since the slot is already cancelled.
        /// </summary>
        private void SetCancelSlotUI(StackLayout stack, Slot selectedSlot)
        {
            var stkAction = stack.FindByName<StackLayout>("StackAction");
            var stkDelete = stack.FindByName<StackLayout>("stackDelete");
            var deleteImg = stkDelete.FindByName<Image>("iconDelete");
            stkAction.BackgroundColor = (Color)App.Current.Resources["CancelSlotStatusColor"];
            var allSetImg = stkAction.FindByName<Image>("iconAllSet1");
            allSetImg.Source = "close.png";
            var statusText = stkAction.FindByName<Label>("textTime");
            statusText.Text = AppResources.BookingSlotCancel;
            deleteImg.IsVisible = false;

        }


    }
}
