using System;
using System.Linq;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Services;
using DranoZo.ServiceMessages;
using DranoZo.ViewModels;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.View
{
    /// <summary>
    /// Slot prompt from a "ConfirmSlot" push: lists the driver's booked slots and counts down the
    /// notification's display time. Confirm sends the prompt back to the server as the driver's
    /// answer; when the time runs out the popup closes without an answer.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmSchedule : PopupPage
    {
        private readonly string _strModuleName = "ConfirmSchedule";
        private readonly ConfirmSlotNotificationResponse _notification;
        private readonly ConfirmScheduleViewModel _viewModel;
        /// <summary>
        /// A delivery is in progress: the popup then only answers and closes, leaving the delivery
        /// pages where they are.
        /// </summary>
        private readonly bool _isInDelivery;

        public ConfirmSchedule(ConfirmSlotNotificationResponse notification, bool isInDelivery)
        {
            InitializeComponent();
            _notification = notification;
            _isInDelivery = isInDelivery;
            _viewModel = new ConfirmScheduleViewModel(notification);
            _viewModel.Seconds = notification?.NotificationDisplayTime ?? 0;
            _viewModel.Progress = 1;
            BindingContext = _viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            MessagingCenter.Subscribe<IntentMessage>(this, AppConfig.MessageKey_ConfirmScheduleCountDown, message =>
            {
                var remaining = message.Result is TimeSpan left ? left : TimeSpan.Zero;
                _viewModel.Seconds = (int)Math.Ceiling(remaining.TotalSeconds);
                int total = _notification?.NotificationDisplayTime ?? 0;
                _viewModel.Progress = total > 0 ? Math.Min(remaining.TotalSeconds / total, 1) : 0;
                if (remaining <= TimeSpan.Zero)
                    Device.BeginInvokeOnMainThread(async () => await CloseAsync());
            });
            if (_viewModel.Seconds > 0)
                ConfirmScheduleTimeWindow.Instance.StartConfirmScheduleTimer(_viewModel.Seconds);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            MessagingCenter.Unsubscribe<IntentMessage>(this, AppConfig.MessageKey_ConfirmScheduleCountDown);
            ConfirmScheduleTimeWindow.Instance.StopConfirmScheduleTimer();
        }

        private async void Confirm_Clicked(object sender, EventArgs e)
        {
            try
            {
                btnConfirm.IsEnabled = false;
                Common.Instance.WriteDriverActionLog(_strModuleName, "Confirm_Clicked", "Slot prompt confirmed, in delivery : " + _isInDelivery);
                if (_notification != null)
                {
                    var response = await RestService.Instance.RespondToConfirmSlotNotification(_notification, _notification.PromptType ?? "");
                    Common.Instance.WriteDriverActionLog(_strModuleName, "RespondToConfirmSlotNotification", "Status : " + response?.Status + " Message : " + response?.Message);
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            await CloseAsync();
        }

        private async System.Threading.Tasks.Task CloseAsync()
        {
            if (PopupNavigation.Instance.PopupStack.Contains(this))
                await PopupNavigation.Instance.RemovePageAsync(this);
        }
    }
}
