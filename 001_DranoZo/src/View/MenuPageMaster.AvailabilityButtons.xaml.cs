/*
 * Lets the driver switch between available and busy from the menu by posting a driver event to the
 * server. Both click handlers run the same sequence: check the network, show a loader, stamp the
 * current UTC time, log the request, call RestService.DriverEventsAsync, then log the response. On
 * success they update the view model's IsAvailable flag, start or stop the GPS beacon timer,
 * broadcast the new duty label on "DriverStatus" and save the driver with its new status text.
 * Afterwards each sends the same IntentMessage on "MasterDetailPageMessage" and hides the loader.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using DranoZo.Helper;
using DranoZo.Resx;
using DranoZo.ServiceMessages;
using DranoZo.Services;
using DranoZo.ViewModels;
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.View
{
    public partial class MenuPageMaster : ContentPage
    {
        /// <summary>
        /// Posts "driveravailable" for the current driver. The catch below covers any throw after
        /// ShowLoading, so the loader is hidden there too, and the exception is mailed rather than
        /// shown to the driver.
        /// </summary>
        private async void AvailableButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (EssentialHelper.Instance.IsNetworkAvailable())
                {
                    // The message is created before the call so the same instance goes out on
                    // "DriverStatus" and later on "MasterDetailPageMessage". Its Result is set
                    // only on success.
                    var message = new IntentMessage();
                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                    // The timestamp is taken once and reused in the log and the request, so the
                    // two entries match.
                    string lastsynctime = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);
                    // checkRequest is used only for logging. It joins the event name, driver id
                    // and time with no separators.
                    string checkRequest = "driveravailable" + App.CurrentDriver.Driverid + "" + lastsynctime;
                    Common.Instance.WriteDriverActionLog(_strModuleName, "availableButton_Clicked", "baseUrl/Event/driverPost", "requestparams:" + checkRequest, false);
                    ResponseViewModel<Dictionary<string, object>> response = await RestService.Instance.DriverEventsAsync("driveravailable", App.CurrentDriver.Driverid, lastsynctime);
                    Common.Instance.WriteDriverActionLog(_strModuleName, "AvailableButton_Clicked", "Response" + JsonConvert.SerializeObject(response), "", false);
                    if (response != null)
                    {
                        if (response.Status)
                        {
                            // The beacon timer starts only when the driver has a service base URL.
                            if (App.CurrentDriver != null && !string.IsNullOrEmpty(App.CurrentDriver.DriverServiceBaseUrl))
                            {
                                DriverGpsLocationBeatsTimer.Instance.StartLocationBeconTimer();
                            }

                            _viewModel.IsAvailable = true;
                            message.Result = AppResources.MenuOnDuty;
                            MessagingCenter.Send(message, "DriverStatus");
                            // The status text changes only after the server confirms it.
                            // InsertAsync then saves the whole driver record with that status.
                            App.CurrentDriver.CurrentStatus = "available";
                            await App.Database.Driver.InsertAsync(App.CurrentDriver);
                        }
                        else
                        {
                            string errorMessage = string.Empty;
                            // The alert text comes from the Errors collection first. If there are
                            // no errors, it comes from a KeyMessage lookup, but only when Message
                            // is non-empty. If neither gives any text, no alert is shown.
                            if ((response.Errors != null) && response.Errors.Count > 0)
                            {
                                errorMessage = Common.Instance.GetValueFromKeyError(response.Errors);
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(response.Message))
                                {
                                    errorMessage = Common.Instance.GetValueFromKeyMessage(response.KeyMessage);
                                }
                            }
                            if (!string.IsNullOrEmpty(errorMessage))
                            {
                                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, errorMessage, AppResources.Ok);
                            }
                        }
                        // This summary is logged for both success and failure responses.
                        string strReceiveMessage = "Status:" + response.Status + ":: " + "Result:" + response.Result + "Message:" + response.Message + "";
                        Common.Instance.WriteDriverActionLog(_strModuleName, "availableButton_Clicked", "baseUrl/Event/driverPost", strReceiveMessage, false);
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.cannotConnectToServer, AppResources.Ok);
                    }
                    // This is sent on every path where the network was available, including a null
                    // response, so listeners are notified even when nothing changed.
                    MessagingCenter.Send(message, "MasterDetailPageMessage");
                    UserDialogs.Instance.HideLoading();
                }
                else
                {
                    // The loader was never shown on this path, so there is nothing to hide.
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.MsgCheckInternet, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Mirrors AvailableButton_Clicked with the "driverbusy" event, setting IsAvailable to
        /// false and the status to "busy".
        /// </summary>
        private async void BusyButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (EssentialHelper.Instance.IsNetworkAvailable())
                {
                    var message = new IntentMessage();
                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                    string lastsynctime = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);
                    string checkRequest = "driverbusy" + App.CurrentDriver.Driverid + "" + lastsynctime;
                    Common.Instance.WriteDriverActionLog(_strModuleName, "busyButton_Clicked", "baseUrl/Event/driverPost", "requestparams:" + checkRequest, false);
                    ResponseViewModel<Dictionary<string, object>> response = await RestService.Instance.DriverEventsAsync("driverbusy", App.CurrentDriver.Driverid, lastsynctime);
                    Common.Instance.WriteDriverActionLog(_strModuleName, "busyButton_Clicked", "Response" + JsonConvert.SerializeObject(response), "", false);
                    if (response != null)
                    {
                        if (response.Status)
                        {
                            // The timer is stopped on every successful busy response, with no base
                            // URL check like the one the start path has.
                            DriverGpsLocationBeatsTimer.Instance.StopLocationBeconTimer();
                            _viewModel.IsAvailable = false;
                            message.Result = AppResources.MenuOffDuty;
                            MessagingCenter.Send(message, "DriverStatus");
                            App.CurrentDriver.CurrentStatus = "busy";
                            await App.Database.Driver.InsertAsync(App.CurrentDriver);
                        }
                        else
                        {
                            // Any failed status shows the fixed InterneterrorMsg text. The
                            // response's Errors and KeyMessage are not read here.
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                        }

                        string strReceiveMessage = "Status:" + response.Status + ":: " + "Result:" + response.Result + "Message:" + response.Message + "";
                        Common.Instance.WriteDriverActionLog(_strModuleName, "busyButton_Clicked", "baseUrl/Event/driverPost", strReceiveMessage, false);
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.cannotConnectToServer, AppResources.Ok);
                    }
                    MessagingCenter.Send(message, "MasterDetailPageMessage");
                    UserDialogs.Instance.HideLoading();
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.MsgCheckInternet, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
    }
}
