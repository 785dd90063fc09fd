/*
 * Turns a slot-confirmation notification into display values for a schedule prompt. The
 * constructor stores the notification and, when it is non-null, runs InitData. InitData picks the
 * booking text, then fills either a single time-slot label under the today's-schedule title or a
 * list of slot strings under the tomorrow's-schedule title. Seconds and Progress are bindable
 * values that are not set in this class; InitData only records the display time in totalSeconds.
 * Exceptions in either step are mailed instead of thrown, leaving properties partly set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using DranoZo.Helper;
using DranoZo.MVVM;
using DranoZo.Models;
using DranoZo.Resx;

namespace DranoZo.ViewModels
{
    public class ConfirmScheduleViewModel : BindableBase
    {
        readonly ConfirmSlotNotificationResponse ConfirmSlotNotifyResponse;

        private string _strModuleName = "ConfirmScheduleViewModel";

        int _sesonds;
        double _progress;
        /// <summary>
        /// Set from the notification's NotificationDisplayTime in InitData.
        /// </summary>
        double totalSeconds;

        private string timeSlot;
        public string TimeSlot
        {
            get { return timeSlot; }
            set { SetProperty(ref timeSlot, value); }
        }
        public int Seconds
        {
            get { return _sesonds; }
            set { SetProperty(ref _sesonds, value); }
        }
        public double Progress
        {
            get { return _progress; }
            set { SetProperty(ref _progress, value); }
        }

        private string bookingText;
        public string BookingText
        {
            get { return bookingText; }
            set { SetProperty(ref bookingText, value); }
        }
        private bool isVisibleSlotTimeLabel;
        public bool IsVisibleSlotTimeLabel
        {
            get { return isVisibleSlotTimeLabel; }
            set { SetProperty(ref isVisibleSlotTimeLabel, value); }
        }
        private bool isVisibleLstSlotTime;
        public bool IsVisibleLstSlotTime
        {
            get { return isVisibleLstSlotTime; }
            set { SetProperty(ref isVisibleLstSlotTime, value); }
        }

        private ObservableCollection<string> itemSrcLstTimeSlots;
        public ObservableCollection<string> ItemSrcLstTimeSlots
        {
            get { return itemSrcLstTimeSlots; }
            set { SetProperty(ref itemSrcLstTimeSlots, value); }
        }

        private string lblTitleTodayTomorrowSchedule;
        public string LblTitleTodayTomorrowSchedule
        {
            get { return lblTitleTodayTomorrowSchedule; }
            set { SetProperty(ref lblTitleTodayTomorrowSchedule, value); }
        }



        /// <summary>
        /// A null notification leaves every display property at its default, since InitData is
        /// skipped.
        /// </summary>
        public ConfirmScheduleViewModel(ConfirmSlotNotificationResponse signalRNotificationToDriver)
        {
            try
            {
                ConfirmSlotNotifyResponse = signalRNotificationToDriver;

                if (signalRNotificationToDriver != null)
                {
                    InitData(signalRNotificationToDriver);
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        private void InitData(ConfirmSlotNotificationResponse signalRNotificationToDriver)
        {
            try
            {
                string strStartDateTime = string.Empty;
                string strEndDateTime = string.Empty;
                var TimeSlotConversion = string.Empty;

                //set booking text based on notification type
                if (!string.IsNullOrEmpty(signalRNotificationToDriver.SlotNotificationType))
                {
                    if (signalRNotificationToDriver.SlotNotificationType == "Booked")
                    {
                        BookingText = AppResources.ConfirmScheduleYouHaveBooked;
                    }
                    else
                    {
                        BookingText = AppResources.ConfirmScheduleBookingSpecialCase;
                    }
                }
                totalSeconds = signalRNotificationToDriver.NotificationDisplayTime;
                //display timeslot 
                if (signalRNotificationToDriver.LstSlotRange?.Count > 0)
                {
                    // Only the exact PromptType "BeforeSlot" uses the single label; every other
                    // value, including null, takes the list branch.
                    if (signalRNotificationToDriver.PromptType == "BeforeSlot")
                    {
                        IsVisibleSlotTimeLabel = true;
                        IsVisibleLstSlotTime = false;
                        LblTitleTodayTomorrowSchedule = AppResources.ConfirmTodaysSchedule;
                        // Only the first range is shown here. It is expected as "start|end", and
                        // each half goes through the project's string-to-DateTime and UTC-to-local
                        // conversions.
                        TimeSlotConversion = signalRNotificationToDriver.LstSlotRange[0];
                        if (TimeSlotConversion.Contains("|"))
                        {
                            strStartDateTime = TimeSlotConversion.Split('|')[0];
                            strEndDateTime = TimeSlotConversion.Split('|')[1];
                        }
                        var strStartDateframeid = Common.Instance.ConvertTimeZoneDatetimeStringToDateTime(strStartDateTime);
                        var dateTime1 = Common.Instance.ConvertUTCToLocalTimeZone(strStartDateframeid);
                        var strEndDateframeid = Common.Instance.ConvertTimeZoneDatetimeStringToDateTime(strEndDateTime);
                        var dateTime2 = Common.Instance.ConvertUTCToLocalTimeZone(strEndDateframeid);
                        // "hh:mm tt" gives a 12-hour clock with an AM/PM marker. In an English
                        // culture a local 14:05 start becomes "02:05 PM", so the label reads like
                        // "02:05 PM - 03:30 PM".
                        var starts = dateTime1.ToString("hh:mm tt");
                        var endts = dateTime2.ToString("hh:mm tt");
                        TimeSlot =  starts + " - " + endts;
                    }
                    else
                    {
                        IsVisibleSlotTimeLabel = false;
                        IsVisibleLstSlotTime = true;
                        LblTitleTodayTomorrowSchedule = AppResources.ConfimTomorrowsSchedule;
                        var LstTimeSlots = new List<string>();
                        if (signalRNotificationToDriver.LstSlotRange?.Count > 0)
                        {
                            foreach (var item in signalRNotificationToDriver.LstSlotRange)
                            {
                                // List entries are split on '-' instead of '|'. The halves are
                                // parsed with Convert.ToDateTime in the current culture, with no
                                // UTC-to-local conversion, unlike the single-slot branch.
                                if (item.Contains("-"))
                                {
                                    strStartDateTime = item.Split('-')[0];
                                    strEndDateTime = item.Split('-')[1];
                                }
                                var starttime = Convert.ToDateTime(strStartDateTime);
                                var endtime = Convert.ToDateTime(strEndDateTime);
                                var starts = starttime.ToString("hh:mm tt");
                                var ends = endtime.ToString("hh:mm tt");
                                // For an entry "9:00 AM-11:30 AM" the split gives "9:00 AM" and
                                // "11:30 AM", and this yields "09:00 AM - 11:30 AM".
                                var result = starts + " - " + ends;
                                LstTimeSlots.Add(result);
                            }
                        }
                        // A new collection is assigned rather than filled in place, so the binding
                        // sees one property change for the whole list.
                        ItemSrcLstTimeSlots = new ObservableCollection<string>(LstTimeSlots);
                    }
                }
            }
            catch (Exception ex)
            {
                // A split or parse failure ends InitData here, keeping whatever properties were
                // already set.
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
    }
}
