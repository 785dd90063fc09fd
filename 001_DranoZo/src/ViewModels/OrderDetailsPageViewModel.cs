/*
 * Holds the distance, duration and ETA shown for an order being delivered, along with the current
 * order and a chat command. The constructor seeds the figures from App.OnGoingOrder and subscribes
 * to "OutForDeliveryJouerneyInfo" messages. Each message carrying an OnGoingOrderViewModel with
 * the same order id as CurrentOrder overwrites all three figures. Exceptions in the constructor
 * and in the message handler are mailed and swallowed rather than thrown.
 */
using System;
using System.Windows.Input;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.ServiceMessages;
using DranoZo.Validation;
using Xamarin.Forms;

namespace DranoZo.ViewModels
{
    /// <summary>
    /// Class OrderDetailsPageViewModel.
    /// </summary>
    public class OrderDetailsPageViewModel : ValidatableBase
    {
        readonly string _strModuleName = "OrderDetailsPageViewModel";
        /// <summary>
        /// ".." is the placeholder for a figure that is not yet known. The message handler writes
        /// it back whenever an incoming figure is empty.
        /// </summary>
        string distance = "..";
        string duration = "..";
        string eta = "..";

        Orders _currentOrder;
       

        /// <summary>
        /// The fetching label and the countdown text are bindable, but nothing in this class sets
        /// them.
        /// </summary>
        string feachingDistanceLabel = string.Empty;
        string countDownTimeValue = "00:00";

        /// <summary>
        /// Gets the open chat command.
        /// </summary>
        /// <value>The open chat command.</value>
        public ICommand OpenChatCommand => new Command(() =>

        {
            // The getter creates a new Command on each read. The command passes whatever
            // CurrentOrder is when it runs, which may still be null.
            Common.Instance.OpenChat(_currentOrder);
        });
        /// <summary>
        /// Gets or sets the distance.
        /// </summary>
        /// <value>The distance.</value>
        public string Distance
        {
            get
            {
                return distance;
            }
            set
            {
                SetProperty(ref distance, value);
            }
        }

        public string Duration
        {
            get
            {
                return duration;
            }
            set
            {
                SetProperty(ref duration, value);
            }
        }
        public string ETA
        {
            get
            {
                return eta;
            }
            set
            {
                SetProperty(ref eta, value);
            }
        }

        public string FeachingDistanceLabel
        {
            get
            {
                return feachingDistanceLabel;
            }
            set
            {
                SetProperty(ref feachingDistanceLabel, value);
            }
        }

        public string CountDownTimeValue
        {
            get
            {
                return countDownTimeValue;
            }
            set
            {
                SetProperty(ref countDownTimeValue, value);
            }
        }
        public Orders CurrentOrder
        {
            get
            {
                return _currentOrder;
            }
            set
            {
                SetProperty(ref _currentOrder, value);
            }
        }
        public OrderDetailsPageViewModel()
        {
            Common.Instance.WriteDriverActionLog(_strModuleName
                                                , _strModuleName
                                                 , _strModuleName+" Page loading");
            try
            {
                // With no ongoing order, the three figures keep their ".." placeholders. Each
                // figure is copied only when it is non-empty, and the Miles resource is appended
                // to the distance.
                if (App.OnGoingOrder !=null)
                {
                    if (!string.IsNullOrEmpty(App.OnGoingOrder.Distance))
                    {
                        Distance = App.OnGoingOrder.Distance + AppResources.Miles;
                    }
                    if (!string.IsNullOrEmpty(App.OnGoingOrder.Duration))
                    {
                        Duration = App.OnGoingOrder.Duration;
                    }
                    if (!string.IsNullOrEmpty(App.OnGoingOrder.ETA))
                    {
                        ETA = App.OnGoingOrder.ETA;
                    }
                }

               

                // Subscribing happens after the seeding, so a message that arrives later replaces
                // the seeded figures.
                WiredUpServiceMessage();
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        #region WiredUpService
        private void WiredUpServiceMessage()
        {
            Common.Instance.WriteDriverActionLog(_strModuleName
                                                , "WiredUpServiceMessage"
                                                , "UnWiredUpServiceMessage and Subscribe messages");
            UnWiredUpServiceMessage();

            // Registered with this instance as the subscriber. The handler runs for every message
            // under that name, from any sender.
            MessagingCenter.Subscribe<IntentMessage>(this, "OutForDeliveryJouerneyInfo", (message) =>
                {
                    try
                    {
                        OnGoingOrderViewModel OnGoingOrder = message.Result as OnGoingOrderViewModel;
                        // Messages are ignored until CurrentOrder is assigned, because the
                        // constructor never sets it, and messages for other order ids are ignored
                        // too. Unlike the seeding, this path appends the literal " Miles".
                        if (OnGoingOrder != null && CurrentOrder !=null && CurrentOrder.OrderID == OnGoingOrder.OrderId)
                        {
                            if (!string.IsNullOrEmpty(OnGoingOrder.Distance))
                            {
                                Distance = OnGoingOrder.Distance + " Miles";
                            }
                            else
                            {
                                Distance = "..";
                            }
                            if (!string.IsNullOrEmpty(OnGoingOrder.Duration))
                            {
                                Duration = OnGoingOrder.Duration;
                            }
                            else
                            {
                                Duration = "..";
                            }
                            if (!string.IsNullOrEmpty(OnGoingOrder.ETA))
                            {
                                ETA = OnGoingOrder.ETA;
                            }
                            else
                            {
                                ETA = "..";
                            }
                            

                        }
                        // Logged for every message, matched or not, showing the figures as they
                        // stand after the handler.
                        Common.Instance.WriteDriverActionLog(_strModuleName
                            , AppResources.GetDistanceActionLog
                            , "Distance=" + Distance + ",Duration=" + Duration + ",ETA=" + ETA);
                    }
                    catch (Exception ex)
                    {
                        Common.Instance.SendExceptionMail(_strModuleName, ex);
                    }
                });
        }

        public void UnWiredUpServiceMessage()
        {
            // Removes this instance's subscription to the "StartCountDown" message name.
            MessagingCenter.Unsubscribe<IntentMessage>(this, "StartCountDown");
        }
        #endregion
    }
}
