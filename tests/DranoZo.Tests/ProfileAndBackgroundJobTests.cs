using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Acr.UserDialogs;
using DranoZo.View;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;
using static DranoZo.Tests.Ui;

namespace DranoZo.Tests
{
    public class ProfileAndBackgroundJobTests
    {

        /// <summary>Signs in on LoginPage as the seeded driver; Forms alerts are answered with OK and recorded.</summary>
        MyDashboardPage SignIn(Phone phone, string email = "driver@dranozo.test")
        {
            Xamarin.Forms.Platform.Android.PageAlerts.Shown.Clear();
            Xamarin.Forms.Platform.Android.PageAlerts.Answers.Clear();
            var login = phone.Start().WaitFor<LoginPage>();
            login.FindByName<Entry>("entryUsername").Text = email;
            login.FindByName<Entry>("entryPassword").Text = "Passw0rd!";
            login.FindByName<Button>("btnLogin").SendClicked();
            return phone.WaitFor<MyDashboardPage>();
        }

        /// <summary>Taps the side-menu row that shows the given text.</summary>
        static void TapMenu(string text)
        {
            var nav = (NavigationPage)Application.Current.MainPage;
            var master = ((FlyoutPage)nav.RootPage).Flyout;
            var row = master.Descendants().OfType<Layout>().First(l => l.GestureRecognizers.OfType<TapGestureRecognizer>().Any()
                && l.Descendants().OfType<Label>().Any(x => x.Text == text));
            row.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(row);
        }

        [Fact]
        public void EditProfileSavesTheVehicleAndTheNewMobileNumberOnlyAfterItsCode()
        {
            using var phone = new Phone();
            SignIn(phone);
            ((Plugin.Media.HeadlessMedia)Plugin.Media.CrossMedia.Current).CameraPicture = Path.Combine(AppContext.BaseDirectory, "Resources", "drawable", "bank.png");
            TapMenu(DranoZo.Resx.AppResources.MenuEditProfile);
            var page = phone.WaitFor<EditProfilePage>();
            Android.OS.Looper.RunUntil(() => page.FindByName<Picker>("pickerVehicleColor").SelectedIndex > 0, TimeSpan.FromSeconds(5));
            var img = page.FindByName<Image>("Imgprofile");
            img.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(img);
            Android.OS.Looper.RunUntil(() => img.Source is FileImageSource f && f.File.Contains("DriverProfile"), TimeSpan.FromSeconds(5));
            var entries = page.Descendants().OfType<Entry>().ToList();
            var make = entries.Single(e => e.Text == "Toyota");
            make.Text = "";
            page.FindByName<Button>("btnUpdate").SendClicked();
            var layout = (StackLayout)make.Parent;
            Assert.EndsWith(string.Format(DranoZo.Resx.AppResources.FieldRequired, ""), ((Label)layout.Children[layout.Children.IndexOf(make) + 1]).Text);
            make.Text = "Honda";
            entries.Single(e => e.Keyboard == Keyboard.Telephone).Text = "(512) 555-0177";
            page.FindByName<Button>("btnUpdate").SendClicked();

            var verify = phone.WaitFor<VerifyPhoneNumberPage>();
            var driver = phone.Server.Data.Drivers.Single(d => d.Driverid == 1);
            Assert.Equal("Honda", driver.Vehicles[0].Make);
            Assert.False(string.IsNullOrEmpty(driver.ProfileImage));
            Assert.Equal("5125550101", driver.MobileNo);
            verify.FindByName<Entry>("entryAutoFillOTP").Text = phone.Server.LastOtp("1");
            verify.FindByName<Button>("btnProceed").SendClicked();
            phone.WaitFor<MyDashboardPage>();
            Assert.Equal("5125550177", driver.MobileNo);
        }

