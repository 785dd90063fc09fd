/*
 * Keeps one app-wide timer that, while started, calls RefreshDeliveries at one-second intervals.
 * Unlike timers kept in a static App slot, this AlaramHelper is held in the instance's own
 * AutoRefreshDeliveryTimer property, which outside code can also set. Any exception in starting or
 * stopping is discarded without logging.
 */
using System;
using DranoZo.Helper;
using DranoZo.ServiceMessages;
using Xamarin.Forms;

namespace DranoZo.Services
{
    public class AutoRefreshDeliveriesTimer
    {
        private const string _strModuleName = "AutoRefreshDeliveriesTimer";
        private static volatile AutoRefreshDeliveriesTimer instance;
        private static object syncRoot = new Object();
        private DateTime _deliveryEndTime;

        public AlaramHelper AutoRefreshDeliveryTimer { get; set; }

        public AutoRefreshDeliveriesTimer()
        {
        }

        public static AutoRefreshDeliveriesTimer Instance
        {
            get
            {
                // Double-checked locking: only the first caller to pass both null tests creates
                // the instance, and volatile publishes it to other threads.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new AutoRefreshDeliveriesTimer();
                        }
                    }
                }

                return instance;
            }
        }

        //Start Delivery Count Down 
        public void StartAutoRefreshDeliveryTimer()
        {
            try
            {
                // Only a missing or inactive timer is replaced, so repeated start calls while one
                // runs change nothing.
                if (AutoRefreshDeliveryTimer == null || !AutoRefreshDeliveryTimer.IsTimerActive)
                {
                    AutoRefreshDeliveryTimer = new AlaramHelper(TimeSpan.FromSeconds(1), RefreshDeliveries);
                    AutoRefreshDeliveryTimer.Start();
                }
            }
            catch (Exception)
            {

            }
        }

        //Stop Delivery Count Down 
        public void StopAutoRefreshDeliveryTimer()
        {
            try
            {
                if (AutoRefreshDeliveryTimer != null)
                {
                    AutoRefreshDeliveryTimer.Stop();
                    // Nulling the property makes the next StartAutoRefreshDeliveryTimer build a
                    // new AlaramHelper instead of reusing the stopped one.
                    AutoRefreshDeliveryTimer = null;
                    _deliveryEndTime = DateTime.MinValue;
                }
            }
            catch (Exception)
            {

            }
        }

        private void RefreshDeliveries()
        {
        }
    }
}
