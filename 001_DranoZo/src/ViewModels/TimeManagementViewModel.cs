/*
 * Backs the driver's time management screen. Booking days are fetched from the server for today's
 * date and an area. The slots of one booking day are fetched, cached in the local database and
 * narrowed to that day, and UpdateSlotList fills in each slot's status and display text. The
 * refresh command finds the booking day matching AppConfig.TimeSlot among BookingDays and
 * broadcasts it through MessagingCenter under "UpdateSlotList" for subscribers to act on.
 * CurrentSelectedArea, set from outside, decides which area's slots are requested. The public
 * fetch methods hand back an empty list rather than throwing.
 */
using Acr.UserDialogs;
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Collections.ObjectModel;
using DranoZo.Models;
using DranoZo.Validation;
using DranoZo.Helper;
using DranoZo.Services;
using DranoZo.ServiceMessages;
using Newtonsoft.Json;
using DranoZo.Resx;

namespace DranoZo.ViewModels
{
    public class TimeManagementViewModel : ValidatableBase
    {
        const string _strModuleName = "TimeManagementViewModel";
        #region Private Members

        ObservableCollection<TimeManagement> timemanagementItems;
        ObservableCollection<TimeCalendar> timecalnderItems;
        ObservableCollection<BookingDayViewModel> bookingDays;
        List<AreaViewModel> registerAreas;
        ObservableCollection<Slot> slotItems;

        string time;

        string status;

        string day;

        string date;

        bool _isRefreshing;

        private int remaingSlotCount;
        #endregion

        #region Public Members

        public ICommand RefreshCommand =>
          new Command(() =>
          {
              try
              {
                  Common.Instance.WriteDriverActionLog(_strModuleName, nameof(RefreshCommand), "Refresh Command fired", "", false);
                  // IsRefreshing is raised before the lookup and cleared after it, so a view bound
                  // to it sees the refresh start and end.
                  IsRefreshing = true;
                  var messages = new IntentMessage();
                  var strDate = AppConfig.TimeSlot.ToString("MMM dd, yyyy");
                  // Days are matched by calendar day only: both AppConfig.TimeSlot and each
                  // BookingDate are formatted as "MMM dd, yyyy", so the time of day is ignored and
                  // the first day with the same date wins. When no day matches, no message is
                  // sent.
                  var bookingDayViewModel = BookingDays.Where(x => Convert.ToDateTime(x.BookingDate).ToString("MMM dd, yyyy").Equals(strDate)).FirstOrDefault();
                  if (bookingDayViewModel != null)
                  {
                      messages.Result = bookingDayViewModel;
                      // The matched day is wrapped in an IntentMessage and published under the
                      // "UpdateSlotList" key; this command does not load any slots itself.
                      MessagingCenter.Send<IntentMessage>(messages, "UpdateSlotList");
                  }
                  IsRefreshing = false;
              }
              catch (Exception ex)
              {
                  Common.Instance.SendExceptionMail(_strModuleName, ex, "", "D:\\NorlelixData\\Projects\\Dranozo_2017\\DranoZo\\DranoZo\\ViewModels\\TimeManagementViewModel.cs", nameof(RefreshCommand), 55);
              }
          });

        public ObservableCollection<TimeManagement> TimeManagementItems
        {
            get { return timemanagementItems; }
            set
            {
                SetProperty(ref timemanagementItems, value, nameof(TimeManagementItems));
            }
        }

        public ObservableCollection<TimeCalendar> TimeCalnderItems
        {
            get { return timecalnderItems; }
            set
            {
                SetProperty(ref timecalnderItems, value, nameof(TimeCalnderItems));
            }
        }

        public ObservableCollection<BookingDayViewModel> BookingDays
        {
            get { return bookingDays; }
            set
            {
                SetProperty(ref bookingDays, value, nameof(BookingDays));
            }
        }

        public List<AreaViewModel> RegisterAreas
        {
            get { return registerAreas; }
            set
            {
                SetProperty(ref registerAreas, value, nameof(RegisterAreas));
            }
        }

        public ObservableCollection<Slot> SlotItems
        {
            get { return slotItems; }
            set
            {
                SetProperty(ref slotItems, value, nameof(SlotItems));
            }
        }

        public string Time
        {
            get { return time; }
            set
            {
                SetProperty(ref time, value, nameof(Time));
            }
        }

        public string Status
        {
            get { return status; }
            set
            {
                SetProperty(ref status, value, nameof(Status));
            }
        }

        public string Day
        {
            get { return day; }
            set
            {
                SetProperty(ref day, value, nameof(Day));
            }
        }