        static Switch SwitchOfRow(SettingViewPage page, string title)
        {
            var list = page.FindByName<ListView>("lstViewNotification");
            var items = ((System.Collections.IList)list.ItemsSource);
            var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            for (int i = 0; i < items.Count; i++)
            {
                var cell = (ViewCell)templated[i];
                if (cell.View.Descendants().OfType<Label>().Any(l => l.Text == title))
                    return cell.View.Descendants().OfType<Switch>().Single();
            }
            return null;
        }

        [Fact]
        public void NotificationSettingsLoadFromTheServerAndAToggleIsSavedThere()
        {
            using var phone = new Phone();
            SignIn(phone);
            TapMenu(DranoZo.Resx.AppResources.MenuSettings);
            var page = phone.WaitFor<SettingViewPage>();
            var peak = SwitchOfRow(page, "Peak hours");
            Assert.True(peak.IsVisible && peak.IsToggled);
            Assert.False(SwitchOfRow(page, "Banking").IsVisible);
            // The switches take changes once the page's loading indicator is gone.
            Android.OS.Looper.RunFor(TimeSpan.FromSeconds(1.1));
            Android.OS.Looper.RunUntil(() => !((HeadlessUserDialogs)UserDialogs.Instance).IsLoading, TimeSpan.FromSeconds(3));

            peak.IsToggled = false;
            var driver = phone.Server.Data.Drivers.Single(d => d.Driverid == 1);
            Assert.True(Android.OS.Looper.RunUntil(() => !driver.Notifications["peekNotify"], TimeSpan.FromSeconds(5)));

            Android.App.AndroidHost.PressBack();
            phone.WaitFor<MyDashboardPage>();
            TapMenu(DranoZo.Resx.AppResources.MenuSettings);
            Assert.False(SwitchOfRow(phone.WaitFor<SettingViewPage>(), "Peak hours").IsToggled);
        }

        /// <summary>The server's "NotifyDriver" push about open shifts, tapped in the tray.</summary>
        static void PushShifts()
        {
            Firebase.Messaging.FirebaseMessaging.Deliver(new Firebase.Messaging.RemoteMessage(new Dictionary<string, string>
            {
                ["title"] = "Shifts", ["message"] = "Book your shifts", ["ncd"] = "NotifyDriver",
            }));
            Android.OS.Looper.RunPending();
            Android.App.AndroidHost.NotificationManager.Tap(Android.App.AndroidHost.NotificationManager.Active.Last(n => n.Value.Text == "Book your shifts").Key);
        }

        /// <summary>The day cells of the booking page's day strip.</summary>
        static List<StackLayout> Days(TimeMangementPage page) => page.FindByName<StackLayout>("stkdateList").Descendants().OfType<StackLayout>()
            .Where(x => x.GestureRecognizers.OfType<TapGestureRecognizer>().Any()).ToList();


