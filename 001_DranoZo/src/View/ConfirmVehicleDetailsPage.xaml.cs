/*
 * Shows the driver's vehicle details after a delivery step and lets them edit those details before
 * going on to the store route. Either constructor takes the job, works out the store address and
 * resume flag, records the delivery's progress, and starts the page in read mode or edit mode. On
 * the first appearance after construction, OnAppearing fills the type and colour pickers; on every
 * appearance it loads the driver's saved vehicle data. The two buttons act as a mode switch driven
 * by their own labels: Confirm/Edit in read mode and Cancel/Update in edit mode. Confirm leads to
 * StoreRoutePage and Update saves through the view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DranoZo.Resx;
using DranoZo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmVehicleDetailsPage : ContentPage
    {
        /// <summary>
        /// View model bound as the page's BindingContext; it holds both the shown vehicle fields
        /// and the Updated* values chosen in the pickers.
        /// </summary>
        public DranoZo.ViewModels.ConfirmVehicleDetailsPageViewModel vm;
        /// <summary>
        /// Tag passed to every driver action log and exception mail from this page.
        /// </summary>
        private readonly string _strModuleName = "ConfirmVehicleDetailsPage";
        private JobViewModel _jobViewModel;
        private string _strStoreAddress;
        private bool _isResumePendingDelivery;
        /// <summary>
        /// Set by both constructors and cleared at the end of the first OnAppearing, so picker
        /// loading and the driver-flag update run once per page instance rather than on every
        /// return to the page.
        /// </summary>
        private bool _isConstructorCalled;
        private DranoZo.Models.Orders _currentOrder;
        private string _selectedType = string.Empty;
        private string _selectedColor = string.Empty;
        public ConfirmVehicleDetailsPage(JobViewModel viewModel)
        {
            try
            {
                // The whole job view model is serialized into the log, so the log entry grows with
                // the number of orders.
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "ConfirmVehicleDetailsPage", "Page loading", "JobViewModel : " + Newtonsoft.Json.JsonConvert.SerializeObject(viewModel), false);
                InitializeComponent();
                _isConstructorCalled = true;
                // With false, MockData sets nothing; it only fills the text fields when loadData
                // is true.
                MockData(false);
                vm = new ConfirmVehicleDetailsPageViewModel();
                _jobViewModel = viewModel;
                // Store address and resume flag are taken from the first order only, and only when
                // the job has at least one order; otherwise they keep their defaults (null and
                // false).
                if (_jobViewModel != null && _jobViewModel.ListOfOrders != null && _jobViewModel.ListOfOrders.Count > 0)
                {
                    _strStoreAddress = _jobViewModel.ListOfOrders[0].PickupAddress;
                    // Coordinates win over the text address when both are non-zero, e.g. latitude
                    // 12.5 and longitude 77.6 give "12.5,77.6"; if either is 0 the pickup address
                    // text is kept.
                    if (_jobViewModel.ListOfOrders[0].PickupLatitude != 0 && _jobViewModel.ListOfOrders[0].PickupLongitude != 0)
                    {
                        _strStoreAddress = string.Format("{0},{1}", _jobViewModel.ListOfOrders[0].PickupLatitude, _jobViewModel.ListOfOrders[0].PickupLongitude);
                    }
                    _isResumePendingDelivery = true;
                    // Records this page as the current step of the ongoing delivery; the returned
                    // task is not awaited, so the constructor continues without waiting for it.
                    Helper.Common.Instance.SetOngoingDeliveryDetails(_jobViewModel, "ConfirmVehicleDetails", _jobViewModel.ListOfOrders).GetAwaiter();
                }
                // The binding context is set before the mode is chosen, so the check below reads
                // the freshly built view model.
                this.BindingContext = vm;
                // With no vehicle type on the view model, the page opens in edit mode (pickers and
                // entries shown, buttons labelled Update/Cancel). Otherwise it stays in read mode
                // with Confirm/Edit labels and hidden error messages.
                if (string.IsNullOrEmpty(vm.VehicleType))
                {
                    SetEditButtonView(true);
                }
                else
                {
                    btnConfirm.Text = AppResources.LabelConfirm;
                    btnEdit.Text = AppResources.LabelEdit;
                    SetErrorMessageVisiblity(false);
                }
                LableMessage.Text = AppResources.ConfirmVehicleDetailsConfirmEditVehicleDetails;
                LableTitle.Text = AppResources.ConfirmVehicleDetailsDeliverySuccess;
                labelVehicleType.Text = AppResources.ConfirmVehicleDetailsVehicleType;
                labelVehicleMake.Text = AppResources.ConfirmVehicleDetailsVehicleMake;
                LabelVehicleModel.Text = AppResources.ConfirmVehicleDetailsVehicleModel;
                LabelVehicleColor.Text = AppResources.ConfirmVehicleDetailsVehicleColor;
                LabelVehicleLicensePlateNo.Text = AppResources.ConfirmVehicleDetailsVehicleLicensePlateNo;
                // Only this constructor wires the chat button tap and reports the screen name to
                // the event tracker.
                ChatButtonGesture();
                App.EventTrackereventTracker.SendScreenName("Confirm Vehicle Details", _strModuleName);
            }
            catch (Exception Ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, Ex);
            }
        }

        /// <summary>
        /// Used when the caller already knows the store address and whether a pending delivery is
        /// being resumed. These values are stored as given, and the first order is kept as the
        /// current order.
        /// </summary>
        public ConfirmVehicleDetailsPage(JobViewModel viewModel, string strStoreAddress, bool IsResumePendingDelivery)
        {
            try
            {
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "ConfirmVehicleDetailsPage", "Constuctor loading with parameter StoreAddress : " + strStoreAddress + " and IsResumePendingDelivery : " + IsResumePendingDelivery.ToString(), "", false);
                InitializeComponent();
                _isConstructorCalled = true;
                MockData(false);
                vm = new ConfirmVehicleDetailsPageViewModel();
                // A null job leaves the address, resume flag and current order unset and skips
                // recording delivery progress; the page still binds and sets its labels.
                if (viewModel != null)
                {
                    _jobViewModel = viewModel;
                    _strStoreAddress = strStoreAddress;
                    _isResumePendingDelivery = IsResumePendingDelivery;
                    if (_jobViewModel.ListOfOrders != null && _jobViewModel.ListOfOrders.Count > 0)
                    {
                        _currentOrder = _jobViewModel.ListOfOrders[0];
                    }
                    Helper.Common.Instance.SetOngoingDeliveryDetails(_jobViewModel, "ConfirmVehicleDetails", _jobViewModel.ListOfOrders).GetAwaiter();
                }
                this.BindingContext = vm;
                if (string.IsNullOrEmpty(vm.VehicleType))
                {
                    SetEditButtonView(true);
                }
                else
                {
                    btnConfirm.Text = AppResources.LabelConfirm;
                    btnEdit.Text = AppResources.LabelEdit;
                    SetErrorMessageVisiblity(false);
                }
                LableMessage.Text = AppResources.ConfirmVehicleDetailsConfirmEditVehicleDetails;
                LableTitle.Text = AppResources.ConfirmVehicleDetailsDeliverySuccess;
                labelVehicleType.Text = AppResources.ConfirmVehicleDetailsVehicleType;
                labelVehicleMake.Text = AppResources.ConfirmVehicleDetailsVehicleMake;
                LabelVehicleModel.Text = AppResources.ConfirmVehicleDetailsVehicleModel;
                LabelVehicleColor.Text = AppResources.ConfirmVehicleDetailsVehicleColor;
                LabelVehicleLicensePlateNo.Text = AppResources.ConfirmVehicleDetailsVehicleLicensePlateNo;
            }
            catch(Exception Ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, Ex);
            }
        }

        /// <summary>
        /// Runs on every appearance. The loading dialog is shown before any awaited work and hidden
        /// on both the success and exception paths, so a failure does not leave it on screen.
        /// </summary>
        protected override async void OnAppearing()
        {
            try
            {
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "OnAppearing", "OnAppearing event called", "", false);
                base.OnAppearing();
                Title = AppResources.ConfirmVehicleDetailsTitle;
                // Hiding the navigation back button, together with OnBackButtonPressed, keeps the
                // driver from leaving this step except through the buttons.
                NavigationPage.SetHasBackButton(this, false);
                NavigationPage.SetBackButtonTitle(this, string.Empty);
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Loading..");
                if (_isConstructorCalled)
                {
                    // Pickers must be filled before Init so that the matching of Updated* values
                    // against the picker items happens on the first load.
                    await LoadVehicleTypeandColor();
                    if (App.CurrentDriver != null)
                    {
                        // Marks the driver as no longer allowed to edit vehicle details and writes
                        // that record to the local driver table. This happens only on the first
                        // appearance, together with the picker load.
                        App.CurrentDriver.IsAllowEditVehicleDetails = false;
                        await App.Database.Driver.InsertAsync(App.CurrentDriver);
                    }
                    _isConstructorCalled = false;
                }
                // Init runs on every appearance, including returns from pages pushed on top of
                // this one.
                await Init();
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
            catch (Exception e)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                Helper.Common.Instance.SendExceptionMail(_strModuleName, e);
            }
        }

        /// <summary>
        /// Returning true consumes the hardware back press so the page stays. The alert is queued
        /// on the main thread because this override is synchronous and cannot await DisplayAlert.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
                                 await DisplayAlert(AppResources.TitleAlert, AppResources.CompleteDeliveryMessage, AppResources.Ok));
            return true;
        }

        /// <summary>
        /// Handles the left button, whose label is Confirm in read mode and Cancel in edit mode. A
        /// location permission check comes first, and its result is also stored on App for other
        /// pages.
        /// </summary>
        private async void ButtonConfirm_Click(object sender, EventArgs e)
        {
            try
            {
                App.IslocationPermissionAllow = await Helper.Geolocalisation.GeoEssentials.Instance.GetLocationWhileUsingAppPermissionStatus();
                if (App.IslocationPermissionAllow)
                {
                    string strButtonLabel = (sender as Button).Text;
                    Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "ButtonConfirm_Click", "Button label : " + strButtonLabel, "", false);
                    // The label is compared with the localized resource string, so it decides the
                    // action: Confirm means proceed, and any other text (Cancel) means leave edit
                    // mode.
                    if (!string.IsNullOrEmpty(strButtonLabel) && strButtonLabel.Equals(AppResources.LabelConfirm))
                    {
                        // Navigation to the store route happens only when all five vehicle fields
                        // on the view model are filled. Otherwise the driver is told to fill them
                        // and the page switches to edit mode.
                        if (IsAllDetailsPresent())
                        {
                            // The job, store address and resume flag gathered by the constructor
                            // are passed on unchanged to the store route page.
                            StoreRoutePage orderPage = new StoreRoutePage(_jobViewModel, _strStoreAddress, _isResumePendingDelivery);
                            await Application.Current.MainPage.Navigation.PushAsync(orderPage);

                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.ConfirmVehicleDetailsFillVehicleInformationMessage, AppResources.Ok);
                            SetEditButtonView(true);
                        }
                    }
                    else
                    {
                        // SetConfirmButtonView(false) returns to read mode: text fields and lines
                        // visible, pickers and entries hidden, labels Confirm/Edit, error messages
                        // hidden.
                        SetConfirmButtonView(false);
                    }
                }
                else
                {
                    string strMessage = Helper.Common.Instance.GetLocationPermissionMessage();
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, strMessage, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Handles the right button, whose label is Edit in read mode and Update in edit mode. Edit
        /// switches to edit mode; Update saves the edited details.
        /// </summary>
        private async void ButtonEdit_Click(object sender, EventArgs e)
        {
            try
            {
                App.IslocationPermissionAllow = await Helper.Geolocalisation.GeoEssentials.Instance.GetLocationWhileUsingAppPermissionStatus();
                if (App.IslocationPermissionAllow)
                {
                    string strButtonLabel = (sender as Button).Text;
                    Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "ButtonEdit_Click", "Button label :  " + strButtonLabel, "", false);
                    if (!string.IsNullOrEmpty(strButtonLabel) && strButtonLabel.Equals(AppResources.LabelEdit))
                    {
                        SetEditButtonView(true);
                    }
                    else
                    {
                        // Index 0 is the placeholder inserted by LoadVehicleTypeandColor and -1
                        // means nothing is selected, so only an index above 0 counts as a real
                        // colour; anything else stores an empty string.
                        if (pickerVehicleColor != null && pickerVehicleColor.SelectedIndex > 0)
                        {
                            vm.UpdatedVehicleColor = pickerVehicleColor.Items[pickerVehicleColor.SelectedIndex];
                        }
                        else
                        {
                            vm.UpdatedVehicleColor = string.Empty;
                        }
                        // Same rule as for colour: the placeholder at index 0 or no selection
                        // gives an empty vehicle type.
                        if (pickerVehicleType != null && pickerVehicleType.SelectedIndex > 0)
                        {
                            vm.UpdatedVehicleType = pickerVehicleType.Items[pickerVehicleType.SelectedIndex];
                        }
                        else
                        {
                            vm.UpdatedVehicleType = string.Empty;
                        }
                        // The save is attempted only with a network connection. Without one an
                        // alert is shown and the page stays in edit mode with the chosen values
                        // kept on the view model.
                        if (Helper.EssentialHelper.Instance.IsNetworkAvailable())
                        {
                            // The view model receives the job, store address and resume flag, so
                            // whatever it does after saving has the same context this page was
                            // built with.
                            await vm.UpdateVehicleDetailsAsync(_jobViewModel, _strStoreAddress, _isResumePendingDelivery);
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                        }
                    }
                }
                else
                {
                    string strMessage = Helper.Common.Instance.GetLocationPermissionMessage();
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, strMessage, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        /// <summary>
        /// Keeps vm.UpdatedVehicleType in step with the picker as soon as the selection changes.
        /// The placeholder at index 0, or no selection, maps to an empty string.
        /// </summary>
        private void pickerVehicleType_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                var picker = (sender as Picker);
                if (picker != null && picker.SelectedIndex > 0)
                {
                    vm.UpdatedVehicleType = picker.SelectedItem.ToString();
                }
                else
                {
                    vm.UpdatedVehicleType = string.Empty;
                }
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "pickerVehicleType_SelectedIndexChanged", "Selected Vehicle Type : " + vm.UpdatedVehicleType, "", false);
            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        /// <summary>
        /// Colour counterpart of the type handler, with the same index rule: only indexes above 0
        /// are real colours.
        /// </summary>
        private void pickerVehicleColor_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                var picker = (sender as Picker);
                if (picker != null && picker.SelectedIndex > 0)
                {
                    vm.UpdatedVehicleColor = picker.SelectedItem.ToString();
                }
                else
                {
                    vm.UpdatedVehicleColor = string.Empty;
                }
                Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "pickerVehicleColor_SelectedIndexChanged", "Selected Vehicle Color : " + vm.UpdatedVehicleColor, "", false);
            }
            catch (Exception ex)
            {
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Loads vehicle details only when the current driver exists and has no vehicle type of its
        /// own. In every other case the view model is left as it is.
        /// </summary>
        private async Task Init()
        {
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "Init", "Initialize data for Vehicle Details Page", "", false);
            if (App.CurrentDriver != null && string.IsNullOrEmpty(App.CurrentDriver.VehicleType))
            {
                // The locally stored driver is tried first; the profile service is called only
                // when no local record exists.
                vm.driver = await App.Database.Driver.GetCurrentDataAsync();
                if (vm.driver == null)
                {
                    // Profile lookup uses the current driver's token and id. A null response is
                    // ignored, and a response with Status false shows the mapped error text from
                    // response.Errors.
                    var response = await Services.RestService.Instance.GetDriverProfileDetails(
                                                                                        App.CurrentDriver.DriverToken,
                                                                                        App.CurrentDriver.Driverid);
                    if (response != null)
                    {
                        if (response.Status)
                        {
                            // The service result is converted through DriverViewModel, and the
                            // type, make, model and colour are copied onto the bound view model.
                            // The licence plate is not copied here.
                            vm.driver = new DriverViewModel().GetDriverDetails(response.Result);
                            if (vm.driver != null)
                            {
                                vm.VehicleType = vm.driver.VehicleType;
                                vm.VehicleMake = vm.driver.VehicleMake;
                                vm.VehicleModel = vm.driver.VehicleModel;
                                vm.VehicleColor = vm.driver.VehicleColor;
                                vm.VehicleType = vm.driver.VehicleType;
                            }
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleError,
                                                                            Helper.Common.Instance.GetValueFromKeyError(
                                                                                response.Errors), AppResources.Ok);
                        }
                    }
                }
                else
                {
                    // A local driver record is copied with the same four fields as the service
                    // path.
                    vm.VehicleType = vm.driver.VehicleType;
                    vm.VehicleMake = vm.driver.VehicleMake;
                    vm.VehicleModel = vm.driver.VehicleModel;
                    vm.VehicleColor = vm.driver.VehicleColor;
                    vm.VehicleType = vm.driver.VehicleType;
                }
            }
        }

        /// <summary>
        /// With loadData true, fills the read-mode text fields with fixed sample values; with false
        /// it changes nothing.
        /// </summary>
        private void MockData(bool loadData = true)
        {
            if(loadData)
            {
                textVehicleType.Text = "Car";
                textVehicleMake.Text = "BMW";
                textVehicleModel.Text = "Q7";
                textVehicleColor.Text = "Red";
                textVehicleLicensePlateNo.Text = "MH 10 AU 6341";
            }
        }

        /// <summary>
        /// Switches to edit mode when flag is true: text fields and separator lines hidden, pickers
        /// and entries shown. Labels are always set to Update/Cancel and error messages always
        /// shown, whatever the flag.
        /// </summary>
        private void SetEditButtonView(bool flag)
        {
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "SetEditButtonView", "Sets the visibility for views on Edit button flag : " + flag.ToString(), "", false);
            textVehicleType.IsVisible = !flag;
            textVehicleMake.IsVisible = !flag;
            textVehicleModel.IsVisible = !flag;
            textVehicleColor.IsVisible = !flag;
            textVehicleLicensePlateNo.IsVisible = !flag;

            line2.IsVisible = !flag;
            line3.IsVisible = !flag;
            line4.IsVisible = !flag;
            line5.IsVisible = !flag;

            pickerVehicleType.IsVisible = flag;
            EntryVehicleMake.IsVisible = flag;
            EntryVehicleModel.IsVisible = flag;
            pickerVehicleColor.IsVisible = flag;
            EntryVehicleLicensePlateNo.IsVisible = flag;

            // These labels are what ButtonConfirm_Click and ButtonEdit_Click compare against, so
            // they set which branch the next tap takes.
            btnEdit.Text = AppResources.LabelUpdate;
            btnConfirm.Text = AppResources.LabelCancel;

            SetErrorMessageVisiblity(true);
        }

        /// <summary>
        /// With flag false this is read mode: text fields and lines shown, pickers and entries
        /// hidden. The labels are always reset to Confirm/Edit and error messages always hidden,
        /// whatever the flag.
        /// </summary>
        private void SetConfirmButtonView(bool flag)
        {
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "SetConfirmButtonView", "Sets the visibility for views on Confirm button flag : " + flag.ToString(), "", false);
            textVehicleType.IsVisible = !flag;
            textVehicleMake.IsVisible = !flag;
            textVehicleModel.IsVisible = !flag;
            textVehicleColor.IsVisible = !flag;
            textVehicleLicensePlateNo.IsVisible = !flag;

            line2.IsVisible = !flag;
            line3.IsVisible = !flag;
            line4.IsVisible = !flag;
            line5.IsVisible = !flag;

            pickerVehicleType.IsVisible = flag;
            EntryVehicleMake.IsVisible = flag;
            EntryVehicleModel.IsVisible = flag;
            pickerVehicleColor.IsVisible = flag;
            EntryVehicleLicensePlateNo.IsVisible = flag;

            btnConfirm.Text = AppResources.LabelConfirm;
            btnEdit.Text = AppResources.LabelEdit;
            SetErrorMessageVisiblity(false);
        }

        /// <summary>
        /// Shows or hides all five per-field error labels together; they are not checked one by one
        /// against field content.
        /// </summary>
        private void SetErrorMessageVisiblity(bool visiblityFlag)
        {
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "SetErrorMessageVisiblity", "Sets the visibility for Error Messages on visibility flag : " + visiblityFlag.ToString(), "", false);
            VehicleTypeError.IsVisible = visiblityFlag;
            VehicleMakeError.IsVisible = visiblityFlag;
            VehicleModelError.IsVisible = visiblityFlag;
            VehicleColorError.IsVisible = visiblityFlag;
            VehicleLicensePlateNoError.IsVisible = visiblityFlag;
        }

        /// <summary>
        /// True only when the view model exists and make, type, model, colour and licence plate are
        /// all non-empty. The Updated* picker values are not consulted.
        /// </summary>
        private bool IsAllDetailsPresent()
        {
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "IsAllDetailsPresent", "Check for all details present for Vehicle", "", false);
            if (vm != null && !string.IsNullOrEmpty(vm.VehicleMake) && 
                              !string.IsNullOrEmpty(vm.VehicleType) &&
                              !string.IsNullOrEmpty(vm.VehicleModel) &&
                              !string.IsNullOrEmpty(vm.VehicleColor) &&
                              !string.IsNullOrEmpty(vm.VehicleLicensePlateNo))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fills both pickers, preferring the lists stored in the local database. If either list is
        /// null or empty, both are fetched again and saved, and only then is the placeholder added,
        /// so the stored lists never contain it.
        /// </summary>
        private async Task LoadVehicleTypeandColor()
        {
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "LoadVehicleTypeandColor", "Load vehicle type and color for Vehicle", "", false);
            List<string> lstType = App.Database.VehicleOption.GetVehicleTypeList();
            List<string> lstColor = App.Database.VehicleOption.GetVehicleColorList();
            if (lstType == null || lstColor == null || lstType.Count < 1 || lstColor.Count < 1)
            {
                lstType = await Helper.Common.Instance.GetVehicleTypeAsync();
                lstColor = await Helper.Common.Instance.GetVehicleColorAsync();
                App.Database.VehicleOption.InsertVehicleOptionInfo(lstType, lstColor);
            }
            // A failed fetch can leave a list null; an empty list is used instead so the
            // placeholder can still be inserted.
            if (lstType == null)
            {
                lstType = new List<string>();
            }
            // The placeholder goes at index 0, which is why the selection handlers treat index 0
            // as no choice. Example: colours Red, White become SelectColor, Red, White.
            lstType.Insert(0, AppResources.SelectType);
            if (lstColor == null)
            {
                lstColor = new List<string>();
            }
            lstColor.Insert(0, AppResources.SelectColor);
            pickerVehicleType.ItemsSource = lstType;
            pickerVehicleColor.ItemsSource = lstColor;
            // Preselects the first item whose text equals vm.UpdatedVehicleColor. With Red, White
            // after the placeholder and a saved colour of White, the index becomes 2. If nothing
            // matches, the selection is left unchanged.
            if (pickerVehicleColor.ItemsSource != null && pickerVehicleColor.ItemsSource.Count > 0)
            {
                int count = 0;
                foreach (var item in pickerVehicleColor.ItemsSource)
                {
                    if (item.ToString().Equals(vm.UpdatedVehicleColor))
                    {
                        // Setting SelectedIndex raises pickerVehicleColor_SelectedIndexChanged,
                        // which writes the same colour back to the view model.
                        pickerVehicleColor.SelectedIndex = count;
                        break;
                    }
                    count++;
                }
            }
            // Same preselection for the vehicle type, matched against vm.UpdatedVehicleType.
            if (pickerVehicleType.ItemsSource != null && pickerVehicleType.ItemsSource.Count > 0)
            {
                int count = 0;
                foreach (var item in pickerVehicleType.ItemsSource)
                {
                    if (item.ToString().Equals(vm.UpdatedVehicleType))
                    {
                        pickerVehicleType.SelectedIndex = count;
                        break;
                    }
                    count++;
                }
            }
        }

        /// <summary>
        /// Adds a tap recognizer to the chat button that opens chat with a null argument. Because
        /// only the first constructor calls this, a tap does nothing on pages built with the other
        /// constructor.
        /// </summary>
        private void ChatButtonGesture()
        {
            Helper.Common.Instance.WriteDriverActionLog(_strModuleName, "ChatButtonGesture", "Change button Getstures for Chat button", "", false);
            var navigateWindow = new TapGestureRecognizer();
            ChatButton.GestureRecognizers.Add(navigateWindow);
            navigateWindow.Tapped += async (s, e) =>
            {
                Helper.Common.Instance.OpenChat(null);
            };
        }

        /// <summary>
        /// Returns four fixed vehicle types when isType is true and four fixed colours otherwise; a
        /// new list is built on each call.
        /// </summary>
        private List<string> DropDownMockData(bool isType)
        {
            List<string> data = new List<string>();
            if (isType)
            {
                data.Add("Sedan");
                data.Add("SUV");
                data.Add("Truck");
                data.Add("Van");
            }
            else
            {
                data.Add("Red");
                data.Add("White");
                data.Add("Black");
                data.Add("Pink");
            }
            return data;
        }
    }
}
