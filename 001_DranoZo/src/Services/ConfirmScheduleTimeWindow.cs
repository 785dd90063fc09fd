/*
 * Runs the countdown for confirming a schedule: a deadline in seconds from now is set, and each
 * one-second tick sends the remaining TimeSpan through MessagingCenter under
 * "ConfirmScheduleCountDown". StartConfirmScheduleTimer sets the deadline and then starts an
 * AlaramHelper stored in the shared App.ConfirmScheduleTimer slot. StopConfirmScheduleTimer stops
 * and clears that slot but leaves the deadline in place.
 */
using System;
using DranoZo.Helper;
using DranoZo.ServiceMessages;
using Xamarin.Forms;

namespace DranoZo.Services
{
    public class ConfirmScheduleTimeWindow
    {
        private const string _strModuleName = "ConfirmScheduleTimeWindow";
        private static volatile ConfirmScheduleTimeWindow _instance;
        private static object SyncRoot = new Object();
        private DateTime _deliveryEndTime;

        public static ConfirmScheduleTimeWindow Instance
        {
            get
            {
                // Double-checked singleton: the lock is taken only while no instance exists, and
                // the inner null test stops a second creation by a racing caller.
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new ConfirmScheduleTimeWindow();
                        }
                    }
                }

                return _instance;
            }
        }

        // Start Delivery Count Down 
        public void StartConfirmScheduleTimer(int time)
        {
            try
            {
                // With an active timer the call does nothing, so the deadline from the first start
                // stands until the timer is stopped.
                if (App.ConfirmScheduleTimer == null || !App.ConfirmScheduleTimer.IsTimerActive)
                {
                    // The deadline is set before the timer starts, so the first tick already reads
                    // it.
                    SetTimeLimit(time);

                    App.ConfirmScheduleTimer = new AlaramHelper(TimeSpan.FromSeconds(1), UpdateRemaningTime);
                    App.ConfirmScheduleTimer.Start();
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        //Stop  Delivery Count Down 
        public void StopConfirmScheduleTimer()
        {
            try
            {
                if (App.ConfirmScheduleTimer != null)
                {
                    App.ConfirmScheduleTimer.Stop();
                    App.ConfirmScheduleTimer = null;
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        //Update Count Down Every SEc. 
        public void UpdateRemaningTime()
        {
            var message = new IntentMessage();
            if (DateTime.Now < _deliveryEndTime)
            {
                // Example: StartConfirmScheduleTimer(120) at 09:00:00 gives 30 seconds on a tick
                // at 09:01:30.
                message.Result = _deliveryEndTime - DateTime.Now;
            }
            else
            {
                // After the deadline, ticks keep sending zero rather than a negative span until
                // the timer is stopped.
                message.Result = new TimeSpan(0, 0, 0);
            }
            MessagingCenter.Send(message, "ConfirmScheduleCountDown");
        }


        //set Dilivery Time Limit in Seconds
        public void SetTimeLimit(int second)
        {
            // SetTimeLimit is public, so calling it while the timer runs moves the deadline that
            // later ticks count toward.
            _deliveryEndTime = DateTime.Now.AddSeconds(second);
        }
    }
}
