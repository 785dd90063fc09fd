using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using DranoZo.Controls;
using DranoZo.Services;
using DranoZo.View;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static DranoZo.Tests.Ui;

namespace DranoZo.Tests
{
    /// <summary>The position reports: the online heartbeat (B01), the in-delivery beacon (B02); and the
    /// pickup page's parking slot and customer contact (J16).</summary>
    public class LocationBeatTests
    {
        static bool Until(Func<bool> condition, double seconds = 5) => Looper.RunUntil(condition, TimeSpan.FromSeconds(seconds));

        static void MoveTo(double lat, double lon) => Geolocation.DeviceLocation = new Location(lat, lon);

        /// <summary>The names of the events the server took for an order, oldest first.</summary>
        static List<string> Events(Phone phone, int orderId)
        {
            lock (phone.Server.Data.Gate)
                return phone.Server.Data.JobEvents.Where(e => (int)e["OrderId"] == orderId).Select(e => (string)e["EventName"]).ToList();
        }

        /// <summary>The partner cancels the job, or DranoZo gives it to another driver ("removed_driver").</summary>
        static void CancelOnServer(Phone phone, int jobId, string by = "partner_cancelled")
        {
            using var http = new System.Net.Http.HttpClient();
            http.PostAsync(phone.Server.Url.TrimEnd('/') + "/_test/jobs/" + jobId + "/cancel?by=" + by, null).Result.EnsureSuccessStatusCode();
        }

        [Fact]
        public void B02_BeaconReportsEnrouteAndGeofenceEventsUpdatesTheDistanceAndACancelSendsTheDriverBackWithTheGoods()
        {
            using var phone = new Phone();
            phone.Server.Data.Seed.JobSettings.EnrouteToPickupBeaconTime = 1;
            var store = phone.Server.Data.Store(11);
            var maria = phone.Server.Data.Job(501).Orders[0];
            MoveTo(store.Latitude + 0.015, store.Longitude);   // 1.7 km from the store
            // The pickup page starts the enroute events; one batch a second (the page itself sends one more).
            Slide(phone.SignInAndAcceptJob("501"));
            var pickup = Next<JobPickUpPage>(phone);
            Assert.True(Until(() => Events(phone, 9001).Count(e => e == "enroute_to_pickup") >= 3));
            Assert.DoesNotContain("geofence_atpickup", Events(phone, 9001));

            MoveTo(store.Latitude, store.Longitude);
            Assert.True(Until(() => Events(phone, 9001).Contains("geofence_atpickup")));
            Slide(pickup);
            Assert.True(Until(() => phone.Server.Data.Job(501).ArrivedAtStore));
            Slide(pickup);
            var details = Next<OrderDetailsPage>(phone);
            var model = (DranoZo.ViewModels.OrderDetailsPageViewModel)details.BindingContext;
            // The reply's distance to Maria's door (the page's model; the page's XAML shows no label for it).
            var miles = Location.CalculateDistance(store.Latitude, store.Longitude, maria.Latitude, maria.Longitude, DistanceUnits.Miles);
            Assert.True(Until(() => model.Distance?.EndsWith(" Miles") == true && Math.Abs(double.Parse(model.Distance.Split(' ')[0]) - miles) < 0.05), model.Distance);

            MoveTo(maria.Latitude + 0.0003, maria.Longitude);   // 33 m from her door
            Assert.True(Until(() => Events(phone, 9001).Contains("geofence_customer_dropoff")));
            Assert.True(Until(() => model.Distance != null && double.TryParse(model.Distance.Split(' ')[0], out var d) && d < 0.05), model.Distance);
            Assert.True(Until(() => Events(phone, 9002).Contains("enroute_to_delivery")));
            Assert.DoesNotContain("geofence_customer_dropoff", Events(phone, 9002));

            // The partner cancels: the next reply takes the driver to return the goods.
            CancelOnServer(phone, 501);
            Next<OrderReturnReasonPage>(phone);
            Assert.Contains(DranoZo.Resx.AppResources.DeliveryCancelByPartnerMessage, Xamarin.Forms.Platform.Android.PageAlerts.Shown);
            UpdateDriverLocationBeconTimer.Instance.StopLocationBeconTimer();
        }