        [Fact]
        public void ShiftSlotPushOpensTheBookingPageWhereSlotsAreBookedAndCancelledWithinTheDailyMaximum()
        {
            using var phone = new Phone();
            SignIn(phone);
            PushShifts();
            var page = phone.WaitFor<TimeMangementPage>();
            Assert.True(Android.OS.Looper.RunUntil(() => Days(page).Count == 7, TimeSpan.FromSeconds(5)));

            // Tomorrow: three slots in the driver's first area; the server allows two a day.
            Tap(Days(page)[1]);
            var list = page.FindByName<ListView>("ListViewTimeSlot");
            var tomorrow = DateTime.Today.AddDays(1);
            Func<int, ViewCell> row = i => (ViewCell)((ITemplatedItemsView<Cell>)list).TemplatedItems[i];
            Func<int, string> status = i => row(i).View.FindByName<Label>("textTime").Text;
            var remaining = page.FindByName<Label>("textRemaingSlotCount");
            Assert.True(Android.OS.Looper.RunUntil(() => list.ItemsSource is System.Collections.IList l && l.Count == 3
                && ((DranoZo.Models.Slot)l[0]).StartDateTime.Date == tomorrow, TimeSpan.FromSeconds(5)));
            var mine = phone.Server.Data.Slots.Where(x => x.Date == tomorrow && x.AreaId == 101).OrderBy(x => x.Start).ToList();
            var alertsBefore = Xamarin.Forms.Platform.Android.PageAlerts.Shown.Count;
            for (int i = 0; i < 3; i++)
            {
                Tap(row(i).View.FindByName<StackLayout>("StackAction"));
                if (i < 2) Assert.True(Android.OS.Looper.RunUntil(() => mine[i].Bookings.Any(b => b.DriverId == 1) && status(i) == DranoZo.Resx.AppResources.BookingSlotConfirmed
                    && remaining.Text == (1 - i).ToString(), TimeSpan.FromSeconds(5)));
            }
            // The third is refused: by the app when it already counted two, else by the server.
            Assert.True(Android.OS.Looper.RunUntil(() => Xamarin.Forms.Platform.Android.PageAlerts.Shown.Count > alertsBefore, TimeSpan.FromSeconds(5)));
            Assert.Empty(mine[2].Bookings);

            var delete = row(0).View.FindByName<Image>("iconDelete");
            Assert.True(delete.IsVisible);
            Tap(delete);
            Assert.True(Android.OS.Looper.RunUntil(() => mine[0].Bookings.Count == 0 && status(0) == DranoZo.Resx.AppResources.BookingSlotAvailable, TimeSpan.FromSeconds(5)));
            Assert.Single(mine[1].Bookings);
        }

        [Fact]
        public void ConfigAndLookupsFromTheServerFillTheLocalTables()
        {
            using var phone = new Phone();
            SignIn(phone);
            var seed = phone.Server.Data.Seed;
            Android.OS.Looper.RunUntil(() => App.Database.ReturnReason.GetDataAsync().Result.Count == seed.ReturnReasons.Count
                && App.Database.Region.GetDataAsync().Result.Count == seed.Regions.Count, TimeSpan.FromSeconds(5));
            Assert.Equal(seed.ReturnReasons.Count, App.Database.ReturnReason.GetDataAsync().Result.Count);
            Assert.Equal(seed.States.Count, App.Database.State.GetDataAsync().Result.Count);
            Assert.Equal(seed.TimeZones.Count, App.Database.TimeZone.GetDataAsync().Result.Count);
            Assert.Equal(seed.Regions.Count, App.Database.Region.GetDataAsync().Result.Count);
            Assert.True(Android.OS.Looper.RunUntil(() => App.AppConfigSetting != null, TimeSpan.FromSeconds(5)));
            Assert.EndsWith("/pages/support", App.AppConfigSetting.SupportUrl);
        }

        [Fact]
        public void TheActionLogAndExceptionReportsReachTheServer()
        {
            using var phone = new Phone();
            SignIn(phone);
            var server = phone.Server.Data;
            Assert.True(Android.OS.Looper.RunUntil(() => server.MobileLogs.Any(l => l.Contains("LoginPageViewModel")), TimeSpan.FromSeconds(5)));
            Assert.DoesNotContain(App.Database.DriverActionLog.GetDataAsync().Result, l => (l.Message + l.ExtraInfo).Contains(App.CurrentDriver.DriverToken));   // the sign-in's token stays out of the log

            // A push whose order list is not JSON.
            Firebase.Messaging.FirebaseMessaging.Deliver(new Firebase.Messaging.RemoteMessage(new Dictionary<string, string>
            {
                ["title"] = "Orders", ["message"] = "New orders", ["ordr"] = "[{not json",
            }));
            Assert.True(Android.OS.Looper.RunUntil(() => server.Exceptions.Any(x => x.Contains("PushNotificationUtility")), TimeSpan.FromSeconds(5)));
        }

