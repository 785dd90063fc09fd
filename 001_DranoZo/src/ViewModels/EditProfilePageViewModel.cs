/*
 * View model for the driver's edit-profile screen: it holds name, contact and vehicle fields with
 * data-annotation validation, and re-evaluates the update button whenever a contact or vehicle
 * field changes. GetDriverDetails pulls the profile from the REST service, copies selected fields
 * onto App.CurrentDriver and writes that object to the local database. UpdateInfo validates, reads
 * the stored profile photo bytes, normalizes the mobile number, requests a Stripe token when the
 * email changed, and posts everything to the edit endpoint. On success it copies the sent values
 * onto App.CurrentDriver and persists them. The Android hash key it sends arrives separately
 * through the "AndroidHashKey" message subscribed in the constructor.
 */
using DranoZo.Attributes;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.ServiceMessages;
using DranoZo.Services;
using DranoZo.Validation;
using DranoZo.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Newtonsoft.Json;

namespace DranoZo.ViewModels
{
    public class EditProfilePageViewModel : ValidatableBase
    {
        string ProfileImage = "profile";
        /// <summary>
        /// Module tag passed as the first argument of every action log entry and exception mail
        /// written here.
        /// </summary>
        private static readonly string _strModuleName = "EditProfilePageViewModel";
        /// <summary>
        /// Filled only by the "AndroidHashKey" message handler and null until that message arrives.
        /// UpdateInfo sends it as the "androidhashkey" form value.
        /// </summary>
        private string androidHashKey;
        /// <summary>
        /// These two public flags are only ever set to true, inside UpdateInfo after a successful
        /// response. Nothing in this class clears them, so a reused instance keeps an earlier true.
        /// </summary>
        public bool isMobileNoUpdated = false;
        public bool isDriverEmailUpdated = false;
        /// <summary>
        /// Photo bytes gathered by the latest UpdateInfo call, or an empty array when no stored
        /// profile photo matched.
        /// </summary>
        byte[] ByteData;
        private string previewImageUrl;
        private ImageSource _previewImage;
        public List<string> VehicleType;
        public List<string> colorList;
        private string firstname;
        private string lastname;
        private string mobileno;
        private string email;
        private string licenseplateno;
        private string model;
        private string make;
        private string color;
        private string type;
        List<Models.TimeZone> timeZoneList;
        private bool isUpdateEnabled;

        public string PreviewImageUrl
        {
            get { return previewImageUrl; }
            set
            {
                SetProperty(ref previewImageUrl, value);
            }
        }
        public ImageSource PreviewImage
        {
            get { return _previewImage; }
            set
            {
                SetProperty(ref _previewImage, value);
            }
        }
        
