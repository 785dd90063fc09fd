/*
 * Loads the signed-in driver's profile, vehicle type and color lists and time zones into an
 * EditProfilePageViewModel bound to the page, lets the driver pick a new profile photo, and
 * submits the edits. The full load runs only on the first OnAppearing after construction, in a
 * fixed order: clear the cached photo, load driver details, fill the pickers, load time zones,
 * then record whether the profile was already complete. Later appearances only refill pickers that
 * are still empty. Both pickers keep a placeholder at index 0, so only an index above 0 counts as
 * a choice. Back navigation is blocked while the profile is incomplete and no update has
 * succeeded. A successful update leads to phone verification, logout or the menu, depending on
 * what changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Net.Http;
using System.Threading;
using Acr.UserDialogs;
using Newtonsoft.Json;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Services;
using DranoZo.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditProfilePage : ContentPage
    {
        /// <summary>
        /// Bound as BindingContext in the constructor. Every load, validation and update step reads
        /// or writes its properties.
        /// </summary>
        private EditProfilePageViewModel _viewModel;
        /// <summary>
        /// _isConstructorCalled limits the full load to the first OnAppearing after construction.
        /// _isProfileUpdateDone starts as the profile-complete result at load and is later replaced
        /// by the update result. The other two copy the view model's change flags after an update.
        /// </summary>
        private bool _isConstructorCalled, _isProfileUpdateDone, _isMobileNoUpdateDone, _isDriverEmailUpdateDone;
        bool _isProfileInfoPending = true;
        /// <summary>
        /// Email as loaded from the server before any edit. It is passed to VerifyPhoneNumberPage
        /// next to the changed-email flag.
        /// </summary>
        string _currentDriverEmail;
        readonly string _strModuleName = "EditProfilePage";
        /// <summary>
        /// Initial and maximum count of 1, so profile-photo picks run one at a time.
        /// </summary>
        private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Builds the UI and view model only. Data loading waits for OnAppearing, which checks
        /// _isConstructorCalled.
        /// </summary>
        public EditProfilePage()
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "EditProfilePage", "EditProfilePage Contructor loading", "", false);
                InitializeComponent();
                NavigationPage.SetBackButtonTitle(this, string.Empty);
                // The navigation back arrow is hidden, so leaving through the device back button
                // goes through OnBackButtonPressed.
                NavigationPage.SetHasBackButton(this, false);
                //
                Title = Resx.AppResources.TitleEditProfile;
                Label_FirstName.Text = Resx.AppResources.SignFirstName;
                Label_LastName.Text = Resx.AppResources.SignLastName;
                Label_Mobile.Text = Resx.AppResources.SignMobile;
                Label_Email.Text = Resx.AppResources.LoginUserName;
                Label_LicensePlateNo.Text = Resx.AppResources.SignLicensePlateNumber;
                Label_VehicleType.Text = Resx.AppResources.SignupVehicleType;
                Label_VehicleColor.Text = Resx.AppResources.SignupVehicleColor;
                Label_VehicalModel.Text = Resx.AppResources.SignupVehicleModel;
                Label_VehicalMake.Text = Resx.AppResources.SignupVehicleMake;
                Label_AddprofilePicture.Text = Resx.AppResources.EditProfileChangePicture;
                btnUpdate.Text = Resx.AppResources.LabelUpdate;
                //
                _viewModel = new EditProfilePageViewModel();
                BindingContext = _viewModel;
                _isConstructorCalled = true;
                // Asks another part of the app, through MessagingCenter, to check SMS permission.
                // This is sent before this page subscribes to its own messages.
                MessagingCenter.Send(new ServiceMessages.IntentMessage(), "CheckSMSPermission");
                SubscribeMessages();

                //Send Analytic Data
                App.EventTrackereventTracker.SendScreenName("Edit Profile", _strModuleName);
            }
            catch (Exception ex)
            {
                // Any failure during construction is reported by exception mail, and the page is
                // still returned.
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        #region Subscription
        /// <summary>
        /// Lets other code restyle the update button by sending "EditProfileButtonUI" with a
        /// boolean Result.
        /// </summary>
        private void SubscribeMessages()
        {
            MessagingCenter.Subscribe<ServiceMessages.IntentMessage>(this, "EditProfileButtonUI", message =>
            {
                // The cast requires Result to hold a boxed bool. True gives the blue button style
                // and false gives the transparent bordered style.
                if ((bool)message.Result)
                {
                    btnUpdate.Style = (Style)Application.Current.Resources["BlueButtonStyle_GibsonRegular"];
                }
                else
                {
                    btnUpdate.Style = (Style)Application.Current.Resources["TransparentButtonWithBorderStyleGB"];
                }
            });
        }
        #endregion
        /// <summary>
        /// async void override, so the awaited steps run after the page is already shown.
        /// Exceptions are reported and do not reach the caller.
        /// </summary>
        protected override async void OnAppearing()
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "OnAppearing", "OnAppearing event called", "", false);
            try
            {
                base.OnAppearing();
                if (_isConstructorCalled)
                {
                    // Runs before LoadDriverDetails, so cached photo rows named after this driver
                    // are removed before the server image is shown.
                    DeletePriviousProfileImage();
                    await LoadDriverDetails();
                    // Must follow LoadDriverDetails, because selecting the picker entries reads
                    // the Type and Color values set there.
                    await LoadVehicleTypeandColor();
                    await SetTimeZonePicker();
                    // Runs after the image and vehicle fields are loaded. A profile that is
                    // already complete on entry lets the back button work without an update.
                    _isProfileUpdateDone = GetProfilePendingStatus();
                    await Task.Delay(1000);
                    if (App.CurrentDriver != null)
                    {
                        // When the driver record is flagged as changed, the user is told the token
                        // expired and is logged out.
                        if (App.CurrentDriver.IsAppFlowChanged)
                        {
                            await Application.Current.MainPage.DisplayAlert(Resx.AppResources.TitleAlert, Resx.AppResources.TokenExpiredMessage, Resx.AppResources.Ok);
                            await Common.Instance.LogOutUserAfterTokenChanged();
                        }
                    }
                    // Cleared after the first full load, so returning from pushed pages only runs
                    // the picker refresh below.
                    _isConstructorCalled = false;
                }
                await RefreshLoadVehicleTypeandColor();
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            finally
            {
                // Runs on every path, so any loading dialog shown elsewhere is hidden even if a
                // step threw.
                UserDialogs.Instance.HideLoading();
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
        /// <summary>
        /// Returning true tells Xamarin.Forms the press was handled, which keeps the page open.
        /// False allows normal back navigation.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "Device Button Pressed", "On Back Button Pressed event called", "", false);
            bool chk = true;
            try
            {
                _isProfileInfoPending = GetProfilePendingStatus();
                // GetProfilePendingStatus returns false when a vehicle field is empty or the image
                // is the default. Back is blocked only when that holds and no update has
                // succeeded, and an alert explains why.
                if (_isProfileInfoPending == false && _isProfileUpdateDone == false)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlert(Resx.AppResources.TitleAlert, Resx.AppResources.UpdateProfileInfo, Resx.AppResources.Ok);
                    });
                }
                else
                {
                    chk = false;
                }
            }
            catch (Exception ex)
            {

            }
            return chk;
        }
        /// <summary>
        /// Refreshes the driver from the server through the view model, then copies the
        /// App.CurrentDriver fields into the view model for display.
        /// </summary>
        async Task LoadDriverDetails()
        {
            try
            {
                // App.CurrentDriver is dereferenced here, before the null check below, so this
                // call needs a current driver.
                await _viewModel.GetDriverDetails(App.CurrentDriver.DriverToken, App.CurrentDriver.Driverid, true);
                if (App.CurrentDriver != null)
                {
                    Common.Instance.WriteDriverActionLog(_strModuleName, "LoadDriverDetails", "Driverid : " + App.CurrentDriver.Driverid + "Remember Me : true", "", false);
                    _viewModel.Mobileno = App.CurrentDriver.MobileNumber;
                    _viewModel.FirstName = (string.IsNullOrEmpty(App.CurrentDriver.FirstName)) ? "" : App.CurrentDriver.FirstName;
                    _viewModel.LastName = (string.IsNullOrEmpty(App.CurrentDriver.LastName)) ? "" : App.CurrentDriver.LastName;
                    _viewModel.Email = App.CurrentDriver.Email;
                    _currentDriverEmail = App.CurrentDriver.Email;
                    _viewModel.Licenseplateno = App.CurrentDriver.VehicleLicensePlateNo;
                    _viewModel.Make = App.CurrentDriver.VehicleMake;
                    // Type and Color are stored as resource keys and shown as their localized
                    // text.
                    _viewModel.Type = Common.Instance.GetValueFromResourceKey(App.CurrentDriver.VehicleType);
                    _viewModel.Color = Common.Instance.GetValueFromResourceKey(App.CurrentDriver.VehicleColor);
                    _viewModel.Model = App.CurrentDriver.VehicleModel;
                    // Format the phone string.
                    if (!string.IsNullOrEmpty(App.CurrentDriver.MobileNumber) && App.CurrentDriver.MobileNumber.Length == 10)
                    {
                        _viewModel.Mobileno = String.Format("{0:(###)###-####}", Convert.ToInt64(App.CurrentDriver.MobileNumber));
                    }
                    // A stored image path is loaded from the server using the driver token. With
                    // caching off, a newly uploaded photo is fetched again rather than read from
                    // the cache. A null path shows the bundled default "profile.png".
                    if (App.CurrentDriver.ProfileImage != null)
                    {
                        //Get it from server
                        var strImageSouce = RestService.Instance.ServerBaseUrl
                        + App.CurrentDriver.ProfileImage + "/?UserToken=" + App.CurrentDriver.DriverToken + "&AppToken=YOUR_APP_TOKEN";
                        Imgprofile.Source = new UriImageSource
                        {
                            CachingEnabled = false,
                            Uri = new Uri(strImageSouce)
                        };
                    }
                    else
                    {

                        Imgprofile.Source = "profile.png";
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        /// <summary>
        /// Fills both pickers from the local VehicleOption table. If either list is missing or
        /// empty, both are fetched from the server and written to that table first.
        /// </summary>
        async Task LoadVehicleTypeandColor()
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "LoadVehicleTypeandColor", "Load vehicle Type and Color for Vehicle", "", false);
                List<string> lstVehicletype = App.Database.VehicleOption.GetVehicleTypeList();
                List<string> lstVehiclecolor = App.Database.VehicleOption.GetVehicleColorList();
                if ((lstVehicletype == null || lstVehicletype.Count < 1) ||
                    (lstVehiclecolor == null || lstVehiclecolor.Count < 1))
                {
                    lstVehicletype = await Common.Instance.GetVehicleTypeAsync();
                    lstVehiclecolor = await Common.Instance.GetVehicleColorAsync();
                    App.Database.VehicleOption.InsertVehicleOptionInfo(lstVehicletype, lstVehiclecolor);
                }

                // A null from the server fetch becomes an empty list, so the count checks below
                // skip the picker instead of throwing.
                if (lstVehicletype == null)
                {
                    lstVehicletype = new List<string>();
                }

                if (lstVehiclecolor == null)
                {
                    lstVehiclecolor = new List<string>();
                }

                // An empty list leaves the picker as it was. Otherwise the items are rebuilt with
                // the placeholder at index 0 and the values after it.
                if (lstVehicletype.Count > 0)
                {
                    if (pickerVehicleType.Items != null)
                        pickerVehicleType.Items.Clear();
                    pickerVehicleType.Items.Insert(0, Resx.AppResources.SelectType);
                    for (int i = 0; i < lstVehicletype.Count; i++)
                    {
                        pickerVehicleType.Items.Add(lstVehicletype[i]);
                    }
                }
                if (lstVehiclecolor.Count > 0)
                {
                    if (pickerVehicleColor.Items != null)
                        pickerVehicleColor.Items.Clear();
                    pickerVehicleColor.Items.Insert(0, Resx.AppResources.SelectColor);
                    for (int i = 0; i < lstVehiclecolor.Count; i++)
                    {
                        pickerVehicleColor.Items.Add(lstVehiclecolor[i]);
                    }
                }
                // Selects the entries that match the loaded Type and Color. The items must be
                // filled first.
                SetVehicleTypetoPicker();
                SetVehicleColortoPicker();
                await Task.Delay(200);
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        /// <summary>
        /// Runs on every appearance. It fetches from the server only for a picker that has no
        /// items, and it does not use the local cache.
        /// </summary>
        async Task RefreshLoadVehicleTypeandColor()
        {
            try
            {
                bool isColorPickerReady = (pickerVehicleColor.Items != null && pickerVehicleColor.Items.Count > 0);
                bool isTypePickerReady = (pickerVehicleType.Items != null && pickerVehicleType.Items.Count > 0);
                List<string> lstColors, lstTypes;
                // The color branch rebuilds even when the fetched list is empty, which leaves only
                // the placeholder. The type branch below rebuilds only when the list has items.
                if (!isColorPickerReady)
                {
                    lstColors = await Common.Instance.GetVehicleColorAsync();
                    if (pickerVehicleColor.Items != null)
                        pickerVehicleColor.Items.Clear();
                    pickerVehicleColor.Items.Insert(0, Resx.AppResources.SelectColor);
                    for (int i = 0; i < lstColors.Count; i++)
                    {
                        pickerVehicleColor.Items.Add(lstColors[i]);
                    }
                    SetVehicleColortoPicker();
                }
                if (!isTypePickerReady)
                {
                    lstTypes = await Common.Instance.GetVehicleTypeAsync();
                    if (lstTypes.Count > 0)
                    {
                        if (pickerVehicleType.Items != null)
                            pickerVehicleType.Items.Clear();
                        pickerVehicleType.Items.Insert(0, Resx.AppResources.SelectType);
                        for (int i = 0; i < lstTypes.Count; i++)
                        {
                            pickerVehicleType.Items.Add(lstTypes[i]);
                        }
                    }
                    SetVehicleTypetoPicker();
                }
                await Task.Delay(200);
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        /// <summary>
        /// Fills the view model's TimeZoneList, but only while a network is available. Otherwise
        /// the user gets a check-internet alert and the list is left unchanged.
        /// </summary>
        async Task SetTimeZonePicker()
        {
            try
            {
                if (EssentialHelper.Instance.IsNetworkAvailable())
                {
                    // Blocks on the local database read. The web call below runs only when the
                    // cache is empty.
                    _viewModel.TimeZoneList = App.Database.TimeZone.GetDataAsync().Result;
                    if (_viewModel.TimeZoneList == null || _viewModel.TimeZoneList.Count < 1)
                    {
                        #region Get TimeZones from web
                        Common.Instance.WriteDriverActionLog(_strModuleName, "GetTimeZoneListAsync", "baseUrl/TimeZone/GetTimeZones/ ", "", false);
                        var response = await RestService.Instance.GetTimeZoneListAsync();
                        if (response != null)
                        {
                            Common.Instance.WriteDriverActionLog(_strModuleName, "GetTimeZoneListAsync", "baseUrl/TimeZone/GetTimeZones/ ", "Response : " + JsonConvert.SerializeObject(response), false);
                            // A successful response with data is cached locally, and a positive
                            // insert count is logged. A failed status sets an empty list, and a
                            // null response leaves the list as it was.
                            if (response.Status && response.Result != null)
                            {
                                _viewModel.TimeZoneList = response.Result;
                                int iResult = App.Database.TimeZone.InsertAllAsync(_viewModel.TimeZoneList).Result;
                                if (iResult > 0)
                                    Common.Instance.WriteOutputLog("TimeZone count=" + iResult.ToString());
                            }
                            else
                            {
                                _viewModel.TimeZoneList = new List<Models.TimeZone>();
                            }
                        }
                        #endregion
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(Resx.AppResources.TitleAlert, Resx.AppResources.MsgCheckInternet, Resx.AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Turns the picker choices back into resource keys, validates, requires a non-default
        /// photo, submits, and then navigates based on which fields changed.
        /// </summary>
        async void ButtonUpdate_Click(object sender, EventArgs e)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "ButtonUpdate_Click", "Button Update Click", "", false);
                // The picker handlers store the displayed text. Here it is replaced by the
                // resource key, and the placeholder or no selection gives an empty string, before
                // validation runs.
                if (pickerVehicleColor != null && pickerVehicleColor.SelectedIndex > 0)
                {
                    var strValue = pickerVehicleColor.Items[pickerVehicleColor.SelectedIndex];
                    _viewModel.Color = Common.Instance.GetKeyFromResourceValue(strValue);
                }
                else
                {
                    _viewModel.Color = string.Empty;
                }
                if (pickerVehicleType != null && pickerVehicleType.SelectedIndex > 0)
                {
                    var strValue = pickerVehicleType.Items[pickerVehicleType.SelectedIndex];
                    _viewModel.Type = Common.Instance.GetKeyFromResourceValue(strValue);
                }
                else
                {
                    _viewModel.Type = string.Empty;
                }

                if (_viewModel.ValidateProperties())
                {
                    var strTestImage = Imgprofile.Source == null ? "" : Imgprofile.Source.ToString();
                    // A photo counts as set only when the image source text is non-empty and does
                    // not contain "profile.png". Otherwise the driver is asked to choose a
                    // picture.
                    if (!string.IsNullOrEmpty(strTestImage) && !(strTestImage.Contains("profile.png")))
                    {
                        _isProfileUpdateDone = await _viewModel.UpdateInfo(_viewModel);
                        _isMobileNoUpdateDone = _viewModel.isMobileNoUpdated;
                        _isDriverEmailUpdateDone = _viewModel.isDriverEmailUpdated;
                        // A failed update does nothing further here. Any message for it would come
                        // from the view model.
                        if (_isProfileUpdateDone)
                        {
                            await _viewModel.GetDriverDetails(App.CurrentDriver.DriverToken, App.CurrentDriver.Driverid, true);
                            // A mobile change takes priority: the driver goes to phone
                            // verification, and that page also receives the email flag and the old
                            // email. An email change alone forces logout. With neither, the menu
                            // page is pushed.
                            if (_isMobileNoUpdateDone)
                            {
                                App.CurrentDriver.MobileNo = _viewModel.Mobileno;
                                App.CurrentDriver.MobileNumber = _viewModel.Mobileno;
                                await Application.Current.MainPage.Navigation.PushAsync(new VerifyPhoneNumberPage(App.CurrentDriver, _isDriverEmailUpdateDone, _currentDriverEmail, _viewModel, "", ""));
                            }
                            else if (_isDriverEmailUpdateDone)
                            {
                                await Application.Current.MainPage.DisplayAlert(Resx.AppResources.TitleAlert, Resx.AppResources.LoginAgainMessage, Resx.AppResources.Ok);
                                await Common.Instance.LogOutUserAfterTokenChanged();
                            }
                            else
                            {
                                await Application.Current.MainPage.Navigation.PushAsync(new MenuPage());
                            }                            
                            // Sent after any successful update, even after a logout, so
                            // subscribers can refresh the driver's photo.
                            MessagingCenter.Send(new ServiceMessages.IntentMessage(), "UpdateDriverProfilePhoto");
                        }
                    }
                    else
                    {
                        await DisplayAlert(Resx.AppResources.TitleAlert, Resx.AppResources.SelectprofilePicture, Resx.AppResources.Ok);
                    }
                }

            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Keeps the view model's Type in step with the picker as displayed text. Selecting the
        /// placeholder at index 0 clears it.
        /// </summary>
        private void pickerVehicleType_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "pickerVehicleType_SelectedIndexChanged", "Picker vehicle type changed", "", false);
                var _pickerVehicleType = sender as Picker;
                if (_pickerVehicleType != null && _pickerVehicleType.SelectedIndex > 0)
                {
                    _viewModel.Type = Convert.ToString(_pickerVehicleType.SelectedItem);
                }
                else
                {
                    _viewModel.Type = string.Empty;
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Same as the type handler, for Color.
        /// </summary>
        private void pickerVehicleColor_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "pickerVehicleColor_SelectedIndexChanged", "Picker vehicle color changed", "", false);
                var _pickerVehicleColor = sender as Picker;
                if (_pickerVehicleColor != null && _pickerVehicleColor.SelectedIndex > 0)
                {
                    _viewModel.Color = Convert.ToString(_pickerVehicleColor.SelectedItem);
                }
                else
                {
                    _viewModel.Color = string.Empty;
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void pickerTimeZone_SelectedIndexChanged(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Opens the camera or photo picker through a shared helper, saving under
        /// "&lt;driverId&gt;_DriverProfile", the name DeletePriviousProfileImage later looks for.
        /// The id is "0" when there is no current driver.
        /// </summary>
        private async void ButtonImgProfile_Clicked(object sender, EventArgs e)
        {
            // A second tap waits here until the first pick finishes and releases the semaphore.
            await _semaphoreSlim.WaitAsync();

            try
            {
                Imgprofile.IsEnabled = false;
                Common.Instance.WriteDriverActionLog(_strModuleName, "ButtonImgProfile_Clicked", "Select image for profile from Photos or Camera", "", false);
                string strDriverId = App.CurrentDriver == null ? "0" : string.Format("{0}", App.CurrentDriver.Driverid);
                var fileName = strDriverId + "_DriverProfile";
                if (MainThread.IsMainThread)
                {
                    ImageSource source = await Common.Instance.CatchProfileImageFromCameraAsync(fileName, 0, "");
                    if (source != null)
                    {
                        Imgprofile.Source = source;
                    }
                }
                else
                {
                    // Off the main thread the pick is only posted to the main thread, so the
                    // finally block below re-enables the image and releases the semaphore before
                    // that pick completes.
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        ImageSource source = await Common.Instance.CatchProfileImageFromCameraAsync(fileName, 0, "");
                        if (source != null)
                        {
                            Imgprofile.Source = source;
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            finally
            {
                Imgprofile.IsEnabled = true;
                _semaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Returns a new list of four fixed vehicle types when isType is true, otherwise four fixed
        /// colors.
        /// </summary>
        List<string> MockData(bool isType)
        {
            List<string> lstEvents = new List<string>();
            if (isType)
            {
                lstEvents.Add("Sedan");
                lstEvents.Add("SUV");
                lstEvents.Add("Truck");
                lstEvents.Add("Van");
            }
            else
            {
                lstEvents.Add("Red");
                lstEvents.Add("White");
                lstEvents.Add("Black");
                lstEvents.Add("Pink");
            }
            return lstEvents;
        }
        /// <summary>
        /// Deletes every local Photo row whose System_Name contains
        /// "&lt;driverId&gt;_DriverProfile" and returns the sum of the counts DeleteAsync reports.
        /// For example, two matching rows give 2.
        /// </summary>
        int DeletePriviousProfileImage()
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "DeletePriviousProfileImage", "Delete previous profile photo image", "", false);
            int iResult = 0;
            try
            {
                string strDriverId = App.CurrentDriver == null ? "0" : App.CurrentDriver.Driverid.ToString();
                string driverProfileImageName = strDriverId + "_DriverProfile";
                //get list from database
                List<Photo> _photoList = new List<Photo>();
                // If the database read throws, the list stays empty, nothing is deleted, and 0 is
                // returned.
                try
                {
                    _photoList = App.Database.Photo.GetDataAsync().Result;
                }
                catch(Exception ex1)
                {

                }
                var lstPhoto = _photoList.Where(x => x.System_Name.Contains(driverProfileImageName));
                foreach (var item in lstPhoto)
                {
                    iResult += App.Database.Photo.DeleteAsync(item).Result;
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return iResult;
        }
        /// <summary>
        /// Despite its name, it returns true when the profile is complete: all five vehicle fields
        /// are non-empty and the image is not the default. It returns false when anything is
        /// missing or the view model is null, and true if an exception is caught.
        /// </summary>
        bool GetProfilePendingStatus()
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "GetProfilePendingStatus", "Get Profile image and status", "", false);
            bool isPendingProfileInfo = true;
            try
            {
                if (_viewModel != null)
                {
                    string strImageSource = Imgprofile.Source == null ? "" : Imgprofile.Source.ToString();
                    // The image check is a text match on the source, so any source whose text
                    // contains "profile.png" counts as the default.
                    bool isDefaultIcon = string.IsNullOrEmpty(strImageSource) || strImageSource.Contains("profile.png");
                    if ((string.IsNullOrEmpty(_viewModel.Color)
                        || string.IsNullOrEmpty(_viewModel.Type)
                        || string.IsNullOrEmpty(_viewModel.Make)
                        || string.IsNullOrEmpty(_viewModel.Model)
                        || string.IsNullOrEmpty(_viewModel.Licenseplateno))
                        || isDefaultIcon)
                    {
                        isPendingProfileInfo = false;
                    }
                }
                else
                {
                    isPendingProfileInfo = false;
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return isPendingProfileInfo;
        }
        /// <summary>
        /// Selects the first picker item whose text contains the localized text for the current
        /// Type. Type is mapped to a resource key and back to its localized value first. If no item
        /// matches, the selection is left unchanged.
        /// </summary>
        void SetVehicleTypetoPicker()
        {
            try
            {
                int iStep = 0;
                if (pickerVehicleType.Items != null && pickerVehicleType.Items.Count > 0)
                {
                    string strTypeKey = Common.Instance.GetResxNameByValue(_viewModel.Type);
                    string strTypeValue = Common.Instance.GetValueFromResourceKey(strTypeKey);
                    foreach (var type in pickerVehicleType.Items)
                    {
                        if (type != null && !string.IsNullOrEmpty(strTypeValue) && Convert.ToString(type).Contains(strTypeValue))
                        {
                            pickerVehicleType.SelectedIndex = iStep;
                            break;
                        }
                        iStep++;
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
    }
}