        [Fact]
        public void HelpOnTheDashboardAndSupportInTheMenuOpenTheSupportSite()
        {
            using var phone = new Phone();
            var dashboard = SignIn(phone);
            Xamarin.Essentials.Launcher.ClearOpened();
            Android.OS.Looper.RunUntil(() => App.AppConfigSetting != null, TimeSpan.FromSeconds(5));
            dashboard.Descendants().OfType<Button>().Single(b => b.ClassId == "Help").SendClicked();
            TapMenu(DranoZo.Resx.AppResources.MenuSupport);
            var support = new Uri(new Uri(phone.Server.Url), "pages/support");
            Assert.Equal(new[] { support, support }, Xamarin.Essentials.Launcher.Opened);
        }

        /// <summary>The server's "ConfirmSlot" push about the driver's slot, tapped in the tray.</summary>
        static void PushSlotPrompt(Phone phone, long slotId, int seconds)
        {
            var text = "Confirm your shift " + seconds;
            Firebase.Messaging.FirebaseMessaging.Deliver(new Firebase.Messaging.RemoteMessage(new Dictionary<string, string>
            {
                ["title"] = "Shift", ["message"] = text, ["ncd"] = "ConfirmSlot", ["tnr"] = seconds.ToString(), ["ptyp"] = "PreviousNight",
                ["sntyp"] = "Booked", ["slotids"] = slotId.ToString(), ["srng"] = "9:00 AM-1:00 PM", ["did"] = "1",
            }));
            Android.OS.Looper.RunPending();
            Android.App.AndroidHost.NotificationManager.Tap(Android.App.AndroidHost.NotificationManager.Active.Single(n => n.Value.Text == text).Key);
        }

        [Fact]
        public void ASlotPromptPushCountsDownAndSendsTheDriversConfirmationOrClosesUnanswered()
        {
            using var phone = new Phone();
            SignIn(phone);
            var slot = phone.Server.Data.Slots.First(x => x.Date == DateTime.Today.AddDays(1));
            slot.Bookings.Add(new DranoZoServer.SlotBooking { DriverBookingId = 1, DriverId = 1 });

            PushSlotPrompt(phone, slot.SlotId, 5);
            var popup = phone.WaitFor<ConfirmSchedule>();
            var labels = popup.Descendants().OfType<Label>().ToList();
            Assert.Contains(labels, l => l.Text == DranoZo.Resx.AppResources.ConfirmScheduleYouHaveBooked);
            Assert.Contains(popup.Descendants().OfType<ListView>().Single().ItemsSource.Cast<string>(), x => x == "09:00 AM - 01:00 PM");
            var progress = popup.Descendants().OfType<ProgressBar>().Single();
            Assert.True(Android.OS.Looper.RunUntil(() => progress.Progress < 0.9 && labels.Any(l => int.TryParse(l.Text, out var left) && left > 0 && left < 5), TimeSpan.FromSeconds(5)));
            popup.FindByName<Button>("btnConfirm").SendClicked();
            Assert.True(Android.OS.Looper.RunUntil(() => phone.Server.Data.SlotPromptResponses.Count == 1 && !(phone.Visible is ConfirmSchedule), TimeSpan.FromSeconds(5)));
            Assert.Contains("SaveDriverResponseForPreviousDayNotification", phone.Server.Data.SlotPromptResponses[0]);

            // Left unanswered, the prompt closes when its time is up and nothing is sent.
            PushSlotPrompt(phone, slot.SlotId, 1);
            phone.WaitFor<ConfirmSchedule>();
            Assert.True(Android.OS.Looper.RunUntil(() => !(phone.Visible is ConfirmSchedule), TimeSpan.FromSeconds(6)));
            Assert.Single(phone.Server.Data.SlotPromptResponses);
        }

