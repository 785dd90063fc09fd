/*
 * Shows a popup that asks the driver to stay online or go offline. The constructor sizes the
 * buttons and side padding from the page width it is given, shows the caller's message, and logs a
 * screen view. Each button handler shows a loading indicator, checks the network, reads the
 * current location, and posts a driver event to the server. On success it updates
 * App.CurrentDriver, writes it to the local database and broadcasts a MessagingCenter message.
 * Failure status codes lead to alerts, a logout or an update prompt, and the popup is popped after
 * the try/catch in each handler.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using DranoZo.Helper;
using DranoZo.Helper.Geolocalisation;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.Services;
using DranoZo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using DranoZo.ServiceMessages;

namespace DranoZo.ViewPages
{
    /// <summary>
    /// Driver offline pop up.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DriverOfflinePopUp : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Xaml Page Name.
        /// </summary>
        const string _strModuleName = "DriverOfflinePopUp";

        /// <summary>
        /// Page width.
        /// </summary>
        int _pageWidth;

        /// <summary>
        /// Page height.
        /// </summary>
        int _pageHeight;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:DranoZo.ViewPages.DriverOfflinePopUp"/> class.
        /// </summary>
        /// <param name="pageWidth">Page width.</param>
        /// <param name="pageHeight">Page height.</param>
        /// <param name="message">Message.</param>
        public DriverOfflinePopUp(int pageWidth, int pageHeight, string message)
        {
            // InitializeComponent must run first because it creates the named elements
            // (lblMessage, the buttons, parentLayout) that the lines below set.
            InitializeComponent();
            _pageWidth = pageWidth;
            _pageHeight = pageHeight;
            // LoadUI reads _pageWidth and _pageHeight, so both must be assigned before this call.
            LoadUI();
            lblMessage.Text = message;
            btnKeepOnline.Text = AppResources.FlagStayOnline;
            btnGoOffline.Text = AppResources.FlagGoOffline;
            // Reports the screen view, tagged with this page's module name.
            App.eventTracker.SendScreenName("Driver Offline Pop Up", _strModuleName);
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        /// <summary>
        /// Loads the users interface.
        /// </summary>
        private void LoadUI()
        {
            // Any layout exception is swallowed, so the popup is still built with its XAML
            // defaults.
            try
            {
                btnKeepOnline.WidthRequest = _pageWidth;
                btnGoOffline.WidthRequest = _pageWidth;
                // The frame takes 88% of the width and the remaining 12% is split evenly, so a 400
                // wide page gives a 352 frame and 24 of padding on each side.
                double frameWidth = _pageWidth* 0.88;
                double padding = (_pageWidth - frameWidth) / 2; // For Right as well as Left side padding
                double verticalPadding = (_pageHeight - frameWidth) / 2; // For top and bottom padding
                // Only left and right padding are applied, and top and bottom stay at zero.
                parentLayout.Padding = new Thickness(padding, 0, padding, 0);
            }
            catch (System.Exception)
            {
                
            }
        }

        /// <summary>
        /// Handles the stay online button by sending the "driveravailable" event and marking the
        /// driver "available" if the server accepts it.
        /// </summary>
        private async void BtnStayOnline(object sender, System.EventArgs e)
        {
            try
            {
                // The loading indicator is shown before the network check, so each branch below
                // has to hide it again.
                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                if (EssentialHelper.Instance.IsNetworkAvailable())
                {
                    string eventName = "driveravailable";
                    IntentMessage message = new IntentMessage { Result = AppResources.DriverOnline };
                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                    // The event timestamp is the current UTC time, formatted by Common with
                    // milliseconds and a time zone.
                    var utcDateTime = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(System.DateTime.UtcNow);
                    double lat = 0;
                    double lon = 0;

                    // If no location is returned, lat and lon stay 0, so the server receives 0,0.
                    var location = await GeoEssentials.Instance.GetDriverCurrentLocation(false);
                    if (location != null)
                    {
                        lat = location.Latitude;
                        lon = location.Longitude;
                    }
                    // App.CurrentDriver is dereferenced here before the null check below, so a
                    // null driver throws and lands in the catch, which only hides the loading
                    // indicator.
                    var resultEventFromServer = await RestService.Instance.DriverEventsAsync(eventName, App.CurrentDriver.Driverid, utcDateTime, lat, lon);
                    if (resultEventFromServer != null)
                    {
                        // Status true means the server accepted the event, and only then is the
                        // local driver state changed.
                        if (resultEventFromServer.Status)
                        {
                            if (App.CurrentDriver != null)
                            {
                                App.CurrentDriver.CurrentStatus = "available";
                                App.CurrentDriver.OnlineStatusChanged = true;
                                // The updated driver, with its new status and OnlineStatusChanged
                                // flag, is written to the local database before other pages are
                                // notified.
                                await App.Database.Driver.InsertAsync(App.CurrentDriver);
                                // Notifies subscribers of the "available" message that the
                                // driver's status changed.
                                MessagingCenter.Send(new IntentMessage { Result = "busy" }, "available");
                            }
                            UserDialogs.Instance.HideLoading();
                        }
                        else if (resultEventFromServer.StatusCode == AppConfig.Statuscode_ExpectationFailed)
                        {
                            UserDialogs.Instance.HideLoading();
                            // An expectation failed code is treated as a server timeout and logged
                            // to Firebase under this handler's name.
                            Common.Instance.SendEventToFirebase("server_timeout", "BtnStayOnline");
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.cannotConnectToServer, AppResources.Ok);
                        }
                        else if (resultEventFromServer.StatusCode == AppConfig.Statuscode_UnauthorizedUser)
                        {
                            UserDialogs.Instance.HideLoading();
                            // The expired token alert is awaited first, so the driver sees it
                            // before being logged out.
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.TokenExpiredMessage, AppResources.Ok);
                            await Common.Instance.LogOutUserAfterTokenChanged();
                        }
                        else if(resultEventFromServer.StatusCode == AppConfig.Statuscode_InvalidAppVersion)
                        {
                            UserDialogs.Instance.HideLoading();
                            // An invalid app version passes the server's message to the update
                            // prompt.
                            await Common.Instance.ApplicationUpdateAlert(resultEventFromServer.Message);
                        }
                        else
                        {
                            // For any other failure the text from the error list is preferred,
                            // falling back to Message. If both are empty, no alert is shown.
                            string msg = string.Empty;
                            if (resultEventFromServer.Errors != null && resultEventFromServer.Errors.Count > 0)
                            {
                                msg = Common.Instance.GetValueFromKeyError(resultEventFromServer.Errors);

                            }
                            if (string.IsNullOrEmpty(msg))
                            {
                                msg = resultEventFromServer.Message;
                            }
                            UserDialogs.Instance.HideLoading();
                            if (!string.IsNullOrEmpty(msg))
                            {
                                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, msg, AppResources.Ok);
                            }
                        }
                    }
                    else
                    {
                        // A null response hides the indicator without any alert, and the popup
                        // still closes below.
                        UserDialogs.Instance.HideLoading();
                    }
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    // With no network, no server call is made and only a connection alert is
                    // shown.
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                }
            }
            catch (System.Exception)
            {
                // Exceptions only hide the loading indicator, and no alert is shown.
                UserDialogs.Instance.HideLoading();
            }
            // Pops this popup with animation after the try/catch, whatever the server answered.
            await PopupNavigation.Instance.PopAsync(true);
        }

        /// <summary>
        /// Mirrors BtnStayOnline, but sends "driverbusy", stores "busy" and broadcasts
        /// "SetDriverOffline".
        /// </summary>
        private async void BtnGoOffline(object sender, System.EventArgs e)
        {
            try
            {
                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                if (EssentialHelper.Instance.IsNetworkAvailable())
                {
                    string eventName = "driverbusy";
                    IntentMessage message = new IntentMessage { Result = AppResources.DriverOnline };
                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                    var utcDateTime = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(System.DateTime.UtcNow);
                    double lat = 0;
                    double lon = 0;

                    // As in BtnStayOnline, a missing location leaves the coordinates sent as 0,0.
                    var location = await GeoEssentials.Instance.GetDriverCurrentLocation(false);
                    if (location != null)
                    {
                        lat = location.Latitude;
                        lon = location.Longitude;
                    }
                    // As above, a null App.CurrentDriver throws here and is caught below.
                    var resultEventFromServer = await RestService.Instance.DriverEventsAsync(eventName, App.CurrentDriver.Driverid, utcDateTime, lat, lon);
                    if (resultEventFromServer != null)
                    {
                        if (resultEventFromServer.Status)
                        {
                            if (App.CurrentDriver != null)
                            {
                                // "busy" is the local status used to represent going offline.
                                App.CurrentDriver.CurrentStatus = "busy";
                                App.CurrentDriver.OnlineStatusChanged = true;
                                await App.Database.Driver.InsertAsync(App.CurrentDriver);
                                // Subscribers of "SetDriverOffline" are told to switch the driver
                                // offline once the server has accepted it.
                                MessagingCenter.Send(new IntentMessage { Result = "busy" }, "SetDriverOffline");
                            }
                            UserDialogs.Instance.HideLoading();
                        }
                        else if (resultEventFromServer.StatusCode == AppConfig.Statuscode_ExpectationFailed)
                        {
                            UserDialogs.Instance.HideLoading();
                            // The timeout is logged under this handler's name so it can be told
                            // apart from the stay online path.
                            Common.Instance.SendEventToFirebase("server_timeout", "BtnGoOffline");
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.cannotConnectToServer, AppResources.Ok);
                        }
                        else if (resultEventFromServer.StatusCode == AppConfig.Statuscode_UnauthorizedUser)
                        {
                            UserDialogs.Instance.HideLoading();
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.TokenExpiredMessage, AppResources.Ok);
                            // Logout runs only after the token expired alert is dismissed.
                            await Common.Instance.LogOutUserAfterTokenChanged();
                        }
                        else if (resultEventFromServer.StatusCode == AppConfig.Statuscode_InvalidAppVersion)
                        {
                            UserDialogs.Instance.HideLoading();
                            await Common.Instance.ApplicationUpdateAlert(resultEventFromServer.Message);
                        }
                        else
                        {
                            // Same message choice as in BtnStayOnline: error list text first, then
                            // Message, and no alert if both are empty.
                            string msg = string.Empty;
                            if (resultEventFromServer.Errors != null && resultEventFromServer.Errors.Count > 0)
                            {
                                msg = Common.Instance.GetValueFromKeyError(resultEventFromServer.Errors);

                            }
                            if (string.IsNullOrEmpty(msg))
                            {
                                msg = resultEventFromServer.Message;
                            }
                            UserDialogs.Instance.HideLoading();
                            if (!string.IsNullOrEmpty(msg))
                            {
                                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, msg, AppResources.Ok);
                            }
                        }
                    }
                    else
                    {
                        // A null response closes the popup with no message and no change to the
                        // driver.
                        UserDialogs.Instance.HideLoading();
                    }
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    // No event is sent without a network, and the popup still closes afterwards.
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                }
            }
            catch (System.Exception)
            {
                UserDialogs.Instance.HideLoading();
            }
            // The popup is popped after the try/catch in every case, so the driver returns to the
            // page beneath it.
            await PopupNavigation.Instance.PopAsync(true);
        }
    }
}
