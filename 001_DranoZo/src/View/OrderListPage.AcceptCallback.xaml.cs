/*
 * Handles the driver's answer after a delivery acceptance fails, as one part of the order list
 * page. If the driver chooses to try again, it posts a "confirmed" job event, refreshes the job's
 * orders, stores the job, its orders and the ongoing delivery locally, and then opens a
 * vehicle-confirmation page or a route page. If the driver declines, it posts a
 * "driver_cancelled_pickup" event, clears local delivery state and returns to the menu. A server
 * timeout asks the driver again and re-enters the same method with the answer. The method relies
 * on the page's _jobViewModel and order fields being set beforehand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DranoZo.Models;
using DranoZo.ViewModels;
using DranoZo.Services;
using DranoZo.Helper;
using DranoZo.Resx;

namespace DranoZo.View
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    public partial class OrderListPage : ContentPage
    {

        /// <summary>
        /// The confirm branch reads the page field _jobViewModel, while the cancel branch uses the
        /// jobvm argument. The retry at the timeout branch passes _jobViewModel as jobvm, so both
        /// refer to the same job there.
        /// </summary>
        private async Task AcceptDeliveryNotSuccessCallback(bool TryAgain, string strLat, string strLong, JobViewModel jobvm)
        {
            try
            {
                // Every path below hides this loading indicator before it shows a dialog or
                // finishes, including the catch block.
                UserDialogs.Instance.ShowLoading();
                // Without a network, no event is sent and the driver gets only an alert.
                if (EssentialHelper.Instance.IsNetworkAvailable())
                {
                    //Create StartJob request
                    string EventDateTimeUTC = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);

                    if (TryAgain)
                    {
                        ResponseViewModel<JobEventResponseViewModel> JobEventResponse = await RestService.Instance.JobEvents_ResponseAsync(
                                                   "confirmed", Common.Instance.ConvertStringToInt(_jobViewModel.JobId), App.CurrentDriver.Driverid, 0, "",
                                                   EventDateTimeUTC, App.CurrentDriver.DriverToken, strLat, strLong,"", "","", null, _jobViewModel);
                        if (JobEventResponse.Status)
                        {
                            JobEventResponseViewModel jobEventResponse = JobEventResponse.Result;

                            // The guard covers only the mask numbers; OrderCount below reads
                            // jobEventResponse with a null-conditional, so a null result gives 0.
                            if (jobEventResponse != null)
                            {
                                Common.Instance.GetCustomerMaskNumber(jobEventResponse.CustomerMaskNumbers, _jobViewModel);
                            }

                            // Convert.ToInt32 turns a null OrderCount into 0.
                            int OrderCount = Convert.ToInt32(jobEventResponse?.OrderCount);
                            List<Orders> lstOrders =  await Common.Instance.IsNewOrderAvailable(_jobViewModel, OrderCount);

                            if(lstOrders != null)
                            {
                                // The refreshed list replaces both the job's orders and the page's
                                // bound collection. A null result leaves both unchanged.
                                _jobViewModel.ListOfOrders = lstOrders;
                                order = new ObservableCollection<Orders>(lstOrders);
                            }

                            // The job is converted and saved before its orders, and a positive
                            // result from the save is what triggers the action log.
                            App.Database.Job.ConvertJobToJobViewModel(_jobViewModel);
                            int intJobStatus = await _jobViewModel.SortAndInsertAcceptedJobDetailsInLocalDb(_jobViewModel);
                            if (intJobStatus > 0)
                            {
                                Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.StartJobActionLog, "Job Updated", "", false);
                            }

                            if (_jobViewModel.ListOfOrders != null && _jobViewModel.ListOfOrders.Count > 0)
                            {
                                // Select changes the Status of each existing order object in
                                // place. ToList then builds a new list that holds those same
                                // instances.
                                _jobViewModel.ListOfOrders = _jobViewModel.ListOfOrders.Select(c =>
                                {
                                    c.Status = "confirmed";
                                    return c;
                                }).ToList();

                                // .Result blocks until the insert finishes, so the orders are
                                // stored before the ongoing delivery record is written below.
                                int orderStatus = App.Database.Order.InsertEntitiesAsync(_jobViewModel.ListOfOrders).Result;
                                if (orderStatus > 0)
                                {
                                    Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.StartJobActionLog, "Job Orders Updated", "", false);
                                }
                            }
                            #region  Insert In Ongoing Delivery
                            // ConfigureAwait(true) resumes the rest of this method, including the
                            // dialogs and PushAsync below, on the captured UI context.
                            await Common.Instance.SetOngoingDeliveryDetails(_jobViewModel, nameof(StoreRoutePage), _jobViewModel.ListOfOrders, false, false,
                                false, false, -1,"","","","","", null, new DateTime(),"").ConfigureAwait(true);
                            #endregion

                            // Reads the field, not lstOrders: when the refresh returns null, order
                            // keeps the list held before this call, so navigation can still happen
                            // on stale orders.
                            if (order.Count > 0)
                            {
                                UserDialogs.Instance.HideLoading();
                                // The route target defaults to the pickup address text. It becomes
                                // "lat,long" only when both coordinates are nonzero, so 12.5 and
                                // 77.1 give "12.5,77.1". string.Format uses the current culture
                                // for the decimal separator.
                                string Address = order[0].PickupAddress;
                                if (order[0].PickupLatitude != 0 && order[0].PickupLongitude != 0)
                                {
                                    Address = string.Format("{0},{1}", order[0].PickupLatitude, order[0].PickupLongitude);
                                }
                                Page MovePage = null;
                                // Drivers allowed to edit vehicle details see the confirmation
                                // page first. Every other driver, including when CurrentDriver is
                                // null, goes straight to the route page. Both pages get the same
                                // job, address and false flag.
                                if (App.CurrentDriver != null && App.CurrentDriver.IsAllowEditVehicleDetails)
                                {
                                    MovePage = new ConfirmVehicleDetailsPage(_jobViewModel, Address, false);
                                }
                                else
                                {
                                    MovePage = new StoreRoutePage(_jobViewModel, Address, false);
                                }

                                await App.Current.MainPage.Navigation.PushAsync(MovePage);

                                // Stored job events are deleted only after navigation succeeds,
                                // and .Result blocks until the delete completes.
                                int count = App.Database.JobEvent.DeleteEventsRecord().Result;
                            }
                            else
                            {
                                // When no orders remain, the driver stays on this page and sees a
                                // not-available alert.
                                UserDialogs.Instance.HideLoading();
                                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert,
                                        AppResources.JobPickUpPageOrderNotAvailable, AppResources.Ok);
                            }
                        }
                        else
                        {
                            // On a server timeout, the driver chooses Try Again or Cancel. The
                            // method then calls itself with that choice: true resends the
                            // confirmed event, and false sends the cancel-pickup event. This
                            // repeats for as long as the server keeps timing out and the driver
                            // keeps choosing to retry.
                            if (JobEventResponse.StatusCode == AppConfig.Statuscode_ExpectationFailed)
                            {
                                UserDialogs.Instance.HideLoading();
                                Common.Instance.SendEventToFirebase("server_timeout", "AcceptDelivery_Clicked");
                                bool confirm = await UserDialogs.Instance.ConfirmAsync(AppResources.cannotConnectToServerTryAgain,
                                    AppResources.TitleAlert, AppResources.lblTryAgain, AppResources.LabelCancel);

                                await AcceptDeliveryNotSuccessCallback(confirm, strLat, strLong, _jobViewModel);
                            }
                            else if (JobEventResponse.StatusCode == AppConfig.Statuscode_InvalidAppVersion)
                            {
                                UserDialogs.Instance.HideLoading();
                                await Common.Instance.ApplicationUpdateAlert(JobEventResponse.Message);
                            }
                            else
                            {
                                // The error text is taken from the first source that has content:
                                // the Errors list, then KeyMessage, then the plain Message.
                                string strErr = string.Empty;
                                if (JobEventResponse.Errors != null && JobEventResponse.Errors.Count > 0)
                                {
                                    strErr = Common.Instance.GetValueFromKeyError(JobEventResponse.Errors);
                                }
                                else if (JobEventResponse.KeyMessage != null && JobEventResponse.KeyMessage.Count > 0)
                                {
                                    // Only the first KeyMessage's Parameter fills the {0} slot. An
                                    // empty or null Parameter becomes "-1", so a template "Order
                                    // {0} taken" would read "Order -1 taken".
                                    string strIDToReplace = string.IsNullOrEmpty(JobEventResponse.KeyMessage[0].Parameter) ? "-1" : JobEventResponse.KeyMessage[0].Parameter;
                                    strErr = string.Format(Common.Instance.GetValueFromKeyMessage(JobEventResponse.KeyMessage), strIDToReplace);
                                }
                                else
                                {
                                    strErr = JobEventResponse.Message;
                                }

                                UserDialogs.Instance.HideLoading();
                                // If every error source is empty, the generic cannot-connect
                                // message is shown instead.
                                if (!string.IsNullOrEmpty(strErr))
                                {
                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, strErr,
                                        AppResources.Ok);
                                }
                                else
                                {
                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert,
                                        AppResources.cannotConnectToServer, AppResources.Ok);
                                }
                            }
                        }
                    }
                    else
                    {
                        // The cancel event takes the job id from jobvm.JobIdInt and passes an
                        // extra false argument that the confirm call does not.
                        var ret = await RestService.Instance.JobEvents_ResponseAsync("driver_cancelled_pickup", jobvm.JobIdInt, App.CurrentDriver.Driverid, 0, "",
                               EventDateTimeUTC, App.CurrentDriver.DriverToken, strLat, strLong,"", "","", null, jobvm, false);

                        if (ret != null)
                        {
                            // On success, the order event names are cleared, the ongoing delivery
                            // record is removed, and the driver is sent to the menu. The loading
                            // indicator is hidden only after that push.
                            if (ret.Status)
                            {
                                UpdateDriverLocationBeconTimer.Instance.ChangeAllOrderEventName(jobvm, string.Empty);

                                await App.Database.OngoingDeliveryRepository.DeleteOngoingDeliveryRecord();
                                await App.Current.MainPage.Navigation.PushAsync(new MenuPage());
                                UserDialogs.Instance.HideLoading();
                            }
                            else
                            {
                                // A failed or null cancel response only hides the indicator. The
                                // driver gets no message and stays on this page.
                                UserDialogs.Instance.HideLoading();
                            }
                        }
                        else
                        {
                            UserDialogs.Instance.HideLoading();
                        }
                    }
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert,
                        AppResources.InterneterrorMsg, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are not rethrown. The loading indicator is hidden and the error is
                // reported with the module and method names.
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex, "", "D:\\Projects\\DranoZo\\View\\OrderListPage.xaml.cs", "AcceptDeliveryNotSuccessCallback", 675);
            }
        }

        /// <summary>
        /// The body is empty, so tapping an item in the order list does nothing here.
        /// </summary>
        void orderlst_Tapped(object sender, ItemTappedEventArgs e)
        {
        }
    }
}