        [Fact]
        public void AndroidServicesAnswerForThePushToneTheDeviceAddressAndTheStoredLanguage()
        {
            using var phone = new Phone();
            Xamarin.Essentials.SecureStorage.SetAsync("Language", "fr-CA").Wait();
            SignIn(phone);
            Assert.Equal("fr-CA", System.Globalization.CultureInfo.CurrentUICulture.Name);
            System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
            var device = phone.Server.Data.Devices.Single();
            Assert.True(System.Net.IPAddress.TryParse(System.Text.Json.JsonDocument.Parse(device).RootElement.GetProperty("ExtraInfo").GetString(), out _), device);

            Android.Media.MediaPlayer.Played.Clear();
            Firebase.Messaging.FirebaseMessaging.Deliver(new Firebase.Messaging.RemoteMessage(new Dictionary<string, string>
            {
                ["title"] = "News", ["message"] = "Hello drivers", ["ncd"] = "BulkSMS",
            }));
            Assert.True(Android.OS.Looper.RunUntil(() => Android.Media.MediaPlayer.Played.Any(x => x.EndsWith("spring.mp3")), TimeSpan.FromSeconds(3)));
        }

        [Fact]
        public void TheFileSaverWritesTheBytesAsGivenAndAFailedWriteReturnsNoFolder()
        {
            using var phone = new Phone();
            var saver = new DranoZo.Droid.CopyDocuments();
            var bytes = new byte[] { 0xFF, 0xD8, 1, 2, 3 };
            var folder = saver.SaveFile(bytes, "Docs", "a.bin", "", true).Result;
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(folder, "Docs", "a.bin")));

