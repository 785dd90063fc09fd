using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Acr.UserDialogs;
using Android.App;
using Android.OS;
using DranoZo.Controls;
using DranoZo.View;
using DranoZo.ViewPages;
using Firebase.Messaging;
using WindowsAzure.Messaging;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static DranoZo.Tests.Ui;

namespace DranoZo.Tests
{
    /// <summary>Going online and taking a delivery (J09-J14, J33, B01, B05, B07, B10, B11, A03, A06).</summary>
    public class DeliveryOfferJobTests
    {
        static HeadlessUserDialogs Dialogs => (HeadlessUserDialogs)UserDialogs.Instance;


        static MyDashboardPage SignIn(Phone phone, string email = "driver@dranozo.test")
        {
            var login = phone.Start().WaitFor<LoginPage>();
            login.FindByName<Entry>("entryUsername").Text = email;
            login.FindByName<Entry>("entryPassword").Text = "Passw0rd!";
            login.FindByName<Button>("btnLogin").SendClicked();
            var dash = phone.WaitFor<MyDashboardPage>();
            Assert.True(Looper.RunUntil(() => dash.FindByName<Switch>("switchChangeDriverStatus").IsEnabled, TimeSpan.FromSeconds(10)));
            return dash;
        }

        static bool Until(Func<bool> condition, double seconds = 10) => Looper.RunUntil(condition, TimeSpan.FromSeconds(seconds));

        static T Find<T>(Element root, Func<T, bool> match = null) where T : Element => All(root).OfType<T>().FirstOrDefault(x => match == null || match(x));

        static string Status(MyDashboardPage dash) => dash.FindByName<Label>("lblAvailable").Text;
        static string[] Pins(MyDashboardPage dash) => Find<CustomNewGoogleMap>(dash)?.Pins.Select(p => p.Label).OrderBy(l => l).ToArray() ?? new string[0];
        static bool ServiceRunning() => AndroidHost.RunningServices.Any(s => s.GetType().Name == "UpdateDriverLocationservice");

        /// <summary>Taps the store's pin, closes the permission guidance and returns the store's job list.</summary>
        static JobListPage OpenStore(Phone phone, MyDashboardPage dash, string store)
        {
            var map = Find<CustomNewGoogleMap>(dash);
            map.SendPinClicked(map.Pins.First(p => p.Label == store));
            phone.WaitFor<LocationPermissionInstructionPage>().FindByName<Button>("btnOk").SendClicked();
            return phone.WaitFor<JobListPage>();
        }

        static OrderListPage AcceptFirstJob(Phone phone, JobListPage list)
        {
            var cell = (ViewCell)list.FindByName<ListView>("joblist").TemplatedItems[0];
            Find<Button>(cell.View).SendClicked();
            return phone.WaitFor<OrderListPage>();
        }

        static void StartPickup(OrderListPage orders) => Find<Button>(orders, b => b.Text == DranoZo.Resx.AppResources.OrderListStartPickup).SendClicked();

        static void Push(params (string Key, string Value)[] data) => FirebaseMessaging.Deliver(new RemoteMessage(data.ToDictionary(d => d.Key, d => d.Value)));