        /// <summary>
        /// FirstName and LastName are required, but unlike the fields below their setters do not
        /// call UpdateButtonUI. Editing only a name therefore does not refresh the button state.
        /// </summary>
        [Display(Name = "SignFirstName", ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceName = "FieldRequired", ErrorMessageResourceType = typeof(AppResources))]
        public string FirstName
        {
            get { return firstname; }
            set
            {
                SetProperty(ref firstname, value);
            }
        }
        [Display(Name = "SignLastName", ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceName = "FieldRequired", ErrorMessageResourceType = typeof(AppResources))]
        public string LastName
        {
            get { return lastname; }
            set
            {
                SetProperty(ref lastname, value);
            }
        }
        /// <summary>
        /// The MobileNumber attribute validates the value as typed. UpdateInfo later strips dashes,
        /// parentheses and spaces before sending it.
        /// </summary>
        [Display(Name = "SignMobile", ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceName = "FieldRequired", ErrorMessageResourceType = typeof(AppResources))]
        [MobileNumber]
        public string Mobileno
        {
            get { return mobileno; }
            set
            {
                SetProperty(ref mobileno, value);
                // Runs after the value is stored, so the error check and the "EditProfileButtonUI"
                // broadcast see the new value.
                UpdateButtonUI();
            }
        }
        [Display(Name = "SignEmail", ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceName = "FieldRequired", ErrorMessageResourceType = typeof(AppResources))]
        [IsEmailAddress]
        public string Email
        {
            get { return email; }
            set
            {
                SetProperty(ref email, value);
                UpdateButtonUI();
            }
        }
        [Display(Name = "SignLicensePlateNumber", ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceName = "FieldRequired", ErrorMessageResourceType = typeof(AppResources))]
        public string Licenseplateno
        {
            get { return licenseplateno; }
            set
            {
                SetProperty(ref licenseplateno, value);
                UpdateButtonUI();
            }
        }
        [Display(Name = "SignupVehicleModel", ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceName = "FieldRequired", ErrorMessageResourceType = typeof(AppResources))]
        public string Model
        {
            get { return model; }
            set
            {
                SetProperty(ref model, value);
                UpdateButtonUI();
            }
        }
        [Display(Name = "SignupVehicleMake", ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceName = "FieldRequired", ErrorMessageResourceType = typeof(AppResources))]
        public string Make
        {
            get { return make; }
            set
            {
                SetProperty(ref make, value);
                UpdateButtonUI();
            }
        }
        [Display(Name = "SignupVehicleColor", ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceName = "FieldRequired", ErrorMessageResourceType = typeof(AppResources))]
        public string Color
        {
            get { return color; }
            set
            {
                SetProperty(ref color, value);
                UpdateButtonUI();
            }
        }
        [Display(Name = "SignupVehicleType", ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceName = "FieldRequired", ErrorMessageResourceType = typeof(AppResources))]
        public string Type
        {
            get { return type; }
            set
            {
                SetProperty(ref type, value);
                UpdateButtonUI();
            }
        }

        public List<Models.TimeZone> TimeZoneList
        {
            get
            {
                return timeZoneList;
            }
            set
            {
                SetProperty(ref timeZoneList, value);
            }
        }

        /// <summary>
        /// In this class only UpdateButtonUI assigns this, from the current validation errors.
        /// </summary>
        public bool IsUpdateEnabled { get => isUpdateEnabled; set => SetProperty(ref isUpdateEnabled, value); }

