/*
 * Counts down to a job's start time and sends the time left as an "hh:mm:ss" string under
 * "EarlyDeliveryWatingCountDown" on each one-second tick. StartDeliveryWindowTimer stores the
 * JobViewModel and creates the timer in App.EarlyDeliveryTimer when none is active.
 * UpdateRemaningTime reads JobStartDateTime from the stored model on every tick, so a change to
 * that value shows up on the next tick. Stopping removes the timer but keeps the stored model.
 */
using System;
using DranoZo.Helper;
using DranoZo.ServiceMessages;
using DranoZo.ViewModels;
using Xamarin.Forms;

namespace DranoZo.Services
{
    public class EarlyDeliveryCountDownTimer
    {

        private const string _strModuleName = "EarlyDeliveryCountDownTimer";
        private static volatile EarlyDeliveryCountDownTimer instance;
        private static object syncRoot = new Object();

        private JobViewModel _jvm;
        public bool IsAutoDileverProceesBusy = false;

        public EarlyDeliveryCountDownTimer()
        {
        }

        public static EarlyDeliveryCountDownTimer Instance
        {
            get
            {
                // Double-checked singleton: the lock guards only the first creation, and volatile
                // publishes the new instance to other threads.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new EarlyDeliveryCountDownTimer();
                        }
                    }
                }

                return instance;
            }
        }

        //Start Delivery Count Down 
        public void StartDeliveryWindowTimer(JobViewModel jobviewmodel)
        {
            try
            {
                // The stored model is replaced on every call, before the checks, so a call while
                // the timer runs redirects the countdown; a null argument leaves ticks sending a
                // message with no Result set.
                _jvm = jobviewmodel;
                // A MinValue start time counts as unknown, and no timer is started.
                if (_jvm != null && _jvm.JobStartDateTime != DateTime.MinValue)
                {
                    if (App.EarlyDeliveryTimer == null || !App.EarlyDeliveryTimer.IsTimerActive)
                    {
                        App.EarlyDeliveryTimer = new AlaramHelper(TimeSpan.FromSeconds(1), UpdateRemaningTime);
                        App.EarlyDeliveryTimer.Start();
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        //Stop Delivery Count Down 
        public void StopDeliveryWindowTimer()
        {
            try
            {
                if (App.EarlyDeliveryTimer != null)
                {
                    App.EarlyDeliveryTimer.Stop();
                    App.EarlyDeliveryTimer = null;
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        //Update Count Down Every SEc
        public void UpdateRemaningTime()
        {
            var message = new IntentMessage();
            if (_jvm != null)
            {
                if (_jvm.JobStartDateTime > DateTime.Now)
                {
                    var leftOverTime = _jvm.JobStartDateTime - DateTime.Now;
                    // The format drops days: 1 day, 2 h, 3 min and 4 s left is sent as "02:03:04".
                    message.Result = leftOverTime.ToString(@"hh\:mm\:ss");
                }
                else
                {
                    // Once the start time is reached the text stays at zero until the timer is
                    // stopped.
                    message.Result = "00:00:00";
                }
            }
            MessagingCenter.Send(message, "EarlyDeliveryWatingCountDown");
        }

    }
}
