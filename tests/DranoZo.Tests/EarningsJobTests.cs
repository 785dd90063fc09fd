using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.OS;
using DranoZo.Resx;
using DranoZo.View;
using DranoZo.ViewPages;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xunit;

namespace DranoZo.Tests
{
    /// <summary>J26-J29: earnings, cash-out, payout set-up with Stripe tokens, debit card, identity document.</summary>
    public class EarningsJobTests : IDisposable
    {
        readonly Phone phone;
        readonly List<string> alerts = new List<string>();

        public EarningsJobTests()
        {
            phone = new Phone();
            // The Android platform shows each DisplayAlert as a dialog; here the user reads it and
            // presses its accept button (see Shown<T> for why pages are marked as rendered).
            MessagingCenter.Subscribe<Page, AlertArguments>(this, "Xamarin.SendAlert", (p, a) => { alerts.Add(a.Message); a.SetResult(true); });
            var login = phone.Start().WaitFor<LoginPage>();
            login.FindByName<Entry>("entryUsername").Text = "driver@dranozo.test";
            login.FindByName<Entry>("entryPassword").Text = "Passw0rd!";
            login.FindByName<Button>("btnLogin").SendClicked();
            phone.WaitFor<MyDashboardPage>();
        }

        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, "Xamarin.SendAlert");
            phone.Dispose();
        }

        static readonly PropertyInfo PlatformEnabled = typeof(VisualElement).GetProperty("IsPlatformEnabled", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// Waits for page T and does what the Android renderers do when it comes on screen: the
        /// page (and the main page that shows alerts) get a platform, and the page appears.
        /// </summary>
        T Shown<T>(double seconds = 10) where T : Page
        {
            var page = phone.WaitFor<T>(seconds);
            PlatformEnabled.SetValue(Application.Current.MainPage, true);
            PlatformEnabled.SetValue(page, true);
            ((IPageController)page).SendAppearing();
            Looper.RunPending();
            return page;
        }

        static IEnumerable<Xamarin.Forms.View> Views(Xamarin.Forms.View root)
        {
            yield return root;
            var kids = root is Layout<Xamarin.Forms.View> l ? l.Children : root is ContentView c && c.Content != null ? new[] { c.Content } : root is ScrollView sv && sv.Content != null ? new[] { sv.Content } : Array.Empty<Xamarin.Forms.View>();
            foreach (var k in kids) foreach (var v in Views(k)) yield return v;
        }

        static void Tap(Xamarin.Forms.View v) => ((TapGestureRecognizer)v.GestureRecognizers[0]).SendTapped(v);

        static void TapMenu(string text)
        {
            var menu = (MenuPage)((NavigationPage)Application.Current.MainPage).RootPage;
            Tap(Views(((ContentPage)menu.Master).Content).OfType<StackLayout>()
                .First(s => s.GestureRecognizers.Count > 0 && Views(s).OfType<Label>().Any(l => l.Text == text)));
        }

        static string Text(Page page, string name) => page.FindByName<Label>(name).Text;

        [Fact]
        public void EarningsShowTheServersWeekNavigateWeeksAndCashOutPaysTheUnpaidBalance()
        {
            var data = phone.Server.Data;
            data.Jobs.Single(j => j.JobId == 490).DeliveredAt = DateTime.UtcNow.AddDays(-7);
            var job = data.Jobs.Single(j => j.JobId == 501);
            job.DriverId = 1; job.JobStatus = "delivered"; job.DeliveredAt = DateTime.UtcNow;
            foreach (var o in job.Orders) o.Status = "delivered";
            var payout = data.Driver(1).Payout;
            payout.StripeAccountId = "acct_1"; payout.CardId = "card_1"; payout.CardBrand = "Visa"; payout.CardLast4 = "4242";

            TapMenu(AppResources.MenuEarnings);
            var page = Shown<EarningsPage>();
            Assert.Equal("$18.00", Text(page, "lblWeekTotalAmount"));   // 501: fees 11, tips 5, peak bonus 2
            Assert.Equal("$5.00", Text(page, "valueDelTips"));
            Assert.Equal("1", Text(page, "valueWeekDeliveries"));
            var days = Views(page.FindByName<StackLayout>("BarChatLayout")).OfType<Label>().Where(l => l.GestureRecognizers.Count > 0).ToList();
            Assert.Equal(7, days.Count);
            Tap(days.Single(l => l.Text == DateTime.Today.ToString("ddd").ToUpper()));   // today's bar: its deliveries
            Looper.RunUntil(() => page.FindByName<StackLayout>("listStack").IsVisible, TimeSpan.FromSeconds(5));
            Assert.Single(page.FindByName<ListView>("listDelInfo").ItemsSource.Cast<object>());

            Tap(page.FindByName<Image>("leftArrow"));
            Looper.RunUntil(() => Text(page, "lblWeekTotalAmount") == "$12.00", TimeSpan.FromSeconds(5));
            Assert.Equal("$12.00", Text(page, "lblWeekTotalAmount"));
            Assert.Contains(DateTime.Today.AddDays(-7).ToString("MMM dd", System.Globalization.CultureInfo.InvariantCulture), Text(page, "lblWeekTitle"));
            Tap(page.FindByName<Image>("RightArrow"));
            Looper.RunUntil(() => Text(page, "lblWeekTotalAmount") == "$18.00", TimeSpan.FromSeconds(5));

            var cashOut = page.FindByName<Button>("btnCashOut");
            Assert.True(cashOut.IsVisible);
            Assert.Equal(AppResources.EarninigsCashOut + " $30.00", cashOut.Text);
            cashOut.SendClicked();
            Shown<ConfirmPayoutPopupPage>().FindByName<Button>("btnCashOut").SendClicked();
            Looper.RunUntil(() => !cashOut.IsVisible, TimeSpan.FromSeconds(5));

            var paid = Assert.Single(data.Driver(1).Payouts);
            Assert.Equal(29, paid.Amount);   // unpaid 30 less the instant payout fee of 1
            Assert.Contains("$29.00", alerts.Single());
            Assert.True(page.FindByName<StackLayout>("listStack_StripePayouts").IsVisible);
            Assert.IsType<EarningsPage>(phone.Visible);
        }
    }
}