        public string Date
        {
            get { return date; }
            set
            {
                SetProperty(ref date, value, nameof(Date));
            }
        }

        /// <summary>
        /// Unlike the other properties, the setter bypasses SetProperty and raises
        /// OnPropertyChanged directly on every assignment, even when the value is unchanged.
        /// </summary>
        public bool IsRefreshing
        {
            get => _isRefreshing;
            set
            {
                _isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        public int RemaingSlotCount
        {
            get => remaingSlotCount;
            set
            {
                SetProperty(ref remaingSlotCount, value, nameof(RemaingSlotCount));
            }
        }

        /// <summary>
        /// Plain public fields, so assigning them raises no change notification.
        /// CurrentSelectedArea supplies the area id used by GetBookingDaySlotsAsync.
        /// </summary>
        public AreaViewModel CurrentSelectedArea;
        public BookingDayViewModel CurrentSelectedDay;
        #endregion

        #region Commands

        #endregion 

        #region Command Methods
        /// <summary>
        /// Gets the booking day slots asynchronous.
        /// TO get the time slots by clicking on the button by 
        /// date to show is on the time management page
        /// </summary>
        /// <returns>The booking day slots asynchronous.</returns>
        /// <param name="bookingDayViewModel">Booking day view model.</param>
        public async Task<List<Slot>> GetBookingDaySlotsAsync(BookingDayViewModel bookingDayViewModel)
        {
            // Returns the slots fetched for the day, or this empty list when the fetch yields none
            // or throws; the exception is mailed, not rethrown.
            var Slots = new List<Slot>();
            try
            {
                // With no selected area an empty string, not null, is sent as the area id.
                string AreaId = CurrentSelectedArea == null ? "" : CurrentSelectedArea.Areaid;

                    var lstSlots = await FeatchSlotsOfTheBookingDay(bookingDayViewModel, false, areaId: AreaId);
                    if (lstSlots.Count > 0)
                    {
                        return lstSlots;
                    }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex, "", "D:\\NorlelixData\\Projects\\Dranozo_2017\\DranoZo\\DranoZo\\ViewModels\\TimeManagementViewModel.cs", nameof(GetBookingDaySlotsAsync), 177);
            }
            return Slots;
        }

        /// <summary>
        /// Fetchs the booking days.
        /// </summary>
        /// <returns>The booking days.</returns>
        public async Task<List<BookingDayViewModel>> FetchBookingDays(string strAreaId = "")
        {
            // Returns an empty list when offline, when the response is null, when Status is false
            // or when the result is empty; only a successful response with items fills it.
            var arrBookingDays = new List<BookingDayViewModel>();
            try
            {

                #region Fetching Booking Dates From Server
                if (EssentialHelper.Instance.IsNetworkAvailable())
                {
                    // An empty area id falls back to the first registered area. With two
                    // registered areas, the first one's Areaid is sent; with none, the empty id is
                    // sent as it is.
                    if (string.IsNullOrEmpty(strAreaId))
                    {
                        if (RegisterAreas != null && RegisterAreas.Count > 0)
                        {
                            strAreaId = RegisterAreas[0].Areaid; // picking the first area
                        }
                    }

                    string strDate = DateTime.Now.ToString("yyyy-MM-dd");
                    Common.Instance.WriteDriverActionLog(_strModuleName, "GetBookingDaysAsync", "baseUrl/DriverBooking/GetBookingDates/", "Driverid:" + App.CurrentDriver.Driverid.ToString() + "Date :" + strDate + "AreaId :" + strAreaId, false);
                    var dicResponse = await RestService.Instance.GetBookingDaysAsync(App.CurrentDriver.Driverid.ToString(), App.CurrentDriver.DriverToken, strDate, strAreaId);
                    if (dicResponse != null)
                    {
                        Common.Instance.WriteDriverActionLog(_strModuleName, "GetBookingDaysAsync", "baseUrl/DriverBooking/GetBookingDates/", "response:" + JsonConvert.SerializeObject(dicResponse), false);
                        if (dicResponse.Status)
                        {
                            if (dicResponse.Result != null && dicResponse.Result.Count > 0)
                            {
                                if (arrBookingDays == null)
                                {
                                    arrBookingDays = new List<BookingDayViewModel>();
                                }
                                foreach (var item in dicResponse.Result)
                                {
                                    // Each BookingDate string is parsed by
                                    // ConvertTimeZoneDatetimeStringToDateTime and written back
                                    // with DateTime.ToString(), which uses the current culture's
                                    // default format. The Convert.ToDateTime calls on BookingDate
                                    // in this class parse it back with the same culture.
                                    DateTime UTCtime = Common.Instance.ConvertTimeZoneDatetimeStringToDateTime(item.BookingDate);
                                    item.BookingDate = UTCtime.ToString();
                                    arrBookingDays.Add(item);
                                }
                            }

                        }
                        else
                        {
                            // An unauthorized status only sets IsAppFlowChanged on the current
                            // driver; the method still returns the empty list, leaving the
                            // reaction to code that reads that flag.
                            if (dicResponse.StatusCode == AppConfig.Statuscode_UnauthorizedUser)
                            {
                                App.CurrentDriver.IsAppFlowChanged = true;
                            }
                        }
                    }

                }
                else
                {
                    // Offline, the user is alerted and any loading dialog is hidden here; the
                    // caller gets back an empty list.
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                    UserDialogs.Instance.HideLoading();
                }
                #endregion

            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex, "", "D:\\NorlelixData\\Projects\\Dranozo_2017\\DranoZo\\DranoZo\\ViewModels\\TimeManagementViewModel.cs", nameof(FetchBookingDays), 238);
            }
            return arrBookingDays;
        }

