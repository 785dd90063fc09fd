/*
 * Shows the screen a driver sees after finishing a drop, and uses the job's order statuses to
 * decide what its single button does next. The constructor takes the first order still marked
 * picked or order_Ongoing as the current order and starts the delivery window timer, and
 * OnAppearing labels the button from that choice. On click, StartJob_Clicked follows the same
 * three-way choice: open the next order's details, start the return journey for the first
 * ReturnOrder, or report the job delivered to the server and go to MenuPage. While visible, the
 * page listens for StartCountDown messages that update a countdown label and hand off to the view
 * model.
 */
using Acr.UserDialogs;
using CarouselView.FormsPlugin.Abstractions;
using ImageCircle.Forms.Plugin.Abstractions;
using System.CodeDom.Compiler;
using DranoZo.Controls;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.ServiceMessages;
using DranoZo.Services;
using DranoZo.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
namespace DranoZo.View
{
    [global::Xamarin.Forms.Xaml.XamlCompilation(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ThankYouPage
    {
        /// <summary>
        /// Module tag passed to every driver action log and exception mail from this page.
        /// </summary>
        private readonly string _strModuleName = "ThankYouPage";
        /// <summary>
        /// First order still picked or order_Ongoing when the page was built; null means no
        /// delivery is left, which switches the button to the return or finish path.
        /// </summary>
        private Orders _currentOrder;
        /// <summary>
        /// Orders of the job filtered to statuses picked and order_Ongoing; stays null when the
        /// job's order list is null.
        /// </summary>
        private ObservableCollection<Orders> order;
        private JobViewModel _jobViewModel;
        /// <summary>
        /// Holds the constructor's IsDisplayNavigationBack argument.
        /// </summary>
        bool IsResumePendingDelivery;
        /// <summary>
        /// Every step runs inside one try, so any exception after InitializeComponent leaves the
        /// remaining setup undone and is only mailed.
        /// </summary>
        public ThankYouPage(JobViewModel viewModel, bool IsDisplayNavigationBack = false)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "ThankYouPage", "ThankYouPage Contructor loading","", false);
                InitializeComponent();
                IsResumePendingDelivery = IsDisplayNavigationBack;
                _jobViewModel = viewModel;
                if (_jobViewModel != null)
                {
                    // Starts the delivery window timer for this job; OnAppearing and
                    // StartJob_Clicked stop it once no delivery or return order remains.
                    DranoZo.Services.DeliveryTimeWindow.Instance.StartDeliveryWindowTimer(_jobViewModel);
                    if (_jobViewModel.ListOfOrders != null)
                    {
                        if (_jobViewModel.ListOfOrders.Count > 0)
                        {
                            // Only these two statuses count as deliveries still to do, so orders
                            // already dropped or marked ReturnOrder are left out; for example,
                            // with statuses delivered, picked and ReturnOrder, only the picked
                            // order is kept.
                            List<Orders> items = _jobViewModel.ListOfOrders.Where(x => x.Status == "picked" || x.Status == "order_Ongoing").ToList();
                            order = new ObservableCollection<Orders>(items);
                        }
                        else
                        {
                            order = new ObservableCollection<Orders>();
                            // The alert task is not awaited, so the constructor goes on while the
                            // alert shows.
                            Application.Current.MainPage.DisplayAlert(Resx.AppResources.TitleAlert, Resx.AppResources.JobPickUpPageOrderNotAvailable, Resx.AppResources.Ok).GetAwaiter();
                        }
                        // Null when nothing matched, which routes the page to the return or finish
                        // path.
                        _currentOrder = order.FirstOrDefault();
                    }
                    // Also started without awaiting its result, so the constructor does not wait
                    // for the ongoing delivery details to be saved.
                    Common.Instance.SetOngoingDeliveryDetails(this._jobViewModel, "ThankYouPage", this._jobViewModel.ListOfOrders, true, false, true).GetAwaiter();
                }
                Title = Resx.AppResources.ThankyouTitle;
                btnStartNextDelivery.Text = Resx.AppResources.LabelStartNextOrder;
                btnStartNextDelivery.IsEnabled = true;
                App.EventTrackereventTracker.SendScreenName(this.Title, _strModuleName);

            }
            catch (Exception e)
            {
                Common.Instance.SendExceptionMail(_strModuleName, e);
            }
        }
        protected override void OnAppearing()
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "OnAppearing", "OnAppearing event called","", false);
                base.OnAppearing();
                // Subscribes on every appearance; SubscribeMessage removes any earlier
                // registration first.
                SubscribeMessage();
                Title = Resx.AppResources.ThankyouTitle;
                // Hides the navigation back button; the hardware back button is handled by
                // OnBackButtonPressed.
                NavigationPage.SetHasBackButton(this, false);
                NavigationPage.SetBackButtonTitle(this, string.Empty);
                // Re-enables the button that StartJob_Clicked disables, so a return to this page
                // can act again.
                btnStartNextDelivery.IsEnabled = true;
                Common.Instance.ReleaseBitmapAndMapMemoery();
                if (_currentOrder != null)
                {
                    btnStartNextDelivery.Text = Resx.AppResources.LabelStartNextOrder;
                    // The countdown area is shown only when the current order's
                    // ColdChainCompliance is "yes" in any letter case; an empty or null value
                    // hides it.
                    TimerStack.IsVisible = (!string.IsNullOrEmpty(_currentOrder.ColdChainCompliance) && _currentOrder.ColdChainCompliance.ToLower().Equals("yes"));
                }
                else
                {
                    // Reads _jobViewModel without a null check; an exception here is caught below
                    // and the button text keeps its constructor value.
                    List<Orders> items = _jobViewModel.ListOfOrders.Where(x => x.Status == "ReturnOrder").ToList();
                    if (items != null && items.Count > 0)
                    {
                        btnStartNextDelivery.Text = Resx.AppResources.LabelStartReturnOrder;
                    }
                    else
                    {
                        btnStartNextDelivery.Text = Resx.AppResources.LabelFinishDelivery;
                        // With neither a delivery nor a return order left, the delivery window
                        // timer is stopped here as the button changes to finish.
                        DranoZo.Services.DeliveryTimeWindow.Instance.StopDeliveryWindowTimer();
                    }
                    TimerStack.IsVisible = (false);
                }


            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        protected override void OnDisappearing()
        {
            // The loading dialog is shown and hidden around unsubscribing from StartCountDown, so
            // it only covers that short step.
            UserDialogs.Instance.ShowLoading(Resx.AppResources.MsgPbLoading);
            base.OnDisappearing();
            UnsubscribeMessage();
            UserDialogs.Instance.HideLoading();
        }
        protected override bool OnBackButtonPressed()
        {
            // The alert is queued on the main thread and not awaited, so the method returns at
            // once.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await this.DisplayAlert(Resx.AppResources.TitleAlert, Resx.AppResources.CompleteDeliveryMessage, Resx.AppResources.Ok);
            });
            // Returning true consumes the back press, so the driver cannot leave this page that
            // way.
            return true;
        }

        async void StartJob_Clicked(object sender, EventArgs e)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "StartJob_Clicked", "Start Job clicked","", false);
                // Disabled to stop a second tap starting the same step twice; the failure paths
                // of UpdateJobCompleteEvent and the catch below turn it back on, and OnAppearing
                // does so when the page shows again.
                btnStartNextDelivery.IsEnabled = false;
                App.IsSyncJobList = true;
                // Same three-way choice as OnAppearing, so the action matches the button text:
                // next delivery, return order, or finishing the job.
                if (_currentOrder != null)
                {
                    await MoveToNextOrder(_currentOrder);

                }
                else
                {
                    List<Orders> items = _jobViewModel.ListOfOrders.Where(x => x.Status == "ReturnOrder").ToList();
                    if (items != null && items.Count > 0)
                    {
                        // Only the first ReturnOrder is started; any others are left to that
                        // page's flow.
                        int OrderId = items[0].OrderID;
                        await Application.Current.MainPage.Navigation.PushAsync(new OrderReturnJourneyDetailsPage(_jobViewModel, OrderId));
                    }
                    else
                    {
                        DranoZo.Services.DeliveryTimeWindow.Instance.StopDeliveryWindowTimer();
                        // Reached only when _currentOrder is null, so UpdateJobCompleteEvent
                        // reports order ID 0.
                        await UpdateJobCompleteEvent();
                    }

                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                btnStartNextDelivery.IsEnabled = true;
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        private void ChatIcon_Clicked(object sender, EventArgs e)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "ChatIcon_Clicked","Chat Icon Clicked","", false);
                // Opens the chat only when the tap came from an Image.
                if (sender is Image)
                {
                    Common.Instance.OpenChat(null);
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        private void SupportIcon_Clicked(object sender, EventArgs e)
        {

            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "SupportIcon_Clicked","Support Icon Clicked","", false);
                DranoZo.Helper.Common.Instance.SendEventToFirebase("support_clicked", "support_screen: " + this.Title);
                var SupportUrl = DranoZo.Helper.Common.Instance.GetSupportUrl();
                Uri uri;
                // Only an absolute http or https address is opened; anything else does nothing.
                if (Uri.TryCreate(SupportUrl, UriKind.Absolute, out uri)
                  && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                {
                    // The launch is not awaited, so a failure inside it is not caught by this try.
                    Launcher.OpenAsync(new Uri(SupportUrl));
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        /// <summary>
        /// Reports the whole job as delivered to the server, then saves it locally and clears the
        /// delay state, or handles a cancelled job or error reply; the button is enabled again on
        /// the error and no-network paths.
        /// </summary>
        private async Task UpdateJobCompleteEvent()
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "UpdateJobCompleteEvent", "Update Job Complete Event","", false);
            UserDialogs.Instance.ShowLoading(Resx.AppResources.MsgPbLoading);
            // Without a network the event is not sent: the button is enabled again and an internet
            // error alert is shown.
            if (EssentialHelper.Instance.IsNetworkAvailable())
            {
                var QueueTime = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);
                int jobId = Convert.ToInt32(_jobViewModel.JobId);
                // Built only for the log line that follows; the request itself gets these values
                // as separate arguments.
                var queryString = ("delivered" + jobId + App.CurrentDriver.Driverid + (_currentOrder == null ? 0 : _currentOrder.OrderID) + "" + QueueTime + (App.UserCurrentLocation == null ? "0" : App.UserCurrentLocation.Latitude.ToString()) + (App.UserCurrentLocation == null ? "0" : App.UserCurrentLocation.Longitude.ToString()));
                Common.Instance.WriteDriverActionLog(_strModuleName, "UpdateJobCompleteEvent", "baseUrl/Event", "requestparams:" + queryString, false);
                // A missing device location is sent as "0" for both coordinates.
                var Latitude = (App.UserCurrentLocation == null ? "0" : Convert.ToString(App.UserCurrentLocation.Latitude));
                var Longitude = (App.UserCurrentLocation == null ? "0" : Convert.ToString(App.UserCurrentLocation.Longitude));
                var eventResponse = await RestService.Instance.JobEvents_ResponseAsync(
                    "delivered",
                    jobId,
                    App.CurrentDriver.Driverid,
                    _currentOrder == null ? 0 : _currentOrder.OrderID,
                    "",
                    QueueTime,
                    App.CurrentDriver.DriverToken, Latitude, Longitude,"","","",_currentOrder,this._jobViewModel,false);
                // A null response only hides the loading dialog.
                if (eventResponse != null)
                {
                    Common.Instance.WriteDriverActionLog(_strModuleName, "UpdateJobCompleteEvent", "baseUrl/Event", "eventResponse:" + eventResponse?.ToString(), false);
                    if (eventResponse.Status)
                    {
                        // Order matters: the ongoing details are saved before JobStatus is set to
                        // delivered and the job is written to the local database.
                        await Common.Instance.SetOngoingDeliveryDetails(this._jobViewModel, "ThankYouPage", this._jobViewModel.ListOfOrders, true, true, true);
                        _jobViewModel.JobStatus = "delivered";
                        Job jobitem = App.Database.Job.ConvertJobToJobViewModel(_jobViewModel);
                        // Blocks on the insert result; a count of 1 only adds an extra log line
                        // and does not change the flow.
                        if (App.Database.Job.InsertAsync(jobitem).Result == 1)
                        {
                            Common.Instance.WriteDriverActionLog(_strModuleName, Resx.AppResources.OrderDropCompleteActionLog, "Job Updated","", false);
                        };
                        Common.Instance.WriteDriverActionLog(_strModuleName, Resx.AppResources.OrderDropCompleteActionLog, eventResponse.Message,"", false);

                        // Clears every delay duration, reason and exceptional event flag so the
                        // next job starts without the previous job's delay state.
                        AppConfig.Is10mintDelay = false;
                        AppConfig.Is20mintDelay = false;
                        AppConfig.Is30mintDelay = false;
                        AppConfig.Is40mintDelay = false;

                        AppConfig.IsBadWeather = false;
                        AppConfig.IsEmergency = false;
                        AppConfig.IsTrafficDelay = false;

                        // Also turned off here, which MoveToNextOrder leaves unchanged.
                        AppConfig.IsStartOrderEnable = false;

                        AppConfig.DelyTime = null;
                        AppConfig.DelyReason = null;
                        AppConfig.ExceptionalEvent = null;

                        AppConfig.DelyTimeFlag = false;
                        AppConfig.DelyReasonFlag = false;
                        UserDialogs.Instance.HideLoading();
                        UpdateDriverLocationBeconTimer.Instance.UpdatedOrderEventStatusData(_jobViewModel);
                        // The job is finished, so the driver is sent to MenuPage after the beacon
                        // timer is given the new order status.
                        await Application.Current.MainPage.Navigation.PushAsync(new MenuPage());
                    }
                    else
                    {
                        // Any failed reply makes the button usable again before the reason is
                        // handled.
                        btnStartNextDelivery.IsEnabled = true;
                        if (eventResponse.Result != null)
                        {
                            // A job the server reports as cancelled is marked cancelled in the
                            // local database with an update, the ongoing order is cleared and the
                            // driver is sent to MenuPage.
                            if (eventResponse.Result.JobStatus == "cancelled")
                            {
                                UserDialogs.Instance.HideLoading();
                                await Application.Current.MainPage.DisplayAlert(Resx.AppResources.TitleAlert, Resx.AppResources.DeliveryCancelMsg, Resx.AppResources.Ok);
                                await Common.Instance.SetOngoingDeliveryDetails(this._jobViewModel, "ThankYouPage", this._jobViewModel.ListOfOrders, true, true, true);
                                _jobViewModel.JobStatus = "cancelled";
                                Job jobitem = App.Database.Job.ConvertJobToJobViewModel(_jobViewModel);
                                if (App.Database.Job.UpdateAsync(jobitem).Result == 1)
                                {
                                    Common.Instance.WriteDriverActionLog(_strModuleName, Resx.AppResources.OrderDropCompleteActionLog, "Job Updated","", false);
                                };
                                Common.Instance.WriteDriverActionLog(_strModuleName, Resx.AppResources.OrderDropCompleteActionLog, eventResponse.Message,"", false);
                                App.OnGoingOrder = null;
                                UserDialogs.Instance.HideLoading();
                                await Application.Current.MainPage.Navigation.PushAsync(new MenuPage());
                            }
                            else
                            {
                                // A null server message is shown as an empty alert text.
                                string Message = string.IsNullOrEmpty(eventResponse.Message) ? "" : eventResponse.Message;
                                Common.Instance.WriteDriverActionLog(_strModuleName, Resx.AppResources.StartJobActionLog, Message,"", false);
                                await Application.Current.MainPage.DisplayAlert(Resx.AppResources.TitleAlert, Message, Resx.AppResources.Ok);
                                UserDialogs.Instance.HideLoading();
                            }
                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                        }
                    }
                    // Logged after every non-null reply, whichever branch ran.
                    var Status = "Status:" + eventResponse.Status + ":: " + "Result:" + eventResponse.Result + "Message:" + eventResponse.Message;
                    Common.Instance.WriteDriverActionLog(_strModuleName, "UpdateJobCompleteEvent", "baseUrl/Event", Status, false);
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                }

            }
            else
            {
                btnStartNextDelivery.IsEnabled = true;
                UserDialogs.Instance.HideLoading();
                await Application.Current.MainPage.DisplayAlert(Resx.AppResources.TitleAlert, Resx.AppResources.InterneterrorMsg, Resx.AppResources.Ok);
            }
        }
        /// <summary>
        /// Starts the next delivery only when the location permission is granted; otherwise it
        /// explains the permission and the driver stays here.
        /// </summary>
        private async Task MoveToNextOrder(Orders currentOrder)
        {
            // The permission result is also stored in App.IslocationPermissionAllow for other code
            // to read.
            App.IslocationPermissionAllow = await DranoZo.Helper.Geolocalisation.GeoEssentials.Instance.GetLocationWhileUsingAppPermissionStatus();
            if (App.IslocationPermissionAllow)
            {
                // Resets the delay flags for the new order; unlike UpdateJobCompleteEvent it
                // leaves the delay time, reason and IsStartOrderEnable as they are.
                AppConfig.DelyReasonFlag = false;
                AppConfig.DelyTimeFlag = false;

                AppConfig.Is10mintDelay = false;
                AppConfig.Is20mintDelay = false;
                AppConfig.Is30mintDelay = false;
                AppConfig.Is40mintDelay = false;

                AppConfig.IsBadWeather = false;
                AppConfig.IsEmergency = false;
                AppConfig.IsTrafficDelay = false;

                await Common.Instance.SetOngoingDeliveryDetails(this._jobViewModel, "ThankYouPage", this._jobViewModel.ListOfOrders, true, false, true);
                await Application.Current.MainPage.Navigation.PushAsync(new OrderDetailsPage(_jobViewModel, false));
                UpdateDriverLocationBeconTimer.Instance.UpdatedOrderEventStatusData(_jobViewModel);
                // Navigation starts to _currentOrder's drop-off address, which is the order this
                // method was called with.
                Common.Instance.StartNavigationCurrentToDestination(_currentOrder.DropoffAddressNavigation);
            }
            else
            {
                var message = Common.Instance.GetLocationPermissionMessage();

                await Application.Current.MainPage.DisplayAlert(Resx.AppResources.TitleAlert, message, Resx.AppResources.Ok);
            }
        }
        /// <summary>
        /// Registers the StartCountDown handler for this page; calling UnsubscribeMessage first
        /// keeps repeated OnAppearing calls from adding a second handler that would run each
        /// message twice.
        /// </summary>
        void SubscribeMessage()
        {
            UnsubscribeMessage();
            MessagingCenter.Subscribe<IntentMessage>(this, "StartCountDown", async (message) =>
            {
                try
                {
                    // The message result must be a TimeSpan; any other value throws, and the
                    // exception is mailed.
                    TimeSpan timeSpan = (TimeSpan)message.Result;
                    // Formats only the minutes and seconds parts, each two digits, so hours are
                    // dropped: 0:03:09 becomes "03:09" and 1:05:07 becomes "05:07".
                    string countDownTime = timeSpan.Minutes.ToString("D2") + ":" + timeSpan.Seconds.ToString("D2");
                    CountDownTime.Text = countDownTime;
                    // Called on every message, passing the formatted time and the current order to
                    // the view model.
                    await this._jobViewModel.MoveToReturnReasonPage(countDownTime, this._jobViewModel, this._currentOrder, true);
                }
                catch (Exception ex)
                {
                    Common.Instance.SendExceptionMail(_strModuleName, ex);
                }

            });
        }
        /// <summary>
        /// Called from OnDisappearing and before each new subscription; an exception is only
        /// mailed.
        /// </summary>
        void UnsubscribeMessage()
        {
            try
            {
                MessagingCenter.Unsubscribe<IntentMessage>(this, "StartCountDown");
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }

        }
    }
}
