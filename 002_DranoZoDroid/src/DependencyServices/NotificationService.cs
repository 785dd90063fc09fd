/*
 * Registers and unregisters this device with an Azure Notification Hub so it can receive pushes
 * through its Firebase token. RegisterNotificationHub takes the token stored through Common, falls
 * back to the live Firebase instance token and saves it, then removes any old registration and
 * registers again with the tag list. The hub name and listen connection string depend on
 * App.ReleaseInfo.Mode: "Live" selects the production hub and any other value the development one.
 * Hub calls run on the thread pool via Task.Run, and failures end in a false result reported
 * through Common.Instance.SendExceptionMail instead of escaping.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Firebase.Iid;
using WindowsAzure.Messaging;
using Firebase.Messaging;
using DranoZo.Droid.DependencyServices;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.DependencyServices;

[assembly: Xamarin.Forms.Dependency(typeof(NotificationService))]
namespace DranoZo.Droid.DependencyServices
{
    public class NotificationService : INotificationService
    {
        /// <summary>
        /// Module label passed with every log entry and exception report from this class.
        /// </summary>
        private static readonly string _strModuleName = "NotificationService Android";
        public async Task<bool> RegisterNotificationHub()  
        {  
            // Stays false unless the hub hands back a registration object.
            bool result = false;
            try
            {  
                string strExtraInfo = "";
                NotificationSetting tokenDetails = Common.Instance.GetNotificationToken();
                // A missing stored record is treated the same as an empty token.
                var strToken = tokenDetails == null ? "" : tokenDetails.TokenString;

                //for some reason the normal firebase notification setting is not working so saving the notification token afterwards
                if (string.IsNullOrEmpty(strToken))  
                {
                    // The Firebase token can itself be null before Firebase has issued one;
                    // StoreTokenInDb ignores null or empty tokens, and the check below then skips
                    // registration altogether.
                    strToken = FirebaseInstanceId.Instance.Token;
                    StoreTokenInDb(strToken);
                }

                // A null tag list becomes an empty one, so the device is registered without tags.
                List<string> tagList = Common.Instance.GetTagList() ?? new List<string>();
                if (!string.IsNullOrEmpty(strToken))  
                {  
                    // GetAndroidNotificationHub returns null if construction failed; Unregister
                    // then throws inside its own try and is ignored, and Register fails into the
                    // general catch below.
                    NotificationHub hub = GetAndroidNotificationHub();
                    var strDetails = GetAndroidNotificationHubDetails();

                    // unregister device from azure notification hub...  
                    try  
                    {
                        // Any earlier registration is removed first so the new one replaces it; an
                        // exception here is swallowed and registration still goes ahead.
                        await Task.Run(() =>
                        {
                            hub.Unregister();

                            Common.Instance.WriteDriverActionLog(_strModuleName, "Unregister notification hub", strDetails, "", false);
                        });
                    }  
                    catch (Exception)  
                    {  
                        // do nothing..  
                    }  

                    try  
                    {
                        Registration res = null;
                        await Task.Run(() =>
                        {
                            // The lambda captures res so the result can be checked after the
                            // await; tags are passed as an array.
                            res = hub.Register(strToken, tagList.ToArray());

                            if (res != null)
                            {
                                strExtraInfo = "RegistrationId : " + res.RegistrationId + " : Tags : " + Common.Instance.JsonConvertSerializeObject(res.Tags);
                                Common.Instance.WriteDriverActionLog(_strModuleName, "Register notification hub", strDetails, strExtraInfo, false);
                            }

                        });

                        // Only a non-null registration counts as success.
                        if (res != null)
                            result = true;
                    }  
                    catch (NotificationHubUnauthorizedException)
                    {
                        

                    }  
                    catch (Exception ex)  
                    {
                        // An unauthorized error from the hub is caught separately above and not
                        // reported; every other registration failure is reported here and leaves
                        // result false.
                        Common.Instance.SendExceptionMail(_strModuleName, ex);
                    }  
                }  
            }  
            catch (Exception ex)  
            {
                // Catches failures outside the hub calls, such as reading the stored token or tag
                // list.
                Common.Instance.SendExceptionMail(_strModuleName, ex);

            }

            return result;
        }

        public async Task<bool> UnRegisterNotificationHub()
        {
            bool result = false;
            string strResult = "notification hub is not null";
            try
            {
                NotificationSetting tokenDetails = Common.Instance.GetNotificationToken();
                var strToken = tokenDetails == null ? "" : tokenDetails.TokenString;

                // With no stored token, nothing is unregistered and false is returned; unlike
                // registration, the live Firebase token is not consulted here.
                if (!string.IsNullOrEmpty(strToken))
                {
                    NotificationHub hub = GetAndroidNotificationHub();
                    await Task.Run(() =>
                    {
                        // The null-conditional call lets a failed hub construction pass, so result
                        // still becomes true whenever a stored token exists.
                        hub?.Unregister();

                    });
                    if (hub == null)
                    {
                        strResult = "notification hub is null";
                    }

                    var strDetails = GetAndroidNotificationHubDetails();
                    Common.Instance.WriteDriverActionLog(_strModuleName, "Unregister notification hub", strDetails, "", false);
                    result = true;
                }
            }
            catch (NotificationHubResourceNotFoundException ex)
            {
                // A missing hub resource is only written to the output log and leaves result
                // false.
                Common.Instance.WriteOutputLog("NotificationHubResourceNotFoundException"+ex.StackTrace);
            }
            catch (Exception ex)
            {
                result = false;
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }

            return result;
        }
        
        private NotificationHub GetAndroidNotificationHub()  
        {
            NotificationHub hub = null;
            try
            {
                string notificationHubName = "", listenConnectionString ="";


                // Mode "Live" picks the production hub; any other value, including null, picks the
                // development hub.
                if (App.ReleaseInfo.Mode == "Live")
                {
                    notificationHubName = "DranozoProdNotificationHub";
                    listenConnectionString = "Endpoint=sb://prod-notifications.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=YOUR_PROD_LISTEN_KEY";
                }
                else
                {
                    notificationHubName = "dranozoDevelopment_NotificationHub";
                    listenConnectionString = "Endpoint=sb://dev-notifications.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature;SharedAccessKey=YOUR_DEV_LISTEN_KEY";
                }

                var context = Android.App.Application.Context;
                // A new hub client is built on every call; nothing is cached between registering
                // and unregistering.
                hub = new NotificationHub(notificationHubName, listenConnectionString, context);
            }
            catch (Exception ex)
            {
                // If reading the mode or constructing the hub throws, the error is reported and
                // null is returned.
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }

            return hub;
        }

        private string GetAndroidNotificationHubDetails()
        {
            string strDetails = null;
            try
            {
                 // Repeats the mode test from GetAndroidNotificationHub to describe the chosen hub
                 // for the action log, so both must name the same hubs; the connection string is
                 // only given up to the key name, leaving the access key out of the log.
                 if (App.ReleaseInfo.Mode == "Live")
                 {
                     //live notification hub
                     strDetails = "NotificationHubName : " + "DranozoProdNotificationHub" + " <<>>  ListenConnectionString : " + "Endpoint=sb://prod-notifications.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature";

                }
                else
                {
                     //development notificationhub
                     strDetails = "NotificationHubName : " + "dranozoDevelopment_NotificationHub" + " <<>>  ListenConnectionString : " + "Endpoint=sb://dev-notifications.example/;SharedAccessKeyName=DefaultListenSharedAccessSignature";
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }

            return strDetails;
        }

        /// <summary>
        /// Saves the token as a new NotificationSetting row with an empty byte array and returns
        /// true only when InsertAsync yields a positive count.
        /// </summary>
        private bool StoreTokenInDb(string token)
        {
            bool isSucess = false;
            try
            {
                if (!string.IsNullOrEmpty(token))
                {
                    NotificationSetting objNotificationSetting = new NotificationSetting()
                    {
                        TokenString = token,
                        TokenByteArray = new byte[0]
                    };

                    // If the database or its NotificationSetting table is not available, the token
                    // is not saved and false is returned.
                    if (App.Database != null && App.Database.NotificationSetting != null)
                    {
                        // .Result waits synchronously for the insert; a failure comes out wrapped
                        // in an AggregateException and is reported by the catch below.
                        var result = App.Database.NotificationSetting.InsertAsync(objNotificationSetting).Result;
                        if (result > 0)
                        {
                            isSucess = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                isSucess = false;
                Common.Instance.SendExceptionMail(_strModuleName, ex);

            }

            return isSucess;
        }
    }
}
