/*
 * Runs the reset-password form: two bound password properties carry validation attributes, and
 * ResetSubmit checks them, then sends the user name, the AppConfig.OPT value and the new password
 * through RestService. On success it shows the server's message and pushes the login page. On
 * failure it shows the server's errors. A loading indicator is hidden on each path after it may
 * have been shown, and caught exceptions are mailed through Common rather than rethrown.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using DranoZo.Attributes;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.Services;
using DranoZo.Validation;
using DranoZo.View;
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DranoZo.ViewModels
{
    class ResetPasswordViewModel : ValidatableBase
    {

        #region Private Variables
        /// <summary>
        /// Module tag passed to every log and exception-mail call from this class.
        /// </summary>
        private static readonly string _strModuleName = "ResetPasswordViewModel";
        private string email;
        private string password;
        private string confirmPassword;
        #endregion

        public async Task ResetSubmit(ResetPasswordViewModel viewmodel, string userName)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "ResetSubmit", "Submit button clicked with ResetPasswordViewModel", "");

                // Uses the base class validation. If it fails, no request is sent and only the
                // indicator is hidden.
                if (ValidateProperties())
                {
                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);

                    // The request is an anonymous object, so renaming its members changes what
                    // RestService receives. The password comes from the viewmodel argument, not
                    // from this instance.
                    var objDriverVerifyEmailViewModel = new
                    {
                        Username = userName,
                        Otp = AppConfig.OPT,
                        NewPassword = viewmodel.Password
                    };

                    // Only the user name is logged here, so the new password stays out of the
                    // action log.
                    Common.Instance.WriteDriverActionLog(_strModuleName, "ResetSubmit", "baseUrl/Driver/ForgotPassword ", "requestparameter: Username = " + objDriverVerifyEmailViewModel.Username);
                    ResponseViewModel<ForgotPasswordViewModel> result = await RestService.Instance.CheckDriverEmailAsync(objDriverVerifyEmailViewModel);

                    if (result != null)
                    {
                        // The full response is serialized into the log before its status is
                        // checked.
                        Common.Instance.WriteDriverActionLog(_strModuleName, "ResetSubmit", "baseUrl/Driver/ForgotPassword", "response : " + JsonConvert.SerializeObject(result));

                        if (result.Status)
                        {
                            // KeyMessage is a key that Common maps to display text before it is
                            // shown.
                            await App.Current.MainPage.DisplayAlert(AppResources.TitleAlert, DranoZo.Helper.Common.Instance.GetValueFromKeyMessage(result.KeyMessage), AppResources.Ok);
                            await App.Current.MainPage.Navigation.PushAsync(new LoginPage());
                            UserDialogs.Instance.HideLoading();
                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                            // The error alert appears only when the first error has a message.
                            // GetValueFromKeyError is given the whole error list.
                            if (!string.IsNullOrEmpty(result.Errors[0].Message))
                            {
                                await App.Current.MainPage.DisplayAlert(AppResources.TitleError, Common.Instance.GetValueFromKeyError(result.Errors), AppResources.Ok);
                            }
                        }
                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                    }
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                }
            }
            catch (Exception ex)
            {
                // Hiding the indicator here covers exceptions thrown after ShowLoading, including
                // those from the alert or from navigation.
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// The Display name comes from the SignPassword resource. A missing value is reported with
        /// the FieldRequired message before the Password rule is applied.
        /// </summary>
        [Display(Name = "SignPassword", ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceType = typeof(AppResources), ErrorMessageResourceName = nameof(AppResources.FieldRequired))]
        [Password]
        public string Password
        {
            get
            {
                return password;
            }
            set
            {
                SetProperty(ref password, value);
            }
        }

        /// <summary>
        /// ComparePassword is given both property names so it can check this value against
        /// Password.
        /// </summary>
        [Display(Name = "SignConfirmPassword", ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceType = typeof(AppResources), ErrorMessageResourceName = nameof(AppResources.FieldRequired))]
        [ComparePassword(nameof(Password), nameof(ConfirmPassword))]
        public string ConfirmPassword
        {
            get
            {
                return confirmPassword;
            }
            set
            {
                SetProperty(ref confirmPassword, value);
            }
        }


    }
}
