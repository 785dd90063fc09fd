using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using DranoZo.Controls;
using DranoZo.Resx;
using DranoZo.View;
using Xamarin.Forms;
using Xunit;
using static DranoZo.Tests.Ui;

namespace DranoZo.Tests
{
    /// <summary>A job from the store to the customer's door: route, pickup, drop-off with proof, next order.</summary>
    public class DeliveringJobTests
    {
        [Fact]
        public void DriverFollowsTheRoutePicksUpAndDeliversWithASignature()
        {
            using var phone = new Phone();
            var route = phone.SignInAndAcceptJob("501");

            // The map draws the route that the directions endpoint returns (as its Android renderer does).
            Looper.RunUntil(() => route.FindByName<StackLayout>("StoreRouteMap").Children.Count > 0, TimeSpan.FromSeconds(5));
            var map = route.FindByName<StackLayout>("StoreRouteMap").Children.OfType<CustomMap>().Single();
            var renderer = (DranoZo.Droid.Renderer.CustomMapRenderer)Activator.CreateInstance(
                Xamarin.Forms.Internals.Registrar.Registered.GetHandlerType(typeof(CustomMap)), Xamarin.Forms.Forms.Context);
            renderer.SetElement(map);
            Assert.True(Looper.RunUntil(() => renderer.NativeMap?.Polylines.Count > 0, TimeSpan.FromSeconds(5)));

            Slide(route);
            var pickup = Next<JobPickUpPage>(phone);
            Slide(pickup);
            Assert.True(Looper.RunUntil(() => phone.Server.Data.Job(501).ArrivedAtStore && !Phone.Loading, TimeSpan.FromSeconds(5)));

            // The items come ticked; the driver unticks the second order's one: the delivery does not start.
            var orders = All(pickup).OfType<ListView>().Single(l => l.ClassId == "orderListView");
            var boxes = All(((ViewCell)orders.TemplatedItems[0]).View).OfType<CheckBox>().ToList();
            Assert.Equal(3, boxes.Count);
            boxes.Last().IsChecked = false;
            Slide(pickup);
            Assert.True(Looper.RunUntil(() => Xamarin.Forms.Platform.Android.PageAlerts.Shown.Contains(AppResources.SelectAllItemsMessage) && !Phone.Loading, TimeSpan.FromSeconds(5)));
            Assert.NotEqual("out_for_delivery", phone.Server.Data.Job(501).JobStatus);
            Assert.IsType<JobPickUpPage>(phone.Visible);

            boxes.Last().IsChecked = true;
            Slide(pickup);
            var details = Next<OrderDetailsPage>(phone);
            Assert.Equal("Maria L", details.FindByName<Label>("textCustomerName").Text);
            var job = phone.Server.Data.Job(501);
            Assert.Equal("out_for_delivery", job.JobStatus);

            Slide(details);
            var drop = Next<OrderDropConfirmationPage>(phone);
            Assert.Equal("order_Ongoing", job.Orders[0].Status);

            All(drop).OfType<SignaturePad.Forms.SignaturePadView>().First().AddStroke(new[] { new Point(1, 1), new Point(40, 20), new Point(80, 5) });
            Slide(drop, 1);
            var thanks = Next<ThankYouPage>(phone);
            Assert.Equal("delivered", job.Orders[0].Status);
            Assert.True(Looper.RunUntil(() => job.Orders[0].Proofs.Any(p => p.Length > 0), TimeSpan.FromSeconds(5)));

            All(thanks).OfType<Button>().First(b => b.Text == AppResources.LabelStartNextOrder).SendClicked();
            Assert.Equal("James C", Next<OrderDetailsPage>(phone).FindByName<Label>("textCustomerName").Text);

            // The job stays open; the beacon timer is process-wide and would outlive this phone.
            DranoZo.Services.UpdateDriverLocationBeconTimer.Instance.StopLocationBeconTimer();
        }

