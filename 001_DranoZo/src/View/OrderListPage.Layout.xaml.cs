using Acr.UserDialogs;
using Plugin.Connectivity;
using DranoZo.Controls;
using DranoZo.Helper;
using DranoZo.Resx;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Essentials;
using System.Collections.Generic;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;

namespace DranoZo.View
{
    public partial class OrderListPage : ContentPage
    {
        bool cancelTimer;

        private Grid mainGrid;
        private Label labelStoreName;
        private ListView orderlist;
        private Button btnstartpickup;

#if false // another app's constructor; the page is built by OrderListPage(JobViewModel, bool)
        public OrderListPage()
        {

            InitializeComponent();
            // Overrides the fixed row height of 500 set in InitializeComponent with 15% of the
            // screen height, e.g. 1920 gives 288.
            this.orderlist.SetValue(ListView.RowHeightProperty, (int)(App.heightScreen * 0.15));
            bool haveChats = false;
            // The count map may be null; haveChats stays false in that case and is only written to
            // the console.
            if (ApplicationData.messagesCount != null)
            {
                foreach (KeyValuePair<string, int> chat in ApplicationData.messagesCount)
                {
                    if (chat.Value > 0)
                    {
                        haveChats = true;
                        break;
                    }
                }
            }
            Console.WriteLine(haveChats ? "You have new messages." : "No unread messages.");

            Console.WriteLine($"You have new chats: {haveChats}");
        }
#endif