            Directory.CreateDirectory(Path.Combine(folder, "Docs", "taken"));   // the name is a folder already
            Assert.Null(saver.SaveFile(bytes, "Docs", "taken", "", true).Result);
        }

        [Fact]
        public void TheBootReceiverOnlyNotesTheBootAndStartsNothing()
        {
            using var phone = new Phone();
            var log = new StringWriter();
            var listener = new System.Diagnostics.TextWriterTraceListener(log);
            System.Diagnostics.Trace.Listeners.Add(listener);
            try
            {
                Android.App.AndroidHost.Reset();
                GC.KeepAlive(typeof(DranoZo.Droid.SplashActivity).Assembly); // the app is installed
                Android.App.AndroidHost.SendBroadcast(null, new Android.Content.Intent(Android.Content.Intent.ActionBootCompleted));
                Android.OS.Looper.RunPending();
                listener.Flush();
                Assert.Contains("Device bootup", log.ToString());
                Assert.Empty(Android.App.AndroidHost.BackStack);
                Assert.Empty(Android.App.AndroidHost.RunningServices);
            }
            finally { System.Diagnostics.Trace.Listeners.Remove(listener); }
        }

        [Fact]
        public void TheServerRefusesABookingOverTheDailyMaximumAndACancelAnsweredNoKeepsTheBooking()
        {
            using var phone = new Phone();
            SignIn(phone);
            PushShifts();
            var page = phone.WaitFor<TimeMangementPage>();
            var list = page.FindByName<ListView>("ListViewTimeSlot");
            var tomorrow = DateTime.Today.AddDays(1);
            var slots = phone.Server.Data.Slots.Where(x => x.Date == tomorrow && x.AreaId == 101).OrderBy(x => x.Start).ToList();
            Func<int, ViewCell> row = i => (ViewCell)((ITemplatedItemsView<Cell>)list).TemplatedItems[i];
            Assert.True(Android.OS.Looper.RunUntil(() => Days(page).Count == 7, TimeSpan.FromSeconds(5)));
            Tap(Days(page)[1]);
            Assert.True(Android.OS.Looper.RunUntil(() => list.ItemsSource is System.Collections.IList l && l.Count == 3 && ((DranoZo.Models.Slot)l[0]).StartDateTime.Date == tomorrow
                && page.FindByName<Label>("textRemaingSlotCount").Text == "2", TimeSpan.FromSeconds(5)));

            // Meanwhile the driver books two shifts of the day on another phone.
            var elsewhere = phone.Server.Data.Slots.Where(x => x.Date == tomorrow && x.AreaId == 102).Concat(slots.Skip(2)).ToList();
            foreach (var slot in elsewhere) slot.Bookings.Add(new DranoZoServer.SlotBooking { DriverBookingId = slot.SlotId, DriverId = 1 });
            Tap(row(1).View.FindByName<StackLayout>("StackAction"));
            Assert.True(Android.OS.Looper.RunUntil(() => Xamarin.Forms.Platform.Android.PageAlerts.Shown.Contains("You can book at most 2 slots a day."), TimeSpan.FromSeconds(5)));
            Assert.Empty(slots[1].Bookings);

            // The shift booked elsewhere shows as booked; its cancel is answered "No".
            Tap(Days(page)[1]);
            Assert.True(Android.OS.Looper.RunUntil(() => row(2).View.FindByName<Label>("textTime").Text == DranoZo.Resx.AppResources.BookingSlotConfirmed, TimeSpan.FromSeconds(5)));
            Xamarin.Forms.Platform.Android.PageAlerts.Answers.Enqueue(false);
            Tap(row(2).View.FindByName<Image>("iconDelete"));
            Android.OS.Looper.RunFor(TimeSpan.FromSeconds(0.3));
            Assert.Single(slots[2].Bookings);
        }

        [Fact]
        public void ShiftsAreRefusedToAnIncompleteProfile()
        {
            using var phone = new Phone();
            var driver = phone.Server.Data.Drivers.Single(d => d.Driverid == 3);
            driver.Vehicles.Clear();
            SignIn(phone, driver.Email);
            PushShifts();
            Assert.True(Android.OS.Looper.RunUntil(() => Xamarin.Forms.Platform.Android.PageAlerts.Shown.Contains(DranoZo.Resx.AppResources.MissingProfileInfoBookSlots), TimeSpan.FromSeconds(5)));
            Assert.IsType<MyDashboardPage>(phone.Visible);
        }

        [Fact]
        public void ASignInOnAnotherPhoneSignsThisOneOutWhenItOpensTheShifts()
        {
            using var phone = new Phone();
            SignIn(phone);
            phone.Server.Data.IssueToken(phone.Server.Data.Drivers.Single(d => d.Driverid == 1));
            PushShifts();
            phone.WaitFor<LoginPage>();
            Assert.Contains(DranoZo.Resx.AppResources.TokenExpiredMessage, Xamarin.Forms.Platform.Android.PageAlerts.Shown);
        }

        [Fact]
        public void TheChatIconAfterADeliveryOpensTheChatPageForTheJob()
        {
            using var phone = new Phone();
            Slide(phone.SignInAndAcceptJob("501"));
            var pickup = Next<JobPickUpPage>(phone);
            Slide(pickup);
            Android.OS.Looper.RunUntil(() => phone.Server.Data.Job(501).ArrivedAtStore && !Phone.Loading, TimeSpan.FromSeconds(5));
            foreach (var box in pickup.Descendants().OfType<CheckBox>()) box.IsChecked = true;
            Slide(pickup);
            Slide(Next<OrderDetailsPage>(phone));
            var drop = Next<OrderDropConfirmationPage>(phone);
            drop.Descendants().OfType<SignaturePad.Forms.SignaturePadView>().First().AddStroke(new[] { new Point(1, 1), new Point(40, 20), new Point(80, 5) });
            Slide(drop, 1);
            var icon = Next<ThankYouPage>(phone).Descendants().OfType<Image>().Single(i => i.Source is FileImageSource f && f.File == "icon_chat.png");
            icon.GestureRecognizers.OfType<TapGestureRecognizer>().Single().SendTapped(icon);

            var web = phone.WaitFor<FreshChatPage>().FindByName<WebView>("freshChatWebViewWithScrollview");
            var job = phone.Server.Data.Job(501);
            var url = ((UrlWebViewSource)web.Source).Url;
            Assert.StartsWith(phone.Server.Url.TrimEnd('/') + "/pages/chat?driverId=1&", url);
            Assert.Contains(job.Orders, o => url.Contains("&jobId=501&orderId=" + o.OrderId + "&"));
            DranoZo.Services.UpdateDriverLocationBeconTimer.Instance.StopLocationBeconTimer();
        }
    }
}
