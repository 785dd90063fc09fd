/*
 * Shows the current driver's allotted time slots for today, filtered to one selected work area,
 * with a row of tappable area buttons above the list. The constructor loads the driver's saved
 * areas into the view model and makes the first one current. Each time the page appears, it
 * highlights that area and fetches today's slots from the REST service. The slots are converted to
 * local time, given a localized status text, sorted, filtered to the area and shown, or replaced
 * by a message when there are none. Tapping an area repeats the fetch, and an unauthorized
 * response sets a driver flag that OnAppearing checks in order to log out.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TodayTimeSlotPage : ContentPage
    {
        /// <summary>
        /// Both LoadTodaysSlotByArea and SelectTodaysArea read CurrentSelectedArea from here, so an
        /// area tap only needs to change it and then call them.
        /// </summary>
        private TodayTimeSlotViewModel _viewModel;
        private readonly string _strModuleName = "TodayTimeSlotPage";
        private bool _isConstructorCall = false;

        public TodayTimeSlotPage()
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, nameof(TodayTimeSlotPage), $"Today Time Slot Page loading", "", false);

            InitializeComponent();

            _isConstructorCall = true;
            _viewModel = new TodayTimeSlotViewModel();
            Title = AppResources.MenuTodaysTimeSlots;

            #region Language Binding for Controls
            lblSlot.Text = AppResources.Slot;
            lblStatus.Text = AppResources.lblStatus;
            lblMessage.Text = AppResources.TodayTimeSlotTodaysSlotNotAvailable;
            #endregion

            var areas = Common.Instance.GetDriverSelectedArea();
            if (areas != null && areas.Count > 0)
            {
                // When areas exist, the first becomes current, so the first appearance loads and
                // highlights it without a tap.
                _viewModel.RegisterAreas = new ObservableCollection<AreaViewModel>(areas);
                _viewModel.CurrentSelectedArea = areas[0];
            }
            else
            {
                // An empty collection still gives the area bindings a collection instance when the
                // driver has no saved areas.
                _viewModel.RegisterAreas = new ObservableCollection<AreaViewModel>();
            }
            // This is set after RegisterAreas is filled, so the area row binds to the finished
            // collection.
            BindingContext = _viewModel;
            App.EventTrackereventTracker.SendScreenName(Title, _strModuleName);
        }
        protected override async void OnAppearing()
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, nameof(OnAppearing), $"OnAppearing event called", "", false);
            base.OnAppearing();
            // The highlight comes before the load here and after it in OnAreaTapped; either way it
            // uses the area kept in the view model from the constructor or the last tap.
            SelectTodaysArea(_viewModel.CurrentSelectedArea);
            await LoadTodaysSlotByArea();
            // LoadTodaysSlotByArea sets this flag on an unauthorized status code, so it is checked
            // only after the awaited load has finished.
            if (App.CurrentDriver.IsAppFlowChanged)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.TokenExpiredMessage, AppResources.Ok);
                await Common.Instance.LogOutUserAfterTokenChanged();
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
        #region Event handlers

        /// <summary>
        /// Clearing SelectedItem after a tap stops the tapped slot row from staying selected.
        /// </summary>
        private void lst_Tapped(object sender, EventArgs e)
        {
            try
            {
                var lstTaped = sender as ListView;
                lstTaped.SelectedItem = null;
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// The sender must be a StackLayout whose BindingContext is an AreaViewModel, which the
        /// area row template supplies; exceptions are swallowed and the overlay is always removed
        /// in finally.
        /// </summary>
        private async void OnAreaTapped(object sender, EventArgs e)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, nameof(OnAreaTapped), $"OnAppearing event called", "", false);
                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                var stkSender = (StackLayout)sender;
                var area = stkSender.BindingContext as AreaViewModel;
                _viewModel.CurrentSelectedArea = area;
                await LoadTodaysSlotByArea();
                SelectTodaysArea(_viewModel.CurrentSelectedArea);
            }
            catch (Exception)
            {
            }
            finally
            {
                // LoadTodaysSlotByArea shows its own loading overlay and not every branch hides
                // it, so hiding here keeps the page from staying blocked after a tap.
                UserDialogs.Instance.HideLoading();
            }
        }

        #endregion

        #region CommonMethod
        /// <summary>
        /// Walks every child of the StackLayout inside AreaScrollList and compares each child's
        /// AreaViewModel.Areaid with the given area; for children with ids "1", "2" and "3" and
        /// areaVM id "2", only the second turns orange and sets IsSelectedBgColor, the others turn
        /// light grey and clear it.
        /// </summary>
        private void SelectTodaysArea(AreaViewModel areaVM)
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, nameof(SelectTodaysArea), $"Select today's area using AreaViewModel : {JsonConvert.SerializeObject(areaVM)}", "", false);
            // The cast assumes the scroll view's content is a StackLayout of area views.
            var areaStack = (StackLayout)AreaScrollList.Content;
            if (areaStack != null && areaStack.Children.Count > 0)
            {
                for (int i = 0; i < areaStack.Children.Count; i++)
                {
                    var view = areaStack.Children[i];
                    var areaView = view.BindingContext as AreaViewModel;
                    if (areaView.Areaid == areaVM.Areaid)
                    {
                        areaView.IsSelectedBgColor = true;
                        view.BackgroundColor = Color.Orange;
                    }
                    else
                    {
                        areaView.IsSelectedBgColor = false;
                        view.BackgroundColor = Color.FromHex("#DCDCDC");
                    }
                }
            }
        }
        #endregion

        #region Services call

        /// <summary>
        /// Requests all of the driver's slots for today, then keeps those of CurrentSelectedArea;
        /// it only returns after the list and the visibility of the list or message are updated, or
        /// after an error branch has run.
        /// </summary>
        private async Task LoadTodaysSlotByArea()
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, nameof(LoadTodaysSlotByArea), $"Load Todays Slot By Area", "", false);
                if (EssentialHelper.Instance.IsNetworkAvailable())
                {
                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                    // Today's date is taken from the device clock and sent as four-digit year,
                    // month and day separated by dashes.
                    var TodayDate = DateTime.Now.Date.ToString("yyyy-MM-dd");
                    Common.Instance.WriteDriverActionLog(_strModuleName, nameof(LoadTodaysSlotByArea), $"baseUrl/DriverBooking/GetDriversAllotedSlots/", $"Driverid :{App.CurrentDriver.Driverid.ToString()}" + $"TodayDate :{TodayDate}", false);
                    var response = await Services.RestService.Instance.GetDriverAllottedSlotsByDate(App.CurrentDriver.DriverToken, App.CurrentDriver.Driverid, TodayDate);
                    if (response != null)
                    {
                        Common.Instance.WriteDriverActionLog(_strModuleName, nameof(LoadTodaysSlotByArea), $"baseUrl/DriverBooking/GetDriversAllotedSlots/", $"response{JsonConvert.SerializeObject(response)}", false);
                        if (response.Status && response.Result != null)
                        {
                            if (response.Result.Count > 0)
                            {

                                var responseCollection = response.Result;
                                foreach (var item in responseCollection)
                                {
                                    // ToLocalTime treats values of Unspecified kind as UTC, so
                                    // server times are shifted into the device's time zone before
                                    // display and sorting.
                                    item.StartDateTime = item.StartDateTime.ToLocalTime();
                                    item.EndDateTime = item.EndDateTime.ToLocalTime();
                                    // "hh:mmtt" is a 12-hour clock with an AM/PM designator, so
                                    // 14:30 to 16:00 becomes "02:30PM-04:00PM".
                                    var fromTime = item.StartDateTime.ToString("hh:mmtt");
                                    var toTime = item.EndDateTime.ToString("hh:mmtt");
                                    item.FullTimeText = fromTime + '-' + toTime;

                                    // Maps the server's English status to localized text; an
                                    // "Open" slot with no bookings allowed is shown as waiting
                                    // list, and any other status keeps its raw text.
                                    if (item.StatusText.Equals("Open"))
                                    {
                                        if (item.BookingsAllowed > 0)
                                        {
                                            item.StatusText = AppResources.BookingSlotAvailable;
                                        }
                                        else
                                        {
                                            item.StatusText = AppResources.BookingSlotWaitingList;
                                        }
                                    }
                                    else if (item.StatusText.Equals("WaitingList"))
                                    {
                                        item.StatusText = AppResources.BookingSlotWaitingList;
                                    }
                                    else if (item.StatusText.Equals("Confirmed"))
                                    {
                                        item.StatusText = AppResources.BookingSlotConfirmed;
                                    }
                                    else if (item.StatusText.Equals("Scheduled"))
                                    {
                                        item.StatusText = AppResources.BookingSlotScheduled;
                                    }
                                }
                                // Sorting uses only the time of day, so the date part of the start
                                // time does not affect the order.
                                var todaysSlots = responseCollection.OrderBy(x => x.StartDateTime.TimeOfDay).ToList();
                                if (todaysSlots != null)
                                {
                                    // The numeric AreaId is compared as a string with the view
                                    // model's string Areaid.
                                    var areaList = todaysSlots.Where(x => x.AreaId.ToString() == _viewModel.CurrentSelectedArea.Areaid).ToList();
                                    // This selects by the separate Status field and runs the same
                                    // mapping again on StatusText, which the first loop has
                                    // already rewritten.
                                    var todaysAreawiseWaitingList = areaList.Where(x => x.Status == "WaitingList");
                                    foreach (var item in todaysAreawiseWaitingList)
                                    {
                                        if (item.StatusText.Equals("Open"))
                                        {
                                            if (item.BookingsAllowed > 0)
                                            {
                                                item.StatusText = AppResources.BookingSlotAvailable;
                                            }
                                            else
                                            {
                                                item.StatusText = AppResources.BookingSlotWaitingList;
                                            }
                                        }
                                        else if (item.StatusText.Equals("WaitingList"))
                                        {
                                            item.StatusText = AppResources.BookingSlotWaitingList;
                                        }
                                        else if (item.StatusText.Equals("Confirmed"))
                                        {
                                            item.StatusText = AppResources.BookingSlotConfirmed;
                                        }
                                        else if (item.StatusText.Equals("Scheduled"))
                                        {
                                            item.StatusText = AppResources.BookingSlotScheduled;
                                        }
                                    }
                                    // An empty filtered list still replaces the old items, and the
                                    // message stack is shown in place of the list.
                                    lstslot.ItemsSource = areaList;
                                    if (areaList.Count > 0)
                                    {
                                        listStack.IsVisible = true;
                                        msgStack.IsVisible = false;
                                    }
                                    else
                                    {
                                        listStack.IsVisible = false;
                                        msgStack.IsVisible = true;
                                    }
                                }
                            }
                            // This hides the overlay on the success path even when the result is
                            // empty, which leaves the previous list on screen.
                            UserDialogs.Instance.HideLoading();
                        }
                        else if (response.StatusCode == AppConfig.Statuscode_UnauthorizedUser)
                        {
                            // No alert is shown here; OnAppearing reads this flag after the load
                            // returns, then alerts and logs out.
                            App.CurrentDriver.IsAppFlowChanged = true;
                        }
                        else if (!string.IsNullOrEmpty(response.Errors[0].Message))
                        {
                            UserDialogs.Instance.HideLoading();
                            // The alert text is built from the response's error list by the Common
                            // helper.
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleError, Common.Instance.GetValueFromKeyError(response.Errors), AppResources.Ok);
                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                        }
                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                        return;
                    }
                }
                else
                {
                    // No loading overlay was shown on the offline path, so only the alert is
                    // needed.
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                }
            }
            catch (Exception)
            {
                // Any exception during the request or the list update is dropped after the overlay
                // is removed, and the list keeps its earlier content.
                UserDialogs.Instance.HideLoading();
            }
        }
        #endregion
    }
}
