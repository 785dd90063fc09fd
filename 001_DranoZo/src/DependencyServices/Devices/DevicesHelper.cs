/*
 * Sends phone, SMS, email, web and app-store launches, as well as keyboard, background-state and
 * toast requests, from shared Xamarin.Forms code to the platform. Most launch methods branch on
 * Device.RuntimePlatform. Other platforms use Xamarin.Essentials Launcher or Device.OpenUri, while
 * UWP goes through the IDevices dependency service, which is resolved lazily and cached.
 * Exceptions thrown inside the try blocks are mailed via Common.Instance.SendExceptionMail, tagged
 * with this module's name, instead of reaching the caller.
 */
using System;
using DranoZo.Helper;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DranoZo.DependencyServices.Devices
{
    public class DevicesHelper
    {
        readonly string _strModuleName = "DevicesHelper";
        private IDevices _serviceDevices;
        /// <summary>
        /// Resolved through DependencyService on first access and cached. If Get returns null, the
        /// null check makes the next access try again.
        /// </summary>
        private IDevices ServiceDevices
        {
            get
            {
                if (_serviceDevices == null)
                {
                    _serviceDevices = DependencyService.Get<IDevices>();
                }
                return _serviceDevices;
            }
        }




        static DevicesHelper _instance;
        /// <summary>
        /// Created on first access and reused by all later callers.
        /// </summary>
        public static DevicesHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DevicesHelper();
                }

                return _instance;
            }
        }



        public void CallPhone(string phoneNumber)
        {
            try
            {
                // Spaces are stripped, so "555 123 4567" becomes "tel:5551234567". A null number
                // throws here and is mailed by the catch.
                phoneNumber = phoneNumber.Replace(" ", "");

                if (Device.RuntimePlatform != Device.UWP)
                {
                    Xamarin.Forms.Device.OpenUri(new Uri("tel:" + phoneNumber));
                }
                else
                {
                    ServiceDevices.LaunchUriAsync(new Uri("tel:" + phoneNumber));
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        public void CallSms(string phoneNumber)
        {
            try
            {
                // A null or empty number does nothing at all.
                if (!string.IsNullOrEmpty(phoneNumber))
                {
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        // iOS gets the sms: scheme with an empty body parameter, for example
                        // "sms:5551234&body=". Android uses smsto:, and every other platform hands
                        // smsto: to the dependency service.
                        Launcher.OpenAsync(new Uri(string.Format("sms:{0}&body={1}", phoneNumber, "")));
                    }
                    else if (Device.RuntimePlatform == Device.Android)
                    {
                        Launcher.OpenAsync(new Uri(string.Format("smsto:{0}", phoneNumber)));
                    }
                    else
                    {
                        ServiceDevices.LaunchUriAsync(new Uri("smsto:" + phoneNumber));
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        public void CallEmail(string email)
        {
            try
            {
                if (Device.RuntimePlatform != Device.UWP)
                {
                    Launcher.OpenAsync(new Uri("mailto:" + email));
                }
                else
                {
                    ServiceDevices.LaunchUriAsync(new Uri("mailto:" + email));
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        public void CallUri(string url)
        {
            try
            {
                // Turning the string into a Uri is left to Common.UrlToUri. Anything it throws is
                // caught and mailed like a launch failure.
                Uri uri = Helper.Common.Instance.UrlToUri(url);
                if (Device.RuntimePlatform != Device.UWP)
                {
                    Xamarin.Essentials.Launcher.OpenAsync(uri);
                }
                else
                {
                    ServiceDevices.LaunchUriAsync(uri);
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }


        /// <summary>
        /// Same platform split as the string overload, minus the conversion step.
        /// </summary>
        public void CallUri(Uri uri)
        {
            try
            {
                if (Device.RuntimePlatform != Device.UWP)
                {
                    Launcher.OpenAsync(uri);
                }
                else
                {
                    ServiceDevices.LaunchUriAsync(uri);
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        public void OpenAppStore(string strDownloadURL)
        {
            try
            {
                // Only Android builds whose release mode is exactly "Live" use the native store
                // launcher. Every other case, including UWP, opens the download URL with Launcher.
                if (Device.RuntimePlatform == Device.Android && App.ReleaseInfo.Mode.Equals("Live"))
                {
                    ServiceDevices.LaunchAppStore(strDownloadURL);
                }
                else
                {
                    Launcher.OpenAsync(new Uri(strDownloadURL));
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Has no try/catch, unlike the launch methods, so a service exception reaches the caller.
        /// </summary>
        public bool IsApplicationInBackground()
        {
            return ServiceDevices.appIsInBackground();
        }

        public void HideSoftKeyPad()
        {
            try
            {
                ServiceDevices.HideSoftKeyBoard();
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }


        /// <summary>
        /// Has no try/catch, and Message and DelayTime are passed to the service unchanged.
        /// </summary>
        public void ShowToasMessage(string Message, double DelayTime)
        {
            ServiceDevices.Show(Message, DelayTime);
        }
    }
}