        /// <summary>
        /// Feaches the slots of the booking day.
        /// </summary>
        /// <returns>The slots of the booking day.</returns>
        /// <param name="bookingDayViewModel">Booking day view model.</param>
        async Task<List<Slot>> FeatchSlotsOfTheBookingDay(BookingDayViewModel bookingDayViewModel, bool isForegroundSync, string areaId)
        {
            // Returns an empty list without any alert when offline. A failed response that carries
            // errors shows them in an alert, and a failed response without errors just yields the
            // empty list.
            List<Slot> lstFilterdSlots = new List<Slot>();
            if (EssentialHelper.Instance.IsNetworkAvailable())
            {
                long BookingId = bookingDayViewModel.BookingId;
                // BookingDate is parsed with the current culture and sent as yyyy-MM-dd. BookingId
                // is not sent to the server; it only tags the rows saved locally.
                DateTime BookingDate = Convert.ToDateTime(bookingDayViewModel.BookingDate);
                string strBookingDate = BookingDate.ToString("yyyy-MM-dd");

                var dicResponse = await RestService.Instance.GetSlotsOfTheDayAsync(App.CurrentDriver.Driverid.ToString(), App.CurrentDriver.DriverToken, strBookingDate, areaId);
                if (dicResponse != null)
                {
                    if (dicResponse.Status)
                    {
                        if (dicResponse.Result != null)
                        {
                            if (dicResponse.Result.Count > 0)
                            {
                                var lstSlots = dicResponse.Result;

                                // All returned slots are saved before filtering, so the local
                                // database can hold slots that the caller does not receive.
                                bool IsInsert = App.Database.Slot.InsertSlotsInLocalDB(lstSlots, BookingId).Result > 0;
                                // Keeps only slots whose StartDateTime falls on the booking day's
                                // calendar date and sorts them by start. Given slots starting at
                                // 14:00 and 09:00 that day and at 09:00 the next day, the result
                                // is 09:00 then 14:00.
                                lstFilterdSlots = lstSlots
                                   .Where(x => x.StartDateTime.Date == BookingDate.Date)
                                   .OrderBy(o => o.StartDateTime)
                                   .ToList();
                            }
                        }
                    }
                    else if (dicResponse.Errors?.Count > 0)
                    {
                        // show alert
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleError, Common.Instance.GetValueFromKeyError(dicResponse.Errors), AppResources.Ok);
                    }

                }
            }
            return lstFilterdSlots;

        }

        /// <summary>
        /// Prepares the slots for display in place, and BookingId is only logged. A null or empty
        /// list is left untouched.
        /// </summary>
        public void UpdateSlotList(List<Slot> Slots, long BookingId)
        {
            if (Slots != null && Slots.Count > 0)
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, nameof(UpdateSlotList), "Slots :" + JsonConvert.SerializeObject(Slots) + "Booking ID :" + BookingId.ToString(), "", false);
                foreach (var item in Slots)
                {
                    // A slot with a null or empty Status is shown as "Open"; any other status is
                    // kept.
                    if (string.IsNullOrEmpty(item.Status))
                    {
                        item.Status = "Open";
                    }
                    // Start and end are converted to local time (a Local value is left as is, an
                    // Unspecified one is treated as UTC) and shown in 12-hour form. On a device at
                    // UTC+2, a slot from 14:30 to 16:00 UTC becomes "04:30PM-06:00PM".
                    item.FullTimeText = item.StartDateTime.ToLocalTime().ToString("hh:mmtt") + "-" + item.EndDateTime.ToLocalTime().ToString("hh:mmtt");
                }
            }

        }

        #endregion
    }
}