        [Fact]
        public void B01_TheHeartbeatPostsThePositionWhileIdleAndSkipsItDuringAJob()
        {
            using var phone = new Phone();
            // A new process has no heartbeat running (here the timer is process-wide, and a timer of an
            // earlier test is dead but still counts as running).
            (typeof(DriverGpsLocationBeatsTimer).GetField("_instance", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .GetValue(null) as DriverGpsLocationBeatsTimer)?.StopLocationBeconTimer();
            phone.Server.Data.Seed.Config["UpdateDriverLocationTimeInterval"] = "2";
            phone.Server.Data.Seed.JobSettings.EnrouteToPickupBeaconTime = 1;
            var store = phone.Server.Data.Store(11);
            MoveTo(store.Latitude + 0.015, store.Longitude);
            Slide(phone.SignInAndAcceptJob("501"));
            Next<JobPickUpPage>(phone);
            var driver = phone.Server.Data.Driver(1);

            // In a job the beacon goes on (three ticks: longer than the heartbeat's interval) and the heartbeat posts nothing.
            var before = Events(phone, 9001).Count;
            MoveTo(store.Latitude + 0.02, store.Longitude);
            Assert.True(Until(() => Events(phone, 9001).Count >= before + 3));
            Assert.NotEqual(store.Latitude + 0.02, driver.Latitude, 4);

            // The job goes to another driver: the beacon's reply takes this one home, where the heartbeat posts again.
            CancelOnServer(phone, 501, "removed_driver");
            var dash = phone.WaitFor<MyDashboardPage>();
            Assert.Contains("You have been removed from this delivery.", Xamarin.Forms.Platform.Android.PageAlerts.Shown);
            Assert.True(Until(() => dash.FindByName<Switch>("switchChangeDriverStatus").IsEnabled, 10));
            MoveTo(store.Latitude - 0.01, store.Longitude + 0.01);
            Assert.True(Until(() => Math.Abs(driver.Latitude - (store.Latitude - 0.01)) < 1e-6 && Math.Abs(driver.Longitude - (store.Longitude + 0.01)) < 1e-6));
        }

        [Fact]
        public void J16_TheParkingSlotGoesWithTheArrivalAndTheCustomerIsCalledAndTextedOnTheMaskedNumber()
        {
            using var phone = new Phone();
            phone.Server.Data.Seed.JobSettings.ParkingSlotRequired = true;
            Slide(phone.SignInAndAcceptJob("501"));
            var pickup = Next<JobPickUpPage>(phone);
            Slide(pickup);
            var popup = phone.WaitFor<ParkingSlotPopupPage>();
            popup.FindByName<Entry>("entryParkingSlot").Text = "B12";
            popup.FindByName<Button>("btnConfirm").SendClicked();
            var job = phone.Server.Data.Job(501);
            Assert.True(Until(() => job.ArrivedAtStore && !(phone.Visible is ParkingSlotPopupPage)));
            Assert.Equal("B12", job.Orders[0].Parkingslot);

            Launcher.ClearOpened();
            Looper.RunFor(TimeSpan.FromMilliseconds(300));
            // The order card (a list row) with its call and SMS icons.
            var card = ((ViewCell)pickup.FindByName<StackLayout>("stackOrderList").Children.OfType<ListView>().Last().TemplatedItems[0]).View;
            foreach (var icon in new[] { "icon_phone.png", "icon_SMS.png" })
            {
                var image = All(card).OfType<Image>().First(i => (i.Source as FileImageSource)?.File == icon);
                image.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(image);
            }
            var number = job.Orders[0].Phone.TrimStart('+');
            Assert.Contains(new Uri("tel:" + number), ((HeadlessPlatformServices)Device.PlatformServices).OpenedUris);
            Assert.Equal(new[] { new Uri("smsto:" + number) }, Launcher.Opened);

            // The items come ticked; with one unticked the delivery does not start.
            All(card).OfType<CheckBox>().First().IsChecked = false;
            Slide(pickup);
            Assert.True(Until(() => Xamarin.Forms.Platform.Android.PageAlerts.Shown.Contains(DranoZo.Resx.AppResources.SelectAllItemsMessage)));
            Assert.Equal("confirmed", job.JobStatus);
            UpdateDriverLocationBeconTimer.Instance.StopLocationBeconTimer();
        }

        [Fact]
        public void J16_ArrivingBeforeTheStoresPickupTimeIsRefused()
        {
            using var phone = new Phone();
            phone.Server.Data.Seed.JobSettings.DriverCanPickupBeforeTime = 10;   // the job starts in 30 minutes
            Slide(phone.SignInAndAcceptJob("501"));
            var pickup = Next<JobPickUpPage>(phone);
            Slide(pickup);
            Assert.True(Until(() => Xamarin.Forms.Platform.Android.PageAlerts.Shown.Any(a => a.StartsWith(DranoZo.Resx.AppResources.OrderPickupTimeMessage))));
            Looper.RunFor(TimeSpan.FromMilliseconds(300));
            Assert.False(phone.Server.Data.Job(501).ArrivedAtStore);
            UpdateDriverLocationBeconTimer.Instance.StopLocationBeconTimer();
        }
    }
}
