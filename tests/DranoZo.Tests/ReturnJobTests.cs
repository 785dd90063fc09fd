using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.OS;
using DranoZo.Controls;
using DranoZo.Resx;
using DranoZo.View;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static DranoZo.Tests.Ui;

namespace DranoZo.Tests
{
    /// <summary>An order the driver cannot deliver: closed at the door (J22) or taken back to the store (J23).</summary>
    public class ReturnJobTests
    {
        /// <summary>A driver (not a contractor, so earnings show) who picked up the job and stands at the first customer's door.</summary>
        static OrderDropConfirmationPage AtTheDoor(Phone phone, int jobId)
        {
            phone.Server.Data.Driver(1).DriverType = "employee";
            Slide(phone.SignInAndAcceptJob(jobId.ToString()));
            var pickup = Next<JobPickUpPage>(phone);
            Slide(pickup);
            Assert.True(Looper.RunUntil(() => phone.Server.Data.Job(jobId).ArrivedAtStore && !Phone.Loading, TimeSpan.FromSeconds(5)));
            foreach (var box in All(pickup).OfType<CheckBox>()) box.IsChecked = true;
            Slide(pickup);
            Slide(Next<OrderDetailsPage>(phone));
            return Next<OrderDropConfirmationPage>(phone);
        }

        [Fact]
        public void CustomerUnreachableLeavesThePackageWithAPhotoOnlyOnceAPlaceIsPickedAndClosesTheJob()
        {
            using var phone = new Phone();
            phone.Server.Data.Store(12).CustomerUnavailableWorkflow = "2";   // the store wants the package left
            ((Plugin.Media.HeadlessMedia)Plugin.Media.CrossMedia.Current).CameraPicture = Path.Combine(AppContext.BaseDirectory, "Resources", "drawable", "bank.png");
            var drop = AtTheDoor(phone, 502);

            Slide(drop, AppResources.ProblemWithOrder);
            var reasons = Next<CloseOrderReturnReason>(phone);
            All(reasons).OfType<Button>().First(b => b.Text == AppResources.LabelContinue).SendClicked();   // "customer unreachable" is preselected
            Assert.True(Looper.RunUntil(() => All(reasons).OfType<Label>().Any(l => l.Text == AppResources.ReasonLeftAtFrontDoor && ((Xamarin.Forms.View)l.Parent.Parent).IsVisible), TimeSpan.FromSeconds(3)));

            Slide(reasons);
            Assert.True(Looper.RunUntil(() => PageAlerts.Shown.Contains(AppResources.SelectOneOption), TimeSpan.FromSeconds(3)));
            var order = phone.Server.Data.Job(502).Orders[0];
            Assert.Equal("order_Ongoing", order.Status);

            All(reasons).OfType<Button>().First(b => b.Text == AppResources.lblTakeDeliveryPhoto).SendClicked();
            Assert.True(Looper.RunUntil(() => All(reasons).OfType<AbsoluteLayout>().Any(a => a.IsVisible) && !Phone.Loading, TimeSpan.FromSeconds(5)));
            Tap(All(reasons).OfType<Label>().First(l => l.Text == AppResources.ReasonLeftAtFrontDoor));
            Slide(reasons);

            var earnings = Next<DranoZo.ViewPages.DeliveryEarningsPage>(phone);
            Assert.Equal(("closed", AppResources.LeftAtFrontDoor, "delivered"), (order.Status, order.ReturnReason, phone.Server.Data.Job(502).JobStatus));
            Assert.Contains("7", earnings.FindByName<Label>("lblEarnedAmount").Text);   // the fee alone: a closed order earns no tip
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(false);
            phone.WaitFor<MyDashboardPage>();
            ((Plugin.Media.HeadlessMedia)Plugin.Media.CrossMedia.Current).CameraPicture = null;
        }

        [Fact]
        public void ADamagedPackageTheStoreDisposesOfIsClosedOnceTheDriverIsTold()
        {
            using var phone = new Phone();   // the stores' workflow for a refused order: dispose of it ("1")
            Slide(AtTheDoor(phone, 502), AppResources.ProblemWithOrder);
            var reasons = Next<CloseOrderReturnReason>(phone);
            Tap(All(reasons).OfType<Label>().First(l => l.Text == AppResources.PackageDamageDescription));
            All(reasons).OfType<Button>().First(b => b.Text == AppResources.LabelContinue).SendClicked();
            Next<DranoZo.ViewPages.DeliveryEarningsPage>(phone);
            Assert.Contains(AppResources.MsgDisposeOrder, PageAlerts.Shown);
            Assert.Equal(("closed", "delivered"), (phone.Server.Data.Job(502).Orders[0].Status, phone.Server.Data.Job(502).JobStatus));
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(false);
            phone.WaitFor<MyDashboardPage>();
        }

