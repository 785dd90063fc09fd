/*
 * Holds distance, duration and ETA for an order's return journey, plus a fetching label, a
 * countdown text and the current order. The constructor subscribes to "ReturnOrderJouerneyInfo"
 * messages. A message whose OnGoingOrderViewModel has the same order id as CurrentOrder updates
 * each non-empty figure. Any figure that arrives empty keeps its previous value.
 */
using System;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.ServiceMessages;
using DranoZo.Validation;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DranoZo.ViewModels
{
    /// <summary>
    /// Class OrderReturnJourneyDetailsPageViewModel.
    /// </summary>
    public class OrderReturnJourneyDetailsPageViewModel : ValidatableBase
    {
        readonly string _strModuleName = "OrderReturnJourneyDetailsPageViewModel";

        /// <summary>
        /// The three figures start as null, not as a placeholder, until a matching message supplies
        /// them.
        /// </summary>
        string distance;
        string duration;
        string eta;
        Orders _currentOrder;
        string feachingDistanceLabel = string.Empty;
        /// <summary>
        /// The countdown text is bindable, but no code here changes it from its starting value.
        /// </summary>
        string countDownTimeValue = "00:00";

        /// <summary>
        /// Initializes a new instance of the<see cref="OrderReturnJourneyDetailsPageViewModel" /> class.
        /// </summary>
        public OrderReturnJourneyDetailsPageViewModel()
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName
                    , _strModuleName
                     , "OrderReturnJourneyDetailsPageViewModel loading");

                // Registers this instance under the message name. If the log or the subscribe call
                // throws, the exception is mailed and the instance is still created.
                WiredUpServiceMessage();

            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        
        /// <summary>
        /// Unsubscribes the service messages.
        /// </summary>
        public void UnWiredUpServiceMessage()
        {
            // Removes this instance's subscription to the "StartCountDown" message name.
            MessagingCenter.Unsubscribe<IntentMessage>(this, "StartCountDown");
        }
        /// <summary>
        /// Wireds up service message.
        /// </summary>
        void WiredUpServiceMessage()
        {
            Common.Instance.WriteDriverActionLog(_strModuleName
                                                , "WiredUpServiceMessage"
                                                , "Subscribe messages");
            MessagingCenter.Subscribe<IntentMessage>(this, "ReturnOrderJouerneyInfo", (message) =>
                {
                    OnGoingOrderViewModel OnGoingOrder = message.Result as OnGoingOrderViewModel;
                    // Every message is ignored until CurrentOrder is assigned, because the
                    // constructor does not set it. Messages for other order ids are ignored as
                    // well.
                    if (OnGoingOrder != null && CurrentOrder != null && OnGoingOrder.OrderId == CurrentOrder.OrderID)
                    {
                        if (!string.IsNullOrEmpty(OnGoingOrder.Distance))
                        {
                            // The literal " Miles" is appended, so "4.5" is shown as "4.5 Miles".
                            Distance = OnGoingOrder.Distance + " Miles";
                        }
                        if (!string.IsNullOrEmpty(OnGoingOrder.Duration))
                        {
                            Duration = OnGoingOrder.Duration;
                        }
                        if (!string.IsNullOrEmpty(OnGoingOrder.ETA))
                        {
                            ETA = OnGoingOrder.ETA;
                        }
                        // When no distance arrives and the label reads exactly
                        // LabelFetchingDistance, " .." is appended once. After that the label no
                        // longer matches, so later empty messages leave it alone. The label starts
                        // empty, so this needs an outside assignment first.
                        if (string.IsNullOrEmpty(OnGoingOrder.Distance))
                        {
                            if (FeachingDistanceLabel == AppResources.LabelFetchingDistance)
                            {
                                FeachingDistanceLabel = AppResources.LabelFetchingDistance + " ..";
                            }
                        }
                    }
                    // Logged for every message, including ignored ones, with the figures as they
                    // currently stand.
                    Common.Instance.WriteDriverActionLog(_strModuleName
                        , AppResources.GetDistanceActionLog
                        , "Distance=" + Distance + ",Duration=" + Duration + ",ETA=" + ETA);

                });
        }
        /// <summary>
        /// Gets or sets the distance.
        /// </summary>
        /// <value>The distance.</value>
        public string Distance
        {
            get => distance;
            set => SetProperty(ref distance, value);
        }
        /// <summary>
        /// Gets or sets the duration.
        /// </summary>
        /// <value>The duration.</value>
        public string Duration
        {
            get => duration;
            set => SetProperty(ref duration, value);
        }
        /// <summary>
        /// Gets or sets the eta.
        /// </summary>
        /// <value>The eta.</value>
        public string ETA
        {
            get => eta;
            set => SetProperty(ref eta, value);
        }

        public string FeachingDistanceLabel
        {
            get => feachingDistanceLabel;
            set => SetProperty(ref feachingDistanceLabel, value);
        }

        public string CountDownTimeValue
        {
            get => countDownTimeValue;
            set => SetProperty(ref countDownTimeValue, value);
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
    }
}
