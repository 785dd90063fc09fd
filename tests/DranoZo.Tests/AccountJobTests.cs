using System;
using System.Linq;
using Android.App;
using Android.Gms.Auth.Api.Phone;
using Android.OS;
using DranoZo.View;
using DranoZo.ViewPages;
using Firebase.Messaging;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static DranoZo.Tests.Ui;
using Application = Xamarin.Forms.Application;
using R = DranoZo.Resx.AppResources;

namespace DranoZo.Tests
{
    /// <summary>Start-up, sign-in and account jobs (J01-J08, J35, A01, A05), driven through the pages.</summary>
    public class AccountJobTests
    {
        const string Password = "Passw0rd!";
        const string LettersOnly = "Password have at least one character and number";

        static bool Until(Func<bool> condition, double seconds = 10) => Looper.RunUntil(condition, TimeSpan.FromSeconds(seconds));

        /// <summary>Waits, as a person must, until the loading mask that blocks the screen is gone.</summary>
        static void Idle() => Until(() => !((Acr.UserDialogs.HeadlessUserDialogs)Acr.UserDialogs.UserDialogs.Instance).IsLoading);


        /// <summary>Once the page's loading mask is gone, types the credentials and presses Login.</summary>
        static void Login(LoginPage login, string email, string password)
        {
            Idle();
            login.FindByName<Entry>("entryUsername").Text = email;
            login.FindByName<Entry>("entryPassword").Text = password;
            login.FindByName<Button>("btnLogin").SendClicked();
        }

        static MyDashboardPage SignIn(Phone phone, string email = "driver@dranozo.test")
        {
            Login(phone.Start().WaitFor<LoginPage>(), email, Password);
            var dashboard = phone.WaitFor<MyDashboardPage>();
            Until(() => dashboard.FindByName<Switch>("switchChangeDriverStatus").IsEnabled);   // its first load is done
            Idle();
            return dashboard;
        }

        /// <summary>Taps the side-menu row that shows the given text.</summary>
        static void TapMenu(string text)
        {
            Idle();
            var menu = (FlyoutPage)((NavigationPage)Application.Current.MainPage).RootPage;
            Tap(menu.Flyout.Descendants().OfType<Layout>().First(l => l.GestureRecognizers.Count > 0 && l.Descendants().OfType<Label>().Any(x => x.Text == text)));
        }

        static bool Alerted(string message) => Until(() => PageAlerts.Shown.Contains(message));

        [Fact]
        public void J01_A01_ANotificationTapThatColdStartsTheAppIsHandledOnTheDashboard()
        {
            using var phone = new Phone();
            SignIn(phone);
            AndroidHost.RemoveTask();
            FirebaseMessaging.Deliver(new RemoteMessage(new System.Collections.Generic.Dictionary<string, string> { ["ncd"] = "BulkSMS", ["title"] = "News", ["message"] = "Stores close early today." }));
            Assert.True(Until(() => AndroidHost.NotificationManager.Active.Count > 0, 3));
            Assert.Empty(AndroidHost.BackStack);

            AndroidHost.NotificationManager.Tap(AndroidHost.NotificationManager.Active.Keys.Last());

            phone.WaitFor<MyDashboardPage>();
            Assert.True(Alerted("Stores close early today."));
            Assert.Null(App.NotificationMessageInfo);
        }

        [Fact]
        public void J02_SignInStoresTheDriverAndConfigTellsTheServerAndOpensTheMenu()
        {
            using var phone = new Phone();
            SignIn(phone);

            var stored = App.Database.Driver.GetCurrentDataAsync().Result;
            Assert.Equal(1, phone.Server.Data.Tokens[stored.DriverToken]);
            Assert.Equal(phone.Server.Url + "pages/register", App.AppConfigSetting.MobileSignUpUrl);
            Assert.Contains(phone.Server.Data.DriverEvents, e => (string)e["EventName"] == "driverlogin" && Convert.ToInt32(e["DriverId"]) == 1);
            var menu = (MenuPage)((NavigationPage)Application.Current.MainPage).RootPage;
            Assert.Contains(menu.Flyout.Descendants().OfType<Label>(), l => l.Text == R.MenuHiText + " Dana Reyes");
        }