        [Fact]
        public void RefusedOrdersGoBackToTheStoreAndAreHandedOverOnlyWithASignature()
        {
            using var phone = new Phone();
            phone.Server.Data.Store(11).CustomerRefusedDeliveryWorkflow = "0";   // the store wants refused orders back
            phone.Server.Data.Seed.JobSettings.EnrouteToPickupBeaconTime = 1;   // a beacon every second
            var drop = AtTheDoor(phone, 501);
            Xamarin.Essentials.Geolocation.DeviceLocation = new Xamarin.Essentials.Location(30.264, -97.73);   // Maria L's door

            Slide(drop, AppResources.ProblemWithOrder);
            var reasons = Next<CloseOrderReturnReason>(phone);
            Tap(All(reasons).OfType<Label>().First(l => l.Text == AppResources.PackageDamageDescription));
            All(reasons).OfType<Button>().First(b => b.Text == AppResources.LabelContinue).SendClicked();
            var returning = Next<OrderReturnReasonPage>(phone);
            Assert.False(returning.FindByName<CustomPicker>("pickerReasons").IsVisible);   // the refusal is the reason
            Tap(All(returning).OfType<Image>().First(i => i.ClassId == "selectAll"));      // James C's order goes back too
            returning.FindByName<Button>("btnStartReturnJourney").SendClicked();

            var journey = Next<OrderReturnJourneyDetailsPage>(phone);
            // The beacon's answers give the way back: distance and ETA to the store.
            var info = (DranoZo.ViewModels.OrderReturnJourneyDetailsPageViewModel)journey.BindingContext;
            Assert.True(Looper.RunUntil(() => !string.IsNullOrEmpty(info.ETA), TimeSpan.FromSeconds(5)));
            Looper.RunFor(TimeSpan.FromMilliseconds(100));
            Assert.Contains(All(journey).OfType<Label>(), l => l.Text == "0.79 Miles");
            Assert.Contains(All(journey).OfType<Label>(), l => l.Text == info.ETA);
            var job = phone.Server.Data.Job(501);
            var events = phone.Server.Data.JobEvents;
            Assert.All(job.Orders, o => Assert.Equal("ReturnOrder", o.Status));
            Assert.Equal(2, events.Count(e => (string)e["EventName"] == "customer_refused"));
            Assert.Contains(events, e => (string)e["EventName"] == "return_enroute_to_store");
            All(journey).OfType<Button>().First(b => b.Text == AppResources.LabelAtStore).SendClicked();

            var store = Next<OrderReturnToStorePage>(phone);
            Assert.Equal("return_at_store", job.Orders[0].Status);
            Slide(store);
            Assert.True(Looper.RunUntil(() => PageAlerts.Shown.Contains(AppResources.OrderConfirmationSignatureAlert), TimeSpan.FromSeconds(3)));
            Assert.DoesNotContain(job.Orders, o => o.Status == "returned");

            store.FindByName<SignaturePad.Forms.SignaturePadView>("signaturepadView").AddStroke(new[] { new Point(1, 1), new Point(40, 20), new Point(80, 5) });
            var appeared = new List<Page>();
            void Appearing(object sender, Page page) => appeared.Add(page);
            Xamarin.Forms.Application.Current.PageAppearing += Appearing;
            Slide(store);
            Next<DranoZo.ViewPages.DeliveryEarningsPage>(phone);
            Xamarin.Forms.Application.Current.PageAppearing -= Appearing;
            Assert.DoesNotContain(appeared, p => p is ThankYouPage);   // no order is left to deliver
            Assert.Equal(("delivered", "returned", "returned"), (job.JobStatus, job.Orders[0].Status, job.Orders[1].Status));
            Assert.True(Looper.RunUntil(() => job.Orders[0].Proofs.Any(p => p.Length > 0), TimeSpan.FromSeconds(5)));
            Assert.Contains(events, e => (string)e["EventName"] == "delivery_proof_uploaded");
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(false);
            phone.WaitFor<MyDashboardPage>();
        }

        [Fact]
        public void AnUnreachableCustomersOrderIsSetAsideAndTheNextOrderFollows()
        {
            using var phone = new Phone();
            phone.Server.Data.Store(11).CustomerUnavailableWorkflow = "0";
            Slide(AtTheDoor(phone, 501), AppResources.ProblemWithOrder);
            All(Next<CloseOrderReturnReason>(phone)).OfType<Button>().First(b => b.Text == AppResources.LabelContinue).SendClicked();
            Next<OrderReturnReasonPage>(phone).FindByName<Button>("btnNextOrder").SendClicked();

            Next<ThankYouPage>(phone);
            var job = phone.Server.Data.Job(501);
            Assert.Equal(("ReturnOrder", "out_for_delivery"), (job.Orders[0].Status, job.Orders[1].Status));
            Assert.EndsWith("Customer unavailable", job.Orders[0].ReturnReason);
            DranoZo.Services.UpdateDriverLocationBeconTimer.Instance.StopLocationBeconTimer();
        }

        [Fact]
        public void WithoutAReturnReasonNothingIsReturned()
        {
            using var phone = new Phone();
            phone.Server.Data.Seed.ReturnReasons.Clear();
            phone.Server.Data.Store(11).CustomerUnavailableWorkflow = "0";
            Slide(AtTheDoor(phone, 501), AppResources.ProblemWithOrder);
            All(Next<CloseOrderReturnReason>(phone)).OfType<Button>().First(b => b.Text == AppResources.LabelContinue).SendClicked();
            var returning = Next<OrderReturnReasonPage>(phone);
            Assert.Contains(AppResources.OrderReturnReasonPageReasonOptionNotAvailable, PageAlerts.Shown);
            returning.FindByName<Button>("btnNextOrder").SendClicked();
            Assert.True(Looper.RunUntil(() => PageAlerts.Shown.Contains(AppResources.AlertMessage_PleaseSelectReturnReason), TimeSpan.FromSeconds(3)));
            Assert.Equal("order_Ongoing", phone.Server.Data.Job(501).Orders[0].Status);
            Assert.DoesNotContain(phone.Server.Data.JobEvents, e => ((string)e["EventName"]).StartsWith("return"));
            DranoZo.Services.UpdateDriverLocationBeconTimer.Instance.StopLocationBeconTimer();
        }
    }
}
