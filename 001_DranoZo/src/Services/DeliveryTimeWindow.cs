/*
 * Counts down to the end of a job's delivery window and sends the remaining TimeSpan under
 * "StartCountDown" on each one-second tick. StartDeliveryWindowTimer has the JobViewModel set its
 * delivery window, then copies DeliveryEndTime into _deliveryEndTime. It starts a timer in
 * App.DeliveryWindowTimer only when that end lies in the future, no timer is active and the view
 * model reports cold compliance as active. StopDeliveryWindowTimer clears the timer, the end time
 * and the stored view model together.
 */
using System;
using DranoZo.Helper;
using DranoZo.ServiceMessages;
using DranoZo.ViewModels;
using Xamarin.Forms;

namespace DranoZo.Services
{
    public class DeliveryTimeWindow
    {
        private const string _strModuleName = "DeliveryTimeWindow";
        private static volatile DeliveryTimeWindow instance;
        private static object syncRoot = new Object();
        private DateTime _deliveryEndTime;
        private JobViewModel _jobViewModel;

        public DeliveryTimeWindow()
        {
        }

        public static DeliveryTimeWindow Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new DeliveryTimeWindow();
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
                if(jobviewmodel != null)
                {
                    _jobViewModel = jobviewmodel;

                    // SetDeliveryWindowTime runs before DeliveryEndTime is read; MinValue there
                    // means no window, and nothing else happens.
                    _jobViewModel.SetDeliveryWindowTime(_jobViewModel);
                    if (_jobViewModel.DeliveryEndTime != DateTime.MinValue)
                    {
                        // The end time is overwritten before the future and timer checks, so with
                        // a timer already running, a later call switches the live countdown to the
                        // new end, even a past one, which then reads zero.
                        _deliveryEndTime = _jobViewModel.DeliveryEndTime;

                        if (_deliveryEndTime > DateTime.Now)
                        {
                            var IsAlarmNeedToStart = (App.DeliveryWindowTimer == null || !App.DeliveryWindowTimer.IsTimerActive);
                            var IsGALRunning = _jobViewModel.IsColdComplianceActive(_jobViewModel);
                            // Both conditions must hold: an inactive compliance check leaves no
                            // timer started even with time left in the window.
                            if (IsAlarmNeedToStart && IsGALRunning)
                            {
                                App.DeliveryWindowTimer = new AlaramHelper(TimeSpan.FromSeconds(1), UpdateRemaningTime);
                                App.DeliveryWindowTimer.Start();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        //Stop Delivery Count Down 
        public void StopDeliveryWindowTimer()
        {
            try
            {
                if (App.DeliveryWindowTimer != null)
                {
                    App.DeliveryWindowTimer.Stop();
                    App.DeliveryWindowTimer = null;
                    // These resets happen only when a timer existed; with none, the stored end
                    // time and view model are kept.
                    _deliveryEndTime = DateTime.MinValue;
                    _jobViewModel = null;
                }
            }
            catch (Exception)
            {

            }
        }

        //Update Count Down Every SEc.
        public void UpdateRemaningTime()
        {
            var message = new IntentMessage();
            if (DateTime.Now < _deliveryEndTime)
            {
                message.Result = _deliveryEndTime - DateTime.Now;
            }
            else
            {
                // Once the window has ended every tick sends zero until the timer is stopped.
                message.Result = new TimeSpan(0, 0, 0);
            }
            MessagingCenter.Send(message, "StartCountDown");
        }

    }
}
