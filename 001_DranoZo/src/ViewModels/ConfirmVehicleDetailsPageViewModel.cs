/*
 * Lets a driver confirm or edit vehicle details before a delivery job continues to the store
 * route. The constructor copies the current driver's vehicle data into the plain properties and
 * into the Updated* properties that carry Required checks. UpdateVehicleDetailsAsync first
 * validates, then sends the Updated* values with the job id and driver token to RestService. On
 * success it writes some of them back to App.CurrentDriver and its database row, then pushes
 * StoreRoutePage with the arguments it was given.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.Services;
using DranoZo.Validation;
using DranoZo.View;
using Xamarin.Forms;

namespace DranoZo.ViewModels
{
    public class ConfirmVehicleDetailsPageViewModel : ValidatableBase
    {
        static readonly string _strModuleName = "ConfirmVehicleDetailsPageViewModel";
        public ConfirmVehicleDetailsPageViewModel()
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "ConfirmVehicleDetailsPageViewModel", "ConfirmVehicleDetailsPageViewModel  loading");
                // Nothing is copied unless a driver is loaded and has a VehicleId. For a driver
                // without one, every Updated* property stays null and fails validation.
                if (App.CurrentDriver != null && !string.IsNullOrEmpty(App.CurrentDriver.VehicleId))
                {
                    driver = App.CurrentDriver;

                    // VehicleId is the numeric form of the driver's string id; the request later
                    // sends the string App.CurrentDriver.VehicleId, not this property.
                    VehicleId = string.IsNullOrEmpty(App.CurrentDriver.VehicleId) ? 0 : Common.Instance.ConvertStringToInt(App.CurrentDriver.VehicleId);
                    VehicleMake = App.CurrentDriver.VehicleMake;
                    // Color and model are assigned to their backing fields rather than through the
                    // properties, so no change notification is raised for them. The Updated*
                    // copies below still read the assigned values.
                    vehicleColor = App.CurrentDriver.VehicleColor;
                    vehicleModel = App.CurrentDriver.VehicleModel;
                    VehicleType = App.CurrentDriver.VehicleType;
                    VehicleLicensePlateNo = App.CurrentDriver.VehicleLicensePlateNo;

                    // Seeding the Updated* properties with the current values lets unchanged
                    // details pass validation without being retyped.
                    UpdatedVehicleType = VehicleType;
                    UpdatedVehicleMake = VehicleMake;
                    UpdatedVehicleModel = vehicleModel;
                    UpdatedVehicleColor = vehicleColor;
                    UpdatedVehicleLicensePlateNo = VehicleLicensePlateNo;
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        #region   Member Variables

        /// <summary>
        /// Public field set to App.CurrentDriver in the constructor; it is not a bindable property.
        /// </summary>
        public Driver driver;

        int vehicleId;
        string vehicleType = string.Empty;
        string vehicleMake = string.Empty;
        string vehicleModel = string.Empty;
        string vehicleColor = string.Empty;
        string vehicleLicensePlateNo = string.Empty;
        /// <summary>
        /// Starts as an empty string, unlike the other Updated* fields, and is not part of the
        /// update request.
        /// </summary>
        string updatedVehicleId = string.Empty;
        string updatedVehicleType;
        string updatedVehicleMake;
        string updatedVehicleModel;
        string updatedVehicleColor;
        string updatedVehicleLicensePlateNo;

        /// <summary>
        /// The three parameters are passed unchanged to StoreRoutePage after a successful update;
        /// only the job id is used in the request itself.
        /// </summary>
        public async Task UpdateVehicleDetailsAsync(JobViewModel _jobViewModel, string _strStoreAddress, bool _isResumePendingDelivery)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "UpdateVehicleDetailsAsync", "JobViewModel : " + JsonConvert.SerializeObject(_jobViewModel) + "StrStoreAddress : " + _strStoreAddress + " IsResumePendingDelivery : " + _isResumePendingDelivery.ToString());

                // A validation failure returns without any alert or loading dialog.
                if (ValidateProperties())
                {
                    UserDialogs.Instance.ShowLoading(AppResources.Updating);

                    // The request takes the vehicle id from App.CurrentDriver and all editable
                    // values from the Updated* properties.
                    var requestParameter = new
                    {
                        DriverVehicleId = App.CurrentDriver.VehicleId,
                        DriverId = App.CurrentDriver.Driverid,
                        JobId = _jobViewModel.JobId,
                        VehicleType = UpdatedVehicleType,
                        Make = UpdatedVehicleMake,
                        Model = UpdatedVehicleModel,
                        Color = UpdatedVehicleColor,
                        LicensePlateNo = UpdatedVehicleLicensePlateNo
                    };
                    // Concatenating the anonymous object uses its generated ToString, which lists
                    // each member with its value.
                    Common.Instance.WriteDriverActionLog(_strModuleName,"baseUrl/DriverVehicle/AddOrUpdate","requestParameter : " + requestParameter);

                    var result = await RestService.Instance.UpdateDriverVehicledetailsAsync(requestParameter, App.CurrentDriver.DriverToken);
                    if (result != null)
                    {
                        Common.Instance.WriteDriverActionLog(_strModuleName, "baseUrl/DriverVehicle/AddOrUpdate", "response" + JsonConvert.SerializeObject(result));
                        // Navigation requires Status true; a false status shows the server errors
                        // and stays on this page.
                        if (result.Status == true)
                        {
                            // The local driver copy is updated only when the server also returns a
                            // non-empty Message. Make, color, model and type are written back, but
                            // the license plate is not.
                            if (!string.IsNullOrEmpty(result.Message))
                            {
                                App.CurrentDriver.VehicleMake = updatedVehicleMake;
                                App.CurrentDriver.VehicleColor = UpdatedVehicleColor;
                                App.CurrentDriver.VehicleModel = updatedVehicleModel;
                                App.CurrentDriver.VehicleType = UpdatedVehicleType;
                                // Persists the changed App.CurrentDriver so the local driver row
                                // matches it.
                                await App.Database.Driver.UpdateAsync(App.CurrentDriver);
                            }

                            // Navigation happens whenever Status is true, whether or not the local
                            // copy was updated.
                            StoreRoutePage storeRoutePage = new StoreRoutePage(_jobViewModel, _strStoreAddress, _isResumePendingDelivery);
                            await Application.Current.MainPage.Navigation.PushAsync(storeRoutePage);
                        }
                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleError, Common.Instance.GetValueFromKeyError(result.Errors), AppResources.Ok);
                        }
                    }
                    // A null result reaches here with no alert, so the loading dialog simply
                    // closes.
                    UserDialogs.Instance.HideLoading();
                }
            }
            catch (Exception ex)
            {
                // Exceptions hide the loading dialog and mail the error without alerting the user.
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        #endregion
        #region   Public Properties
        public int VehicleId
        {
            get { return vehicleId; }
            set { SetProperty(ref vehicleId, value); }
        }
        public string VehicleType
        {
            get { return vehicleType; }
            set { SetProperty(ref vehicleType, value); }
        }
        public string VehicleMake
        {
            get { return vehicleMake; }
            set { SetProperty(ref vehicleMake, value); }
        }
        public string VehicleModel
        {
            get { return vehicleModel; }
            set { SetProperty(ref vehicleModel, value); }
        }
        public string VehicleColor
        {
            get { return vehicleColor; }
            set { SetProperty(ref vehicleColor, value); }
        }
        public string VehicleLicensePlateNo
        {
            get { return vehicleLicensePlateNo; }
            set { SetProperty(ref vehicleLicensePlateNo, value); }
        }


        public string UpdatedVehicleId
        {
            get { return updatedVehicleId; }
            set { SetProperty(ref updatedVehicleId, value); }
        }
        /// <summary>
        /// Required with default settings fails on null, empty or whitespace-only text, so each of
        /// these five fields must hold a visible value.
        /// </summary>
        [Display(Name = "ConfirmVehicleType", ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceName = "FieldRequired", ErrorMessageResourceType = typeof(AppResources))]
        public string UpdatedVehicleType
        {
            get { return updatedVehicleType; }
            set { SetProperty(ref updatedVehicleType, value); }
        }
        [Display(Name = "ConfirmVehicleMake", ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceName = "FieldRequired", ErrorMessageResourceType = typeof(AppResources))]
        public string UpdatedVehicleMake
        {
            get { return updatedVehicleMake; }
            set { SetProperty(ref updatedVehicleMake, value); }
        }
        [Display(Name = "ConfirmVehicleModel", ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceName = "FieldRequired", ErrorMessageResourceType = typeof(AppResources))]
        public string UpdatedVehicleModel
        {
            get { return updatedVehicleModel; }
            set { SetProperty(ref updatedVehicleModel, value); }
        }
        [Display(Name = "ConfirmVehicleColor", ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceName = "FieldRequired", ErrorMessageResourceType = typeof(AppResources))]
        public string UpdatedVehicleColor
        {
            get { return updatedVehicleColor; }
            set { SetProperty(ref updatedVehicleColor, value); }
        }
        [Display(Name = "ConfirmVehicleLicensePlateNo", ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceName = "FieldRequired", ErrorMessageResourceType = typeof(AppResources))]
        public string UpdatedVehicleLicensePlateNo
        {
            get { return updatedVehicleLicensePlateNo; }
            set { SetProperty(ref updatedVehicleLicensePlateNo, value); }
        }

        #endregion

    }
}