        [Fact]
        public void J02_EmptyFieldsAreRequiredOnThePageAndAWrongPasswordShowsTheServersMessage()
        {
            using var phone = new Phone();
            var login = phone.Start().WaitFor<LoginPage>();
            Login(login, "", "");
            Looper.RunFor(TimeSpan.FromMilliseconds(200));
            Assert.Equal(string.Format(R.FieldRequired, R.LoginUserName), login.FindByName<Label>("textUsernameError").Text);
            Assert.Equal(string.Format(R.FieldRequired, R.LoginPassword), login.FindByName<Label>("textError").Text);
            Assert.Empty(PageAlerts.Shown);

            Login(login, "driver@dranozo.test", "Passw0rd?");
            Assert.True(Alerted("The e-mail or password is incorrect."));
            Assert.IsType<LoginPage>(phone.Visible);
            Assert.Empty(phone.Server.Data.Tokens);
        }

        [Fact]
        public void J03_A05_ANewDriverVerifiesThePhoneWithTheSmsCodeAndIsSignedIn()
        {
            using var phone = new Phone();
            const string email = "new.driver@dranozo.test";
            Login(phone.Start().WaitFor<LoginPage>(), email, Password);
            var verify = phone.WaitFor<VerifyPhoneNumberPage>();
            var entry = verify.FindByName<Entry>("entryAutoFillOTP");
            var first = phone.Server.LastOtp(email);
            Assert.NotNull(first);

            // A wrong code is refused and the entry is cleared.
            entry.Text = first == "0000" ? "1111" : "0000";
            verify.FindByName<Button>("btnProceed").SendClicked();
            Assert.True(Alerted("The verification code is invalid or has expired."));
            Assert.True(Until(() => entry.Text == ""));
            Assert.Equal("new", phone.Server.Data.Driver(2).Status);

            // Resend: a new SMS, which the SMS retriever fills in.
            Tap(verify.FindByName<Label>("textResendOTP"));
            Assert.True(Until(() => phone.Server.Data.Otps.Count(o => o.DriverId == 2) == 1 && PageAlerts.Shown.Count(m => m == "A verification code has been sent to your mobile number.") == 2));
            var code = phone.Server.LastOtp(email);
            SmsRetriever.DeliverSms("Thank you for registering on DranoZo, your activation code is " + code);
            Assert.True(Until(() => entry.Text == code));
            verify.FindByName<Button>("btnProceed").SendClicked();

            phone.WaitFor<EditProfilePage>();
            Assert.Equal("active", phone.Server.Data.Driver(2).Status);
            Assert.Contains(phone.Server.Data.DriverEvents, e => (string)e["EventName"] == "driverlogin" && Convert.ToInt32(e["DriverId"]) == 2);
            Assert.Equal(2, App.Database.Driver.GetCurrentDataAsync().Result.Driverid);
        }

        [Fact]
        public void J04_BecomeADriverOpensTheConfiguredSignUpPageInItsPopup()
        {
            using var phone = new Phone();
            App.AppConfigSetting = null; // a fresh process has loaded no settings yet
            var login = phone.Start().WaitFor<LoginPage>();
            Tap(login.FindByName<Label>("textSignUp"));
            var popup = phone.WaitFor<SignUpWebView>();
            Assert.Equal(phone.Server.Url + "pages/register", ((UrlWebViewSource)popup.FindByName<WebView>("WebSignUp").Source).Url);

            Tap(popup.FindByName<Image>("ImgClose"));
            phone.WaitFor<LoginPage>();
        }

        /// <summary>"Forgot password" on the login page for the seed driver: the page that asks for the SMS code.</summary>
        static VerifyPhoneNumberPage ForgotPassword(Phone phone)
        {
            Tap(phone.Start().WaitFor<LoginPage>().FindByName<Label>("textForgotPassword"));
            var forgot = phone.WaitFor<ForgotPasswordPage>();
            forgot.FindByName<Entry>("entryEmail").Text = "driver@dranozo.test";
            forgot.FindByName<Button>("btnSubmit").SendClicked();
            return phone.WaitFor<VerifyPhoneNumberPage>();
        }