        [Fact]
        public void ThePartnerWithPickupInstructionsShowsItsSlidesOnTheRoute()
        {
            using var phone = new Phone();
            phone.Server.Data.Store(11).Name = "WMT";   // the partner whose stores have pickup instructions
            phone.SignInAndAcceptJob("501");
            var slides = phone.WaitFor<InstructionSlidesPage>(5);
            slides.FindByName<Button>("btnClose").SendClicked();
            phone.WaitFor<StoreRoutePage>();
            DranoZo.Services.UpdateDriverLocationBeconTimer.Instance.StopLocationBeconTimer();
        }

        [Fact]
        public void DriverCancelsAPickupThatIsNotReadyOnlyWithAReason()
        {
            using var phone = new Phone();
            phone.Server.Data.Job(501).JobStart = DateTime.UtcNow.AddMinutes(-20);   // the store's wait is over
            Slide(phone.SignInAndAcceptJob("501"));
            var pickup = Next<JobPickUpPage>(phone);
            Slide(pickup);
            Assert.True(Looper.RunUntil(() => pickup.FindByName<Button>("btnPickupCancel").Text == AppResources.ProblemWithThisOrder, TimeSpan.FromSeconds(5)));
            pickup.FindByName<Button>("btnPickupCancel").SendClicked();
            var reasons = Next<CancelOrderReasonPage>(phone);

            reasons.FindByName<Button>("btnContinue").SendClicked();
            Assert.True(Looper.RunUntil(() => Xamarin.Forms.Platform.Android.PageAlerts.Shown.Contains(AppResources.SelectOneOption), TimeSpan.FromSeconds(3)));
            Assert.Equal("confirmed", phone.Server.Data.Job(501).JobStatus);

            var notReady = reasons.FindByName<Image>("imgOrderNotReady");
            notReady.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(notReady);
            reasons.FindByName<Button>("btnContinue").SendClicked();
            phone.WaitFor<MyDashboardPage>();
            var job = phone.Server.Data.Job(501);
            Assert.Equal(("new", "OrderNotReady"), (job.JobStatus, job.PickupNotReadyReason));
        }

        [Fact]
        public void DriverReportsADelayOnlyWithATimeAndAReason()
        {
            using var phone = new Phone();
            Slide(phone.SignInAndAcceptJob("501"));
            var pickup = Next<JobPickUpPage>(phone);
            Slide(pickup);
            Assert.True(Looper.RunUntil(() => phone.Server.Data.Job(501).ArrivedAtStore && !Phone.Loading, TimeSpan.FromSeconds(5)));
            foreach (var box in All(pickup).OfType<CheckBox>()) box.IsChecked = true;
            Slide(pickup);
            var details = Next<OrderDetailsPage>(phone);

            // The delay icon is hidden in the page's XAML; its tap is what the user's tap would send.
            var icon = All(details).OfType<Image>().First(i => i.GestureRecognizers.OfType<TapGestureRecognizer>().Any() && (i.Source as FileImageSource)?.File == "Delay.png");
            icon.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(icon);
            var delay = Next<DelayNotificationPage>(phone);
            var alerts = Xamarin.Forms.Platform.Android.PageAlerts.Shown;

            delay.FindByName<Button>("btn20Mint").SendClicked();
            delay.FindByName<Button>("btnSendNotification").SendClicked();
            Assert.True(Looper.RunUntil(() => alerts.Contains(AppResources.DelayNotificationPleaseSelectDelayReason), TimeSpan.FromSeconds(3)));
            delay.FindByName<Button>("btnTraffic").SendClicked();
            delay.FindByName<Button>("btnSendNotification").SendClicked();
            Next<OrderDetailsPage>(phone);
            Assert.Contains(phone.Server.Data.JobEvents, e => (string)e["EventName"] == "delaynotification" && (string)e["ExceptionalEvent"] == "20 min$Traffic");

            DranoZo.Services.UpdateDriverLocationBeconTimer.Instance.StopLocationBeconTimer();
        }
    }
}
