using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.OS;
using DranoZo.Resx;
using DranoZo.View;
using DranoZo.ViewPages;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Internals;
using Xunit;
using static DranoZo.Tests.Ui;

namespace DranoZo.Tests
{
    /// <summary>J26-J29: earnings, cash-out, payout set-up with Stripe tokens, debit card, identity document.</summary>
    public class EarningsJobTests
    {
        Phone phone;

        /// <summary>Starts the program and signs the seeded driver in; the test disposes the phone.</summary>
        Phone SignIn()
        {
            phone = new Phone();
            var login = phone.Start().WaitFor<LoginPage>();
            login.FindByName<Entry>("entryUsername").Text = "driver@dranozo.test";
            login.FindByName<Entry>("entryPassword").Text = "Passw0rd!";
            login.FindByName<Button>("btnLogin").SendClicked();
            phone.WaitFor<MyDashboardPage>();
            return phone;
        }

        T Shown<T>(double seconds = 10) where T : Page => phone.WaitFor<T>(seconds);

        static IEnumerable<Xamarin.Forms.View> Views(Xamarin.Forms.View root)
        {
            yield return root;
            var kids = root is Layout<Xamarin.Forms.View> l ? l.Children : root is ContentView c && c.Content != null ? new[] { c.Content } : root is ScrollView sv && sv.Content != null ? new[] { sv.Content } : Array.Empty<Xamarin.Forms.View>();
            foreach (var k in kids) foreach (var v in Views(k)) yield return v;
        }


        static void TapMenu(string text)
        {
            var menu = (MenuPage)((NavigationPage)Application.Current.MainPage).RootPage;
            Tap(Views(((ContentPage)menu.Master).Content).OfType<StackLayout>()
                .First(s => s.GestureRecognizers.Count > 0 && Views(s).OfType<Label>().Any(l => l.Text == text)));
        }

        static string Text(Page page, string name) => page.FindByName<Label>(name).Text;

        static readonly System.Globalization.CultureInfo Inv = System.Globalization.CultureInfo.InvariantCulture;
        static string Money(double amount) => "$" + amount.ToString("0.00", Inv);

        /// <summary>The texts of a list's only row, as its cell shows them.</summary>
        static string[] Row(Page page, string list) =>
            Views(((ViewCell)((ITemplatedItemsView<Cell>)page.FindByName<ListView>(list)).TemplatedItems.Single()).View).OfType<Label>().Select(l => l.Text).ToArray();

        [Fact]
        public void EarningsShowTheServersWeekNavigateWeeksAndCashOutPaysTheUnpaidBalance()
        {
            using var signedIn = SignIn();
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
            var store = data.Store(job.StoreId);
            double miles = 0, lat = store.Latitude, lon = store.Longitude;   // store, then each drop-off in turn
            foreach (var o in job.Orders) { miles += Xamarin.Essentials.Location.CalculateDistance(lat, lon, o.Latitude, o.Longitude, Xamarin.Essentials.DistanceUnits.Miles); lat = o.Latitude; lon = o.Longitude; }
            double fee = job.Orders.Sum(o => o.Fee), tip = job.Orders.Sum(o => o.Tip), extra = job.Orders.Sum(o => o.Extra) + job.PeakHourBonus;   // 501's fees are above its guarantee rate
            Assert.Equal(new[] { store.BrandName, $"{job.DeliveredAt.Value.ToLocalTime():h:mm tt} · {miles.ToString("0.0", Inv)} mi",
                AppResources.Delivery, Money(fee), AppResources.EarningsTips, Money(tip), AppResources.EarningsExtras, Money(extra), Money(fee + tip + extra) }, Row(page, "listDelInfo"));

            Tap(page.FindByName<Image>("leftArrow"));
            Looper.RunUntil(() => Text(page, "lblWeekTotalAmount") == "$12.00", TimeSpan.FromSeconds(5));
            Assert.Equal("$12.00", Text(page, "lblWeekTotalAmount"));
            var lastMonday = DateTime.Today.AddDays(-7 - ((int)DateTime.Today.DayOfWeek + 6) % 7);   // weeks start on Monday
            Assert.StartsWith(lastMonday.ToString("MMM dd", System.Globalization.CultureInfo.InvariantCulture), Text(page, "lblWeekTitle"));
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
            Assert.Contains("$29.00", PageAlerts.Shown.Single());
            Assert.True(page.FindByName<StackLayout>("listStack_StripePayouts").IsVisible);
            Assert.Equal(new[] { paid.PayOutInfo, paid.PayOutDateTime.ToLocalTime().ToString("MMM dd, yyyy h:mm tt", Inv), Money(paid.Amount), paid.Status }, Row(page, "listStripePayouts"));
            Assert.IsType<EarningsPage>(phone.Visible);
        }

