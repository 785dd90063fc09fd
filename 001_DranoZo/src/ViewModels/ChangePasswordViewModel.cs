/*
 * Validates a change-password form, sends the old and new password with the current driver's
 * e-mail to the server, and on success clears local data and returns to the login page. Submit is
 * the single entry point. It checks validation and the network, shows a loading dialog, calls
 * RestService, and then branches on the returned Status. The success branch deletes each local
 * table it names, stops location reporting, unregisters notifications, posts a driverlogout event
 * and pushes LoginPage. The failure branches pick one message to alert. The three string
 * properties hold the form input and raise change notifications through SetProperty.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using DranoZo.Attributes;
using DranoZo.DependencyServices;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.ServiceMessages;
using DranoZo.Services;
using DranoZo.View;
using Xamarin.Forms;

namespace DranoZo.ViewModels
{
    public class ChangePasswordViewModel : Validation.ValidatableBase
    {
        /// <summary>
        /// Module name passed with every log line and exception mail from this class.
        /// </summary>
        static readonly string _strModuleName = "ChangePasswordViewModel";
        string password;
        string newpassword;
        string confirmNewPassword;

        #region CommanMethod
        /// <summary>
        /// The passwords are read from the viewmodel argument, while ValidateProperties runs
        /// against this instance. The argument and this instance must therefore hold the same input
        /// for the checked values to be the ones that are sent.
        /// </summary>
        public async Task Submit(ChangePasswordViewModel viewmodel)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "Submit", "Submit button clicked", "");
                // When validation fails nothing further happens. Only the click has been logged,
                // and no alert is raised here.
                if (ValidateProperties())
                {
                    if (EssentialHelper.Instance.IsNetworkAvailable())
                    {
                        UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);

                        // The user name comes from App.CurrentDriver, not from the form, so only
                        // the two passwords are user input.
                        var requestPara = new { UserName = App.CurrentDriver.Email, oldPassword = viewmodel.Password, newPassword = viewmodel.NewPassword };

                        // Only the user name is copied into the logged object, which keeps both
                        // passwords out of the action log.
                        var strPara = Common.Instance.JsonConvertSerializeObject(new { requestPara.UserName });
                        Common.Instance.WriteDriverActionLog(_strModuleName, "Submit","baseUrl/Driver/ChangePassword","requestparams:" + strPara);

                        var result = await RestService.Instance.ChangePasswordAsync(requestPara);
                        if (result != null)
                        {
                            Common.Instance.WriteDriverActionLog(_strModuleName, "Submit", "baseUrl/Driver/ChangePassword", "response:" + JsonConvert.SerializeObject(result));
                            if (result.Status == true)
                            {
                                // The success message is shown and awaited before any local data
                                // is removed.
                                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, Common.Instance.GetValueFromKeyMessage(result.KeyMessage), AppResources.Ok);

                                // Each delete is waited on with .Result, one after another, and
                                // none of the returned values is inspected before continuing.
                                var DbJobResult = App.Database.Job.DeleteJobRecord().Result;
                                var DbEventResult = App.Database.JobEvent.DeleteEventsRecord().Result;
                                var DbPickUpPoint = App.Database.PickupPoint.DeletePickupPointRecord().Result;
                                var DBDriverResult = App.Database.Driver.DeleteDriverRecord().Result;
                                var DBOrderResult = App.Database.Order.DeleteOrderRecord().Result;
                                var DBReturnReasonResult = App.Database.ReturnReason.DeleteReturnReasonRecord().Result;
                                var DBAreaResult = App.Database.Area.DeleteAreaRecord().Result;
                                var DBTimeZoneResult = App.Database.TimeZone.DeleteTimeZoneRecord().Result;
                                var DBDeviceResult = App.Database.DeviceInformation.DeleteDeviceInformation().Result;

                                //Stop Device Location and becon updated timer 
                                UpdateDriverLocationBeconTimer.Instance.StopLocationBeconTimer();
                                
                                // Asks the location-beat service to stop through MessagingCenter;
                                // if no subscriber is registered for this key, the send does
                                // nothing.
                                MessagingCenter.Send(new IntentMessage(), "StopLocationBeatsService");

                                // The rest of the logout runs only when the job table reads back
                                // with no rows after the delete above.
                                if ((await App.Database.Job.GetDataAsync()).Count == 0)
                                {
                                    await DependencyService.Get<INotificationService>().UnRegisterNotificationHub();
                                    #region Driver Port
                                    // The logout event reads App.CurrentDriver rather than the
                                    // cleared driver table; the null check skips the event
                                    // entirely when no driver is set.
                                    if (App.CurrentDriver != null)
                                    {
                                        var driverportvalue = string.Empty;
                                        // Only the exact lowercase status "available" maps to
                                        // driveravailable; any other value, including null, maps
                                        // to driverbusy.
                                        if (App.CurrentDriver.CurrentStatus == "available")
                                        {
                                            driverportvalue = "driveravailable";
                                        }
                                        else
                                        {
                                            driverportvalue = "driverbusy";
                                        }

                                        var driverdateTime = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);
                                        // This body joins the port value, driver id and timestamp
                                        // with no separator and is only written to the log. The
                                        // event call below builds its own request from separate
                                        // arguments.
                                        var driverMessageBody = driverportvalue + App.CurrentDriver.Driverid + string.Empty + driverdateTime;

                                        Common.Instance.WriteDriverActionLog(_strModuleName, "Logout after password changed", "baseUrl/Event/driverPost", "requestparams:" + driverMessageBody);

                                        //send driver event API
                                        var DriveroutEventResult = await RestService.Instance.DriverEventsAsync("driverlogout", App.CurrentDriver.Driverid, driverdateTime, 0, 0, string.Empty);
                                        // A null event response is not treated as an error, and
                                        // navigation to the login page continues either way.
                                        if (DriveroutEventResult != null)
                                        {
                                            Common.Instance.WriteDriverActionLog(_strModuleName, "Logout after password changed", "baseUrl/Event/driverPost", "eventResponseparams:" + Common.Instance.JsonConvertSerializeObject(DriveroutEventResult));
                                        }
                                    }
                                    #endregion
                                    // Loading is hidden only after the login page push completes,
                                    // and the return skips the rest of Submit.
                                    await Application.Current.MainPage.Navigation.PushAsync(new LoginPage());
                                    UserDialogs.Instance.HideLoading();
                                    return;
                                }
                            }
                            else
                            {
                                //Request Returned but there are errors
                                string outputmessage = string.Empty;
                                // Message source priority is server errors first, then the key
                                // message, then the raw Message text.
                                if (result.Errors != null && result.Errors.Count > 0)
                                {
                                    outputmessage = Common.Instance.GetValueFromKeyError(result.Errors);
                                }
                                else if (result.KeyMessage != null && result.KeyMessage.Count > 0)
                                {
                                    // The key message text is used as a format string whose {0} is
                                    // filled from the first entry's Parameter. For example, a text
                                    // "Wait {0} minutes" with Parameter 5 shows "Wait 5 minutes".
                                    outputmessage = string.Format(Common.Instance.GetValueFromKeyMessage(result.KeyMessage), result.KeyMessage[0].Parameter);
                                }
                                else
                                {
                                    outputmessage = result.Message;
                                }
                                UserDialogs.Instance.HideLoading();
                                // If all three sources produce an empty message, the generic
                                // cannot-connect text is shown instead.
                                if(!string.IsNullOrEmpty(outputmessage))
                                {
                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, outputmessage, AppResources.Ok);
                                }
                                else
                                {
                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.cannotConnectToServer, AppResources.Ok);
                                }
                            }
                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                            // A null response means no usable reply, so the same cannot-connect
                            // alert is shown.
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.cannotConnectToServer, AppResources.Ok);
                        }
                    }
                    else
                    {
                        // No request is sent without a network connection.
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                        UserDialogs.Instance.HideLoading();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception only hides the loading dialog and mails the error; the user sees
                // no alert.
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }

        }
        #endregion

        #region Properties

        /// <summary>
        /// On all three properties AllowEmptyStrings = true means an empty string passes the
        /// Required check and only null fails it.
        /// </summary>
        [Display(Name = "ChangePasswordOldPassword", ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceName = "FieldRequired", ErrorMessageResourceType = typeof(AppResources), AllowEmptyStrings = true)]
        public string Password
        {
            get { return password; }
            set { SetProperty(ref password, value); }
        }

        [Display(Name = "ChangePasswordNewPassword", ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceName = "FieldRequired", ErrorMessageResourceType = typeof(AppResources), AllowEmptyStrings = true)]
        [Password]
        [OldNewPasswordCompare("Password", "NewPassword")]
        public string NewPassword
        {
            get { return newpassword; }
            set { SetProperty(ref newpassword, value); }
        }

        [Display(Name = "ChangePasswordConfirmNewPassword", ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceName = "FieldRequired", ErrorMessageResourceType = typeof(AppResources), AllowEmptyStrings = true)]
        [ComparePassword("NewPassword", "ConfirmNewPassword")]
        public string ConfirmNewPassword
        {
            get { return confirmNewPassword; }
            set { SetProperty(ref confirmNewPassword, value); }
        }

        #endregion


    }
}
