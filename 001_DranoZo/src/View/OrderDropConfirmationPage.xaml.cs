/*
 * Drives the final drop-off step of a delivery job: it picks the order being dropped, shows its
 * contactless note and alcohol age check, and runs a countdown of the driver's wait at the
 * customer door. Either constructor prepares the page from a JobViewModel. The second constructor
 * also restores location, signature bytes, receiver age and the age-switch state supplied by its
 * caller. Message subscriptions react to return-countdown ticks, wait-countdown ticks and store
 * cancellations, and OnDisappearing removes them and stops the wait timer. Other helpers upload
 * signature proof, mark the current order delivered, or wind up a cancelled job by resetting
 * global delay flags and navigating on.
 */
using Acr.UserDialogs;
using Rg.Plugins.Popup.Extensions;
using SignaturePad.Forms;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.Services;
using DranoZo.ViewModels;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderDropConfirmationPage : ContentPage
    {
        #region Variables
        /// <summary>
        /// The order being dropped. Both constructors pick the first job order whose status is
        /// "picked" or "order_Ongoing", or else the last order in the job list. The alcohol check,
        /// contactless note, proof upload, delivered marking and door-wait flag all read it.
        /// </summary>
        private Orders _currentOrder;
        private readonly string _strModuleName = "OrderDropConfirmationPage";
        /// <summary>
        /// Holds only the job orders in the "picked" or "order_Ongoing" state. OrderCancelAction
        /// replaces it with a freshly fetched list.
        /// </summary>
        private ObservableCollection<Orders> _orderList;
        private JobViewModel _jobViewModel;
        /// <summary>
        /// Empty when the first constructor opens the page; the second constructor fills these from
        /// its caller.
        /// </summary>
        private string _lat = "";
        private string _lon = "";
        private string _reciverAge = "";
        private string _exceptionalEvant = "";
        private string _textRatingCount;
        /// <summary>
        /// Starts at 21 and is replaced by GetLeagalDrinkingAge whenever the constructor receives a
        /// non-null job.
        /// </summary>
        private int _legaldrinkingAge = 21;
        /// <summary>
        /// Taken from IsDisplayNavigationBack in the first constructor; always false in the second.
        /// </summary>
        private bool IsResumePendingDelivery;
        /// <summary>
        /// Created only by SetWatingTime. It is set back to null when the countdown ends, so
        /// OnDisappearing stops it through a null-conditional call.
        /// </summary>
        private AlaramHelper _disableButtonTimer;
        /// <summary>
        /// Seconds still to wait at the customer door; the timer callback decrements it once per
        /// tick.
        /// </summary>
        private int _watingTimeInSeconds;
        /// <summary>
        /// Main page width captured at construction, and only when positive. While it stays 0,
        /// SetAlcoholCheckView leaves the checkbox row height alone.
        /// </summary>
        private double _screenWidth;
        /// <summary>
        /// Initial and maximum count of 1, so only one holder can enter at a time.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);
        private bool IsAboveLegalAge;
        private bool _isConstructorCall;
        #region Page Variable
        public OrderDropConfirmationPageViewModel _viewModel;

        #endregion
        /// <summary>
        /// Null after the first constructor; the second constructor sets it to the signature bytes
        /// it is given.
        /// </summary>
        private byte[] _signImageByte;
        private Stream _signImageStream;
        private DateTime _deliveryReciverAge;
        /// <summary>
        /// Index of _currentOrder within the full job order list. Only the first constructor sets
        /// it.
        /// </summary>
        private int orderIndex;
        #endregion
        #region Constructor

        /// <summary>
        /// Opens the page for a job. IsDisplayNavigationBack is kept as IsResumePendingDelivery,
        /// and location, exceptional event and signature data start out empty.
        /// </summary>
        public OrderDropConfirmationPage(JobViewModel viewModel, bool IsDisplayNavigationBack = false)
        {
            try
            {
                // Must run before SetUnderlineLabel and before any named control such as
                // lblContactlessNote is used, because the XAML elements are created here.
                InitializeComponent();
                SetUnderlineLabel();
                _viewModel = new OrderDropConfirmationPageViewModel();
                BindingContext = _viewModel;
                _lat = "";
                _lon = "";
                _exceptionalEvant = "";
                _signImageByte = null;
                _signImageStream = null;
                // Logs the whole job view model serialized as JSON, so the log records exactly
                // what the page was opened with.
                Common.Instance.WriteDriverActionLog(_strModuleName, "OrderDropConfirmationPage", "OrderDropConfirmationPage loading with JobViewModel : " + Newtonsoft.Json.JsonConvert.SerializeObject(viewModel), "");
                _isConstructorCall = true;
                IsResumePendingDelivery = IsDisplayNavigationBack;
                // Hiding the back button works together with OnBackButtonPressed returning true,
                // so the driver cannot leave this page by back navigation.
                NavigationPage.SetHasBackButton(this, false);
                NavigationPage.SetBackButtonTitle(this, string.Empty);
                _jobViewModel = viewModel;
                if (_jobViewModel != null)
                {
                    SetFoodDeliveryReturnButton(_jobViewModel);

                    // Setup order: drinking age, then the door-wait timer, then the
                    // delivery-window timer, then saving the ongoing delivery details under the
                    // "OrderProofPage" label.
                    _legaldrinkingAge = GetLeagalDrinkingAge(_jobViewModel);
                    SetWatingTime();
                    DeliveryTimeWindow.Instance.StartDeliveryWindowTimer(_jobViewModel);
                    Common.Instance.SetOngoingDeliveryDetails(_jobViewModel, "OrderProofPage", _jobViewModel.ListOfOrders);
                    if (_jobViewModel.ListOfOrders.Count > 0)
                    {
                        // Example: statuses [delivered, picked, order_Ongoing] give _orderList the
                        // last two orders, and _currentOrder becomes the "picked" one at index 1.
                        // If no order matches, the last order of the job list is used.
                        var orders = _jobViewModel.ListOfOrders.Where(x => x.Status == "picked" || x.Status == "order_Ongoing").ToList();
                        _orderList = new ObservableCollection<Orders>(orders);
                        _currentOrder = _orderList.FirstOrDefault() ?? _jobViewModel.ListOfOrders[_jobViewModel.ListOfOrders.Count - 1];
                        orderIndex = _jobViewModel.ListOfOrders.FindIndex(a => a.OrderID == _currentOrder.OrderID);
                    }
                    else
                    {
                        _orderList = new ObservableCollection<Orders>();
                        // Not awaited, because a constructor cannot await; the page goes on
                        // building with an empty order list.
                        Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.JobPickUpPageOrderNotAvailable, AppResources.Ok);
                    }
                    LoadSignaturepadView();

                }
                // The main page width can be 0 or negative before layout, so only a positive value
                // is stored.
                if (Application.Current.MainPage.Width > 0)
                {
                    _screenWidth = Application.Current.MainPage.Width;
                }
                lblContactlessNote.Text = _currentOrder.ContactLessDeliveryMessage;
            }
            catch (Exception ex)
            {
                // Any exception during construction is mailed and swallowed, so the page may open
                // only partly set up.
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Rebuilds the page with values already gathered: location, exceptional event, signature
        /// bytes, receiver age and whether the receiver is of legal age.
        /// </summary>
        public OrderDropConfirmationPage(JobViewModel viewModel, string lat, string lon, string EdtComment, string RatingCount, string ExceptionalEvant, byte[] SignImageData, DateTime DeliveryReciverAge, bool CheckIsAboveLegalAge)
        {
            try
            {
                InitializeComponent();
                SetUnderlineLabel();
                _viewModel = new OrderDropConfirmationPageViewModel();
                BindingContext = _viewModel;
                _lat = lat;
                _lon = lon;
                IsAboveLegalAge = CheckIsAboveLegalAge;
                _exceptionalEvant = ExceptionalEvant;
                _signImageByte = SignImageData;
                _deliveryReciverAge = DeliveryReciverAge;
                Common.Instance.WriteDriverActionLog(_strModuleName, "OrderDropConfirmationPage", "OrderDropConfirmationPage loading with JobViewModel : " + Newtonsoft.Json.JsonConvert.SerializeObject(viewModel), "");
                _isConstructorCall = true;
                IsResumePendingDelivery = false;
                NavigationPage.SetHasBackButton(this, false);
                NavigationPage.SetBackButtonTitle(this, string.Empty);
                _jobViewModel = viewModel;
                if (_jobViewModel != null)
                {
                    SetFoodDeliveryReturnButton(_jobViewModel);

                    _legaldrinkingAge = GetLeagalDrinkingAge(_jobViewModel);
                    SetWatingTime();
                    DeliveryTimeWindow.Instance.StartDeliveryWindowTimer(_jobViewModel);
                    Common.Instance.SetOngoingDeliveryDetails(_jobViewModel, "OrderProofPage", _jobViewModel.ListOfOrders);
                    if (_jobViewModel.ListOfOrders.Count > 0)
                    {
                        var orders = _jobViewModel.ListOfOrders.Where(x => x.Status == "picked" || x.Status == "order_Ongoing").ToList();
                        _orderList = new ObservableCollection<Orders>(orders);
                        // Unlike the first constructor, the fallback to the last job order happens
                        // below, after the signature pad view has loaded, and orderIndex is not
                        // set here.
                        _currentOrder = _orderList.FirstOrDefault();
                    }
                    else
                    {
                        _orderList = new ObservableCollection<Orders>();
                        Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.JobPickUpPageOrderNotAvailable, AppResources.Ok);
                    }
                    LoadSignaturepadView();

                    if (_currentOrder == null && _jobViewModel != null)
                    {
                        _currentOrder = _jobViewModel.ListOfOrders[_jobViewModel.ListOfOrders.Count - 1];
                    }

                }
                if (Application.Current.MainPage.Width > 0)
                {
                    _screenWidth = Application.Current.MainPage.Width;
                }
                // Restores the age switch from the flag passed in, so the earlier age answer is
                // shown again.
                AgeSwitch.IsToggled = IsAboveLegalAge;
                if (Application.Current.MainPage.Width > 0)
                {
                    _screenWidth = Application.Current.MainPage.Width;
                }
                lblContactlessNote.Text = _currentOrder.ContactLessDeliveryMessage;
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        #endregion
        /// <summary>
        /// Shows and hides the loading dialog around the base call. It then drops the message
        /// subscriptions so their handlers stop touching this hidden page, and stops the door-wait
        /// timer.
        /// </summary>
        protected override void OnDisappearing()
        {
            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                base.OnDisappearing();
                UserDialogs.Instance.HideLoading();
                UnsubscribeMessage();
                _disableButtonTimer?.Stop();
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        /// <summary>
        /// Returning true consumes the hardware back press, so pressing back does nothing on this
        /// page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
        /// <summary>
        /// Removes any earlier subscriptions first, so calling this more than once never registers
        /// a handler twice.
        /// </summary>
        private void SubscribeMessage()
        {

            try
            {
                UnsubscribeMessage();

                MessagingCenter.Subscribe<ServiceMessages.IntentMessage>(this, "StartCountDown", async (message) =>
                {
                    // The result is cast to a TimeSpan and only its minutes and seconds parts are
                    // shown, each padded to two digits. For example, 1 minute 5 seconds shows
                    // "01:05".
                    var timerValue = (TimeSpan)message.Result;
                    string disableTime = timerValue.Minutes.ToString("D2") + ":" + timerValue.Seconds.ToString("D2");
                    CountDownTime.Text = disableTime;
                    // Passes the same formatted time and the current order to the job view model's
                    // move to the return reason page.
                    await _jobViewModel.MoveToReturnReasonPage(disableTime, _jobViewModel, _currentOrder, true);
                });

                MessagingCenter.Subscribe<ServiceMessages.IntentMessage>(this, "StartWatingCountDown", (message) =>
                {
                    // Only integer results are handled; a message carrying any other type changes
                    // nothing.
                    if (message.Result is int)
                    {
                        int watingTime = (int)message.Result;
                        // Example: 125 seconds gives 2 and 5, which shows as "2:05 min" after the
                        // resource prefix. Only the seconds are zero-padded.
                        int minmunite = watingTime / 60;
                        int second = watingTime % 60;
                        LabelOrderReturnDisableMessage.Text = AppResources.OrderDropConfirmationPageOrderReturnDisableFor + minmunite.ToString() + ":" + (second >=10 ? second.ToString() : "0"+ second.ToString()) + " min";
                        // At zero the timer view is hidden and the current order is flagged as
                        // waiting at the customer door. Any other value shows the timer view again
                        // if it was hidden.
                        if (watingTime == 0)
                        {
                            TimerOrderReturnDisable.IsVisible = false;
                            _currentOrder.IsWatingAtCustomerDoor = true;
                        }
                        else if (!TimerOrderReturnDisable.IsVisible)
                        {
                            TimerOrderReturnDisable.IsVisible = true;
                        }
                    }
                });
                // The result is cast to JobEventResponseViewModel and handed to the job view
                // model's CancelDeliveryByStore.
                MessagingCenter.Subscribe<ServiceMessages.IntentMessage>(this, "JobCancelOrUpdate", async (message) =>
                {
                    var response = (JobEventResponseViewModel)message.Result;
                    await _jobViewModel.CancelDeliveryByStore(response, _jobViewModel);
                });
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        /// <summary>
        /// Removes all three subscriptions made for this page. It runs both before subscribing and
        /// when the page disappears.
        /// </summary>
        private void UnsubscribeMessage()
        {

            try
            {
                MessagingCenter.Unsubscribe<ServiceMessages.IntentMessage>(this, "StartCountDown");
                MessagingCenter.Unsubscribe<ServiceMessages.IntentMessage>(this, "StartWatingCountDown");
                MessagingCenter.Unsubscribe<ServiceMessages.IntentMessage>(this, "JobCancelOrUpdate");
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        #region Set Removed Setting DetailsItem
        /// <summary>
        /// Acts only when the job has settings and a positive DriverWaitTimeAtCustomerDoor. The
        /// wait is converted from minutes to seconds, for example 3 minutes gives 180.
        /// </summary>
        private void SetWatingTime()
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, nameof(SetWatingTime), "Set waiting time", "");

            if (_jobViewModel != null && _jobViewModel.Settings != null && _jobViewModel.Settings.DriverWaitTimeAtCustomerDoor > 0)
            {
                var waitingMinutesToSeconds = _jobViewModel.Settings.DriverWaitTimeAtCustomerDoor * 60;
                _watingTimeInSeconds = waitingMinutesToSeconds;
                // Counts the wait down each second for the "StartWatingCountDown" handler, to zero,
                // while the page is shown.
                _disableButtonTimer = new AlaramHelper(TimeSpan.FromSeconds(1), () =>
                {
                    MessagingCenter.Send(new ServiceMessages.IntentMessage { Result = _watingTimeInSeconds }, AppConfig.MessageKey_StartWatingCountDown);
                    // Post-decrement compares the value sent on this tick. With 180 the messages
                    // go 180, 179, and so on down to 0, and the tick that sends 0 stops the timer,
                    // so the handler sees 0 exactly once.
                    if (_watingTimeInSeconds-- <= 0) { _disableButtonTimer.Stop(); _disableButtonTimer = null; }
                });
            }
        }


        /// <summary>
        /// Set Alcohol View
        /// </summary>
        private void SetAlcoholCheckView()
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, nameof(SetAlcoholCheckView), "Set Alcohol Check", "");

            // Does nothing when there is no current order or its ContainsAlcohol is null or empty,
            // so the check's visibility stays as it was.
            if (_currentOrder != null && !string.IsNullOrEmpty(_currentOrder.ContainsAlcohol))
            {
                // Compared in lower case, so "Yes" and "YES" also show the alcohol check, and any
                // other non-empty value hides it.
                if (_currentOrder.ContainsAlcohol.ToLower().Equals("yes"))
                {
                    stackAlcoholCheck.IsVisible = true;
                    if (_screenWidth > 0)
                    {
                        // The checkbox row is 11% of the screen width; for example, a width of 400
                        // gives a height of 44.
                        stackCheckBox.HeightRequest = _screenWidth * 0.11;
                    }
                }
                else
                {
                    stackAlcoholCheck.IsVisible = false;
                }
            }
        }
        #endregion

        #region Method for Driver Birthday and Sgnature Proof

        #endregion
        #region Background Functionality
        #region Action
        /// <summary>
        /// Order job cancel action
        /// </summary>
        /// <param name="response"></param>
        private async Task JobCancelAction(ResponseViewModel<JobEventResponseViewModel> response, JobViewModel jvm)
        {

            if (!string.IsNullOrEmpty(response.Message))
            {
                var msg = response.Message;
            }
            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.DeliveryCancelMsg, AppResources.Ok);
            await Common.Instance.SetOngoingDeliveryDetails(jvm, "OrderProofPage", _jobViewModel.ListOfOrders, true, true);
            jvm.JobStatus = "cancelled";
            var jobItem = App.Database.Job.ConvertJobToJobViewModel(jvm);
            // .Result blocks until the database update finishes. A result of 1 means one row was
            // updated, and only then is "Job Updated" logged.
            if (App.Database.Job.UpdateAsync(jobItem).Result == 1)
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.OrderDropCompleteActionLog, "Job Updated", "");
            }

            Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.OrderDropCompleteActionLog, response.Message, "");

            App.OnGoingOrder = null;
            Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.OrderDropCompleteActionLog, response.Message, "");

            // Resets the global delay, weather, emergency and traffic flags and reasons so the
            // next job does not start with values left over from this one.
            AppConfig.Is10mintDelay = false;
            AppConfig.Is20mintDelay = false;
            AppConfig.Is30mintDelay = false;
            AppConfig.Is40mintDelay = false;
            AppConfig.IsBadWeather = false;
            AppConfig.IsEmergency = false;
            AppConfig.IsTrafficDelay = false;
            AppConfig.IsStartOrderEnable = false;
            AppConfig.DelyTime = null;
            AppConfig.DelyReason = null;
            AppConfig.ExceptionalEvent = null;
            AppConfig.DelyTimeFlag = false;
            AppConfig.DelyReasonFlag = false;

            UserDialogs.Instance.HideLoading();
            // When orders are still "order_Ongoing", "confirmed" or "out_for_delivery", the driver
            // goes to the return reason page for the first of those orders. Otherwise the driver
            // goes back to the menu.
            if (jvm.ListOfOrders != null && jvm.ListOfOrders.Count > 0)
            {
                var orderList1 = jvm.ListOfOrders.Where(x => x.Status == "order_Ongoing" || x.Status == "confirmed" || x.Status == "out_for_delivery").ToList();
                if (orderList1 != null && orderList1.Count > 0)
                {
                    // The false argument is passed through to OrderReturnReasonPage together with
                    // the first matching order's ID.
                    await Application.Current.MainPage.Navigation.PushAsync(new OrderReturnReasonPage(jvm, orderList1[0].OrderID, false));
                }
                else
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new MenuPage());
                }
            }
            else
            {
                await Application.Current.MainPage.Navigation.PushAsync(new MenuPage());
            }

        }
        /// <summary>
        /// Order cancel action
        /// </summary>
        /// <param name="response"></param>
        private async Task OrderCancelAction(ResponseViewModel<JobEventResponseViewModel> response, JobViewModel jvm)
        {
            var orderList = await Common.Instance.fetcheNewOrder(jvm, true, true, AppResources.DeliveryCancelMsg);
            if (orderList != null)
            {
                jvm.ListOfOrders = orderList;
                _orderList = new ObservableCollection<Orders>(orderList);
                if (_orderList == null)
                {
                    _orderList = new ObservableCollection<Orders>();
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.JobPickUpPageOrderNotAvailable, AppResources.Ok);
                }
                Common.Instance.UpdateOrderItem(jvm.ListOfOrders);
                await Common.Instance.SetOngoingDeliveryDetails(jvm, "PickUpPackagePage", jvm.ListOfOrders);
            }
        }

        /// <summary>
        /// Action Call for OrderDelivered
        /// </summary>
        /// <param name="response"></param>
        private async Task OrderDeliveredDone(ResponseViewModel<JobEventResponseViewModel> response, JobViewModel jvm)
        {
            // Every job order whose ID matches the current order is marked "delivered", both
            // locally and through updateOrderStatus.
            foreach (var item in jvm.ListOfOrders)
            {
                if (item.OrderID == _currentOrder.OrderID)
                {
                    item.Status = "delivered";
                    _currentOrder.Status = "delivered";
                    jvm.updateOrderStatus(jvm, item.OrderID, "delivered");
                }
            }
            // Refreshes the order event data held by the beacon timer, then saves the ongoing
            // delivery details with the updated statuses.
            UpdateDriverLocationBeconTimer.Instance.UpdatedOrderEventStatusData(jvm);
            await Common.Instance.SetOngoingDeliveryDetails(jvm, "OrderProofPage", jvm.ListOfOrders, true);
            _currentOrder.Status = "delivered";
            // .Result blocks on the insert; a positive result logs "Order Updated".
            if (App.Database.Order.InsertAsync(_currentOrder).Result > 0)
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.OrderDropCompleteActionLog, "Order Updated", "");
            }
            Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.OrderDropCompleteActionLog, response.Message, "");
        }

        /// <summary>
        /// Action Call for uploadOrderSignatureProof
        /// </summary>
        /// <param name="imageStream"></param>
        private async Task UploadOrderProof(Stream imageStream, bool IsPendingProof = false, string edtComment = "", string RatingCount = "")
        {
            // In pending-proof mode the proof goes to the last order of the job list, using the
            // comment and rating passed in. Nothing is uploaded when that list is null or empty.
            if (IsPendingProof)
            {
                if (_jobViewModel.ListOfOrders != null && _jobViewModel.ListOfOrders.Count > 0)
                {
                    var order = _jobViewModel.ListOfOrders[_jobViewModel.ListOfOrders.Count - 1];
                    if (order != null)
                    {
                        await _jobViewModel.UploadOrderSignatureProofImages(imageStream, order, edtComment, RatingCount);
                    }
                }

            }
            else
            {
                var checkInDateTimeStr = Common.Instance.ConvertUtcWithTimeZoneFormat(DateTime.UtcNow);
                // this.edtComment names the entry control, because the edtComment parameter hides
                // it. The comment and rating come from the page rather than from the arguments.
                var inputComment = this.edtComment.Text;
                var inputRateing = _textRatingCount;
                await _jobViewModel.UploadOrderSignatureProofImages(imageStream, _currentOrder, inputComment, inputRateing);
            }
        }
        /// <summary>
        /// Same order choice as the Stream overload, but it uploads the signature as a byte array.
        /// </summary>
        private async Task UploadOrderProof(byte[] imageByte, bool IsPendingProof = false, string EdtComment = "", string RatingCount = "")
        {
            if (IsPendingProof)
            {
                if (_jobViewModel.ListOfOrders != null && _jobViewModel.ListOfOrders.Count > 0)
                {
                    var order = _jobViewModel.ListOfOrders[_jobViewModel.ListOfOrders.Count - 1];
                    if (order != null)
                    {
                        await _jobViewModel.UploadOrderSignatureProofImages(imageByte, order, EdtComment, RatingCount);
                    }
                }

            }
            else
            {
                var checkInDateTimeStr = Common.Instance.ConvertUtcWithTimeZoneFormat(DateTime.UtcNow);
                // Here edtComment means the entry control, because the parameter is EdtComment and
                // C# names are case-sensitive.
                var inputComment = edtComment.Text;
                var inputRateing = _textRatingCount;
                await _jobViewModel.UploadOrderSignatureProofImages(imageByte, _currentOrder, inputComment, inputRateing);
            }
        }
        #endregion
        #endregion
        /// <summary>
        /// Returns true only when the job has settings, DetectEarlyDeliveriesAndShowMessage is on,
        /// and the local time is still before the order's delivery window start. Any exception is
        /// mailed and false is returned.
        /// </summary>
        private bool EarlyDeliveredOrder(JobViewModel deliveryItem, Orders orderItem)
        {
            bool IsEarlyOrder = false;
            try
            {
                if (deliveryItem.Settings != null)
                {
                    if (deliveryItem.Settings.DetectEarlyDeliveriesAndShowMessage)
                    {
                        if (deliveryItem.Settings.DetectEarlyDeliveriesAndShowMessage)
                        {
                            // The window start string is parsed and then converted from UTC to
                            // local time. For example, a window starting at 14:00 local with the
                            // clock at 13:40 counts as early.
                            var orderDate = Common.Instance.ConvertTimeZoneDatetimeStringToDateTime(orderItem.DeliveryWindowStartAt);
                            var orderRefDate = Common.Instance.ConvertUTCToLocalTimeZone(orderDate);
                            if (DateTime.Now < orderRefDate)
                            {
                                IsEarlyOrder = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return IsEarlyOrder;
        }
    }
}