        static Button ButtonText(Page page, string text) => Views(page is ContentPage cp ? cp.Content : ((Rg.Plugins.Popup.Pages.PopupPage)page).Content).OfType<Button>().First(b => b.Text == text);

        [Fact]
        public void PayoutSetUpSendsStripeTokensToTheServerAndEditsBoth()
        {
            using var signedIn = SignIn();
            TapMenu(AppResources.MenuPayment);
            var setup = Shown<PaymentSetUpPage>();
            setup.FindByName<Button>("btnSetUpBankAccount").SendClicked();
            var info = Shown<YourBankInfo>();
            info.FindByName<Entry>("entFirstName").Text = "Dana";
            info.FindByName<Entry>("entLastName").Text = "Reyes";
            info.FindByName<Entry>("entSSN").Text = "123456789";
            info.FindByName<Entry>("entAddress").Text = "700 Lavaca St";
            info.FindByName<Entry>("entCity").Text = "Austin";
            info.FindByName<Entry>("entPostalCode").Text = "78701";
            var state = info.FindByName<Picker>("pkrState");
            Looper.RunUntil(() => state.ItemsSource?.Count > 0, TimeSpan.FromSeconds(5));
            state.SelectedIndex = 0;
            Tap((Xamarin.Forms.View)info.FindByName<Label>("lblDOB").Parent);
            var date = Shown<DateDropDownPickerPopUp>();
            date.FindByName<Picker>("YearPicker").SelectedItem = "1990";
            ButtonText(date, "Set").SendClicked();
            Looper.RunPending();
            Tap(info.FindByName<Image>("imgTermsAndCondition"));
            info.FindByName<Button>("btnNext").SendClicked();
            var bank = Shown<AddBankAccountPage>();
            bank.FindByName<Entry>("entName").Text = "Dana Reyes";
            bank.FindByName<Entry>("entRoutingNumber").Text = "110000000";
            bank.FindByName<Entry>("entAccountNumber").Text = "000123456789";
            bank.FindByName<Entry>("entCnfrmAccountNumber").Text = "000123456789";
            bank.FindByName<Button>("btnSubmit").SendClicked();
            setup = Shown<PaymentSetUpPage>();
            var payout = phone.Server.Data.Driver(1).Payout;
            Assert.StartsWith("acct_", payout.StripeAccountId);
            Assert.Equal("6789", payout.BankLast4);
            Assert.True(phone.Server.Data.StripeTokens[payout.AccountToken].Used);
            Assert.True(phone.Server.Data.StripeTokens[payout.BankToken].Used);
            Assert.Equal("6789", payout.SSNLast4);
            Assert.True(setup.FindByName<Button>("btnEditBankAccount").IsVisible);

            setup.FindByName<Button>("btnEditBankAccount").SendClicked();
            var account = Shown<AccountInfo>();
            Assert.Equal("Austin", Text(account, "txtCity"));
            account.FindByName<Button>("btnEditInfo").SendClicked();
            var edit = Shown<EditYourInfo>();
            edit.FindByName<Entry>("entCity").Text = "Round Rock";
            var editState = edit.FindByName<Picker>("pkrState");
            Looper.RunUntil(() => editState.ItemsSource?.Count > 0, TimeSpan.FromSeconds(5));
            editState.SelectedIndex = 0;
            edit.FindByName<Button>("btnNext").SendClicked();
            account = Shown<AccountInfo>();
            account.FindByName<Button>("btnEditBank").SendClicked();
            var editBank = Shown<EditBankAccountInfo>();
            editBank.FindByName<Entry>("entAccountHolder").Text = "Xavier Reyes";   // a name with a capital X
            editBank.FindByName<Entry>("entAccountNumber").Text = "000999888777";
            editBank.FindByName<Entry>("entCnfrmAccountNumber").Text = "000999888777";
            var maskedAlerts = new List<string>();   // alerts shown under the loading mask
            MessagingCenter.Subscribe<Page, AlertArguments>(maskedAlerts, Page.AlertSignalName, (_, alert) => { if (Phone.Loading) maskedAlerts.Add(alert.Message); });
            editBank.FindByName<Button>("btnSubmit").SendClicked();
            account = Shown<AccountInfo>();
            Assert.Empty(maskedAlerts);
            Assert.DoesNotContain(Application.Current.MainPage.Navigation.NavigationStack, p => p is EditYourInfo || p is EditBankAccountInfo);
            Assert.Equal("Round Rock", payout.City);
            Assert.Equal("6789", payout.SSNLast4);   // the edit left the SSN as it was
            Assert.Equal("8777", payout.BankLast4);
            Assert.Equal("Xavier Reyes", payout.BankHolderName);
            Assert.True(Looper.RunUntil(() => Text(account, "txtAccountHolder") == "Xavier Reyes", TimeSpan.FromSeconds(5)));
        }

