using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.OS;
using DranoZo.Controls;
using DranoZo.Resx;
using DranoZo.View;
using DranoZo.ViewPages;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static DranoZo.Tests.Ui;

namespace DranoZo.Tests
{
    /// <summary>The drop-off at the customer's door: photo or signature proof, age check, early
    /// deliveries (warned or held by a countdown), the cold-chain window and the earnings popup.</summary>
    public class DropOffJobTests
    {
        /// <summary>Accepts the job, drives to the store, picks everything up: the customer's order page.</summary>
        static OrderDetailsPage PickUp(Phone phone, string jobId, string email = "driver@dranozo.test")
        {
            Slide(phone.SignInAndAcceptJob(jobId, email));
            var pickup = Next<JobPickUpPage>(phone);
            Slide(pickup);
            Assert.True(Looper.RunUntil(() => phone.Server.Data.Job(int.Parse(jobId)).ArrivedAtStore && !Phone.Loading, TimeSpan.FromSeconds(5)));
            foreach (var box in All(pickup).OfType<CheckBox>()) box.IsChecked = true;
            Slide(pickup);
            return Next<OrderDetailsPage>(phone);
        }

        /// <summary>Slides "complete" (the second visible slide bar; the first is "problem with delivery").</summary>
        static void Complete(Page drop) => Slide(drop, 1);

        [Fact]
        public void EmployeeDeliversAContactlessOrderWithAPhotoAndSeesTheServersEarnings()
        {
            using var phone = new Phone();
            var picture = Path.Combine(phone.DataDir, "door.jpg");
            File.WriteAllBytes(picture, new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3, 4, 0xFF, 0xD9 });
            var camera = (Plugin.Media.HeadlessMedia)Plugin.Media.CrossMedia.Current;
            camera.CameraPicture = picture;
            try
            {
                Slide(PickUp(phone, "503", "employee@dranozo.test"));
                var drop = Next<OrderDropConfirmationPage>(phone);
                Assert.Contains(All(drop).OfType<Label>(), l => l.IsVisible && l.Text == "Leave the order at the door and take a photo.");

                All(drop).OfType<Button>().First(b => b.Text == AppResources.lblTakeDeliveryPhoto).SendClicked();
                Assert.True(Looper.RunUntil(() => All(drop).OfType<Image>().Any(i => ((VisualElement)i.Parent).IsVisible
                    && (i.Source as FileImageSource)?.File.EndsWith("9004_contactlessdeliveryproof.jpg") == true), TimeSpan.FromSeconds(5)));
                Complete(drop);

                var earnings = phone.WaitFor<DeliveryEarningsPage>();
                Assert.Equal("$14.00", earnings.FindByName<Label>("lblEarnedAmount").Text);   // fee 9 + tip 5 for job 503
                var job = phone.Server.Data.Job(503);
                Assert.Equal(("delivered", "delivered"), (job.JobStatus, job.Orders[0].Status));
                Assert.True(Looper.RunUntil(() => job.Orders[0].Proofs.Any(p => p.StartsWith("contactlessdeliveryproof:")), TimeSpan.FromSeconds(5)));

                earnings.FindByName<Button>("btnContinue").SendClicked();
                phone.WaitFor<MyDashboardPage>();
            }
            finally { camera.CameraPicture = null; }
        }