        private void InitializeComponent()
        {
            Resources = new ResourceDictionary();
            Resources.Add("JobListBgColorConverter", new JobListBgColorConverter());
            Resources.Add("PeakHourBonusRowConverter", new PeakHourBonusRowConverter());
            BackgroundColor = Color.FromHex("#E5E5E5");

            Grid rootGrid = new Grid
            {
                Padding = new Thickness(0),
                RowSpacing = 0,
                ColumnSpacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(9, GridUnitType.Star) });
            rootGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            mainGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(mainGrid, 0);
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(8.5, GridUnitType.Star) });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1.5, GridUnitType.Star) });

            StackLayout listLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(listLayout, 0);

            labelStoreName = new Label
            {
                LineBreakMode = LineBreakMode.WordWrap,
                Margin = new Thickness(10, 10, 0, 0),
                Style = (Style)Application.Current.Resources["LargestTextStyle"],
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start
            };
            listLayout.Children.Add(labelStoreName);

            orderlist = new ListView
            {
                RowHeight = 500,
                SeparatorVisibility = SeparatorVisibility.None,
                Margin = new Thickness(0, 5, 0, 5),
                BackgroundColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(orderlist, 0);
            orderlist.ItemTemplate = new DataTemplate(CreateOrderCell);
            orderlist.ItemTapped += orderlst_Tapped;
            listLayout.Children.Add(orderlist);
            mainGrid.Children.Add(listLayout);

            btnstartpickup = new Button
            {
                VerticalOptions = LayoutOptions.StartAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(10),
                Style = (Style)Application.Current.Resources["ButtonStyle"]
            };
            Grid.SetRow(btnstartpickup, 1);
            btnstartpickup.Clicked += AcceptDelivery_Clicked;
            mainGrid.Children.Add(btnstartpickup);
            rootGrid.Children.Add(mainGrid);

            StackLayout bottomLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 0,
                Margin = new Thickness(0),
                Padding = new Thickness(5),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(bottomLayout, 1);

            Image chatImage = new Image
            {
                IsVisible = false,
                Source = ImageSource.FromFile("icon_chat.png"),
                HeightRequest = 40,
                WidthRequest = 40,
                Margin = new Thickness(5, 5, 10, 5)
            };
            TapGestureRecognizer chatTap = new TapGestureRecognizer();
            chatTap.Tapped += ChatIcon_Clicked;
            chatImage.GestureRecognizers.Add(chatTap);
            bottomLayout.Children.Add(chatImage);

            Button helpButton = new Button
            {
                TextColor = Color.FromHex("#F2A02C"),
                Style = (Style)Application.Current.Resources["HelpButtonStyle"],
                Text = AppResources.lblHelp,
                ClassId = "Help",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 40,
                WidthRequest = 80,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            helpButton.Clicked += SupportIcon_Clicked;
            bottomLayout.Children.Add(helpButton);

            Image supportImage = new Image
            {
                IsVisible = false,
                Source = ImageSource.FromFile("icon_support.png"),
                HeightRequest = 40,
                WidthRequest = 40,
                Margin = new Thickness(10, 5, 5, 5)
            };
            TapGestureRecognizer supportTap = new TapGestureRecognizer();
            supportTap.Tapped += SupportIcon_Clicked;
            supportImage.GestureRecognizers.Add(supportTap);
            bottomLayout.Children.Add(supportImage);
            rootGrid.Children.Add(bottomLayout);

            Content = rootGrid;
        }

#if false // another app's handlers, on types this project lacks (Order, OrderDetailPage, RouteDetailPage, ApplicationData, WebService, ConvertAction, FirebaseService); OrderListPage.xaml.cs has this page's AcceptDelivery_Clicked, ChatIcon_Clicked and SupportIcon_Clicked, and OrderListPage.AcceptCallback.xaml.cs its orderlst_Tapped(object, ItemTappedEventArgs)
        void orderlst_Tapped(object sender, ItemTappedEventArgs ev)
        {

            Order order = (Order)ev.Item;

            ((ListView)sender).SelectedItem = (object)null;
            // A DealType of 0 opens the order details; every other value opens the route view.
            if (order != null)
                if (order.DealType == 0)
                {

                    OrderDetailPage objOrderDetailPage = new OrderDetailPage(order);
                    Navigation.PushAsync(objOrderDetailPage);
                }
                else
                {
                    RouteDetailPage objRouteDetailPage = new RouteDetailPage(order);
                    Navigation.PushAsync(objRouteDetailPage);
                }
        }




        async void AcceptDelivery_Clicked(object sender, EventArgs e)
        {
            bool isInternetConnected = CrossConnectivity.Current.IsConnected;
            // Both connectivity sources must report internet access; either one failing stops the
            // request.
            if (!Connectivity.NetworkAccess.Equals(NetworkAccess.Internet) || !isInternetConnected)
            {
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(AppResources.msgNoInternetConnectionError, AppResources.dlgError, AppResources.btnOK);
                return;
            }
            // Totals are reset before the request so a failed or unsuccessful response leaves them
            // at zero rather than keeping figures from an earlier job.
            ApplicationData.grandTotalPayment = 0;
            ApplicationData.estimatedTaxFees = 0;
            using (UserDialogs.Instance.Loading(AppResources.dlgPleaseWait, null, null, true, MaskType.Black))
            {
                GrandTotalPaymentAndTaxFeesRequest grandTotalPaymentAndTaxFeesRequest = new GrandTotalPaymentAndTaxFeesRequest();
                grandTotalPaymentAndTaxFeesRequest.driverLatitude = ApplicationData.deviceCurrentLatitude;
                grandTotalPaymentAndTaxFeesRequest.driverLongitude = ApplicationData.deviceCurrentLongitude;
                grandTotalPaymentAndTaxFeesRequest.jobId = ApplicationData.orderId;
                GrandTotalPaymentAndTaxFeesResponse grandTotalPaymentAndTaxFeesResponse = await WebService.SkipRouteAPI.GrandTotalPaymentAndTaxFeesAsync(grandTotalPaymentAndTaxFeesRequest);
                if (grandTotalPaymentAndTaxFeesResponse != null)
                {
                    // Totals are copied only when the call succeeded and the status is 0.
                    if (grandTotalPaymentAndTaxFeesResponse.IsSuccess && grandTotalPaymentAndTaxFeesResponse.status == 0)
                    {
                        ApplicationData.grandTotalPayment = grandTotalPaymentAndTaxFeesResponse.grandTotalPayment;
                        ApplicationData.estimatedTaxFees = grandTotalPaymentAndTaxFeesResponse.taxFees;
                        ApplicationData.surgeFeesToProvide = grandTotalPaymentAndTaxFeesResponse.peakHourCharge;
                        ApplicationData.feeCoverageDriverPercentage = grandTotalPaymentAndTaxFeesResponse.feeCoverageDriverPercentage;
                        ApplicationData.realGrandTotalPayment = grandTotalPaymentAndTaxFeesResponse.realGrandTotalPayment;
                    }
                }
            }
            // Acceptance runs after the loading dialog is disposed, and runs even when the totals
            // request fails; it is not awaited, so this handler returns before the job is
            // accepted.
            acceptBidAsync();
        }
        private async void acceptBidAsync()
        {
            // A confirmation is asked only while the bid is pending; any other status goes
            // straight to accepting.
            if (ApplicationData.bidStatus == (int)Constant.BidStatus.pending)
            {
                bool answer = await DisplayAlert(AppResources.dlgConfirm, AppResources.msgAcceptOrderCovert, AppResources.dlgOk, AppResources.dlgCancel);
                if (answer == false)
                {
                    return;
                }

            }


            // The connection is checked again here because the confirmation dialog may have been
            // open long enough for the network to drop.
            using (UserDialogs.Instance.Loading(AppResources.dlgPleaseWait, null, null, true, MaskType.Clear))
            {
                bool isInternetConnected = CrossConnectivity.Current.IsConnected;
                if (!Connectivity.NetworkAccess.Equals(NetworkAccess.Internet) || !isInternetConnected)
                {
                    await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(AppResources.msgNoInternetConnectionError, AppResources.dlgError, AppResources.btnOK);
                }
                else
                {
                    try
                    {
                        // Always the first entry of the request list is accepted, not the tapped
                        // or selected row; an empty list throws here and the message is shown by
                        // the catch below.
                        var bid_id = ApplicationData.requestJobOrderList[0].Id;
                        // This call is not awaited, so the catch only sees exceptions thrown
                        // before its first await, and the loading dialog closes without waiting
                        // for it.
                        ConvertAction.acceptJobOfferAsync(ApplicationData.deviceCurrentLatitude, ApplicationData.deviceCurrentLongitude, bid_id, orderlist);

                    }
                    catch (System.Exception ex)
                    {
                        await DisplayAlert(AppResources.dlgError, ex.Message, AppResources.btnOK);
                    }

                }

            }


            acceptView.IsVisible = false;

        }


        public async void ChatIcon_Clicked(object sender, EventArgs e)
        {
            if (!Connectivity.NetworkAccess.Equals(NetworkAccess.Internet))
            {
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(AppResources.msgNoInternetConnectionError, AppResources.dlgError, AppResources.btnOK);
                return;
            }

            // SelectedItem is cleared on every tap, so this can be null when the order is read
            // below.
            var order = this.orderlist.SelectedItem as Order;

            FirebaseService.firebaseOf(order);
            await Navigation.PushAsync(new View.OrderChatPage(order.Id));

        }
        private void Chat_Button_Clicked(object sender, EventArgs e)
        {
        }

        public async void SupportIcon_Clicked(object sender, EventArgs e)
        {
            if (!Connectivity.NetworkAccess.Equals(NetworkAccess.Internet))
            {
                await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(AppResources.msgNoInternetConnectionError, AppResources.dlgError, AppResources.btnOK);
                return;
            }
            // As with chat, the selected order can be null here and is passed on as it is.
            var order = this.orderlist.SelectedItem as Order;
            FirebaseService.firebaseSupportOf(order);
            var page = new SupportPage();
            await Navigation.PushAsync(page);

        }
#endif
    }