        [Fact]
        public void J05_A05_AForgottenPasswordIsResetWithTheSmsCodeAndOnlyTheNewOneSignsIn()
        {
            using var phone = new Phone();
            var verify = ForgotPassword(phone);
            SmsRetriever.DeliverSms("Your password reset activation code is " + phone.Server.LastOtp("1"));
            Assert.True(Until(() => verify.FindByName<Button>("btnProceed").IsVisible));
            verify.FindByName<Button>("btnProceed").SendClicked();

            var reset = phone.WaitFor<ResetPasswordPage>();
            reset.FindByName<Entry>("entryPassword").Text = "N3wSecret";
            reset.FindByName<Entry>("entryConfirmPassword").Text = "N3wSecret";
            reset.FindByName<Button>("btnSubmit").SendClicked();
            var login = phone.WaitFor<LoginPage>();
            Assert.Contains("Your password has been reset. Please sign in.", PageAlerts.Shown);

            Login(login, "driver@dranozo.test", Password);
            Assert.True(Alerted("The e-mail or password is incorrect."));
            Login(login, "driver@dranozo.test", "N3wSecret");
            phone.WaitFor<MyDashboardPage>();
        }

        [Fact]
        public void J05_AWrongCodeAWeakPasswordAndAMismatchedConfirmationAreRefused()
        {
            using var phone = new Phone();
            var verify = ForgotPassword(phone);
            var code = phone.Server.LastOtp("1");
            verify.FindByName<Entry>("entryAutoFillOTP").Text = code == "0000" ? "1111" : "0000";
            verify.FindByName<Button>("btnProceed").SendClicked();
            Assert.True(Alerted("The verification code is invalid or has expired."));
            Assert.IsType<VerifyPhoneNumberPage>(phone.Visible);

            verify.FindByName<Entry>("entryAutoFillOTP").Text = code;
            verify.FindByName<Button>("btnProceed").SendClicked();
            var reset = phone.WaitFor<ResetPasswordPage>();
            reset.FindByName<Entry>("entryPassword").Text = "lettersonly";
            reset.FindByName<Entry>("entryConfirmPassword").Text = "lettersonly";
            reset.FindByName<Button>("btnSubmit").SendClicked();
            Looper.RunFor(TimeSpan.FromMilliseconds(200));
            Assert.Equal(LettersOnly, reset.FindByName<Label>("textPasswordError").Text);

            reset.FindByName<Entry>("entryPassword").Text = "N3wSecret";
            reset.FindByName<Entry>("entryConfirmPassword").Text = "N3wSecret!";
            reset.FindByName<Button>("btnSubmit").SendClicked();
            Looper.RunFor(TimeSpan.FromMilliseconds(200));
            Assert.Equal(R.SignConfirmPassword + " didn't match", reset.FindByName<Label>("textConfirmPasswordError").Text);
            Assert.IsType<ResetPasswordPage>(phone.Visible);
            Assert.Equal(Password, phone.Server.Data.Driver(1).Password);
        }

        static ChangePasswordViewPage ChangePassword(Phone phone, string old, string @new, string confirm)
        {
            var page = phone.Visible as ChangePasswordViewPage;
            if (page == null)
            {
                TapMenu(R.MenuChangePassword);
                page = phone.WaitFor<ChangePasswordViewPage>();
            }
            page.FindByName<Entry>("entryPassword").Text = old;
            page.FindByName<Entry>("entryNewPassword").Text = @new;
            page.FindByName<Entry>("entryConfirmNewPassword").Text = confirm;
            page.FindByName<Button>("btnSubmit").SendClicked();
            return page;
        }

        [Fact]
        public void J06_ChangingThePasswordWipesTheDeviceAndOnlyTheNewPasswordSignsIn()
        {
            using var phone = new Phone();
            SignIn(phone);
            ChangePassword(phone, Password, "N3wSecret", "N3wSecret");

            var login = phone.WaitFor<LoginPage>();
            Assert.Contains("Your password has been changed.", PageAlerts.Shown);
            Assert.Null(App.Database.Driver.GetCurrentDataAsync().Result);
            Assert.Contains(phone.Server.Data.DriverEvents, e => (string)e["EventName"] == "driverlogout");
            Login(login, "driver@dranozo.test", Password);
            Assert.True(Alerted("The e-mail or password is incorrect."));
            Login(login, "driver@dranozo.test", "N3wSecret");
            phone.WaitFor<MyDashboardPage>();
        }