        AddDebitDetailsPage OpenAddDebitCard()
        {
            phone.Server.Data.Driver(1).Payout.StripeAccountId = "acct_1";   // bank payout set up before
            TapMenu(AppResources.MenuPayment);
            Shown<PaymentSetUpPage>().FindByName<Button>("btnSetUpInstantPay").SendClicked();
            return Shown<AddDebitDetailsPage>();
        }

        void EnterCard(AddDebitDetailsPage page, string number, string month, string year)
        {
            page.FindByName<Entry>("entNameOnCard").Text = "Dana Reyes";
            page.FindByName<Entry>("entCardNumber").Text = number;
            page.FindByName<Entry>("entMonth").Text = month;
            page.FindByName<Entry>("entYear").Text = year;
            page.FindByName<Entry>("entSecurityCode").Text = "123";
            page.FindByName<Button>("btnSubmit").SendClicked();
            Looper.RunFor(TimeSpan.FromMilliseconds(300));
        }

        [Fact]
        public void InstantPayDebitCardIsSavedAndACreditCardShowsInvalidCard()
        {
            using var signedIn = SignIn();
            var page = OpenAddDebitCard();
            var nextYear = (DateTime.Today.Year + 1) % 100;

            EnterCard(page, "5555555555554444", "12", nextYear.ToString("00"));   // a credit card
            var invalid = Shown<InvalidCardPopUp>();
            Assert.Contains("debit card", Text(invalid, "lblInfo"));
            Assert.Equal("", phone.Server.Data.Driver(1).Payout.CardId);
            invalid.FindByName<Button>("btnDissmiss").SendClicked();
            Looper.RunPending();

            EnterCard(page, "4000056655665556", DateTime.Today.ToString("MM"), DateTime.Today.ToString("yy"));   // it expires at this month's end
            var setup = Shown<PaymentSetUpPage>();
            var payout = phone.Server.Data.Driver(1).Payout;
            Assert.Equal("5556", payout.CardLast4);
            Assert.Equal(DateTime.Today.Month.ToString(), payout.CardMonth);
            Assert.True(setup.FindByName<Button>("btnEditInstantPay").IsVisible);
        }

