/*
 * Hosts the Xamarin.Forms app on Android and bridges it to platform features. OnCreate initialises
 * the plugins, registers MessagingCenter handlers and loads App. Shared code then drives this
 * activity through named IntentMessage messages that start or stop the driver location service,
 * open settings, return a hash key, clear data or bring the app forward. Notification payloads
 * travel as JSON in the "Data" intent extra: BringAppBackGroundToForGround writes it, and IsExtras
 * reads it at launch and in OnNewIntent. OnDestroy removes the message and exception handlers, and
 * OnResume and OnPause pair the broadcast receiver registration.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.OS;
using Android.Views;
using Android.Gms.Auth.Api.Phone;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Acr.UserDialogs;
using CarouselView.FormsPlugin.Android;
using ImageCircle.Forms.Plugin.Droid;
using Java.Interop;
using Newtonsoft.Json;
using OxyPlot.Xamarin.Forms.Platform.Android;
using Plugin.CurrentActivity;
using Plugin.Permissions;
using Rg.Plugins.Popup;
using Skor.Controls.Droid;
using Xamarin.Essentials;
using Xamarin.Forms;

using DranoZo.ServiceMessages;
using DranoZo.Models;
using DranoZo.Droid.Reciver;
using DranoZo.Droid.Utility;
using DranoZo.Helper;

namespace DranoZo.Droid
{
    /// <summary>
    /// Portrait is fixed and size and orientation changes are declared as handled, so rotation does
    /// not recreate the activity and rerun OnCreate. MainLauncher is false, so another activity is
    /// the launcher entry.
    /// </summary>
    [Activity(Label = "Dranozo", Icon = "@drawable/icon", Theme = "@style/MainTheme", MainLauncher = false, ConfigurationChanges = Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.Orientation, ScreenOrientation = ScreenOrientation.Portrait)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        public class HockeyAppSampleException : Exception
        {
            //Passing message to the base class here
            public HockeyAppSampleException(string msg) : base(msg)
            {
            }
        }

        /// <summary>
        /// Both listeners are empty Google Play task callbacks that discard what they receive.
        /// </summary>
        internal class SuccessListener : Java.Lang.Object, Android.Gms.Tasks.IOnSuccessListener
        {
            #region Public Methods

            public void OnSuccess(Java.Lang.Object result)
            {
            }

            #endregion
        };

        internal class FailureListener : Java.Lang.Throwable, Android.Gms.Tasks.IOnFailureListener
        {
            #region Public Methods

            public void OnFailure(Java.Lang.Exception e)
            {
            }

            #endregion
        }

        /// <summary>
        /// Coarse and fine location permissions grouped for a single request.
        /// </summary>
        private readonly string[] permissionsLocation =
        {
            Manifest.Permission.AccessCoarseLocation,
            Manifest.Permission.AccessFineLocation
        };

        /// <summary>
        /// Set at the start of OnCreate so other code can reach the running activity; each new
        /// instance overwrites it.
        /// </summary>
        public static MainActivity Instance { get; private set; }

        /// <summary>
        /// Label sent with exception reports from this class.
        /// </summary>
        private readonly string _strModuleName = "MainActivity";

        private const int RequestLocationId = 0;
        /// <summary>
        /// Request code for the storage permission prompt; the answer comes back through
        /// OnRequestPermissionsResult with this code.
        /// </summary>
        private readonly int REQUEST_ExternalStorage = 1;
        public static LocationManager Droidlm;

        /// <summary>
        /// Persisted under "has_service_been_started" in OnSaveInstanceState and read back in
        /// OnCreate, so it survives activity recreation.
        /// </summary>
        private bool isStarted;
        /// <summary>
        /// Both intents target the same service class and differ only in action. They are built
        /// late in OnCreate, so the start and stop handlers depend on OnCreate having reached that
        /// point.
        /// </summary>
        private Intent startDriverLocationMonitorService;
        private Intent stopDriverLocationMonitorService;
        /// <summary>
        /// One receiver object, registered in each OnResume and unregistered in each OnPause.
        /// </summary>
        private ActiveBroadcastReciver broadcastReceiver;

        protected override void OnActivityResult(int requestCode, [Android.Runtime.GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                // Instance is set before anything else, so code run during startup can already
                // reach this activity.
                Instance = this;
                Xamarin.Essentials.Platform.Init(this, savedInstanceState);
                PlotViewRenderer.Init();
                // Runs before base.OnCreate. If location is off it only shows an alert dialog and
                // continues.
                StartGPS();
                // Handlers are registered before LoadApplication, so messages the App sends while
                // starting are already handled.
                SubscribeMessage();
                // Tab and toolbar layouts must be assigned before base.OnCreate, which uses them
                // for FormsAppCompatActivity.
                TabLayoutResource = Resource.Layout.Tabbar;
                ToolbarResource = Resource.Layout.Toolbar;
                base.OnCreate(savedInstanceState);
                // Process-wide handlers; OnDestroy detaches them again with the same method
                // groups.
                AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
                TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;
                // Database file path handed to App's constructor below.
                string dbPath = FileHelper.GetLocalFilePath("DranoZo.sqlite");
                ImageCircleRenderer.Init();
                CarouselViewRenderer.Init();
                Skor.Controls.Droid.Controls.Init();
                UserDialogs.Init(this);

                Firebase.FirebaseApp.InitializeApp(this);
                Fabric.Fabric.With(this, new Crashlytics.Crashlytics());
                Crashlytics.Crashlytics.HandleManagedExceptions(true);
                CreateNotificationChannel();
                CrossCurrentActivity.Current.Init(this, savedInstanceState);
                Popup.Init(this, savedInstanceState);
                // Forms and the map libraries are initialised before LoadApplication creates the
                // pages that use them.
                Xamarin.Forms.Forms.Init(this, savedInstanceState);
                Xamarin.FormsMaps.Init(this, savedInstanceState);

                Xamarin.Forms.GoogleMaps.Android.PlatformConfig platformConfig = new Xamarin.Forms.GoogleMaps.Android.PlatformConfig
                {
                    BitmapDescriptorFactory = new Services.CachingNativeBitmapDescriptorFactory()
                };
                Xamarin.FormsGoogleMaps.Init(this, savedInstanceState, platformConfig);
                // A launch from a notification carries its payload in the Data extra. It is stored
                // on App before the App instance is created, whereas OnNewIntent acts on a payload
                // at once.
                NotificationMessage nmessage = IsExtras(this.Intent);
                if (nmessage != null)
                {
                    App.NotificationMessageInfo = nmessage;
                }

                LoadApplication(new App(dbPath));
                // Restoring happens only on recreation; a fresh start leaves isStarted false.
                if (savedInstanceState != null)
                    isStarted = savedInstanceState.GetBoolean("has_service_been_started", false);

                startDriverLocationMonitorService = new Intent(this, typeof(Services.UpdateDriverLocationservice));
                startDriverLocationMonitorService.SetAction("DranozoApp.action.START_SERVICE");
                stopDriverLocationMonitorService = new Intent(this, typeof(Services.UpdateDriverLocationservice));
                stopDriverLocationMonitorService.SetAction("DranozoApp.action.STOP_SERVICE");
                broadcastReceiver = new ActiveBroadcastReciver();

                // Request code 100 gets no handling of its own: OnRequestPermissionsResult only
                // forwards results to the libraries and the base class.
                if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ForegroundService) != Android.Content.PM.Permission.Granted)
                {
                    ActivityCompat.RequestPermissions(this, new string[] { Android.Manifest.Permission.ForegroundService }, 100);
                }
            }
            catch (System.Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Each result is forwarded to the Permissions plugin, Xamarin.Essentials and the base
        /// class in turn, so whichever library made the request receives its answer. Exceptions are
        /// swallowed.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            try
            {
                PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);
                Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Receives intents that reach the running instance, such as the SingleTop intent from
        /// BringAppBackGroundToForGround. The payload is handed to SortNotificationAction right
        /// away instead of being stored on App.
        /// </summary>
        protected override async void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            NotificationMessage nmessage = IsExtras(intent);
            if (nmessage != null)
            {
                await Common.Instance.PushNotificationHelper.SortNotificationAction(nmessage);
            }

        }
        protected override void OnSaveInstanceState(Bundle outState)
        {
            // Only the service flag is saved; OnCreate reads it back under the same key.
            outState.PutBoolean("has_service_been_started", isStarted);
            base.OnSaveInstanceState(outState);
        }

        public override void OnBackPressed()
        {
            // base.OnBackPressed is passed as the fallback for when no popup takes the press. A
            // true result means a popup handled it, and only an empty log line is written.
            if (Popup.SendBackPressed(base.OnBackPressed))
            {
                Common.Instance.WriteOutputLog("");
            }
        }

        protected override void OnDestroy()
        {
            try
            {
                // Unsubscribing and detaching the static handlers stops messages and exceptions
                // from reaching this instance after it is destroyed.
                base.OnDestroy();
                UnsubscribeMessage();
                AppDomain.CurrentDomain.UnhandledException -= CurrentDomainOnUnhandledException;
                TaskScheduler.UnobservedTaskException -=
                    TaskSchedulerOnUnobservedTaskException;
            }
            catch (Exception ex)
            {
            }
        }
        #region Custom Methods
        /// <summary>
        /// On Resume
        /// </summary>
        protected override async void OnResume()
        {
            // The receiver is registered on every resume and unregistered in OnPause.
            base.OnResume();
            // The receiver is registered only after the awaited delivery check completes, and only
            // for broadcasts whose action is com.xamarin.Broadcast.
            await Common.Instance.CheckForNewDeliveryArriveForAndroid();
            RegisterReceiver(broadcastReceiver, new IntentFilter("com.xamarin.Broadcast"));
        }

        /// <summary>
        /// On Pause
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            try
            {
                // UnregisterReceiver throws when the receiver is not registered, for example when
                // a pause comes before OnResume's awaited check has finished. The catch absorbs
                // that.
                UnregisterReceiver(broadcastReceiver);
            }
            catch (Exception ex)
            {
            }
        }


        public override void StartActivityForResult(Intent intent, int requestCode)
        {
            try
            {
                // Exceptions from launching an activity, such as no app handling the intent, are
                // swallowed, so the caller simply gets no result.
                base.StartActivityForResult(intent, requestCode);
            }
            catch (Exception ex)
            {

            }
        }

        protected override void OnStart()
        {
            base.OnStart();
        }

        protected override void OnStop()
        {
            base.OnStop();
        }

        private void StartGPS()
        {
            try
            {
                // Only warns. If neither the GPS nor the network provider is on, an alert offers
                // to open the system location settings. Nothing here waits for the user or checks
                // again afterwards.
                LocationManager lm = (LocationManager)GetSystemService(LocationService);
                bool gpsEnabled = lm.IsProviderEnabled(LocationManager.GpsProvider);
                bool networkEnabled = lm.IsProviderEnabled(LocationManager.NetworkProvider);

                if (gpsEnabled || networkEnabled)
                {
                    // Good to go!
                }
                else
                {
                    // Let the user know there's a problem
                    AlertDialog.Builder alert = new AlertDialog.Builder(this);

                    alert.SetTitle("Message");
                    alert.SetMessage("Application need location service. Please turn on location service.");
                    alert.SetPositiveButton("Ok", (senderAlert, args) =>
                    {
                        Intent intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
                        this.StartActivity(intent);
                    });
                    Dialog dialog = alert.Create();
                    dialog.Show();
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Unsubscribes first so calling this twice does not add duplicate handlers.
        /// </summary>
        private void SubscribeMessage()
        {
            UnsubscribeMessage();
            MessagingCenter.Subscribe<IntentMessage>(this, "StartLocationBeatsService", (message) =>
            {
                StartLongRunningService(message);
            });
            MessagingCenter.Subscribe<IntentMessage>(this, "StopLocationBeatsService", (message) =>
            {
                StopLongRunningService(message);
            });
            // The task from StartSmsRetriever is not awaited and has no listeners, so its success
            // or failure is not observed here.
            MessagingCenter.Subscribe<IntentMessage>(this, "StartSmsRetriever", (message) =>
            {
                try
                {
                    SmsRetrieverClient smsRetriever = SmsRetriever.GetClient(ApplicationContext);
                    var task = smsRetriever.StartSmsRetriever();
                }
                catch (Exception ex)
                {
                    Common.Instance.SendExceptionMail(_strModuleName, ex);
                }

            });
            MessagingCenter.Subscribe<IntentMessage>(this, "OpenPermissionSetting", (message) =>
            {
                try
                {
                    // Opens this app's details page in system settings through a
                    // package:<PackageName> URI.
                    Intent i = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings);
                    i.AddFlags(ActivityFlags.NewTask);
                    Android.Net.Uri uri = Android.Net.Uri.FromParts("package", this.PackageName, null);
                    i.SetData(uri);
                    StartActivity(i);
                }
                catch (Exception ex)
                {
                }
            });
            MessagingCenter.Subscribe<IntentMessage>(this, "Android_API29", (message) =>
            {
                try
                {
                    // Only on API 28 or lower, and only while the driver still has
                    // IsShowPermissionAlert set, is the flag cleared and saved. .Result blocks the
                    // handler until the insert finishes.
                    if (App.CurrentDriver != null && App.CurrentDriver.IsShowPermissionAlert && (int)Build.VERSION.SdkInt <= 28)
                    {
                        App.CurrentDriver.IsShowPermissionAlert = false;
                        int update = App.Database.Driver.InsertAsync(App.CurrentDriver).Result;
                    }
                }
                catch (Exception ex)
                {

                }
            });
            MessagingCenter.Subscribe<IntentMessage>(this, "GenrateAndroidHashKey", (message) =>
            {
                // Request/response pair: shared code sends GenrateAndroidHashKey and gets the key
                // back in an AndroidHashKey message.
                var result = this.GenerateHashkey();
                IntentMessage interntmsg = new IntentMessage();
                interntmsg.Result = result;
                MessagingCenter.Send(interntmsg, "AndroidHashKey");
            });
            MessagingCenter.Subscribe<IntentMessage>(this, "ClearAppCache", async (message) =>
            {
                // The lambda is marked async but awaits nothing, so ClearApplicationData runs
                // synchronously.
                ClearApplicationData();
            });
            MessagingCenter.Subscribe<IntentMessage>(this, "BringAppBackGroundToForGround", (message) =>
            {
                try
                {
                    // A Result of any other type becomes null, which is serialized as JSON null
                    // and read back as a null payload.
                    AcceptedDelivery messageDetails = message.Result as AcceptedDelivery;
                    BringAppBackGroundToForGround(this, messageDetails);

                }
                catch (Exception ex)
                {
                    Common.Instance.SendExceptionMail(_strModuleName, ex);
                }
            });
        }

        #region Methods For Popup Notification
        /// <summary>
        /// Removes all subscriptions made in SubscribeMessage from this instance.
        /// </summary>
        private void UnsubscribeMessage()
        {
            // These names mirror those in SubscribeMessage. A name missing here would leave its
            // handler attached after OnDestroy and doubled by the next SubscribeMessage.
            MessagingCenter.Unsubscribe<IntentMessage>(this, "StartLocationBeatsService");
            MessagingCenter.Unsubscribe<IntentMessage>(this, "StopLocationBeatsService");
            MessagingCenter.Unsubscribe<IntentMessage>(this, "StartSmsRetriever");
            MessagingCenter.Unsubscribe<IntentMessage>(this, "OpenPermissionSetting");
            MessagingCenter.Unsubscribe<IntentMessage>(this, "Android_API29");
            MessagingCenter.Unsubscribe<IntentMessage>(this, "GenrateAndroidHashKey");
            MessagingCenter.Unsubscribe<IntentMessage>(this, "ClearAppCache");
            MessagingCenter.Unsubscribe<IntentMessage>(this, "BringAppBackGroundToForGround");

        }

        private void StartLongRunningService(IntentMessage message)
        {
            try
            {
                // Nothing happens when the service is already running, so repeated start messages
                // do not restart it.
                if (isMyServiceRunning(typeof(Services.UpdateDriverLocationservice), this))
                {
                }
                else
                {
                    // Below API 26 a plain StartService is used. From 26 on StartForegroundService
                    // is used, and the platform then expects the service to call StartForeground
                    // shortly after.
                    if ((int)Build.VERSION.SdkInt < 26)
                    {
                        StartService(startDriverLocationMonitorService);
                    }
                    else
                    {
                        StartForegroundService(startDriverLocationMonitorService);
                    }

                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        private void StopLongRunningService(IntentMessage message)
        {
            try
            {
                if (!isMyServiceRunning(typeof(Services.UpdateDriverLocationservice), this))
                {

                }
                else
                {
                    // StopService identifies the service by its component class, which the stop
                    // intent names.
                    StopService(stopDriverLocationMonitorService);
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Method to verify is the intent contains extras. 
        /// </summary>
        /// <returns>NotificationMessage Object or Nothing(null).</returns>
        /// <param name="intent">Intent object to be varified for extras.</param>
        private NotificationMessage IsExtras(Intent intent)
        {
            NotificationMessage nmGCM = null;
            try
            {
                // Intents without extras return null with no report. A null intent, extras without
                // a Data string, or malformed JSON all end in the catch, which reports the error
                // and returns null.
                if (intent.Extras != null)
                {
                    string values = intent.Extras.GetString("Data");
                    nmGCM = JsonConvert.DeserializeObject<NotificationMessage>(values);
                }
            }
            catch (Exception ex)
            {
                nmGCM = null;
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return nmGCM;
        }
        #endregion

        private void CheckReadExternalStorageSetting()
        {
            try
            {
                if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadExternalStorage) != Android.Content.PM.Permission.Granted)
                {
                    // Asked only when not yet granted; the outcome arrives in
                    // OnRequestPermissionsResult with request code 1.
                    ActivityCompat.RequestPermissions(this, new String[] { Android.Manifest.Permission.ReadExternalStorage }, REQUEST_ExternalStorage);
                }
            }
            catch (System.Exception ex)
            {
            }
        }

        private void CreateNotificationChannel()
        {
            // Channels exist only from API 26. Creating a channel whose id already exists keeps
            // the importance the user chose, so calling this on each OnCreate does not reset it.
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                // Notifications must name the id dranozo_notification to post on this channel.
                var channel = new NotificationChannel("dranozo_notification", "Dranozo Notifications", NotificationImportance.Default)
                {
                    Description = "Dranozo Application."
                };
                var notificationManager = (NotificationManager)GetSystemService(Android.Content.Context.NotificationService);
                notificationManager.CreateNotificationChannel(channel);
            }
        }

        private bool isMyServiceRunning(System.Type cls, Context cnt)
        {
            try
            {
                ActivityManager manager = (ActivityManager)cnt.GetSystemService(Context.ActivityService);
                // From API 26 GetRunningServices lists only this app's own services, which covers
                // the service checked here. A null list is turned into an exception so that it
                // ends as false.
                IList<ActivityManager.RunningServiceInfo> lstService = manager?.GetRunningServices(int.MaxValue);
                if (lstService == null)
                    throw new InvalidOperationException();

                // Matching uses the Java class name generated for the C# type, since running
                // services report Java class names.
                return lstService.Any(service => service.Service.ClassName.Equals(Java.Lang.Class.FromType(cls).CanonicalName));
            }
            catch (Exception ex)
            {

            }
            return false;
        }



        private void AdjustFontSize()
        {
            try
            {
                var displayInfo = DeviceDisplay.MainDisplayInfo;
                var defaultScreenWidth = 360f;
                var ctxThemedContextWrapper = this;
                var resources = ctxThemedContextWrapper.Resources;
                var configuration = resources.Configuration;
                var displayMetrics = resources.DisplayMetrics;

                IWindowManager windowManager = ctxThemedContextWrapper.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
                windowManager.DefaultDisplay.GetMetrics(displayMetrics);

                // Font scale is the screen width in dp over a 360 dp baseline. 1080 px at density
                // 3.0 is 360 dp, giving 1.0; 1440 px at density 3.5 is about 411 dp, giving about
                // 1.143.
                configuration.FontScale = (float)(displayMetrics.WidthPixels / displayMetrics.Density / defaultScreenWidth);
                // ScaledDensity follows from it: 1.143 × 3.5 ≈ 4.0, so sp text is drawn at 4 px
                // per sp instead of 3.5.
                displayMetrics.ScaledDensity = configuration.FontScale * displayMetrics.Density;
                resources.UpdateConfiguration(configuration, displayMetrics);
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        public String GenerateHashkey()
        {
            AppHashKeyHelper appHashHelper = new AppHashKeyHelper();
            // Uses the application context; the result is what the GenrateAndroidHashKey handler
            // sends back to shared code.
            return appHashHelper.GetAppHashKey(Android.App.Application.Context);
        }


        private void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs ex)
        {
            try
            {
                // Only reads the exception; unlike the domain handler below, nothing is reported
                // for unobserved task faults.
                var exception = ex.Exception;

            }
            catch (Exception exc)
            {
            }
        }

        private void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs ex)
        {
            try
            {
                // An ExceptionObject that is not a System.Exception fails the cast and is dropped
                // by the catch.
                var exception = (System.Exception)ex.ExceptionObject;
                Common.Instance.SendExceptionMail(_strModuleName, exception);
            }
            catch (Exception exc)
            {
            }
        }

        private void ClearApplicationData()
        {
            try
            {
                ISharedPreferences prefs = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(this);
                ISharedPreferencesEditor editor = prefs.Edit();
                // Runs only when this preference holds a non-empty value that does not contain
                // "fixed"; with no stored value nothing happens.
                string bug = prefs.GetString("google_bug_154855417", string.Empty);
                if (!String.IsNullOrEmpty(bug) && !bug.Contains("fixed"))
                {
                    // The temp folder is deleted recursively and then recreated empty.
                    string tmpDir = System.IO.Path.GetTempPath();

                    if (System.IO.Directory.Exists(tmpDir))
                    {
                        System.IO.Directory.Delete(tmpDir, true);
                    }

                    if (!System.IO.Directory.Exists(tmpDir))
                    {
                        System.IO.Directory.CreateDirectory(tmpDir);
                    }

                    // Both markers are applied before ClearApplicationUserData, which then erases
                    // the app's data and stops the app.
                    editor.PutBoolean("fixed", true).Apply();
                    editor.PutString("google_bug_154855417", "fixed").Apply();
                    ((Android.App.ActivityManager)ApplicationContext.GetSystemService(Android.Content.Context.ActivityService)).ClearApplicationUserData();
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }


        public bool isGoogleMapsInstalled()
        {
            try
            {
                // A package that is not found throws NameNotFoundException, which becomes false;
                // other exceptions are not caught here.
                ApplicationInfo info = this.PackageManager.GetApplicationInfo("com.google.android.apps.maps", 0);
                return true;

            }
            catch (PackageManager.NameNotFoundException e)
            {
                return false;
            }
        }

        public void SheduledAlaram(string strDateTime)
        {
            Intent alarmIntentAM = new Intent(this, typeof(WakeUpReciver));
            alarmIntentAM.PutExtra("ReminderTime", strDateTime);
            // Parsed with the current culture; a string it cannot read throws out of this method.
            DateTime dt1 = Convert.ToDateTime(strDateTime);
            // Request code 0 with UpdateCurrent: intents to the same receiver match regardless of
            // extras, so a later call replaces the earlier pending alarm and its ReminderTime.
            PendingIntent pendingIntentAM = PendingIntent.GetBroadcast(this, 0, alarmIntentAM, PendingIntentFlags.UpdateCurrent);
            DateTime now = DateTime.Now;
            // Delay is target minus now: at 10:00 with a target of 10:30 it is 1,800,000 ms. A
            // past target gives a negative delay, and the alarm fires as soon as possible.
            var timespan = dt1 - now;
            long timeInMilliseconds = (long)timespan.TotalMilliseconds;
            AlarmManager alarmManagerAM = (AlarmManager)GetSystemService(AlarmService);
            // Elapsed-realtime timing is not moved by wall-clock changes. The non-wakeup type
            // waits until the device is awake.
            alarmManagerAM.Set(AlarmType.ElapsedRealtime, SystemClock.ElapsedRealtime() + timeInMilliseconds, pendingIntentAM);
        }

        public void SheduledAlaram(DateTime dt1)
        {
            // Same scheduling as the string overload but aimed at ActiveBroadcastReciver with
            // fixed extras. The different receiver class keeps it from replacing the WakeUpReciver
            // alarm despite the shared request code 0.
            Intent alarmIntentAM = new Intent(this, typeof(ActiveBroadcastReciver));
            alarmIntentAM.PutExtra("title", "Hello");
            alarmIntentAM.PutExtra("message", "World!");
            PendingIntent pendingIntentAM = PendingIntent.GetBroadcast(this, 0, alarmIntentAM, PendingIntentFlags.UpdateCurrent);
            DateTime now = DateTime.Now;
            var timespan = dt1 - now;
            long timeInMilliseconds = (long)timespan.TotalMilliseconds;
            AlarmManager alarmManagerAM = (AlarmManager)GetSystemService(AlarmService);
            alarmManagerAM.Set(AlarmType.ElapsedRealtime, SystemClock.ElapsedRealtime() + timeInMilliseconds, pendingIntentAM);
        }

        public void BringAppBackGroundToForGround(Context context, AcceptedDelivery messageDetails)
        {
            Intent intent = new Intent(context, typeof(MainActivity));
            var formattedValue = Newtonsoft.Json.JsonConvert.SerializeObject(messageDetails);
            // The delivery is stored as JSON under Data, the key IsExtras reads in OnCreate and
            // OnNewIntent, where it is deserialized as a NotificationMessage.
            intent.PutExtra("Data", formattedValue);
            // SingleTop sends the intent to OnNewIntent when MainActivity is already at the top of
            // its task, instead of creating a second instance.
            intent.AddFlags(ActivityFlags.SingleTop);
            // NewTask is added alongside SingleTop, so both flags are kept.
            intent.AddFlags(ActivityFlags.NewTask);
            StartActivity(intent);
        }
        #endregion
    }
}
