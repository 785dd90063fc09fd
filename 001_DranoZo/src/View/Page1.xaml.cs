/*
 * Implements a Xamarin.Forms page whose tap handler toggles a popup from Rg.Plugins.Popup. If any
 * popup is open, the tap closes the topmost one; otherwise it opens a location permission
 * disclosure popup sized to the main page. Construction inflates the XAML and then registers a
 * MessagingCenter handler for "DatePickerDate" messages carrying an IntentMessage.
 */
using DranoZo.ViewPages;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Page1 : ContentPage
    {
        public Page1()
        {
            // Any exception from XAML inflation or the subscription is caught here, so
            // construction still completes.
            try
            {
                InitializeComponent();
                SubscribeMessage();
            }
            catch (Exception ex)
            {

            }
        }

        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                // The main page size is truncated to whole units before it is passed to the popup,
                // so a width of 411.7 becomes 411.
                int WIDTH = (int)(Xamarin.Forms.Application.Current.MainPage.Width);
                int HEIGHT = (int)(Xamarin.Forms.Application.Current.MainPage.Height);

                // A null PopupStack counts as zero open popups, which sends the tap to the push
                // branch.
                var currentpopup = Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack?.Count ?? 0;
                // Because of this check, repeated taps alternate between opening the popup and
                // closing it instead of stacking more popups.
                if (currentpopup > 0)
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                }
                else
                {
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new DranoZo.ViewPages.LocationPermissionDisclosurePage(WIDTH, HEIGHT), true);
                }
            }
            catch(Exception ex)
            {

            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += TapGestureRecognizer_Tapped;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            var WIDTH = (int)(Xamarin.Forms.Application.Current.MainPage.Width);
        }

        void Click(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
            });
        }

        void Button_Clicked(object sender, EventArgs e)
        {
        }

        private void SubscribeMessage()
        {
            // The unsubscribe call runs before every subscribe.
            UnsubscribeMessage();

            MessagingCenter.Subscribe<DranoZo.ServiceMessages.IntentMessage>(
                this,
                "DatePickerDate",
                 (message) =>
                 {
                     try
                     {
                         // The handler acts only when Result is non-null and is not
                         // DateTime.MinValue. If Result is not a DateTime, the cast throws, and
                         // the catch below absorbs the exception.
                         if (message?.Result != null && (DateTime)message.Result != DateTime.MinValue)
                         { }
                     }
                     catch (Exception ex)
                     {
                     }
                 });

        }

        private void UnsubscribeMessage()
        {
            MessagingCenter.Unsubscribe<string>(
                this,
                "DatePickerDate");

        }

        private void BtnTakePhoto_Clicked(object sender, EventArgs e)
        {
        }

        private void OnSwiped(object sender, SwipedEventArgs e)
        {
        }
    }
}
