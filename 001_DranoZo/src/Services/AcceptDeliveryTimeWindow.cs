/*
 * Counts down to an accept deadline set in seconds from now and sends the remaining time through
 * MessagingCenter under "DeliverAcceptCountDown" on each one-second tick. StartAcceptDeliveryTimer
 * first fixes the deadline with SetTimeLimit, then builds an AlaramHelper whose callback is
 * UpdateRemaningTime. The timer lives in the shared App.AcceptDeliveryTimer slot, so any code that
 * stops or replaces that slot ends this countdown. Stopping discards the timer but keeps the
 * deadline.
 */
using System;
using DranoZo.Helper;
using DranoZo.ServiceMessages;
using Xamarin.Forms;

namespace DranoZo.Services
{
    public class AcceptDeliveryTimeWindow
    {
        private const string _strModuleName = "AcceptDeliveryTimeWindow";
        private static volatile AcceptDeliveryTimeWindow _instance;
        private static object SyncRoot = new Object();
        private DateTime _deliveryEndTime;

        public static AcceptDeliveryTimeWindow Instance
        {
            get
            {
                // Double-checked singleton: volatile makes the reference written under the lock
                // visible to readers outside it, and the second null test stops two racing first
                // callers from each creating an instance.
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new AcceptDeliveryTimeWindow();
                        }
                    }
                }

                return _instance;
            }
        }

        // Start Delivery Count Down 
        public void StartAcceptDeliveryTimer(int time)
        {
            try
            {
                // An existing active timer leaves everything unchanged, deadline included; e.g.
                // Start(60) at 10:00:00 then Start(30) at 10:00:10 still counts toward 10:01:00.
                if (App.AcceptDeliveryTimer == null || !App.AcceptDeliveryTimer.IsTimerActive)
                {
                    SetTimeLimit(time);
                    App.AcceptDeliveryTimer = new AlaramHelper(TimeSpan.FromSeconds(1), UpdateRemaningTime);
                    App.AcceptDeliveryTimer.Start();
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        //Stop Delivery Count Down 
        public void StopAcceptDeliveryTimer()
        {
            try
            {
                if (App.AcceptDeliveryTimer != null)
                {
                    App.AcceptDeliveryTimer.Stop();
                    App.AcceptDeliveryTimer = null;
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
                // Example: a 60-second limit set at 10:00:00 gives a 45-second span on a tick at
                // 10:00:15.
                message.Result = _deliveryEndTime.Subtract(DateTime.Now);
            }
            else
            {
                // Past the deadline every tick sends a zero span rather than a negative one, until
                // StopAcceptDeliveryTimer is called.
                message.Result = new TimeSpan(0, 0, 0);
            }
            MessagingCenter.Send(message, "DeliverAcceptCountDown");
        }

        //set Dilivery Time Limit in Seconds
        public void SetTimeLimit(int second)
        {
            _deliveryEndTime = DateTime.Now.AddSeconds(second);
        }
    }
}