        /// <summary>
        /// Subscribing here keys the hash-key handler to this instance, so replies to the requests
        /// UpdateInfo sends land in this object's androidHashKey.
        /// </summary>
        public EditProfilePageViewModel()
        {
            SubscribeMessages();
        }
        /// <summary>
        /// A null or empty path, or any exception, yields null. The placeholder name is loaded as a
        /// file without resizing. Any other path is resized by the platform IImageResize service,
        /// with the numeric arguments passed through as given.
        /// </summary>
        public async Task<ImageSource> MakeThumbnailImage(string filePath)
        {
            try
            {
                if (!string.IsNullOrEmpty(filePath))
                {
                    Common.Instance.WriteDriverActionLog(_strModuleName, "MakeThumbnailImage", $"FilePath : {filePath}");

                    if (filePath == "noimage.png")
                    {
                        return await Task.FromResult(ImageSource.FromFile(filePath));
                    }

                    byte[] imageBytes = await DependencyService.Get<IImageResize>().ResizeImageByFile(filePath, 150, 250, 70, 4);
                    // If resizing produced no bytes, the bundled placeholder is shown instead of
                    // an empty image.
                    if (imageBytes.Length == 0)
                    {
                        return await Task.FromResult(ImageSource.FromFile("noimage.png"));
                    }
                    // FromStream takes a factory, so each read gets a fresh MemoryStream over the
                    // same captured array and the source can be loaded more than once.
                    return await Task.FromResult(ImageSource.FromStream(() =>
                    {
                        return new System.IO.MemoryStream(imageBytes);
                    }));
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return null;
        }
        /// <summary>
        /// No resizing happens here: the placeholder name and any other non-empty path both go to
        /// ImageSource.FromFile unchanged. A null or empty path, or an exception, returns null.
        /// </summary>
        public async Task<ImageSource> MakePreviewImage(string filePath)
        {
            try
            {
                if (!string.IsNullOrEmpty(filePath))
                {
                    Common.Instance.WriteDriverActionLog(_strModuleName, "MakePreviewImage", $"filePath : {filePath}");

                    if (filePath == "noimage.png")
                    {
                        return await Task.FromResult(ImageSource.FromFile(filePath));
                    }
                    return await Task.FromResult(ImageSource.FromFile(filePath));
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return null;
        }
        /// <summary>
        /// Looks up the stored photo record keyed "&lt;driverId&gt;_DriverProfile", for example
        /// driver 42 gives "42_DriverProfile", blocking on the async query. With no current driver
        /// or an id of zero or less, the result is the empty string. It is also empty when the
        /// lookup throws, after the exception is mailed.
        /// </summary>
        public string GetDriverImagePath()
        {
            string image_path = "";
            try
            {
                if (App.CurrentDriver != null && App.CurrentDriver.Driverid > 0)
                {
                    string System_Name = (App.CurrentDriver == null ? "0" : App.CurrentDriver.Driverid.ToString()) + "_DriverProfile";
                    image_path = App.Database.Photo.FindByImageNameAsync(System_Name).Result.ImagePath;
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }


            // Logged on every path, so an empty ImagePath in the log marks a failed or skipped
            // lookup.
            Common.Instance.WriteDriverActionLog(_strModuleName, "GetDriverImagePath", $"ImagePath : {image_path}");
            return image_path;
        }
        /// <summary>
        /// The request uses App.CurrentDriver's token and id. Of the parameters, only DriverToken
        /// is read, and it is copied onto the mapped driver object. Every path that finishes
        /// returns true, so callers learn the outcome through App.CurrentDriver and its
        /// IsAppFlowChanged flag.
        /// </summary>
        public async Task<bool> GetDriverDetails(string DriverToken, int DriverId, bool RememberMe)
        {
            Models.Driver currentDriver = new Models.Driver();
            try
            {

                // Offline, only an alert is shown and no loading overlay is opened, so none needs
                // hiding.
                if (EssentialHelper.Instance.IsNetworkAvailable())
                {
                    string requestparams = App.CurrentDriver.Driverid.ToString();
                    Common.Instance.WriteDriverActionLog(_strModuleName, "GetDriverDetails", $"baseUrl/Driver/DriverId", $"requestparams:{requestparams}");

                    // Once the overlay is shown, each branch below, including the catch, calls
                    // HideLoading so the overlay does not stay on screen.
                    Acr.UserDialogs.UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                    ResponseViewModel<DriverViewModel> driverResponse = await RestService.Instance.GetDriverProfileDetails(App.CurrentDriver.DriverToken, App.CurrentDriver.Driverid);
                    if (driverResponse != null)
                    {
                        Common.Instance.WriteDriverActionLog(_strModuleName, "GetDriverDetails", $"baseUrl/Driver/DriverId", $"driverResponse:{JsonConvert.SerializeObject(driverResponse)}");
                        if (driverResponse.Status)
                        {
                            // The response is mapped into a fresh Driver, then only the listed
                            // fields are copied onto App.CurrentDriver. Fields not listed, such as
                            // Email and DriverToken, keep their current values.
                            currentDriver = new DriverViewModel().GetDriverDetails(driverResponse.Result);
                            currentDriver.DriverToken = DriverToken;
                            App.CurrentDriver.ProfileImage = currentDriver.ProfileImage;
                            // Both mobile properties get the raw number from the response, not the
                            // mapped model, so they stay identical.
                            App.CurrentDriver.MobileNumber = driverResponse.Result.mobileno;
                            App.CurrentDriver.MobileNo = driverResponse.Result.mobileno;
                            App.CurrentDriver.Driverid = driverResponse.Result.driverid;
                            App.CurrentDriver.VehicleType = currentDriver.VehicleType;
                            App.CurrentDriver.VehicleMake = currentDriver.VehicleMake;
                            App.CurrentDriver.VehicleModel = currentDriver.VehicleModel;
                            App.CurrentDriver.VehicleColor = currentDriver.VehicleColor;
                            App.CurrentDriver.VehicleLicensePlateNo = currentDriver.VehicleLicensePlateNo;
                            App.CurrentDriver.VehicleId = currentDriver.VehicleId;
                            App.CurrentDriver.TimeZoneName = currentDriver.TimeZoneName;

                            // Blocks on the insert. The saved driver is logged only when the call
                            // returns 1.
                            int value = App.Database.Driver.InsertAsync(App.CurrentDriver).Result;
                            if (value == 1)
                            {
                                string xml = Common.Instance.JsonConvertSerializeObject(App.CurrentDriver);
                                Common.Instance.WriteDriverActionLog(_strModuleName, "Get driver deatils from API and update in local db", xml);
                            }


                            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                           
                        }
                        else if (driverResponse.StatusCode == AppConfig.Statuscode_UnauthorizedUser)
                        {
                            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                            App.CurrentDriver.IsAppFlowChanged = true;
                        }
                        else
                        {
                            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                        }

                        // Result is concatenated through its ToString, so the log shows whatever
                        // that type's ToString produces rather than the field values.
                        string resultmessage = "Status:" + driverResponse.Status + ":: " +
                                                                    "Result:" + driverResponse.Result +
                                                                    "Message:" + driverResponse.Message;
                        Common.Instance.WriteDriverActionLog(_strModuleName, "GetDriverDetails", $"baseUrl/Driver/DriverId", $"{resultmessage}");

                    }
                    else
                    {
                        Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }

            return true;
        }

        /// <summary>
        /// Validation runs on this instance's properties, while the values sent come from data. The
        /// two agree only when data is this instance or carries the same values. The method returns
        /// true only when the server reports success; invalid input, no network, a null response, a
        /// server failure or an exception all end at false.
        /// </summary>
        public async Task<bool> UpdateInfo(EditProfilePageViewModel data)
        {

            try
            {

                Common.Instance.WriteDriverActionLog(_strModuleName, "UpdateInfo", $"data : {JsonConvert.SerializeObject(data)}");

                if (ValidateProperties())
                {
                    if (EssentialHelper.Instance.IsNetworkAvailable())
                    {
                        // For Android check the SMS capablites
                        if (Device.RuntimePlatform == Device.Android)
                        {
                            // On Android these messages ask the platform side to produce the hash
                            // key and start the SMS retriever. The reply comes back
                            // asynchronously, so the form below uses whatever androidHashKey holds
                            // at that moment, possibly an earlier value or null.
                            MessagingCenter.Send(new IntentMessage(), "GenrateAndroidHashKey");
                            MessagingCenter.Send(new IntentMessage(), "StartSmsRetriever");
                        }

                        // The same key format as GetDriverImagePath, falling back to
                        // "0_DriverProfile" when there is no current driver.
                        string System_Name = (App.CurrentDriver == null ? "0" : App.CurrentDriver.Driverid.ToString()) + "_DriverProfile";
                        Acr.UserDialogs.UserDialogs.Instance.ShowLoading(DranoZo.Resx.AppResources.MsgPbLoading);

                        var photoList = App.Database.Photo.GetDataAsync().Result;
                        Models.Photo driverProfilePhoto = null;

                        // Only a photo whose System_Name equals "<driverId>_DriverProfile"
                        // matches, and the last match in list order wins.
                        foreach (var photo in photoList)
                        {
                            if (photo.System_Name == System_Name)
                            {
                                driverProfilePhoto = photo;
                            }
                        }
                        //if profile photo exist then convert to bytes
                        if (driverProfilePhoto != null)
                        {
                            // Reads the stored file's bytes through the platform service, blocking
                            // until they are available.
                            ByteData = DependencyService.Get<IImageResize>().GetBytes(driverProfilePhoto.ImagePath).Result;
                        }
                        else //if profile photo is not exist then send bytes as zero because parameter is necessary
                        {
                            ByteData = new byte[0];
                        }

                        // These string fallbacks use "0" when there is no current driver. An empty
                        // imageName tells the edit call that no photo name applies.
                        string driverId = App.CurrentDriver == null ? "0" : App.CurrentDriver.Driverid.ToString();
                        string driverToken = App.CurrentDriver == null ? "0" : App.CurrentDriver.DriverToken;
                        string imageName = driverProfilePhoto == null ? "" : driverProfilePhoto.System_Name;
                        // Example: "(555) 123-4567" becomes "5551234567". A null or empty number
                        // is sent as an empty string.
                        if (!string.IsNullOrEmpty(data.Mobileno))
                        {
                            // Assigning through the property fires its setter, so the normalized
                            // value also re-runs UpdateButtonUI.
                            data.Mobileno = new string(data.Mobileno.Where(i => !(new[] { '-', '(', ')' }).Contains(i)).ToArray());
                            data.Mobileno = data.Mobileno.Replace(" ", "");
                        }
                        else
                        {
                            data.Mobileno = "";
                        }

                        string strAccounttoken = "";

                        // A token is requested only when the submitted email differs from the
                        // current driver's email. Otherwise accounttoken is sent as an empty
                        // string.
                        var stripeToken = await this.stripeTokenRequired(data);
                        if(stripeToken != null && !string.IsNullOrEmpty(stripeToken.Id))
                        {
                            strAccounttoken = stripeToken.Id;
                        }

                        // Vehicle type is sent under "vehicletype" because the "type" key is used
                        // only for the photo marker added below.
                        Dictionary<string, object> formData = new Dictionary<string, object>()
                        {
                            {"driverId",App.CurrentDriver.Driverid},
                            {"licenseplateno",data.Licenseplateno},
                            {"vehicletype",data.Type},
                            {"model",data.Model},
                            {"make",data.Make},
                            {"color",data.Color},
                            {"mobileno",data.Mobileno},
                            {"email",data.Email},
                            {"androidhashkey",androidHashKey},
                            {"accounttoken",strAccounttoken},
                            
                        };
                        // The "type"="profile" entry is added only when more than one photo byte
                        // was read. With no stored photo, the empty array leaves it out.
                        if (ByteData.Length > 1)
                        {
                            formData.Add("type", "profile");
                        }

                        // Concatenating a byte array uses its type name, so this log line carries
                        // no image content. Mobileno here is this instance's property, not data's.
                        string requestparams = ByteData + imageName + "profile" + driverId + Mobileno;
                        Common.Instance.WriteDriverActionLog(_strModuleName, "UpdateInfo", $"baseUrl/Driver/EditProfile", $"requestparams:{requestparams}");
                        
                        var driverEditProfileResponse = await RestService.Instance.EditDriverProfile(ByteData, imageName, formData, driverToken);

                        if (driverEditProfileResponse != null)
                        {
                            Common.Instance.WriteDriverActionLog(_strModuleName, "UpdateInfo", $"baseUrl/Driver/EditProfile", $"response:{JsonConvert.SerializeObject(driverEditProfileResponse)}");
                            if (driverEditProfileResponse.Status)
                            {
                                // Each key message is checked. "Email Updated" sets
                                // isDriverEmailUpdated and "RedirectToOtpPage" sets
                                // isMobileNoUpdated; both can be set by one response.
                                if (driverEditProfileResponse.KeyMessage?.Count > 0)
                                {
                                    Common.Instance.WriteDriverActionLog(_strModuleName, "EditProfileActionLog Event.", driverEditProfileResponse.Message);
                                    foreach (ResponseMessage keyMessage in driverEditProfileResponse.KeyMessage)
                                    {
                                        if (keyMessage.Message == "Email Updated")
                                        {
                                            isDriverEmailUpdated = true;
                                        }

                                        if (keyMessage.Message == "RedirectToOtpPage")
                                        {
                                            isMobileNoUpdated = true;
                                        }
                                    }
                                }

                                // Only the values that were sent are copied back and persisted.
                                // First and last name are neither sent nor copied.
                                App.CurrentDriver.VehicleLicensePlateNo = data.Licenseplateno;
                                App.CurrentDriver.VehicleMake = data.Make;
                                App.CurrentDriver.VehicleType = data.Type;
                                App.CurrentDriver.VehicleColor = data.Color;
                                App.CurrentDriver.VehicleModel = data.Model;

                                App.CurrentDriver.MobileNo = data.Mobileno;
                                App.CurrentDriver.MobileNumber = data.Mobileno;
                                App.CurrentDriver.Email = data.Email;

                                int val = App.Database.Driver.InsertAsync(App.CurrentDriver).Result;

                                Acr.UserDialogs.UserDialogs.Instance.HideLoading();

                                return await Task.FromResult(true);

                            }
                            else
                            {
                                // An unauthorized status flags the app flow change and then logs
                                // the user out through Common.
                                if (driverEditProfileResponse.StatusCode == AppConfig.Statuscode_UnauthorizedUser)
                                {
                                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                                    App.CurrentDriver.IsAppFlowChanged = true;
                                    await Common.Instance.LogOutUserAfterTokenChanged();
                                }

                                else
                                {
                                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();

                                    // Errors are resolved first, but the KeyMessage branch or the
                                    // Message fallback always assigns afterwards. The final text
                                    // therefore comes from KeyMessage when present, otherwise from
                                    // Message.
                                    var message = string.Empty;
                                    if (driverEditProfileResponse.Errors != null && driverEditProfileResponse.Errors.Count > 0)
                                    {
                                        message = Common.Instance.GetValueFromKeyError(driverEditProfileResponse.Errors);
                                    }

                                    if (driverEditProfileResponse.KeyMessage != null && driverEditProfileResponse.KeyMessage.Count > 0)
                                    {
                                        if (!string.IsNullOrEmpty(driverEditProfileResponse.KeyMessage[0].Parameter))
                                        {
                                            // The first key message's Parameter fills the resolved
                                            // text through string.Format. For example, a resolved
                                            // "Limit is {0}" with Parameter "5" shows "Limit is
                                            // 5".
                                            message = string.Format(Common.Instance.GetValueFromKeyMessage(driverEditProfileResponse.KeyMessage), driverEditProfileResponse.KeyMessage[0].Parameter);
                                        }
                                        else
                                        {
                                            message = Common.Instance.GetValueFromKeyMessage(driverEditProfileResponse.KeyMessage);
                                        }
                                    }
                                    else
                                    {
                                        message = driverEditProfileResponse.Message;
                                    }

                                    // An empty result falls back to the generic server-unreachable
                                    // text, so some alert is always shown on this path.
                                    if (!string.IsNullOrEmpty(message))
                                    {
                                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, message, AppResources.Ok);
                                    }
                                    else
                                    {
                                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.ServerUnreachableMessage, AppResources.Ok);
                                    }
                                }
                            }
                        }
                        else
                        {
                            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                        }
                    }
                    else
                    {

                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);

                    }
                }
                else
                {
                    // Failed validation shows the error alert without opening the loading overlay
                    // or making a request.
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.SignupErrormsg, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                // The catch hides the overlay because an exception can occur at any point after
                // ShowLoading.
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return false;
        }

        private void SubscribeMessages()
        {
            // Each reply overwrites the previous key. Result is cast to string, so a non-string
            // payload would throw inside the handler.
            MessagingCenter.Subscribe<IntentMessage>(this, "AndroidHashKey", (message) =>
            {
                androidHashKey = (string)message.Result;
            });
        }

        
        /// <summary>
        /// The button is enabled when GetAllErrors returns null or an empty collection, since
        /// null?.Count &gt; 0 is false. The new state is broadcast as "EditProfileButtonUI" on
        /// every call, even when unchanged.
        /// </summary>
        private void UpdateButtonUI()
        {
            if (GetAllErrors()?.Count > 0)
            {
                IsUpdateEnabled = false;
            }
            else
            {
                IsUpdateEnabled = true;
            }
            MessagingCenter.Send(new IntentMessage { Result = IsUpdateEnabled }, "EditProfileButtonUI");
        }
        private async Task<Stripe.Token> stripeTokenRequired(EditProfilePageViewModel data)
        {
            Stripe.Token token = null;
            try
            {
                if (App.CurrentDriver != null && data.Email != App.CurrentDriver.Email)
                {

                    StripeTokenHelper helper = new StripeTokenHelper();
                    token = await helper.CreateUpdateEmailToken(data.Email);
                }
            }
            catch (Exception)
            {

            }

            return token;
        }

    }
}
