using System;
using System.Linq;
using System.Net.Http;
using Acr.UserDialogs;
using Android.App;
using Android.OS;
using DranoZo.View;
using DranoZo.ViewPages;
using Firebase.Messaging;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static DranoZo.Tests.Ui;

namespace DranoZo.Tests
{
    /// <summary>Push codes through the tray and from the background (B10), an offer while the app is away
    /// (J13), and the catering and server-timeout answers on accepting a delivery (J12).</summary>
    public class PushJobTests
    {
        static HeadlessUserDialogs Dialogs => (HeadlessUserDialogs)UserDialogs.Instance;
        static bool Until(Func<bool> condition, double seconds = 10) => Looper.RunUntil(condition, TimeSpan.FromSeconds(seconds));

        static MyDashboardPage SignIn(Phone phone)
        {
            var login = phone.Start().WaitFor<LoginPage>();
            login.FindByName<Entry>("entryUsername").Text = "driver@dranozo.test";
            login.FindByName<Entry>("entryPassword").Text = "Passw0rd!";
            login.FindByName<Button>("btnLogin").SendClicked();
            var dash = phone.WaitFor<MyDashboardPage>();
            Assert.True(Until(() => dash.FindByName<Switch>("switchChangeDriverStatus").IsEnabled));
            return dash;
        }

        /// <summary>The server's push: a data message handed to Firebase, as FCM hands it to the app.</summary>
        static void Push(params (string Key, string Value)[] data) =>
            FirebaseMessaging.Deliver(new RemoteMessage(data.ToDictionary(d => d.Key, d => d.Value)));

        /// <summary>The tray notification that shows the given text, once it is there.</summary>
        static int Tray(string text)
        {
            Assert.True(Until(() => AndroidHost.NotificationManager.Active.Any(n => n.Value.Text == text), 3));
            return AndroidHost.NotificationManager.Active.Last(n => n.Value.Text == text).Key;
        }

        static void TapTray(string text) => AndroidHost.NotificationManager.Tap(Tray(text));

        /// <summary>Signs in, taps the store's pin, accepts its first job and taps Start pickup.</summary>
        static void StartPickup(Phone phone, string store)
        {
            var map = All(SignIn(phone)).OfType<Xamarin.Forms.GoogleMaps.Map>().First();
            map.SendPinClicked(map.Pins.First(p => p.Label == store));
            phone.WaitFor<LocationPermissionInstructionPage>().FindByName<Button>("btnOk").SendClicked();
            var cell = (ViewCell)phone.WaitFor<JobListPage>().FindByName<ListView>("joblist").TemplatedItems[0];
            All(cell.View).OfType<Button>().First().SendClicked();
            var orders = phone.WaitFor<OrderListPage>();
            All(orders).OfType<Button>().First(b => b.Text == DranoZo.Resx.AppResources.OrderListStartPickup).SendClicked();
        }

        [Fact]
        public void B10_ReplaceDriverEndsTheMatchingDeliveryOnlyWithAnAlertAndTheDashboard()
        {
            using var phone = new Phone();
            phone.SignInAndAcceptJob("501");
            try
            {
                // About another delivery: nothing happens to the one in hand.
                Push(("ncd", "ReplaceDriver"), ("jid", "502"), ("orderid", "9003"), ("title", "Replaced"), ("message", "Delivery 502 went to another driver."));
                TapTray("Delivery 502 went to another driver.");
                Looper.RunFor(TimeSpan.FromMilliseconds(500));
                Assert.IsType<StoreRoutePage>(phone.Visible);
                Assert.Empty(PageAlerts.Shown);

                lock (phone.Server.Data.Gate) phone.Server.Data.Job(501).DriverId = 3;
                Push(("ncd", "ReplaceDriver"), ("jid", "501"), ("orderid", "9001"), ("title", "Replaced"), ("message", "Delivery 501 went to another driver."));
                TapTray("Delivery 501 went to another driver.");
                phone.WaitFor<MyDashboardPage>();
                Assert.Contains("Delivery 501 went to another driver.", PageAlerts.Shown);
                Assert.False(App.Database.OngoingDeliveryRepository.IsDriverInJob());
            }
            finally { DranoZo.Services.UpdateDriverLocationBeconTimer.Instance.StopLocationBeconTimer(); }
        }

