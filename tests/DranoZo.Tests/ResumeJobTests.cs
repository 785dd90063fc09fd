using System;
using System.Collections.Generic;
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
    /// <summary>The end of a job: finishing it, resuming it after the app was stopped, and events sent again later.</summary>
    public class ResumeJobTests
    {
        /// <summary>Job 501 with its first order only, picked up: the driver is on the way to Maria.</summary>
        static OrderDetailsPage OnTheWay(Phone phone)
        {
            phone.Server.Data.Job(501).Orders.RemoveAt(1);
            Slide(phone.SignInAndAcceptJob("501"));
            var pickup = Next<JobPickUpPage>(phone);
            Slide(pickup);
            Assert.True(Looper.RunUntil(() => phone.Server.Data.Job(501).ArrivedAtStore && !Phone.Loading, TimeSpan.FromSeconds(5)));
            foreach (var box in All(pickup).OfType<CheckBox>()) box.IsChecked = true;
            Slide(pickup);
            return Next<OrderDetailsPage>(phone);
        }

        /// <summary>The process-wide timers a job starts; they end with the app's process.</summary>
        static void StopTimers()
        {
            DranoZo.Services.UpdateDriverLocationBeconTimer.Instance.StopLocationBeconTimer();
            DranoZo.Services.DeliveryTimeWindow.Instance.StopDeliveryWindowTimer();
        }

        /// <summary>The app's process is stopped mid-delivery and the driver opens it again.</summary>
        static OrderTerminatePage Restart(Phone phone)
        {
            StopTimers();
            phone.Start();
            return Next<OrderTerminatePage>(phone);
        }

        static void Post(Phone phone, string testPath) => new System.Net.Http.HttpClient().PostAsync(phone.Server.Url + testPath, null).Result.EnsureSuccessStatusCode();

        static bool ServerHas(Phone phone, string eventName) => phone.Server.Data.JobEvents.Any(e => (string)e["EventName"] == eventName);

        [Fact]
        public void J24_TheLastDropOffFinishesTheJobAndTheDashboardIsBackForGood()
        {
            using var phone = new Phone();
            Slide(OnTheWay(phone));
            var drop = Next<OrderDropConfirmationPage>(phone);
            All(drop).OfType<SignaturePad.Forms.SignaturePadView>().First().AddStroke(new[] { new Point(1, 1), new Point(40, 20), new Point(80, 5) });

            Slide(drop, 1);
            phone.WaitFor<MyDashboardPage>();
            Assert.Equal("delivered", phone.Server.Data.Job(501).JobStatus);

            // Opened again later, the app does not offer to resume the finished job.
            StopTimers();
            phone.Start().WaitFor<MyDashboardPage>();
            Looper.RunFor(TimeSpan.FromSeconds(1));
            Assert.IsType<MyDashboardPage>(phone.Visible);
        }

        [Fact]
        public void J25_AfterARestartTheDriverResumesTheDeliveryAtTheSameStep()
        {
            using var phone = new Phone();
            OnTheWay(phone);
            var resume = Restart(phone);
            Assert.Equal("Maria L", resume.FindByName<Label>("labelCutomerName_1").Text);
            Assert.True(Looper.RunUntil(() => ServerHas(phone, "app_recovered_from_crash"), TimeSpan.FromSeconds(5)));

            resume.FindByName<Button>("btnResumeDelivery").SendClicked();
            Assert.Equal("Maria L", Next<OrderDetailsPage>(phone).FindByName<Label>("textCustomerName").Text);
            StopTimers();
        }

        [Fact]
        public void J25_AnInterruptedDeliveryIsClosedOnlyWithAnOutcomeAndReportedToTheServer()
        {
            using var phone = new Phone();
            OnTheWay(phone);
            var resume = Restart(phone);
            var complete = resume.FindByName<Button>("btnCompleteDelivery");
            complete.SendClicked();
            Assert.True(Looper.RunUntil(() => PageAlerts.Shown.Contains(AppResources.SelectOptionMsg), TimeSpan.FromSeconds(3)));
            Assert.False(ServerHas(phone, "abnormaltermination"));

            Tap(resume.FindByName<Label>("lblReturnedToStore"));
            complete.SendClicked();
            phone.WaitFor<MyDashboardPage>();
            Assert.Contains(phone.Server.Data.JobEvents, e => (string)e["EventName"] == "abnormaltermination" && (string)e["ExceptionalEvent"] == "Order return to Store");

            StopTimers();
            phone.Start().WaitFor<MyDashboardPage>();
            Looper.RunFor(TimeSpan.FromSeconds(1));
            Assert.IsType<MyDashboardPage>(phone.Visible);
        }

        [Fact]
        public void B03_AnEventTheServerDidNotTakeIsSentAgainByTheDashboardRefresh()
        {
            using var phone = new Phone();
            OnTheWay(phone);
            Post(phone, "_test/fail-next/1?path=Event");
            var resume = Restart(phone);
            Looper.RunFor(TimeSpan.FromSeconds(1));   // the page reports the recovery, which the server does not take
            Tap(resume.FindByName<Label>("lblDelivered"));
            resume.FindByName<Button>("btnCompleteDelivery").SendClicked();
            var dash = Next<MyDashboardPage>(phone);
            Assert.False(ServerHas(phone, "app_recovered_from_crash"));

            Tap(dash.FindByName<Image>("RefreshMap"));
            Assert.True(Looper.RunUntil(() => ServerHas(phone, "app_recovered_from_crash"), TimeSpan.FromSeconds(5)));
        }
    }
}