        [Fact]
        public void AlcoholNeedsTheAgeCheckAndASignatureAndAnEarlyDropIsConfirmed()
        {
            using var phone = new Phone();
            lock (phone.Server.Data.Gate) phone.Server.Data.Seed.JobSettings.DetectEarlyDeliveriesAndShowMessage = true;   // "show&allow"
            Slide(PickUp(phone, "502"));
            var drop = Next<OrderDropConfirmationPage>(phone);
            var alerts = PageAlerts.Shown;
            var job = phone.Server.Data.Job(502);

            Complete(drop);
            Assert.True(Looper.RunUntil(() => alerts.Contains(AppResources.ReceieverAgeValidationMessage), TimeSpan.FromSeconds(3)));
            All(drop).OfType<Switch>().Single().IsToggled = true;
            Complete(drop);
            Assert.True(Looper.RunUntil(() => alerts.Contains(AppResources.OrderConfirmationSignatureAlert), TimeSpan.FromSeconds(3)));
            Assert.Equal("out_for_delivery", job.JobStatus);

            All(drop).OfType<SignaturePad.Forms.SignaturePadView>().Single().AddStroke(new[] { new Point(1, 1), new Point(40, 20), new Point(80, 5) });
            // The comment box is hidden in this version of the page; what it holds goes with the proof.
            All(drop).OfType<Editor>().Single().Text = "Handed to the customer";
            PageAlerts.Answers.Enqueue(false);   // "deliver before the window?" No: nothing is sent
            Complete(drop);
            Assert.True(Looper.RunUntil(() => alerts.Contains(AppResources.EarlyDeliveriesinstruction), TimeSpan.FromSeconds(3)));
            Looper.RunFor(TimeSpan.FromMilliseconds(300));
            Assert.Equal("order_Ongoing", job.Orders[0].Status);
            Assert.DoesNotContain(phone.Server.Data.JobEvents, e => (string)e["EventName"] == "early_delivery_allowed");
            Complete(drop);   // Yes
            phone.WaitFor<MyDashboardPage>();
            Assert.Equal(("delivered", "delivered"), (job.JobStatus, job.Orders[0].Status));
            Assert.Contains(phone.Server.Data.JobEvents, e => (string)e["EventName"] == "early_delivery_allowed");
            Assert.True(Looper.RunUntil(() => job.Orders[0].Remarks == "Handed to the customer", TimeSpan.FromSeconds(5)));
            Assert.Empty(Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack);   // a contractor: no earnings popup
        }
    
        [Fact]
        public void ColdChainWindowCountsDownAndAnEarlyDropWaitsForItsWindowThenDeliversItself()
        {
            using var phone = new Phone();
            var job = phone.Server.Data.Job(502);
            lock (phone.Server.Data.Gate)
            {
                phone.Server.Data.Seed.JobSettings.DetectEarlyDeliveriesAndShowMessage = true;
                phone.Server.Data.Seed.JobSettings.DetectEarlyDeliveriesPreventORAllow = "show&prevent";
                job.Orders[0].ColdChain = true;
                job.JobStart = DateTime.UtcNow.AddSeconds(18);   // the window opens soon; the cold-chain window ends 30 min later
            }
            var details = PickUp(phone, "502");
            var timer = details.FindByName<Label>("CountDownTime");
            Assert.True(details.FindByName<StackLayout>("CountDownTimeStack").IsVisible);
            Assert.True(Looper.RunUntil(() => timer.Text?.StartsWith("30:") == true, TimeSpan.FromSeconds(3)));
            var first = timer.Text;
            Assert.True(Looper.RunUntil(() => timer.Text != first, TimeSpan.FromSeconds(3)));
            Assert.True(string.CompareOrdinal(timer.Text, first) < 0);

            Slide(details);
            var drop = Next<OrderDropConfirmationPage>(phone);
            // The drop page shows the same window, and how long the driver must wait at the door.
            Assert.True(Looper.RunUntil(() => All(drop).OfType<Label>().Any(l => l.IsVisible && l.Text?.StartsWith("30:") == true)
                && All(drop).OfType<Label>().Any(l => l.IsVisible && l.Text?.StartsWith(AppResources.OrderDropConfirmationPageOrderReturnDisableFor + "4:5") == true), TimeSpan.FromSeconds(3)));
            All(drop).OfType<Switch>().Single().IsToggled = true;
            All(drop).OfType<SignaturePad.Forms.SignaturePadView>().Single().AddStroke(new[] { new Point(1, 1), new Point(40, 20) });
            Complete(drop);

            var countdown = Next<EarlyDeliveryCountdownPage>(phone);
            Assert.True(Looper.RunUntil(() => phone.Server.Data.JobEvents.Any(e => (string)e["EventName"] == "early_delivery_prevented"), TimeSpan.FromSeconds(3)));
            Assert.Equal("order_Ongoing", job.Orders[0].Status);
            Assert.StartsWith("00:00:", countdown.FindByName<Label>("CountDownText").Text);
            phone.WaitFor<MyDashboardPage>(20);
            Assert.Equal("00:00:00", countdown.FindByName<Label>("CountDownText").Text);
            Assert.Equal(("delivered", "delivered"), (job.JobStatus, job.Orders[0].Status));
            Assert.True(Looper.RunUntil(() => job.Orders[0].Proofs.Any(p => p.StartsWith("signatureproof:")), TimeSpan.FromSeconds(5)));
            Assert.Null(App.DeliveryWindowTimer);   // the window's countdown ends with the job
        }
}
}