        [Fact]
        public void B10_PeakHourTappedFromAColdStartAndPreviousDayTappedWarmEachOpenTheBookingDays()
        {
            using var phone = new Phone();
            SignIn(phone);
            AndroidHost.RemoveTask();
            Push(("ncd", "PeakHour"), ("title", "Peak hours"), ("message", "It is busy tonight: book a shift."));
            TapTray("It is busy tonight: book a shift.");
            phone.WaitFor<TimeMangementPage>();
            Assert.Null(App.NotificationMessageInfo);

            AndroidHost.PressBack();
            phone.WaitFor<MyDashboardPage>();
            Push(("ncd", "PreviousDayNotification"), ("title", "Tomorrow"), ("message", "Shifts for tomorrow are open."));
            TapTray("Shifts for tomorrow are open.");
            phone.WaitFor<TimeMangementPage>();
        }

        [Fact]
        public void B10_ABankingPushWhileTheAppIsAwayWaitsInTheTrayAndItsTapOpensThePayoutSetUp()
        {
            using var phone = new Phone();
            SignIn(phone);
            AndroidHost.PressHome();
            Push(("ncd", "banking"), ("title", "Payouts"), ("message", "Set up your payout account."));
            var id = Tray("Set up your payout account.");
            Assert.False(AndroidHost.IsInForeground);
            Assert.IsType<MyDashboardPage>(phone.Visible);

            AndroidHost.NotificationManager.Tap(id);
            phone.WaitFor<PaymentSetUpPage>();
            Assert.True(AndroidHost.IsInForeground);
        }

        [Fact]
        public void J13_AnOfferWhileTheAppIsAwayIsShownWhenItsNotificationBringsTheAppBack()
        {
            using var phone = new Phone();
            SignIn(phone);
            AndroidHost.PressHome();
            Push(("ncd", "NewDeliveryArrive"), ("localnotify", "true"), ("message", "A new delivery is waiting."), ("jid", "502"), ("tnr", "60"),
                ("pdt", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss")), ("pnm", "Corner Pharmacy"), ("padr", "600 Congress Ave, Austin, TX 78701"));
            var id = Tray("A new delivery is waiting.");
            Looper.RunFor(TimeSpan.FromMilliseconds(300));
            Assert.IsType<MyDashboardPage>(phone.Visible);

            AndroidHost.NotificationManager.Tap(id);
            var offer = phone.WaitFor<NewDeliveryArrive>();
            Assert.Equal("Corner Pharmacy", offer.FindByName<Label>("PartnerName").Text);
            var decline = offer.FindByName<Label>("txtDecline");
            ((TapGestureRecognizer)decline.GestureRecognizers[0]).SendTapped(decline);
            phone.WaitFor<MyDashboardPage>();
        }

        [Fact]
        public void J12_YesInTheCateringPopupAcceptsTheCateringJob()
        {
            using var phone = new Phone();
            phone.Server.Data.Job(501).OrderPartnerType = "catering";
            StartPickup(phone, "Fresh Market Downtown");
            phone.WaitFor<CateringDeliveryPopUp>().FindByName<Button>("btnYes").SendClicked();
            phone.WaitFor<ConfirmVehicleDetailsPage>();
            var job = phone.Server.Data.Job(501);
            Assert.Equal(("confirmed", (int?)1), (job.JobStatus, job.DriverId));
            Assert.NotNull(phone.Server.Data.Driver(1).CateringPopupLastSeen);
            DranoZo.Services.UpdateDriverLocationBeconTimer.Instance.StopLocationBeconTimer();
        }

        [Fact]
        public void J12_AServerTimeoutOnAcceptWhoseRetryIsCancelledLeavesTheJobUntaken()
        {
            using var phone = new Phone();
            // The server takes the accept but its answer is lost (417).
            new HttpClient().PostAsync(phone.Server.Url + "_test/fail-next/1?path=Event&applied=true", null).Wait();
            Dialogs.ConfirmAnswers.Enqueue(false);
            StartPickup(phone, "Corner Pharmacy");
            phone.WaitFor<MyDashboardPage>();
            Assert.Contains(Dialogs.Shown, d => d.Kind == "Confirm" && d.Message == DranoZo.Resx.AppResources.cannotConnectToServerTryAgain);
            Assert.Equal(("new", (int?)null), (phone.Server.Data.Job(502).JobStatus, phone.Server.Data.Job(502).DriverId));
            Assert.Contains(phone.Server.Data.JobEvents, e => (string)e["EventName"] == "driver_cancelled_pickup" && (int)e["JobId"] == 502);
            Assert.False(App.Database.OngoingDeliveryRepository.IsDriverInJob());
            DranoZo.Services.UpdateDriverLocationBeconTimer.Instance.StopLocationBeconTimer();
        }
    }
}