        [Fact]
        public void J06_TheSamePasswordAWeakOneOrAWrongOldOneIsRefused()
        {
            using var phone = new Phone();
            SignIn(phone);
            var page = ChangePassword(phone, Password, Password, Password);
            Looper.RunFor(TimeSpan.FromMilliseconds(200));
            Assert.Equal(R.OldAndNewPasswordError, page.FindByName<Label>("textNewPasswordError").Text);

            ChangePassword(phone, Password, "lettersonly", "lettersonly");
            Looper.RunFor(TimeSpan.FromMilliseconds(200));
            Assert.Equal(LettersOnly, page.FindByName<Label>("textNewPasswordError").Text);
            Assert.Empty(PageAlerts.Shown);

            ChangePassword(phone, "Wr0ngOld", "N3wSecret", "N3wSecret");
            Assert.True(Alerted("The old password is incorrect."));
            Assert.IsType<ChangePasswordViewPage>(phone.Visible);
            Assert.Equal(Password, phone.Server.Data.Driver(1).Password);
            Assert.NotNull(App.Database.Driver.GetCurrentDataAsync().Result);
        }

        [Fact]
        public void J07_LogOutWipesTheDriverTellsTheServerAndTheNextStartShowsLogin()
        {
            using var phone = new Phone();
            SignIn(phone);
            TapMenu(R.MenuLogOut);

            phone.WaitFor<LoginPage>();
            Assert.True(Until(() => phone.Server.Data.DriverEvents.Any(e => (string)e["EventName"] == "driverlogout" && Convert.ToInt32(e["DriverId"]) == 1)));
            Assert.Null(App.Database.Driver.GetCurrentDataAsync().Result);
            phone.Start().WaitFor<LoginPage>();
        }

        [Fact]
        public void J08_TheSideMenuGreetsTheDriverAndEachRowOpensItsPage()
        {
            using var phone = new Phone();
            SignIn(phone);
            var nav = (NavigationPage)Application.Current.MainPage;
            var labels = ((MenuPage)nav.RootPage).Flyout.Descendants().OfType<Label>().Select(l => l.Text).ToList();
            Assert.Contains(R.MenuHiText + " Dana Reyes", labels);
            Assert.Contains(App.ReleaseInfo.Version + ", Build " + App.ReleaseInfo.BuildNumber, labels);

            void Opens<T>(string row) where T : Page
            {
                TapMenu(row);
                phone.WaitFor<T>();
                nav.PopToRootAsync(false);
                phone.WaitFor<MyDashboardPage>();
            }
            Opens<EditProfilePage>(R.MenuEditProfile);
            Opens<EarningsPage>(R.MenuEarnings);
            Opens<ChangePasswordViewPage>(R.MenuChangePassword);
            Opens<SettingViewPage>(R.MenuSettings);
        }

        [Fact]
        public void J35_TheUpdatePromptShowsOnlyWhenTheServerHasANewerBuild()
        {
            using var phone = new Phone();
            SignIn(phone);
            Xamarin.Essentials.Launcher.ClearOpened();
            TapMenu(R.MenuUpdateApplication);
            Looper.RunFor(TimeSpan.FromMilliseconds(500));
            Assert.DoesNotContain(R.UpdateAppMessage, PageAlerts.Shown);

            lock (phone.Server.Data.Gate) phone.Server.Data.Seed.Config["LatestBuildNumber"] = (App.ReleaseInfo.BuildNumber + 1).ToString();
            TapMenu(R.MenuUpdateApplication);
            Assert.True(Alerted(R.UpdateAppMessage));
            Assert.True(Until(() => Xamarin.Essentials.Launcher.Opened.Any(u => u.ToString() == phone.Server.Url + "pages/download")));
        }

        [Fact]
        public void J35_ABuildBelowTheServersMinimumIsToldToUpdateAtSignInAndTheStoreOpens()
        {
            using var phone = new Phone();
            phone.Server.Data.Seed.MinBuildNumber = Android.App.AndroidHost.VersionCode + 1;
            Xamarin.Essentials.Launcher.ClearOpened();
            Login(phone.Start().WaitFor<LoginPage>(), "driver@dranozo.test", Password);
            Assert.True(Alerted("A newer version of the app is required. Please update."));
            Assert.True(Until(() => Xamarin.Essentials.Launcher.Opened.Any(u => u.ToString() == phone.Server.Url + "pages/download")));
            Assert.IsType<LoginPage>(phone.Visible);
        }
    }
}