#if false // another app's copies; JobListPage.xaml.cs holds the JobListBgColorConverter and PeakHourBonusRowConverter this app binds
    /// <summary>
    /// Maps a numeric range to a row colour: 50 or more is red, 20 up to 50 is orange, anything
    /// lower is white, and a non-double value gives transparent.
    /// </summary>
    public class JobListBgColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a boxed double matches; an int or float value falls through to transparent.
            if (value is double)
            {
                var jobAcceptableRange = (double)value;
                if (jobAcceptableRange >= 50)
                {
                    return Color.Red;
                }
                else if (jobAcceptableRange >= 20 && jobAcceptableRange < 50)
                {
                    return Color.Orange;
                }
                else
                {
                    return Color.White;
                }
            }
            return Color.Transparent;

        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var result = ((bool)value) ? Color.Yellow : Color.Teal;

            return result;
        }
    }

    /// <summary>
    /// Returns true when the bonus value is a non-zero double, so a row shows its peak-hour flag;
    /// null or any other type gives false.
    /// </summary>
    public class PeakHourBonusRowConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is double)
            {
                var isBonusSet = (double)value;

                // Exact comparison with zero: any tiny non-zero amount still counts as a bonus.
                if (isBonusSet != 0.0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;

        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var result = ((bool)value) ? Color.Yellow : Color.Teal;

            return result;
        }
    }
#endif
}