        static void Offer(int jobId, int seconds) => Push(("ncd", "NewDeliveryArrive"), ("jid", jobId.ToString()), ("tnr", seconds.ToString()),
            ("pdt", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss")), ("pnm", "Fresh Market"), ("padr", "410 Congress Ave, Austin, TX 78701"), ("guaramt", "$8.00"), ("itmcnt", "3"), ("bns", "0"));

        [Fact]
        public void J09_TheSwitchTakesTheDriverOfflineAndOnlineWithTheLocationServiceAndHeartbeat()
        {
            using var phone = new Phone();
            phone.Server.Data.Seed.Config["UpdateDriverLocationTimeInterval"] = "1";
            var dash = SignIn(phone);
            var toggle = dash.FindByName<Switch>("switchChangeDriverStatus");

            toggle.IsToggled = false;
            Assert.True(Until(() => Status(dash) == "Offline" && !phone.Server.Data.Driver(1).Online));
            Assert.False(ServiceRunning());

            toggle.IsToggled = true;
            Assert.True(Until(() => Status(dash) == "Online" && phone.Server.Data.Driver(1).Online && ServiceRunning()));
            Assert.Equal(new[] { "driverbusy", "driveravailable" }, phone.Server.Data.DriverEvents.Select(e => (string)e["EventName"]).TakeLast(2));
            // B01/A03: while online the device position reaches the server every interval.
            int before = phone.Server.Data.Locations.Count;
            Assert.True(Until(() => phone.Server.Data.Locations.Count >= before + 2, 5));
            Assert.Equal(30.2672, phone.Server.Data.Locations.Last().Item2, 3);
        }

        [Fact]
        public void J09_J10_J33_GoingOnlineIsRefusedWithAnIncompleteProfileOrWithoutLocationPermission()
        {
            using (var phone = new Phone())
            {
                phone.Server.Data.Driver(3).Vehicles.Clear();
                var dash = SignIn(phone, "second@dranozo.test");
                var toggle = dash.FindByName<Switch>("switchChangeDriverStatus");
                toggle.IsToggled = false;
                Assert.True(Until(() => Status(dash) == "Offline"));

                toggle.IsToggled = true;
                Assert.True(Until(() => PageAlerts.Shown.Contains(DranoZo.Resx.AppResources.MissingProfileInfoMessage)));
                Looper.RunPending();
                Assert.False(toggle.IsToggled);
                Assert.False(phone.Server.Data.Driver(3).Online);
            }
            using (var phone = new Phone())
            {
                Permissions.SetStatus<Permissions.LocationWhenInUse>(PermissionStatus.Denied);
                var dash = SignIn(phone);
                // J10/J33: without permission the map gives way to a panel whose button opens the app's settings.
                Assert.Null(Find<CustomNewGoogleMap>(dash.FindByName<StackLayout>("stkMap")));
                Find<Button>(dash, b => b.Text == DranoZo.Resx.AppResources.btnGoToSettings).SendClicked();
                Assert.Contains(AndroidHost.ExternalActivities, i => i.Action == Android.Provider.Settings.ActionApplicationDetailsSettings);
                // J09: the switch is refused with the page's message; the server keeps the driver's status.
                dash.FindByName<Switch>("switchChangeDriverStatus").IsToggled = false;
                Assert.True(Until(() => PageAlerts.Shown.Contains(DranoZo.Resx.AppResources.AllowLocationPermissionMessage)));
                Looper.RunPending();
                Assert.Equal("Online", Status(dash));
                Assert.True(phone.Server.Data.Driver(1).Online);
            }
        }

        [Fact]
        public void J10_B05_TheMapShowsStoresWithOpenJobsAndFollowsTheServerOnRefreshAndByItself()
        {
            using var phone = new Phone();
            phone.Server.Data.Seed.Config["RefreshDeliveryList"] = "0.05";
            var dash = SignIn(phone);
            Assert.Equal(new[] { "Cedar Park Grocery", "Corner Pharmacy", "Fresh Market Downtown" }, Pins(dash));

            // B05: a job the server drops while the dashboard is open goes from the map by itself.
            lock (phone.Server.Data.Gate) phone.Server.Data.Job(503).JobStatus = "cancelled";
            Assert.True(Until(() => Pins(dash).Length == 2, 8));

            // J10: the refresh icon reloads the stores at once.
            lock (phone.Server.Data.Gate) phone.Server.Data.Job(503).JobStatus = "new";
            var refresh = dash.FindByName<Image>("RefreshMap");
            ((TapGestureRecognizer)refresh.GestureRecognizers[0]).SendTapped(refresh);
            Assert.True(Until(() => Pins(dash).Length == 3, 3));
        }

        [Fact]
        public void J10_WithADecimalCommaLanguageTheMapStillShowsTheStoresWhereTheyAre()
        {
            using var phone = new Phone();
            var (culture, uiCulture) = (System.Globalization.CultureInfo.CurrentCulture, System.Globalization.CultureInfo.CurrentUICulture);
            SecureStorage.SetAsync("Language", "fr-CA").Wait();
            try
            {
                var dash = SignIn(phone);
                Assert.True(Until(() => Pins(dash).Length == 3));
                Assert.All(Find<CustomNewGoogleMap>(dash).Pins, p => Assert.InRange(p.Position.Latitude, 30.2, 30.6));   // the seed's stores
            }
            finally { (System.Globalization.CultureInfo.CurrentCulture, System.Globalization.CultureInfo.CurrentUICulture) = (culture, uiCulture); }
        }

        [Fact]
        public void J11_J12_J14_APinListsTheStoreJobsAndStartPickupConfirmsTheJobAndTheVehicle()
        {
            using var phone = new Phone();
            var dash = SignIn(phone);
            var map = Find<CustomNewGoogleMap>(dash);
            map.SendPinClicked(map.Pins.First(p => p.Label == "Fresh Market Downtown"));
            // J33: the guidance's settings button opens the app's settings page.
            var guidance = phone.WaitFor<LocationPermissionInstructionPage>();
            guidance.FindByName<Button>("btnSetting").SendClicked();
            Assert.Contains(AndroidHost.ExternalActivities, i => i.Action == Android.Provider.Settings.ActionApplicationDetailsSettings);
            guidance.FindByName<Button>("btnOk").SendClicked();

            var list = phone.WaitFor<JobListPage>();
            Assert.Equal("Fresh Market", list.FindByName<Label>("textStoreName").Text);
            var cell = (ViewCell)list.FindByName<ListView>("joblist").TemplatedItems[0];
            var pickup = Find<Label>(cell.View, l => l.ClassId == "pickupaddress");
            ((TapGestureRecognizer)pickup.GestureRecognizers[0]).SendTapped(pickup);
            Assert.True(Until(() => Clipboard.GetTextAsync().Result == "410 Congress Ave, Austin, TX 78701", 3));

            Assert.Contains(All(cell.View).OfType<Label>(), l => l.Text == "Number of orders");

            // J12: each order's row shows its window, earning and addresses.
            var orders = AcceptFirstJob(phone, list);
            var job = phone.Server.Data.Job(501);
            string Time(DateTime? at) => at.Value.ToLocalTime().ToString("hh:mm tt");
            var row = All(((ViewCell)Find<ListView>(orders).TemplatedItems[0]).View).OfType<Label>().Select(l => l.Text).ToHashSet();
            Assert.Subset(row, new HashSet<string> { Time(job.JobStart), Time(job.JobEnd), "8", "410 Congress Ave, Austin, TX 78701", "1100 E 5th St" });
            // An order the store adds before the pickup starts is taken along.
            lock (phone.Server.Data.Gate) job.Orders.Add(new DranoZoServer.OrderData { OrderId = 9009, PartnerOrderId = "FM-9009", FirstName = "Noah", LastName = "Gray",
                Address1 = "600 W 6th St", City = "Austin", State = "TX", Zip = "78701", Latitude = 30.27, Longitude = -97.75 });
            StartPickup(orders);
            var vehicle = phone.WaitFor<ConfirmVehicleDetailsPage>();
            Assert.Equal(("confirmed", (int?)1), (job.JobStatus, job.DriverId));
            Assert.Equal("501", App.Database.Job.GetDataAsync().Result.Single().JobId.ToString());

            // J14: edit the vehicle; an empty field is refused, a full form is stored on the server.
            // A person taps once the page's loading mask is gone.
            Assert.True(Until(() => !((Acr.UserDialogs.HeadlessUserDialogs)Acr.UserDialogs.UserDialogs.Instance).IsLoading && Find<Button>(vehicle, b => b.Text == DranoZo.Resx.AppResources.LabelEdit) != null, 5));
            Find<Button>(vehicle, b => b.Text == DranoZo.Resx.AppResources.LabelEdit).SendClicked();
            Assert.True(Until(() => Find<Button>(vehicle, b => b.Text == DranoZo.Resx.AppResources.LabelUpdate) != null, 5));
            var entries = All(vehicle).OfType<Entry>().ToList();
            entries[0].Text = "";
            Find<Button>(vehicle, b => b.Text == DranoZo.Resx.AppResources.LabelUpdate).SendClicked();
            Looper.RunFor(TimeSpan.FromMilliseconds(500));
            Assert.Equal("Toyota", phone.Server.Data.Driver(1).Vehicles[0].Make);
            entries[0].Text = "Honda";
            Find<Button>(vehicle, b => b.Text == DranoZo.Resx.AppResources.LabelUpdate).SendClicked();
            Assert.True(Until(() => phone.Visible is StoreRoutePage));
            Assert.Equal("Honda", phone.Server.Data.Driver(1).Vehicles[0].Make);

            Slide(Next<StoreRoutePage>(phone));
            var store = Next<JobPickUpPage>(phone);
            Assert.Contains(All(((ViewCell)Find<ListView>(store).TemplatedItems[0]).View).OfType<Label>(), l => l.Text == "Customer 3: Noah G");
            Slide(store);
            Assert.True(Until(() => job.ArrivedAtStore && !Phone.Loading, 5));
            foreach (var box in All(store).OfType<CheckBox>()) box.IsChecked = true;
            Slide(store);
            // The delivery page's title ends with the order's window.
            Assert.EndsWith(" by " + Time(job.JobEnd), Next<OrderDetailsPage>(phone).Title);
            DranoZo.Services.UpdateDriverLocationBeconTimer.Instance.StopLocationBeconTimer();
        }

        [Fact]
        public void J12_AJobAnotherDriverTookIsRefusedAndThePageSaysSo()
        {
            using var phone = new Phone();
            var dash = SignIn(phone);
            var orders = AcceptFirstJob(phone, OpenStore(phone, dash, "Fresh Market Downtown"));
            lock (phone.Server.Data.Gate) { var j = phone.Server.Data.Job(501); j.DriverId = 3; j.JobStatus = "confirmed"; }
            StartPickup(orders);
            Assert.True(Until(() => PageAlerts.Shown.Any(a => a.Contains("already been accepted by another driver"))));
            Assert.Same(orders, phone.Visible);
            Assert.Equal(3, phone.Server.Data.Job(501).DriverId);

        }

        [Fact]
        public void J12_AServerTimeoutOnStartPickupIsRetriedAtTheDriversChoice()
        {
            using var phone = new Phone();
            var dash = SignIn(phone);
            var orders = AcceptFirstJob(phone, OpenStore(phone, dash, "Corner Pharmacy"));
            new HttpClient().PostAsync(phone.Server.Url + "_test/fail-next/1?path=Event", null).Wait();
            Dialogs.ConfirmAnswers.Enqueue(true);
            StartPickup(orders);
            Assert.True(Until(() => phone.Visible is ConfirmVehicleDetailsPage));
            Assert.Contains(Dialogs.Shown, d => d.Kind == "Confirm" && d.Message == DranoZo.Resx.AppResources.cannotConnectToServerTryAgain);
            Assert.Equal((int?)1, phone.Server.Data.Job(502).DriverId);
        }

        [Fact]
        public void J12_ACateringJobAsksFirstThroughItsPopup()
        {
            using var phone = new Phone();
            phone.Server.Data.Job(501).OrderPartnerType = "catering";
            var dash = SignIn(phone);
            StartPickup(AcceptFirstJob(phone, OpenStore(phone, dash, "Fresh Market Downtown")));
            phone.WaitFor<CateringDeliveryPopUp>();
            Assert.Null(phone.Server.Data.Job(501).DriverId);
        }

        [Fact]
        public void J13_APushedOfferCountsDownAndSlideToAcceptTakesTheJob()
        {
            using var phone = new Phone();
            SignIn(phone);
            Offer(501, 30);
            var offer = phone.WaitFor<NewDeliveryArrive>();
            Assert.Equal("Fresh Market", offer.FindByName<Label>("PartnerName").Text);
            var countdown = offer.FindByName<Label>("SlideToAcceptLable");
            int Seconds() => int.TryParse(new string(countdown.Text.Reverse().TakeWhile(char.IsDigit).Reverse().ToArray()), out var left) ? left : 0;
            Assert.True(Until(() => Seconds() > 0, 4));
            var first = Seconds();
            Assert.True(first <= 30 && Until(() => Seconds() > 0 && Seconds() < first, 4));

            Ui.Slide(offer);
            Assert.True(Until(() => phone.Visible is StoreRoutePage));
            Assert.Equal((int?)1, phone.Server.Data.Job(501).DriverId);
        }

        [Fact]
        public void J13_ADeclinedOrExpiredOfferLeavesTheJobOpen()
        {
            using var phone = new Phone();
            SignIn(phone);
            Offer(502, 30);
            var offer = phone.WaitFor<NewDeliveryArrive>();
            Assert.True(Until(() => char.IsDigit(offer.FindByName<Label>("SlideToAcceptLable").Text.Trim().Last()), 4));
            var decline = offer.FindByName<Label>("txtDecline");
            ((TapGestureRecognizer)decline.GestureRecognizers[0]).SendTapped(decline);
            phone.WaitFor<MyDashboardPage>();
            Assert.Contains(phone.Server.Data.JobEvents, e => (string)e["EventName"] == "rejected_by_driver" && (int)e["JobId"] == 502);

            Offer(503, 2);
            phone.WaitFor<NewDeliveryArrive>();
            phone.WaitFor<MyDashboardPage>(6);
            Assert.Equal(("new", (int?)null), (phone.Server.Data.Job(502).JobStatus, phone.Server.Data.Job(502).DriverId));
            Assert.Equal(("new", (int?)null), (phone.Server.Data.Job(503).JobStatus, phone.Server.Data.Job(503).DriverId));
        }

        [Fact]
        public void B10_B11_PushRegistrationAfterSignInAndEachNotificationCodeReachesItsScreen()
        {
            using var phone = new Phone();
            phone.Start().WaitFor<LoginPage>();
            FirebaseMessaging.DeliverNewToken("fcm-token-1");
            var dash = SignIn(phone);
            Assert.True(Until(() => NotificationHub.RegistrationsOf("dranozoDevelopment_NotificationHub").Any(r => r.PNSHandle == "fcm-token-1" && r.Tags.Contains("1"))));

            Push(("ncd", "BulkSMS"), ("title", "News"), ("message", "Stores close early today."));
            Assert.True(Until(() => AndroidHost.NotificationManager.Active.Count > 0, 3));
            AndroidHost.NotificationManager.Tap(AndroidHost.NotificationManager.Active.Keys.Last());
            Assert.True(Until(() => PageAlerts.Shown.Contains("Stores close early today.") || Dialogs.Shown.Any(d => d.Message == "Stores close early today.")));

            Dialogs.ConfirmAnswers.Enqueue(true);
            int shown = AndroidHost.NotificationManager.Active.Count;
            Push(("ncd", "DriverOffline"), ("title", "Offline?"), ("message", "You have been idle."));
            Assert.True(Until(() => AndroidHost.NotificationManager.Active.Count > shown, 3));
            AndroidHost.NotificationManager.Tap(AndroidHost.NotificationManager.Active.Keys.Last());
            Assert.True(Until(() => !phone.Server.Data.Driver(1).Online));
        }
    }
}
