/*
 * Code-behind for a Xamarin.Forms settings page. The page is built from a list of driver
 * notification settings, and from it the driver can change the app language, save the driver
 * record, write the driver action log in chunks, and turn single notifications on or off through a
 * REST call. The constructor creates the view model and sets the binding context. OnAppearing
 * shows a one-second loader and then sets _isAllow, which the notification switch handler checks
 * before it does anything. Most handlers report exceptions through
 * Common.Instance.SendExceptionMail. A language change stores the new code in SecureStorage,
 * clears cached lookup tables and closes the app.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using DranoZo.DependencyServices;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.Services;
using DranoZo.ViewModels;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingViewPage : ContentPage
    {
        #region Private Variable
        /// <summary>
        /// View model built in the constructor from the notification settings; LoadView reads its
        /// NotificationSettingsItems to create one row per setting.
        /// </summary>
        private SettingViewPageViewModel vm;
        /// <summary>
        /// Gate for swtchNotification_Toggled: false from construction until OnAppearing has waited
        /// one second, so switch events raised before then are ignored.
        /// </summary>
        private bool _isAllow;
        #endregion
        /// <summary>
        /// Module name passed to every action-log, exception-mail and screen-tracking call on this
        /// page.
        /// </summary>
        readonly string _strModuleName = "SettingViewPage";
        public SettingViewPage(List<DriverNotificationSettings> notificationSettings)
        {

            try
            {
                // Reset before anything else, so no notification toggle can reach the server while
                // the page is still being built.
                _isAllow = false;
                Common.Instance.WriteDriverActionLog(_strModuleName, "SettingViewPage", "SettingViewPage loading", "", false);
                InitializeComponent();
                this.Title = AppResources.Settings;
                GetLanguages();
                // The null-conditional comparison is false for both a null list and an empty one,
                // so the heading text is set only when at least one setting exists.
                if (notificationSettings?.Count > 0)
                {
                    textNotification.Text = AppResources.Notifications;
                }
                // The view model receives the same list, which may be null; later reads of its
                // items use null checks.
                vm = new SettingViewPageViewModel(notificationSettings);
                BindingContext = vm;
                // Reports the localized title as the screen name, so it must run after Title is
                // assigned above.
                App.EventTrackereventTracker.SendScreenName(Title, _strModuleName);
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// async void override: the awaited delay runs after base.OnAppearing returns, so the page
        /// is already shown under the loader.
        /// </summary>
        protected async override void OnAppearing()
        {

            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "OnAppearing", "OnAppearing event called", "", false);
                base.OnAppearing();
                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                // The one-second wait is the only thing that stands between the page appearing and
                // _isAllow turning true below.
                await Task.Delay(1000);
                UserDialogs.Instance.HideLoading();
                // From here on, user toggles of notification switches are sent to the server.
                _isAllow = true;
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Clears the app-wide IsSyncJobList flag whenever this page leaves the screen.
            App.IsSyncJobList = false;
        }
        /// <summary>
        /// Returns the share of totalCount held by one chunk, as a whole percent; a null or empty
        /// chunk gives 0.
        /// </summary>
        private int GetUploadPercentStatus(List<DriverActionLog> driverlog, int totalCount)
        {
            int persentage = 0;
            if (driverlog?.Count > 0)
            {
                // The division is integer arithmetic before the cast, so the result is truncated
                // and Math.Round has no effect: 100 of 250 gives 10000/250 = 40, and 33 of 250
                // gives 3300/250 = 13.
                persentage = (int)Math.Round((double)(100 * driverlog.Count() / totalCount));
            }
            return persentage;
        }
        /// <summary>
        /// Collects the three localized language labels into a local list; the list stays inside
        /// this method.
        /// </summary>
        private void GetLanguages()
        {
            List<string> lstLanauages = new List<string>();
            lstLanauages.Add(AppResources.SettingPageLangEng);
            lstLanauages.Add(AppResources.SettingPageLangMexico);
            lstLanauages.Add(AppResources.SettingPageLangCanada);
        }

        /// <summary>
        /// Sets the application language.
        /// </summary>
        /// <param name="lang">Language.</param>
        private void SetLanguageCode(string lang)
        {
            // Maps a display label to a culture code; any label not matched exactly, null
            // included, falls back to en-US.
            switch (lang)
            {
                case "English (USA)":
                    App.AppLanguage = "en-US";
                    break;
                case "Français (CA)":
                    App.AppLanguage = "fr-CA";
                    break;
                case "Español (Mexico)":
                    App.AppLanguage = "es-MX";
                    break;
                default:
                    App.AppLanguage = "en-US";
                    break;
            }
        }

        /// <summary>
        /// Gets the language from code.
        /// </summary>
        /// <returns>The language from code.</returns>
        /// <param name="langCode">Language code.</param>
        private string GetLanguageFromCode(string langCode)
        {
            // Reverse of SetLanguageCode, returning the localized label; unknown or null codes
            // fall back to the English label.
            switch (langCode)
            {
                case "en-US":
                    return AppResources.SettingPageLangEng;
                case "fr-CA":
                    return AppResources.SettingPageLangCanada;
                case "es-MX":
                    return AppResources.SettingPageLangMexico;
                default:
                    return AppResources.SettingPageLangEng;
            }
        }

        /// <summary>
        /// Builds the notifications section in code: one heading label, then for each setting a
        /// two-column grid with the title and description on the left and a switch on the right.
        /// Any exception is swallowed, so a partly built section can remain.
        /// </summary>
        private void LoadView()
        {
            try
            {
                // Nothing is added when the view model is missing or has no items.
                if (vm != null && vm.NotificationSettingsItems?.Count > 0)
                {
                    Label lblnotification = new Label()
                    {
                        Style = (Style)Application.Current.Resources["MediumllStyle_GibsonSemibold"],
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start,
                        VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                        Text = AppResources.Notifications,
                        TextColor = Color.Black
                    };
                    ParentStack.Children.Add(lblnotification);
                    foreach (DriverNotificationSettings item in vm.NotificationSettingsItems)
                    {

                        // Star widths 8.5 and 1.5 give the text 85 percent of the row and the
                        // switch 15 percent.
                        Grid cellGrid = new Grid()
                        {
                            ColumnDefinitions =
                            {
                                new ColumnDefinition(){Width= new GridLength(8.5, GridUnitType.Star)  },
                                new ColumnDefinition(){Width= new GridLength(1.5, GridUnitType.Star)  }
                            },
                            Margin = 0,
                            Padding = new Thickness(0),
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.StartAndExpand,
                            RowSpacing = 0,
                        };
                        StackLayout stckrow = new StackLayout()
                        {
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Orientation = StackOrientation.Vertical,
                            Padding = new Thickness(10)
                        };
                        Label lblTitle = new Label()
                        {
                            Style = (Style)Application.Current.Resources["MediumllStyle_GibsonSemibold"],
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start,
                            VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                            Text = item.Title,
                            TextColor = Color.Black
                        };
                        stckrow.Children.Add(lblTitle);
                        Label lblDescription = new Label()
                        {
                            Style = (Style)Application.Current.Resources["SmallLableStyleGB"],
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Start,
                            VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                            Text = item.Description,
                            TextColor = Color.Gray
                        };
                        stckrow.Children.Add(lblDescription);
                        cellGrid.Children.Add(stckrow, 0, 0);
                        // The switch's BindingContext is set to item.IsEnabled, and the toggle
                        // handler casts that BindingContext to DriverNotificationSettings.
                        Xamarin.Forms.Switch swtchNotification = new Xamarin.Forms.Switch
                        {
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            HorizontalOptions = LayoutOptions.Center,
                            BindingContext = item.IsEnabled
                        };
                        // Every switch shares one handler, which works out its setting from the
                        // sender.
                        swtchNotification.Toggled += swtchNotification_Toggled;
                        cellGrid.Children.Add(swtchNotification, 1, 0);
                        ParentStack.Children.Add(cellGrid);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Splits the list into consecutive chunks of width items. The loop runs Count/width + 1
        /// times, so 250 items with width 100 give 100, 100 and 50, and 200 items give 100, 100 and
        /// an empty last chunk. A width of 0 throws, and a null list throws.
        /// </summary>
        public List<List<DriverActionLog>> SplitData(int width, List<DriverActionLog> driverlst)
        {

            List<List<DriverActionLog>> rows = new List<List<DriverActionLog>>();
            int col = driverlst.Count / width;
            for (int i = 0; i <= col; i++)
            {
                // Skip and Take keep the original order, and the last chunk may be shorter or
                // empty.
                var row = driverlst.Skip(i * width).Take(width).ToList();
                rows.Add(row);
            }
            return rows;
        }

        /// <summary>
        /// Assumes App.AppLanguage already holds the newly chosen code; nothing happens when it
        /// matches the stored value.
        /// </summary>
        private async void PickerLanguage_SelectedIndexChanged(object sender, EventArgs e)
        {

            // A missing SecureStorage entry returns null, which differs from any set language, so
            // the first change always goes through.
            if (await SecureStorage.GetAsync("Language") != App.AppLanguage)
            {
                UserDialogs.Instance.ShowLoading(AppResources.SettingPageAppClosingWarning);
                await SecureStorage.SetAsync("Language", App.AppLanguage);
                // Removes cached vehicle options, return reasons and time zones, which are
                // presumably refetched in the new language after restart.
                App.Database.VehicleOption.DeleteVehicleOptionRecord();
                App.Database.ReturnReason.DeleteReturnReasonRecord();
                App.Database.TimeZone.DeleteTimeZoneRecord();
                // Fixed ten-second wait under the loader before the app closes; nothing is awaited
                // on the deletes themselves.
                await Task.Delay(10000);//Wait for discard old data
                UserDialogs.Instance.HideLoading();
                // Closes the app through a platform service, so the new language applies on the
                // next launch.
                DependencyService.Get<ICloseApplication>().CloseApp();
            }
        }
        /// <summary>
        /// Needs a network connection and a current driver with IsTrackDriverLog set. It then reads
        /// all stored action-log rows and writes them back through WriteDriverActionLog in JSON
        /// chunks of 100, with progress shown in the loader.
        /// </summary>
        async void ButtonbtnUpload_Click(object sender, EventArgs e)
        {

            try
            {

                Common.Instance.WriteDriverActionLog(_strModuleName, "ButtonbtnUpload_Click", "Upload button clicked", "", false);
                // Without a connection the method only shows the check-internet alert.
                if (EssentialHelper.Instance.IsNetworkAvailable())
                {
                    Common.Instance.WriteDriverActionLog(_strModuleName, "ButtonbtnUpload_Click", "baseUrl/MobileLogHistory", "requestparams:***", false);
                    // A null driver and a driver with tracking off both lead to the same alert.
                    if (App.CurrentDriver != null && App.CurrentDriver.IsTrackDriverLog)
                    {
                        UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                        var driverActionLog = await App.Database.DriverActionLog.GetDataAsync();
                        if (driverActionLog != null && driverActionLog.Count > 0)
                        {
                            // Chunk size 100 sets both the batch size and the percentage steps,
                            // for example 40, 80, 100 for 250 rows.
                            var lstSplitData = SplitData(100, driverActionLog);
                            int csvuploadpercentage = 0;
                            for (int i = 0; i < lstSplitData.Count; i++)
                            {
                                var driverlst = lstSplitData[i];
                                // The running total starts at 0, so both branches add the chunk's
                                // percent to it; truncation in each step can leave the final
                                // figure just under 100.
                                if (csvuploadpercentage == 0)
                                {
                                    csvuploadpercentage = GetUploadPercentStatus(driverlst, driverActionLog.Count);
                                }
                                else
                                {
                                    csvuploadpercentage = csvuploadpercentage + GetUploadPercentStatus(driverlst, driverActionLog.Count);
                                }
                                UserDialogs.Instance.ShowLoading($"Uploading Logs {Convert.ToString(csvuploadpercentage)}%");
                                // Each chunk is serialized with Json.NET and written as one
                                // action-log entry under the MobileLogHistory label.
                                Common.Instance.WriteDriverActionLog(_strModuleName, "ButtonbtnUpload_Click", "baseUrl/MobileLogHistory", "DriverActionList :" + JsonConvert.SerializeObject(driverlst), false);

                            }
                            UserDialogs.Instance.HideLoading();
                            // Early return after all chunks; the finally block hides the loader
                            // again on this and every other path.
                            return;
                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                            await App.Current.MainPage.DisplayAlert(AppResources.TitleAlert, "Driver action log not available", AppResources.Ok);
                            return;

                        }
                    }
                    else
                    {

                        await App.Current.MainPage.DisplayAlert(AppResources.TitleAlert, "Please enable save driver action log.", AppResources.Ok);
                        return;

                    }
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    await App.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.MsgCheckInternet, AppResources.Ok);
                    return;
                }

            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }

        }

        /// <summary>
        /// Writes App.CurrentDriver to the local database through InsertAsync when it exists; the
        /// toggle value in e is not read here.
        /// </summary>
        public async void SaveDriverActionLog_Toggled(object sender, ToggledEventArgs e)
        {

            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "SaveDriverActionLog_Toggled", "Save Drive rActionLog Toggled", "", false);
                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                if (App.CurrentDriver != null)
                {
                    await App.Database.Driver.InsertAsync(App.CurrentDriver);
                }
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        /// <summary>
        /// Sends one notification setting to the server when its switch changes. It needs _isAllow,
        /// a network connection and a sender that is a Switch whose BindingContext is a
        /// DriverNotificationSettings.
        /// </summary>
        async void swtchNotification_Toggled(object sender, ToggledEventArgs e)
        {

            try
            {

                // Returns before any loader is shown, so the finally block's HideLoading has
                // nothing to hide.
                if (!_isAllow)
                {
                    return;
                }
                if (EssentialHelper.Instance.IsNetworkAvailable())
                {
                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                    // The as-cast yields null for any other sender, and the handler then does
                    // nothing.
                    Xamarin.Forms.Switch s = sender as Xamarin.Forms.Switch;
                    if (s != null)
                    {
                        DriverNotificationSettings driverNotification = (DriverNotificationSettings)s.BindingContext;
                        if (driverNotification != null)
                        {
                            // The server response decides the outcome; a null response ends the
                            // handler with no message, and the loader is hidden by finally.
                            ResponseViewModel<DriverNotificationSettings> objResponse = await RestService.Instance.UpdateDriverNotificationSettings(driverNotification);
                            if (objResponse != null)
                            {
                                if (objResponse.Status)
                                {
                                    UserDialogs.Instance.HideLoading();
                                }
                                else
                                {
                                    string errMsg = string.Empty;
                                    // Error keys are preferred; only when none are present is a
                                    // message looked up, and that lookup uses KeyMessage even
                                    // though the check is on Message.
                                    if (objResponse.Errors != null && objResponse.Errors.Count > 0)
                                    {
                                        errMsg = DranoZo.Helper.Common.Instance.GetValueFromKeyError(objResponse.Errors);
                                    }
                                    else if (!string.IsNullOrEmpty(objResponse.Message))
                                    {
                                        errMsg = DranoZo.Helper.Common.Instance.GetValueFromKeyMessage(objResponse.KeyMessage);
                                    }
                                    if (!string.IsNullOrEmpty(errMsg))
                                    {
                                        await App.Current.MainPage.DisplayAlert(AppResources.TitleAlert, errMsg, AppResources.Ok);
                                    }
                                    UserDialogs.Instance.HideLoading();
                                }

                            }
                        }
                    }
                }
                else
                {
                    // This alert appears without a loader, because the loader is shown only inside
                    // the network branch.
                    await App.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.MsgCheckInternet, AppResources.Ok);
                }

            }
            catch (Exception ex)
            {

                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            finally
            {
                // Runs after the catch as well, so the loader is hidden on success, on failure and
                // on each early exit.
                UserDialogs.Instance.HideLoading();

            }
        }
    }
}