        [Fact]
        public void DebitCardWithABadMonthPastExpiryOrMaskedNumberIsRefusedBeforeStripe()
        {
            using var signedIn = SignIn();
            var page = OpenAddDebitCard();
            EnterCard(page, "4000056655665556", "13", "40");
            EnterCard(page, "4000056655665556", "01", DateTime.Today.AddYears(-1).ToString("yy"));
            EnterCard(page, "XXXX XXXX XXXX 5556", "12", "40");
            Assert.Equal(new[] { AppResources.ValidMonthError, AppResources.ExpirationDateError, AppResources.EnterCorrectValueError }, PageAlerts.Shown);
            Assert.Empty(phone.Server.Data.StripeTokens);
        }

        [Fact]
        public void IdentityDocumentFromTheCameraIsUploadedAndTheMenuShows()
        {
            using var signedIn = SignIn();
            var payout = phone.Server.Data.Driver(1).Payout;
            payout.StripeAccountId = "acct_1"; payout.VerificationStatus = "unverified";
            ((Plugin.Media.HeadlessMedia)Plugin.Media.CrossMedia.Current).CameraPicture =
                System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", "drawable", "drivers_license.png");

            TapMenu(AppResources.MenuPayment);
            Shown<VerifyBankingPopup>().FindByName<Button>("btnScanCard").SendClicked();
            var proof = Shown<StripeVerificationProofPage>();
            Looper.RunUntil(() => proof.FindByName<Image>("ImgDriversLicense").Source != null, TimeSpan.FromSeconds(5));
            proof.FindByName<Button>("btnSubmit").SendClicked();
            Shown<MyDashboardPage>();

            Assert.True(payout.HasDocument);
            Assert.Equal("verified", payout.VerificationStatus);
            Assert.Single(phone.Server.Data.Images.Keys, k => k.Contains("document"));
            Assert.Equal(new[] { "Your document has been uploaded." }, PageAlerts.Shown);
        }

        [Fact]
        public void PersonalInfoNeedsANineDigitSsnADateOfBirthAStateAndTheTermsBeforeStripe()
        {
            using var signedIn = SignIn();
            TapMenu(AppResources.MenuPayment);
            Shown<PaymentSetUpPage>().FindByName<Button>("btnSetUpBankAccount").SendClicked();
            var info = Shown<YourBankInfo>();
            foreach (var (name, text) in new[] { ("entFirstName", "Dana"), ("entLastName", "Reyes"), ("entSSN", "12345678"), ("entAddress", "700 Lavaca St"), ("entCity", "Austin"), ("entPostalCode", "78701") })
                info.FindByName<Entry>(name).Text = text;
            var next = info.FindByName<Button>("btnNext");
            next.SendClicked();
            info.FindByName<Entry>("entSSN").Text = "123456789";
            next.SendClicked();
            Tap((Xamarin.Forms.View)info.FindByName<Label>("lblDOB").Parent);
            var date = Shown<DateDropDownPickerPopUp>();
            date.FindByName<Picker>("YearPicker").SelectedItem = "1990";
            ButtonText(date, "Set").SendClicked();
            Looper.RunPending();
            next.SendClicked();
            var state = info.FindByName<Picker>("pkrState");
            Looper.RunUntil(() => state.ItemsSource?.Count > 0, TimeSpan.FromSeconds(5));
            state.SelectedIndex = 0;
            next.SendClicked();
            Looper.RunPending();

            Assert.Equal(new[] { AppResources.SSNError, AppResources.DateOfBirthError, AppResources.SelectedStateError, AppResources.AcceptTermsAndConditionsError }, PageAlerts.Shown);
            Assert.Empty(phone.Server.Data.StripeTokens);
            Assert.Equal("", phone.Server.Data.Driver(1).Payout.StripeAccountId);
        }
    }
}