using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Android.App;
using Android.OS;
using Environment = System.Environment;
using Xamarin.Forms;
using Xunit;

namespace DranoZo.Tests
{
    /// <summary>
    /// The program as its user starts it: the backend stand-in on a free loopback port with its
    /// seed, a fresh install's data folder, and the launcher activity started by the Android host.
    /// </summary>
    public sealed class Phone : IDisposable
    {
        public DranoZoServer.ServerHandle Server { get; }
        public string DataDir { get; }

        public Phone()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Server = DranoZoServer.Program.Start("http://127.0.0.1:" + port);
            Environment.SetEnvironmentVariable("DRANOZO_SERVER_URL", Server.Url);

            DataDir = Path.Combine(Path.GetTempPath(), "dranozo-" + Guid.NewGuid().ToString("N"));
            // The app keeps its database in the Personal folder: HOME/Documents here.
            Directory.CreateDirectory(Path.Combine(DataDir, "Documents"));
            Environment.SetEnvironmentVariable("HOME", DataDir);
            Directory.SetCurrentDirectory(DataDir);
            AndroidHost.DataDirectory = DataDir;
            Xamarin.Essentials.FileSystem.AppDataDirectory = DataDir;
            // The phone is in the town of the seed's stores.
            Xamarin.Essentials.Geolocation.DeviceLocation = new Xamarin.Essentials.Location(30.2672, -97.7431);
            Xamarin.Essentials.Permissions.ResetStatuses();
            ((Acr.UserDialogs.HeadlessUserDialogs)Acr.UserDialogs.UserDialogs.Instance).ClearShown();
        }

        /// <summary>Taps the app icon: SplashActivity, then MainActivity, then App.</summary>
        public Phone Start()
        {
            AndroidHost.Reset();
            // A new process: the app's static flags start cleared.
            foreach (var flag in typeof(App).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static).Where(f => f.FieldType == typeof(bool)))
                flag.SetValue(null, false);
            // ... and no page of the old app listens for messages, and none of its timers runs.
            typeof(MessagingCenter).GetMethod("ClearSubscribers", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).Invoke(null, null);
            foreach (var (type, stop) in new[] { (typeof(DranoZo.Services.UpdateDriverLocationBeconTimer), "StopLocationBeconTimer"),
                (typeof(DranoZo.Services.DriverGpsLocationBeatsTimer), "StopLocationBeconTimer"), (typeof(DranoZo.Services.DeliveryTimeWindow), "StopDeliveryWindowTimer") })
            {
                var timer = type.GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).First(f => f.FieldType == type).GetValue(null);
                if (timer != null) type.GetMethod(stop).Invoke(timer, null);
            }
            Xamarin.Forms.Platform.Android.PageAlerts.Shown.Clear();
            if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0) Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(false);
            AndroidHost.Launch(typeof(DranoZo.Droid.SplashActivity).Assembly);
            Looper.RunPending();
            return this;
        }

        /// <summary>The top popup, else the top modal page, else the page the main page shows.</summary>
        public Page Visible
        {
            get
            {
                var popup = Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.LastOrDefault();
                if (popup != null) return popup;
                var main = Xamarin.Forms.Application.Current?.MainPage;
                Page page = main?.Navigation.ModalStack.LastOrDefault() ?? main;
                while (true)
                {
                    Page next = page switch
                    {
                        NavigationPage nav => nav.CurrentPage,
                        FlyoutPage flyout => flyout.Detail,
                        _ => null,
                    };
                    if (next == null) return page;
                    page = next;
                }
            }
        }

        /// <summary>The loading mask is up: a person waits for it to go before the next tap.</summary>
        public static bool Loading => ((Acr.UserDialogs.HeadlessUserDialogs)Acr.UserDialogs.UserDialogs.Instance).IsLoading;

        /// <summary>Runs the main loop until a page of type T is shown.</summary>
        public T WaitFor<T>(double seconds = 15) where T : Page
        {
            Looper.RunUntil(() => Visible is T, TimeSpan.FromSeconds(seconds));
            return Assert.IsType<T>(Visible);
        }

        /// <summary>A driver at the store's door: signs in on LoginPage, taps the job's store pin on the
        /// dashboard map, accepts the job in the list, starts the pickup and confirms the vehicle.</summary>
        public DranoZo.View.StoreRoutePage SignInAndAcceptJob(string jobId, string email = "driver@dranozo.test")
        {
            Xamarin.Essentials.Geolocation.DeviceLocation ??= new Xamarin.Essentials.Location(30.2672, -97.7431);
            var login = Start().WaitFor<DranoZo.View.LoginPage>();
            login.FindByName<Entry>("entryUsername").Text = email;
            login.FindByName<Entry>("entryPassword").Text = "Passw0rd!";
            login.FindByName<Button>("btnLogin").SendClicked();
            var stkMap = WaitFor<DranoZo.View.MyDashboardPage>().FindByName<StackLayout>("stkMap");
            Xamarin.Forms.GoogleMaps.Pin pin = null;
            Looper.RunUntil(() => (pin = stkMap.Children.OfType<Xamarin.Forms.GoogleMaps.Map>().SelectMany(m => m.Pins)
                .FirstOrDefault(p => (p.Tag as DranoZo.Models.PickupPoint)?.ListOfAvailableJob.Any(j => j.JobId == jobId) == true)) != null, TimeSpan.FromSeconds(10));
            var jobs = ((DranoZo.Models.PickupPoint)pin.Tag).ListOfAvailableJob;
            stkMap.Children.OfType<Xamarin.Forms.GoogleMaps.Map>().First().SendPinClicked(pin);
            Looper.RunUntil(() => Visible is DranoZo.ViewPages.LocationPermissionInstructionPage, TimeSpan.FromSeconds(3));
            (Visible as DranoZo.ViewPages.LocationPermissionInstructionPage)?.FindByName<Button>("btnOk").SendClicked();
            var row = (ViewCell)WaitFor<DranoZo.View.JobListPage>().FindByName<ListView>("joblist").TemplatedItems[jobs.FindIndex(j => j.JobId == jobId)];
            Ui.All(row.View).OfType<Button>().First().SendClicked();
            Ui.All(WaitFor<DranoZo.View.OrderListPage>()).OfType<Button>().First(b => b.Text == DranoZo.Resx.AppResources.OrderListStartPickup).SendClicked();
            var vehicle = WaitFor<DranoZo.View.ConfirmVehicleDetailsPage>();
            Looper.RunUntil(() => Ui.All(vehicle).OfType<Button>().Any(b => b.Text == DranoZo.Resx.AppResources.LabelConfirm), TimeSpan.FromSeconds(5));
            Ui.All(vehicle).OfType<Button>().First(b => b.Text == DranoZo.Resx.AppResources.LabelConfirm).SendClicked();
            return WaitFor<DranoZo.View.StoreRoutePage>();
        }

        public void Dispose()
        {
            AndroidHost.Reset();
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            Server.Dispose();
        }
    }
}
