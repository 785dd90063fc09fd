/*
 * Drives the forgot-password request: it validates the email through attribute rules, checks the
 * network, and sends the trimmed email with an Android hash key to
 * RestService.CheckDriverEmailAsync. The hash key arrives through a MessagingCenter subscription
 * set up in the constructor, and Submit reads the field when it builds the request. On success the
 * server's message is shown and the app moves to VerifyPhoneNumberPage with the email. On failure
 * a server message or a default text is shown.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using DranoZo.Attributes;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.Services;
using DranoZo.View;
using DranoZo.Validation;
using System;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DranoZo.ViewModels
{
    public class ForgotPasswordViewModel : ValidatableBase
    {
        private static readonly string _strModuleName = "ForgotPasswordViewModel";
        string email;
        /// <summary>
        /// Set only by the AndroidHashKey subscription, and null until such a message arrives.
        /// </summary>
        private string androidHashKey;

        /// <summary>
        /// These attributes define the rules that ValidateProperties checks before any request is
        /// made.
        /// </summary>
        [Display(Name = "LoginUserName", ResourceType = typeof(AppResources))]
        [Required(ErrorMessageResourceName = "FieldRequired", ErrorMessageResourceType = typeof(AppResources))]
        [IsEmailAddress]
        public string Email
        {
            get
            {
                return this.email;
            }
            set
            {
                SetProperty(ref email, value);
            }
        }

        public ForgotPasswordViewModel()
        {
            SubscribeMessages();
        }
        /// <summary>
        /// Logs the serialised argument, then returns without an alert when validation fails.
        /// Validation runs on this instance, while the email that is sent is read from the
        /// argument.
        /// </summary>
        public async Task Submit(ForgotPasswordViewModel viewmodel)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "Submit", $"Submit Clicked ForgotPasswordViewModel : " + JsonConvert.SerializeObject(viewmodel), "");
                if (!ValidateProperties())
                {
                    return;
                }
                if (!EssentialHelper.Instance.IsNetworkAvailable())
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                    return;
                }
                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);


                // On Android it asks platform code to produce the hash key and to start SMS
                // retrieval. The request built next reads androidHashKey as it stands at that
                // moment.
                if (Device.RuntimePlatform == "Android")
                {
                    MessagingCenter.Send(new ServiceMessages.IntentMessage(), "GenrateAndroidHashKey");
                    MessagingCenter.Send(new ServiceMessages.IntentMessage(), "StartSmsRetriever");
                }
                // phone and skey are sent empty, and the same trimmed email is later passed to
                // VerifyPhoneNumberPage.
                var inputobj = new { emailid = viewmodel.Email.Trim(), phone = string.Empty, skey = string.Empty, hashkey = androidHashKey };
                var requestparams = "emailid" + viewmodel.Email.Trim();

                Common.Instance.WriteDriverActionLog(_strModuleName, "Submit", "baseUrl/Driver/ForgotPassword", $"requestparams:" + requestparams);

                var response = await RestService.Instance.CheckDriverEmailAsync(inputobj);
                if (response != null)
                {
                    Common.Instance.WriteDriverActionLog(_strModuleName, "Submit", "baseUrl/Driver/ForgotPassword", "response:" + JsonConvert.SerializeObject(response));
                    if (response.Status)
                    {
                        string resultMsg = Common.Instance.GetValueFromKeyMessage(response.KeyMessage);
                        // The alert is awaited before the loading indicator is hidden and the next
                        // page is pushed.
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, resultMsg, AppResources.Ok);
                        UserDialogs.Instance.HideLoading();
                        await Application.Current.MainPage.Navigation.PushAsync(new VerifyPhoneNumberPage(inputobj.emailid), true);
                    }
                    else
                    {
                        string msg = Common.Instance.GetValueFromKeyMessage(response.KeyMessage);
                        // An empty server message falls back to the LoginPageOTPSend text.
                        if (string.IsNullOrEmpty(msg))
                            msg = AppResources.LoginPageOTPSend;

                        UserDialogs.Instance.HideLoading();
                        if (!string.IsNullOrEmpty(msg))
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, msg, AppResources.Ok);
                    }
                    string strRes = "Status:" + response.Status + ":: " +
                                     "Result:" + response.Result + "Message:" + response.Message;
                    Common.Instance.WriteDriverActionLog(_strModuleName, "Submit", "baseUrl/Driver/ForgotPassword", $"{ strRes }");
                }
                else
                    UserDialogs.Instance.HideLoading();

            }
            catch (Exception ex)
            {
                // Exceptions are mailed and the indicator hidden, with no alert shown.
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex, "", "");
            }
        }
        /// <summary>
        /// Subscribed once per instance from the constructor, with this as the subscriber; the
        /// message Result is cast to string.
        /// </summary>
        private void SubscribeMessages()
        {
            MessagingCenter.Subscribe<ServiceMessages.IntentMessage>(this, "AndroidHashKey", (message) =>
            {
                androidHashKey = (string)message.Result;
            });
        }
    }
}
