/*
 * Collects a driver's sign-up details, checks them against the validation attributes on its
 * properties, and registers the driver with the server. SignupSubmit strips formatting from the
 * phone and social security numbers and builds the register request. On success it stores the
 * returned driver locally, calls UploadDriverImages without awaiting it, requests a verification
 * code and opens the phone verification page. UploadDriverImages reads the locally stored
 * registration photos, picks each one's image type from its system name through GetImageType, and
 * uploads it. It clears the photo table only when every photo has uploaded, and each step writes
 * its payloads to the driver action log.
 */
using Acr.UserDialogs;
using DranoZo.Attributes;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.Services;
using DranoZo.Validation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DranoZo.ViewModels
{
    /// <summary>
    /// Data-annotation attributes on the properties below set the sign-up rules, and SignupSubmit
    /// goes on only when ValidateProperties, inherited from ValidatableBase, returns true.
    /// </summary>
    public class SignUpPageViewModel : ValidatableBase
    {
        /// <summary>
        /// Passed as the module argument to every action log and exception mail call in this class,
        /// so entries can be traced back to the sign-up screen.
        /// </summary>
        private static readonly string _strModuleName = "SignUpPageViewModel";
        /// <summary>
        /// ListOfArea and SelectedArea are created empty in the constructor, so they are not null
        /// once an instance exists; the register request builds its own empty area list instead of
        /// reading them.
        /// </summary>
        public ObservableCollection<AreaViewModel> ListOfArea;
        public ObservableCollection<AreaViewModel> SelectedArea;
        public SignUpPageViewModel()
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "SignUpPageViewModel", "SignUpPageViewModel loading", "", false);
            SelectedArea = new ObservableCollection<AreaViewModel>();
            ListOfArea = new ObservableCollection<AreaViewModel>();
            // Only StateList starts as an empty list; TimeZoneList, RegionList and Area are not
            // set here and stay null until something assigns them.
            StateList = new List<State>();
        }
        /// <summary>
        /// mobiletext and Ssnotext hold the digits-and-spaces copies that SignupSubmit sends; they
        /// are set only when both inputs are non-null, otherwise they keep their earlier value,
        /// which is null on a fresh instance.
        /// </summary>
        string mobiletext;
        string FullAddress;
        string Ssnotext;

        /// <summary>
        /// Reads the form values from the viewmodel argument, except Address1, which comes from the
        /// instance the method runs on; the dropdown choices arrive as separate arguments and each
        /// may be null. Every path ends in an alert, navigation or a log entry, and any exception
        /// hides the loading indicator and is mailed instead of being rethrown.
        /// </summary>
        public async Task SignupSubmit(SignUpPageViewModel viewmodel, State selectedState, Models.TimeZone selectedTimeZone, Models.Region selectedRegion)
        {
            try
            {
                // SerializeWithoutPasswords is used here so the password, confirmation, social
                // security number and licence number never reach this log entry.
                Common.Instance.WriteDriverActionLog(_strModuleName, "SignupSubmit", "Sign up button clicked", "SignUpPageViewModel : " + SerializeWithoutPasswords(viewmodel) + "selectedState : " + Newtonsoft.Json.JsonConvert.SerializeObject(selectedState) + "selectedTimeZone : " + Newtonsoft.Json.JsonConvert.SerializeObject(selectedTimeZone) + "SelectedRegion : " + Newtonsoft.Json.JsonConvert.SerializeObject(selectedRegion));
                // A failed validation skips all network work and shows the generic SignupErrormsg
                // alert.
                if (ValidateProperties())
                {
                    if (viewmodel.mobileno != null && viewmodel.Ssno != null)
                    {
                        // Only hyphens and parentheses are removed, so "(555) 123-4567" becomes
                        // "555 1234567"; spaces and any other characters are kept.
                        mobiletext = new string(viewmodel.mobileno.Where(i => !new char[] { '-', '(', ')' }.Contains(i)).ToArray());

                        Ssnotext = new string(viewmodel.Ssno.Where(i => !new char[] { '-', '(', ')' }.Contains(i)).ToArray());
                    }
                    // Network availability is checked before any request; without it only the
                    // MsgCheckInternet alert is shown.
                    if (EssentialHelper.Instance.IsNetworkAvailable())
                    {
                        // The region id is stored only when a region was chosen; the request
                        // below sends an empty regionid otherwise.
                        if (selectedRegion != null)
                            App.DriverSelectedRegionId = (int)selectedRegion.RegionId;
                        // The loading indicator shown here is hidden again on each path out of
                        // this block, including the exception handler.
                        UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                        // Keys are the field names of the register request; values are mostly
                        // strings, with the area entry holding a list.
                        Dictionary<string, object> param = new Dictionary<string, object>();
                        param.Add("firstname", viewmodel.FirstName);
                        param.Add("lastname", viewmodel.LastName);
                        param.Add("mobileno", mobiletext);
                        param.Add("address", viewmodel.address);
                        // addressline2 is read from this instance's Address1 property, while every
                        // other form value comes from the viewmodel argument.
                        param.Add("addressline2", Address1);
                        param.Add("status", "new");
                        param.Add("gender", viewmodel.Gender);
                        // Dates of birth and licence expiry are sent as the strings typed into the
                        // form, with no parsing here.
                        param.Add("dateofbirth", viewmodel.Dateofbirth);
                        param.Add("city", viewmodel.City);
                        param.Add("email", viewmodel.Email);
                        param.Add("driverlicenseno", viewmodel.Driverlicenseno);
                        param.Add("password", viewmodel.Password);
                        param.Add("zip", viewmodel.Zip);
                        // Sends the stripped copy made above, not the raw Ssno as entered.
                        param.Add("ssno", Ssnotext);
                        param.Add("licensevalidtill", viewmodel.Datelicensevalidtill);
                        param.Add("licenseissuedby", viewmodel.Stateofissue);
                        param.Add("licenseplateno", viewmodel.Licenseplateno);
                        param.Add("type", viewmodel.Type);
                        param.Add("model", viewmodel.Model);
                        param.Add("make", viewmodel.Make);
                        param.Add("color", viewmodel.Color);
                        param.Add("vinnumber", viewmodel.VINNumber);
                        param.Add("noofyearexperience", viewmodel.NoOfYearExperience);
                        // With no state chosen, stateid is sent as "0" and state as an empty
                        // string; timezonename falls back to an empty string in the same way.
                        param.Add("stateid", selectedState == null ? "0" : selectedState.StateId.ToString());
                        param.Add("state", selectedState == null ? "" : selectedState.StateCode);
                        // The area entry is always an empty list here, whatever ListOfArea,
                        // SelectedArea or Area hold.
                        param.Add("area", new List<Area>());
                        param.Add("regionid", selectedRegion == null ? "" : selectedRegion.RegionId.ToString());
                        param.Add("timezonename", selectedTimeZone == null ? "" : selectedTimeZone.TimeZoneName);

                        // Builds a plain-text summary for the log that leaves out the password,
                        // social security number and licence number; labels and values are joined
                        // with no separators, so the value of one field runs straight into the
                        // next field's label.
                        string requestparams = "firstname:" + viewmodel.FirstName + "lastname: " + viewmodel.LastName + "mobileno: " + mobiletext + "address: " + viewmodel.address + "status: " + "new" + "gender: " + viewmodel.Gender + "dateofbirth: " + viewmodel.Dateofbirth
                            + "city: " + viewmodel.City + "email" + viewmodel.Email + "zip: " + viewmodel.Zip + "licensevalidtill: " + viewmodel.Datelicensevalidtill + "licenseissuedby: " + viewmodel.Stateofissue
                            + "licenseplateno" + viewmodel.Licenseplateno + "noofyearexperience" + viewmodel.NoOfYearExperience
                            + "noofyearexperience: " + viewmodel.NoOfYearExperience + "stateid:" + (selectedState == null ? "0" : selectedState.StateId.ToString()) + "state:" + (selectedState == null ? "" : selectedState.StateCode) + "area: " + new List<Area>();
                        Common.Instance.WriteDriverActionLog(_strModuleName, "SignupSubmit", "baseUrl/Driver/Register", "requestparams:" + requestparams);
                        // A null response skips every alert and falls through to the final log
                        // entry and HideLoading, so the user sees the form again with no message.
                        var response = await RestService.Instance.RegisterDriverAsync(param);

                        if (response != null)
                        {
                            Common.Instance.WriteDriverActionLog(_strModuleName, "SignupSubmit", "baseUrl/Driver/Register", "response:" + response?.ToString());
                            // When Status is true, Result carries the registered driver as a
                            // SignUpPageViewModel, including the server-assigned Driverid used
                            // below.
                            if (response.Status)
                            {
                                SignUpPageViewModel responsedata = response.Result;
                                // Converts the server's copy, not the form, into the local Driver
                                // record, so the stored row holds whatever the server returned.
                                Driver driver = App.Database.Driver.GetDriverInformation(responsedata);
                                // Blocks on the insert task with .Result; App.CurrentDriver is
                                // replaced only when the insert reports 1, and the images and
                                // verification steps run whatever it reports.
                                var result = App.Database.Driver.InsertAsync(driver).Result;
                                if (result == 1)
                                {
                                    App.CurrentDriver = new Models.Driver();
                                    App.CurrentDriver.FullName = viewmodel.FirstName + " " + viewmodel.LastName;
                                    Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.DriverProfileDetailsActionLog, "Driver details saved");
                                }
                                // Not awaited: UploadDriverImages runs synchronously up to its
                                // first awaited upload and then returns here, so the verification
                                // request below proceeds while photos are still uploading.
                                UploadDriverImages(driver);

                                // The verification request reuses the name param but is rebuilt
                                // from the server's response, so it carries the registered driver
                                // id, phone and email rather than the form values.
                                param = new Dictionary<string, object>();
                                param.Add("driverid", responsedata.Driverid);
                                param.Add("mobile", responsedata.Mobileno);
                                param.Add("email", responsedata.Email);
                                Common.Instance.WriteDriverActionLog(_strModuleName, "SignupSubmit", "baseUrl/Driver/SendVerificationCode", "requestparams:" + requestparams);
                                var sendCodeResponse = await RestService.Instance.SendVerificationCode(param);
                                if (sendCodeResponse != null)
                                {
                                    Common.Instance.WriteDriverActionLog(_strModuleName, "SignupSubmit", "baseUrl/Driver/SendVerificationCode", "response:" + Newtonsoft.Json.JsonConvert.SerializeObject(sendCodeResponse));
                                    // Stays empty unless the send succeeds with a non-empty
                                    // message; the alert below always shows it, so a failed send
                                    // shows the error alert followed by an alert with an empty
                                    // body.
                                    string strMessage = string.Empty;
                                    if (sendCodeResponse.Status)
                                    {
                                        if (!string.IsNullOrEmpty(sendCodeResponse.Message))
                                        {
                                            Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.SignupActionLog, sendCodeResponse.Message);
                                            strMessage = sendCodeResponse.Message;
                                        }
                                    }
                                    else
                                    {
                                        UserDialogs.Instance.HideLoading();
                                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleError, Common.Instance.GetValueFromKeyError(sendCodeResponse.Errors), AppResources.Ok);
                                    }
                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, strMessage, AppResources.Ok);
                                }
                                // The driver is registered either way, so a null response also
                                // goes on to verification, where the code can be sent again.
                                await Application.Current.MainPage.Navigation.PushAsync(new View.VerifyPhoneNumberPage(driver, false, null, null));
                                // Null-conditional access is needed because a null
                                // sendCodeResponse still reaches this line.
                                string logDesc = "Status:" + sendCodeResponse?.Status.ToString() + ":: " + "Result:" + sendCodeResponse?.Result + "Message:" + sendCodeResponse?.Message;
                                Common.Instance.WriteDriverActionLog(_strModuleName, "SignupSubmit", "baseUrl/Driver/SendVerificationCode", logDesc);
                                UserDialogs.Instance.HideLoading();
                            }
                            else if (response.Errors?.Count > 0)
                            {
                                if (!string.IsNullOrEmpty(response.Errors[0].Message))
                                {
                                    UserDialogs.Instance.HideLoading();
                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, Common.Instance.GetValueFromKeyError(response.Errors), AppResources.Ok);
                                }
                                else if (!string.IsNullOrEmpty(response.Message))
                                {
                                    // Message only decides whether an alert appears; the text
                                    // shown is looked up from KeyMessage.
                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, Common.Instance.GetValueFromKeyMessage(response.KeyMessage), AppResources.Ok);
                                }
                            }
                            else if (!string.IsNullOrEmpty(response.Message))
                            {
                                UserDialogs.Instance.HideLoading();
                                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, Common.Instance.GetValueFromKeyMessage(response.KeyMessage), AppResources.Ok);
                            }
                        }
                        // Logged for every response, including a null one, which appears as empty
                        // status, result and message values.
                        string logDescription = "Status:" + response?.Status.ToString() + ":: " + "Result:" + response?.Result + "Message:" + response?.Message;
                        Common.Instance.WriteDriverActionLog(_strModuleName, "SignupSubmit", "baseUrl/Driver/Register", logDescription);
                        UserDialogs.Instance.HideLoading();
                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.MsgCheckInternet, AppResources.Ok);
                    }
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.SignupErrormsg, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are not rethrown, so a caller awaiting SignupSubmit sees it complete
                // normally after the mail is sent.
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Turns the view model into a JSON object and drops the sensitive keys before flattening
        /// it to one line; a null view model yields the literal text "null".
        /// </summary>
        private static string SerializeWithoutPasswords(SignUpPageViewModel viewmodel)
        {
            if (viewmodel == null)
                return "null";
            var json = Newtonsoft.Json.Linq.JObject.FromObject(viewmodel);
            // nameof gives the property names, which are also the JSON keys since no renaming
            // attributes are applied; JObject.Remove returns false instead of throwing when a key
            // is absent.
            json.Remove(nameof(Password));
            json.Remove(nameof(ConfirmPassword));
            json.Remove(nameof(Ssno));
            json.Remove(nameof(Driverlicenseno));
            return json.ToString(Newtonsoft.Json.Formatting.None);
        }

        #region PropertyDeclarations

        string driverid;
        public string Driverid
        {
            get { return driverid; }
            set { SetProperty(ref driverid, value); }
        }

        string status;
        public string Status
        {
            get { return status; }
            set { SetProperty(ref status, value); }
        }

        string firstname;
        /// <summary>
        /// Display supplies the localized field name and Required the FieldRequired message; the
        /// other annotated properties follow this pattern, with an extra format attribute where one
        /// is listed.
        /// </summary>
        [Display(Name = nameof(AppResources.SignFirstName), ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceType = typeof(AppResources), ErrorMessageResourceName = nameof(AppResources.FieldRequired))]
        public string FirstName
        {
            get { return firstname; }
            set { SetProperty(ref firstname, value); }
        }

        string lastname;
        [Display(Name = nameof(AppResources.SignLastName), ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceType = typeof(AppResources), ErrorMessageResourceName = nameof(AppResources.FieldRequired))]
        public string LastName
        {
            get { return lastname; }
            set { SetProperty(ref lastname, value); }
        }

        string address;
        /// <summary>
        /// The register request reads the private address field of the viewmodel argument, which
        /// holds the same value this property sets.
        /// </summary>
        [Display(Name = nameof(AppResources.SignAddress), ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceType = typeof(AppResources), ErrorMessageResourceName = nameof(AppResources.FieldRequired))]
        public string Address
        {
            get { return address; }
            set { SetProperty(ref address, value); }
        }

        string city;
        [Display(Name = nameof(AppResources.SignCity), ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceType = typeof(AppResources), ErrorMessageResourceName = nameof(AppResources.FieldRequired))]
        public string City
        {
            get { return city; }
            set { SetProperty(ref city, value); }
        }

        string zip;
        [Display(Name = nameof(AppResources.SignZipcode), ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceType = typeof(AppResources), ErrorMessageResourceName = nameof(AppResources.FieldRequired))]
        [ZipCode]
        public string Zip
        {
            get { return zip; }
            set { SetProperty(ref zip, value); }
        }

        string mobileno;
        /// <summary>
        /// The value checked here keeps its dashes and parentheses; SignupSubmit strips them only
        /// when building the request.
        /// </summary>
        [Display(Name = nameof(AppResources.SignMobile), ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceType = typeof(AppResources), ErrorMessageResourceName = nameof(AppResources.FieldRequired))]
        [MobileNumber]
        public string Mobileno
        {
            get { return mobileno; }
            set { SetProperty(ref mobileno, value); }
        }

        string email;
        [Display(Name = nameof(AppResources.SignEmail), ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceType = typeof(AppResources), ErrorMessageResourceName = nameof(AppResources.FieldRequired))]
        [IsEmailAddress]
        public string Email
        {
            get { return email; }
            set { SetProperty(ref email, value); }
        }

        string password;
        [Display(Name = nameof(AppResources.SignPassword), ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceType = typeof(AppResources), ErrorMessageResourceName = nameof(AppResources.FieldRequired))]
        [Password]
        public string Password
        {
            get { return password; }
            set { SetProperty(ref password, value); }
        }

        string confirmPassword;
        /// <summary>
        /// ComparePassword receives both property names so the check can compare ConfirmPassword
        /// against Password.
        /// </summary>
        [Display(Name = nameof(AppResources.SignConfirmPassword), ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceType = typeof(AppResources), ErrorMessageResourceName = nameof(AppResources.FieldRequired))]
        [ComparePassword(nameof(Password), nameof(ConfirmPassword))]
        public string ConfirmPassword
        {
            get { return confirmPassword; }
            set { SetProperty(ref confirmPassword, value); }
        }

        string driverlicenseno;
        [Display(Name = nameof(AppResources.SignDrivingLicenseNo), ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceType = typeof(AppResources), ErrorMessageResourceName = nameof(AppResources.FieldRequired))]
        public string Driverlicenseno
        {
            get { return driverlicenseno; }
            set { SetProperty(ref driverlicenseno, value); }
        }

        string gender;
        [Display(Name = nameof(AppResources.SignGender), ResourceType = typeof(AppResources))]
        [Required(AllowEmptyStrings = true, ErrorMessageResourceType = typeof(AppResources), ErrorMessageResourceName = nameof(AppResources.FieldRequired))]
        [Gender(true)]
        public string Gender
        {
            get { return gender; }
            set { SetProperty(ref gender, value); }
        }

        string dateofbirth;
        [Display(Name = nameof(AppResources.SignDateofBrith), ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceType = typeof(AppResources), ErrorMessageResourceName = nameof(AppResources.FieldRequired))]
        public string Dateofbirth
        {
            get { return dateofbirth; }
            set { SetProperty(ref dateofbirth, value); }
        }

        string datelicensevalidtill;
        /// <summary>
        /// This value is what the register request sends as licensevalidtill; the separate
        /// Licensevalidtill property is not sent by SignupSubmit.
        /// </summary>
        [Display(Name = nameof(AppResources.Datelicensevalidtill), ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceType = typeof(AppResources), ErrorMessageResourceName = nameof(AppResources.FieldRequired))]
        [ValidDate]
        public string Datelicensevalidtill
        {
            get { return datelicensevalidtill; }
            set { SetProperty(ref datelicensevalidtill, value); }
        }
        List<State> stateList;
        public List<State> StateList
        {
            get
            {
                return stateList;
            }
            set
            {
                SetProperty(ref stateList, value);
            }
        }


        List<Models.TimeZone> timeZoneList;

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

        List<Models.Region> regionList;

        public List<Models.Region> RegionList
        {
            get { return regionList; }
            set
            {
                SetProperty(ref regionList, value);
            }
        }

        int selectedStateIndex;
        public int SelectedStateIndex
        {
            get
            {
                return selectedStateIndex;
            }
            set
            {
                SetProperty(ref selectedStateIndex, value);
            }
        }



        string emergencycontactname;
        public string Emergencycontactname
        {
            get
            {
                return emergencycontactname;
            }
            set
            {
                SetProperty(ref emergencycontactname, value);
            }
        }

        string emergencycontactno;
        public string Emergencycontactno
        {
            get { return emergencycontactno; }
            set { SetProperty(ref emergencycontactno, value); }
        }

        string state;
        /// <summary>
        /// Not used in the register request, which takes the state code from the selected State
        /// object passed to SignupSubmit.
        /// </summary>
        public string State
        {
            get
            {
                return state;
            }
            set
            {
                SetProperty(ref state, value);
            }
        }

        string ssno;
        /// <summary>
        /// Validated in its typed form; SignupSubmit sends a copy without hyphens or parentheses
        /// and SerializeWithoutPasswords keeps it out of the log.
        /// </summary>
        [Display(Name = nameof(AppResources.SignSocialSecurityNo), ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceType = typeof(AppResources), ErrorMessageResourceName = nameof(AppResources.FieldRequired))]
        [SocialSecurityNo]
        public string Ssno
        {
            get
            {
                return ssno;
            }
            set
            {
                SetProperty(ref ssno, value);
            }
        }

        string licensevalidtill;
        /// <summary>
        /// Separate from Datelicensevalidtill, which is the field validated by ValidDate and sent
        /// to the server.
        /// </summary>
        public string Licensevalidtill
        {
            get { return licensevalidtill; }
            set { SetProperty(ref licensevalidtill, value); }
        }

        string driverratings;
        public string Driverratings
        {
            get { return driverratings; }
            set { SetProperty(ref driverratings, value); }
        }
        string currentstatus;
        public string Currentstatus
        {
            get { return currentstatus; }
            set { SetProperty(ref currentstatus, value); }
        }

        /// <summary>
        /// An auto-property with no change notification and no initial value, so it is null unless
        /// assigned.
        /// </summary>
        public List<AreaViewModel> Area { get; set; }

        string stateofissue;
        [Display(Name = nameof(AppResources.SignStateofissue), ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceType = typeof(AppResources), ErrorMessageResourceName = nameof(AppResources.FieldRequired))]
        public string Stateofissue
        {
            get { return stateofissue; }
            set { SetProperty(ref stateofissue, value); }
        }
        string licenseplateno;
        [Display(Name = nameof(AppResources.SignLicensePlateNumber), ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceType = typeof(AppResources), ErrorMessageResourceName = nameof(AppResources.FieldRequired))]
        public string Licenseplateno
        {
            get { return licenseplateno; }
            set { SetProperty(ref licenseplateno, value); }
        }
        string model;
        [Display(Name = nameof(AppResources.SignupVehicalModel), ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceType = typeof(AppResources), ErrorMessageResourceName = nameof(AppResources.FieldRequired))]
        public string Model
        {
            get { return model; }
            set { SetProperty(ref model, value); }
        }
        string make;
        [Display(Name = nameof(AppResources.SignupVehicalMake), ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceType = typeof(AppResources), ErrorMessageResourceName = nameof(AppResources.FieldRequired))]
        public string Make
        {
            get { return make; }
            set { SetProperty(ref make, value); }
        }
        string color;
        [Display(Name = nameof(AppResources.SignupVehicalColor), ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceType = typeof(AppResources), ErrorMessageResourceName = nameof(AppResources.FieldRequired))]
        public string Color
        {
            get { return color; }
            set { SetProperty(ref color, value); }
        }
        string type;
        [Display(Name = nameof(AppResources.SignupVehicleType), ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceType = typeof(AppResources), ErrorMessageResourceName = nameof(AppResources.FieldRequired))]
        public string Type
        {
            get { return type; }
            set { SetProperty(ref type, value); }
        }

        /// <summary>
        /// The backing field is public, so assigning it directly changes the value without going
        /// through SetProperty; Json.NET also serializes it as its own key in the log.
        /// </summary>
        public string vINNumber;
        [Display(Name = nameof(AppResources.SignVINNO), ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceType = typeof(AppResources), ErrorMessageResourceName = nameof(AppResources.FieldRequired))]
        [VINNumber]
        public string VINNumber
        {
            get { return vINNumber; }
            set { SetProperty(ref vINNumber, value); }
        }

        public string noofyearexperience;
        [Display(Name = nameof(AppResources.SignNoOfyrexp), ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceType = typeof(AppResources), ErrorMessageResourceName = nameof(AppResources.SignUpDrivingExperienceExpired))]
        [ExperienceNumber]
        public string NoOfYearExperience
        {
            get { return noofyearexperience; }
            set { SetProperty(ref noofyearexperience, value); }
        }
        string address1;
        /// <summary>
        /// Sent as addressline2 and read from the instance SignupSubmit runs on, not from its
        /// viewmodel argument.
        /// </summary>
        public string Address1
        {
            get { return address1; }
            set { SetProperty(ref address1, value); }
        }


        #endregion

        /// <summary>
        /// async void, so callers cannot await it or catch its exceptions; the catch below is the
        /// only place failures are handled, and they end in a mailed report.
        /// </summary>
        async void UploadDriverImages(Driver driver)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "UploadDriverImages", "driver : " + Newtonsoft.Json.JsonConvert.SerializeObject(driver));
                // Blocks on the photo query before the first await, so this part runs on the
                // caller's thread.
                List<Models.Photo> photos = App.Database.Photo.GetDriverRegistrationPhotosAsync().Result;
                if (photos != null && photos.Count > 0)
                {
                    // Uploads are tagged with "0" when no driver was supplied.
                    string driverId = driver == null ? "0" : driver.Driverid.ToString();
                    // Counts only uploads whose response Status is true; for example, three stored
                    // photos with one failed upload leave 2, which differs from 3, so the table is
                    // kept.
                    int uploadedCount = 0;
                    foreach (Models.Photo photo in photos)
                    {
                        // A photo whose system name matches none of the known types gets an empty
                        // type, is skipped, and therefore keeps uploadedCount below photos.Count.
                        string imageType = GetImageType(photo);
                        if (photo != null && !string.IsNullOrEmpty(photo.ImagePath) && !string.IsNullOrEmpty(imageType))
                        {
                            // Image bytes come from the platform's IImageResize service, blocked
                            // on with .Result; an empty or null result skips the photo.
                            byte[] bytes = DependencyService.Get<IImageResize>().GetBytes(photo.ImagePath).Result;
                            if (bytes != null && bytes.Length > 0)
                            {
                                string imageDataString = Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                                Common.Instance.WriteDriverActionLog(_strModuleName, "UploadDriverImages", "baseUrl/Driver/UploadImage", "System Name : " + photo.System_Name + "ImageData : " + imageDataString + "DriverID : " + driverId + "ImageType : " + imageType);
                                // Sends the raw bytes with the photo's system name, driver id and
                                // chosen type; the last argument is always an empty string.
                                var response = await RestService.Instance.UploadDriverRegistrationImageAsync(photo.System_Name, bytes, driverId, imageType, "");
                                if (response != null)
                                {
                                    Common.Instance.WriteDriverActionLog(_strModuleName, "UploadDriverImages", "baseUrl/Driver/UploadImage", "response : " + Newtonsoft.Json.JsonConvert.SerializeObject(response));
                                    if (response.Status)
                                    {
                                        string strStatus = response.Status.ToString();
                                        // A successful upload stores the driver id and the text
                                        // "True", from bool.ToString, on the photo row.
                                        photo.DriverId = driverId;
                                        photo.UploadStatus = strStatus;
                                        // Awaited so the row update completes before the table
                                        // can be cleared.
                                        await App.Database.Photo.UpdateAsync(photo);
                                        uploadedCount++;
                                        Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.SignupActionLog, response.Message);
                                    }
                                }
                            }
                        }
                    }
                    // Cleared only once every stored photo has uploaded, so unsent photos remain.
                    if (uploadedCount == photos.Count)
                        App.Database.Photo.DeletePhotoTable();
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Maps a photo's system name to an upload type by case-insensitive substring checks in a
        /// fixed order, where the first match wins: "profile_front" gives "profile" and
        /// "rear_leftside" gives "rear". Names matching nothing return an empty string, and an
        /// exception inside the try is mailed and returns the type found so far.
        /// </summary>
        private string GetImageType(Models.Photo item)
        {
            string systemName = item.System_Name.ToLower();
            string imageType = "";
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "GetImageType", "Photo : " + Newtonsoft.Json.JsonConvert.SerializeObject(item));
                if (systemName.Contains("profile"))
                {
                    imageType = "profile";
                }
                else if (systemName.Contains("rear"))
                {
                    imageType = "rear";
                }
                else if (systemName.Contains("front"))
                {
                    imageType = "front";
                }
                else if (systemName.Contains("leftside"))
                {
                    imageType = "leftside";
                }
                else if (systemName.Contains("rightside"))
                {
                    imageType = "rightside";
                }
                else if (systemName.Contains("registerplate"))
                {
                    imageType = "registerplate";
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return imageType;
        }
    }
}
