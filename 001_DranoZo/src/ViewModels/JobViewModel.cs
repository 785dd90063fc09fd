using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.Services;
using DranoZo.View;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace DranoZo.ViewModels
{
    /// <summary>
    /// One delivery job as the server sends it (Jobs/GetJobByDriverId, Jobs/{id}) plus the state the
    /// app keeps while the driver works it. It is stored as JSON in the ongoing delivery, so the
    /// client-side fields survive a restart.
    /// </summary>
    public class JobViewModel
    {
        private const string _strModuleName = "JobViewModel";

        #region Server fields
        public string JobId { get; set; }
        public string JobStart { get; set; }
        public string JobEnd { get; set; }
        public string JobStatus { get; set; }
        public string OrderCount { get; set; }
        public string PickUpAddress { get; set; }
        public string GuaranteeRate { get; set; }
        public int PeakHourBonus { get; set; }
        public bool isspecialdelivery { get; set; }
        public string JobIndex { get; set; }
        public string JobButtonAccept { get; set; }
        public JobSettings Settings { get; set; }
        public List<OrderViewModel> Orders { get; set; }
        #endregion

        #region Client fields
        [JsonIgnore]
        public int JobIdInt => int.TryParse(JobId, out int id) ? id : 0;
        public DateTime JobStartDateTime { get; set; }
        public DateTime JobEndDateTime { get; set; }
        public string JobIndexWithoutSKDSId { get; set; }
        public string Customer1_Address { get; set; }
        public string Customer2_Address { get; set; }
        public string JobCustomerAddressList { get; set; }
        public string LblCustomerAddress { get; set; }
        public List<Orders> ListOfOrders { get; set; }
        public PickupPoint DeliveryPickPoint { get; set; }
        public bool IsArrivedAtStore { get; set; }
        public bool IsReturnAtStore { get; set; }
        public string ReturnReason { get; set; }
        /// <summary>Set by UpdateDeliveryAcceptTime; MinValue means accepting is not held back.</summary>
        public DateTime DeliveryAcceptEnableTime { get; set; }
        /// <summary>Set by SetDeliveryWindowTime: end of the cold-chain window, or MinValue.</summary>
        public DateTime DeliveryEndTime { get; set; }

        /// <summary>
        /// The store hands the orders over from Settings.DriverCanPickupBeforeTime minutes before the
        /// job start; MinValue when there is no such limit.
        /// </summary>
        [JsonIgnore]
        public DateTime OrderPickupEnableTimeAtStore => MinutesBeforeStart(Settings?.DriverCanPickupBeforeTime ?? 0);

        // Row labels of the job list (JobListPage binds them).
        [JsonIgnore] public string LblNoOfOrders => AppResources.JobListNoOfOrders;
        [JsonIgnore] public string LblStartTime => AppResources.TitlePickupBy;
        [JsonIgnore] public string LblEndTime => AppResources.TitleDropOff;
        [JsonIgnore] public string LblEarningEstimate => AppResources.DeliveryListEarningEstimate;
        [JsonIgnore] public string LblPeakHourBonus => AppResources.DeliveryListPeakHourBonus;
        [JsonIgnore] public string LblPickUpAddress => AppResources.JobListPickupAddress;
        #endregion

        #region Times and windows
        /// <summary>
        /// Job start as a date: JobStartDateTime once set, else JobStart parsed (it may already be
        /// the "hh:mm tt" display text, which parses as today's time).
        /// </summary>
        private DateTime GetJobStartTime()
        {
            if (JobStartDateTime != DateTime.MinValue)
                return JobStartDateTime;
            return DateTime.TryParse(JobStart, out DateTime start) ? start : DateTime.MinValue;
        }

        private DateTime MinutesBeforeStart(int minutes)
        {
            var start = GetJobStartTime();
            return (minutes > 0 && start != DateTime.MinValue) ? start.AddMinutes(-minutes) : DateTime.MinValue;
        }

        /// <summary>
        /// Accepting opens Settings.AcceptDeliveryBeforeStartTime minutes before the job start.
        /// </summary>
        public void UpdateDeliveryAcceptTime(JobViewModel jvm)
        {
            if (jvm != null)
                jvm.DeliveryAcceptEnableTime = jvm.MinutesBeforeStart(jvm.Settings?.AcceptDeliveryBeforeStartTime ?? 0);
        }

        /// <summary>
        /// True when the job has a cold-chain window and at least one of its orders is cold chain.
        /// </summary>
        public bool IsColdComplianceActive(JobViewModel jvm)
        {
            return jvm?.Settings != null && jvm.Settings.ColdChainComplianceWindowTime > 0 && jvm.ListOfOrders != null
                && jvm.ListOfOrders.Any(x => "yes".Equals(x.ColdChainCompliance, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The cold-chain window runs Settings.ColdChainComplianceWindowTime minutes from the job
        /// start (the pickup time); MinValue when the job has no window.
        /// </summary>
        public void SetDeliveryWindowTime(JobViewModel jvm)
        {
            if (jvm == null)
                return;
            var start = jvm.GetJobStartTime();
            int window = jvm.Settings?.ColdChainComplianceWindowTime ?? 0;
            jvm.DeliveryEndTime = (window > 0 && start != DateTime.MinValue) ? start.AddMinutes(window) : DateTime.MinValue;
        }

        /// <summary>
        /// Called on every cold-chain countdown tick. When the window of a cold-chain order that is
        /// still out for delivery has run out, the countdown stops and the driver is sent to return
        /// the expired order.
        /// </summary>
        public async Task MoveToReturnReasonPage(string countDownTime, JobViewModel jvm, Orders order, bool isOrderExpired)
        {
            try
            {
                // The text drops hours, so "00:00" alone is not enough: the end time must be reached.
                if (countDownTime != "00:00" || jvm == null || order == null || jvm.DeliveryEndTime == DateTime.MinValue || jvm.DeliveryEndTime > DateTime.Now)
                    return;
                if (!IsColdComplianceActive(jvm) || !"yes".Equals(order.ColdChainCompliance, StringComparison.OrdinalIgnoreCase)
                    || (order.Status != "picked" && order.Status != "order_Ongoing"))
                    return;
                Common.Instance.WriteDriverActionLog(_strModuleName, nameof(MoveToReturnReasonPage), "Cold chain window over, JobId=" + jvm.JobId + " OrderId=" + order.OrderID);
                DeliveryTimeWindow.Instance.StopDeliveryWindowTimer();
                UserDialogs.Instance.HideLoading();
                await Application.Current.MainPage.Navigation.PushAsync(new OrderReturnReasonPage(jvm, order.OrderID, isOrderExpired));
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        #endregion

        #region Local store
        /// <summary>
        /// The name shown for a pickup point: the first order's merchant, else the given default.
        /// </summary>
        public string GetPointName(JobViewModel jvm, string defaultName)
        {
            var merchantName = jvm?.Orders?.FirstOrDefault()?.Merchant?.name;
            return string.IsNullOrEmpty(merchantName) ? defaultName : merchantName;
        }

        /// <summary>
        /// Puts the orders in their sequence and upserts the accepted job, with its settings copied
        /// flat onto the row. Returns the rows written (0 on failure).
        /// </summary>
        public async Task<int> SortAndInsertAcceptedJobDetailsInLocalDb(JobViewModel jvm)
        {
            int result = 0;
            try
            {
                if (jvm == null)
                    return result;
                if (jvm.ListOfOrders != null)
                    jvm.ListOfOrders = jvm.ListOfOrders.OrderBy(x => x.OrderSequenceId).ToList();

                Job job = App.Database.Job.ConvertJobToJobViewModel(jvm);
                job.JobIndex = jvm.JobIndex;
                job.JobButtonAccept = jvm.JobButtonAccept;
                job.IsArrivedAtStore = jvm.IsArrivedAtStore;
                job.isspecialdelivery = jvm.isspecialdelivery;
                job.PeakHourBonus = jvm.PeakHourBonus.ToString();
                job.GuaranteeRate = jvm.GuaranteeRate;
                if (jvm.Settings != null)
                {
                    job.Setting_ColdChainComplianceWindowTime = jvm.Settings.ColdChainComplianceWindowTime;
                    job.Setting_IsAutoReturnStart = jvm.Settings.IsAutoReturnStart;
                    job.Setting_WaitingTimeAtCustomerDoor = jvm.Settings.DriverWaitTimeAtCustomerDoor;
                    job.Setting_EnrouteToPickupBeaconTime = jvm.Settings.EnrouteToPickupBeaconTime;
                    job.Setting_EnrouteToDeliveryBeaconTime = jvm.Settings.EnrouteToDeliveryBeaconTime;
                    job.Setting_EnrouteToReturnBeaconTime = jvm.Settings.EnrouteToReturnBeaconTime;
                    job.Setting_DetectEarlyDeliveriesAndShowMessage = jvm.Settings.DetectEarlyDeliveriesAndShowMessage;
                }
                result = await App.Database.Job.InsertAsync(job);
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return result;
        }

        /// <summary>
        /// Sets the status of one order both in the stored-order list and in the server orders.
        /// </summary>
        public void updateOrderStatus(JobViewModel jvm, int orderId, string status)
        {
            if (jvm == null)
                return;
            foreach (var order in jvm.ListOfOrders?.Where(x => x.OrderID == orderId) ?? Enumerable.Empty<Orders>())
                order.Status = status;
            foreach (var order in jvm.Orders?.Where(x => x.OrderId == orderId) ?? Enumerable.Empty<OrderViewModel>())
                order.Status = new OrderViewModel.StatusViewModel { name = status };
        }
        #endregion

        #region Cancel
        /// <summary>
        /// The driver gives up the job before pickup: event driver_cancelled_pickup, then tracking
        /// and the ongoing delivery are cleared and the dashboard is shown.
        /// </summary>
        public async Task CancelDelivery(JobViewModel jvm)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, nameof(CancelDelivery), "JobId=" + jvm?.JobId);
                if (jvm == null)
                    return;
                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                var response = await FireEvent("driver_cancelled_pickup", jvm.JobIdInt, 0, "", null, jvm);
                UserDialogs.Instance.HideLoading();
                if (response != null && response.Status)
                {
                    UpdateDriverLocationBeconTimer.Instance.ChangeAllOrderEventName(jvm, string.Empty);
                    await CloseJobAndGoHome(jvm);
                }
                else
                {
                    await ShowEventError(response);
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// The server reports the job or one of its orders cancelled (by the partner, by Dranozo or
        /// by removing the driver). Before pickup the job ends, or goes on with the orders left.
        /// After pickup the driver brings the orders back, or disposes of them when returns are off.
        /// </summary>
        public async Task CancelDeliveryByStore(JobEventResponseViewModel response, JobViewModel jvm, bool isPickup = false, string message = "", string removedDriverMessage = "")
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, nameof(CancelDeliveryByStore), "Response : " + JsonConvert.SerializeObject(response) + " isPickup : " + isPickup);
                if (response == null || jvm == null)
                    return;
                bool isJobCancelled = "cancelled".Equals(response.JobStatus, StringComparison.OrdinalIgnoreCase);
                bool isOrderCancelled = "cancelled".Equals(response.OrderStatus, StringComparison.OrdinalIgnoreCase);
                if (!isJobCancelled && !isOrderCancelled)
                    return;

                string alertText = !string.IsNullOrEmpty(removedDriverMessage) ? removedDriverMessage
                    : !string.IsNullOrEmpty(message) ? message
                    : response.CancelledBy == "partner_cancelled" ? AppResources.DeliveryCancelByPartnerMessage
                    : response.CancelledBy == "dranozo_cancelled" ? AppResources.DeliveryCancelBeforePickupMessage
                    : AppResources.DeliveryCancelMsg;

                var orders = jvm.ListOfOrders ?? new List<Orders>();
                // Orders the driver still holds (after pickup) or still has to collect (before).
                var openOrders = orders.Where(x => x.Status != "delivered" && x.Status != "cancelled" && x.Status != "ReturnOrder").ToList();
                var cancelledOrders = isJobCancelled ? openOrders : openOrders.Where(x => x.OrderID == response.OrderId).ToList();
                if (isPickup)
                {
                    foreach (var order in cancelledOrders)
                    {
                        updateOrderStatus(jvm, order.OrderID, "cancelled");
                        await App.Database.Order.InsertAsync(order);
                    }
                }

                UserDialogs.Instance.HideLoading();
                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, alertText, AppResources.Ok);

                var firstOrder = cancelledOrders.FirstOrDefault() ?? openOrders.FirstOrDefault();
                bool isAnyOrderLeft = orders.Any(x => x.Status != "delivered" && x.Status != "cancelled");
                if (isPickup && !isJobCancelled && isAnyOrderLeft)
                {
                    await Common.Instance.SetOngoingDeliveryDetails(jvm, "PickUpPackagePage", jvm.ListOfOrders);
                    await Application.Current.MainPage.Navigation.PushAsync(new JobPickUpPage(jvm));
                }
                else if (isPickup || !isAnyOrderLeft)
                {
                    jvm.JobStatus = "cancelled";
                    await App.Database.Job.InsertAsync(App.Database.Job.ConvertJobToJobViewModel(jvm));
                    await CloseJobAndGoHome(jvm);
                }
                else if (firstOrder == null)
                {
                    // Only orders already on their way back are left: the return goes on.
                    return;
                }
                else if (jvm.Settings != null && jvm.Settings.DisableOrderReturnsWorkflow)
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new CloseOrderReturnReason(jvm, firstOrder, true));
                }
                else
                {
                    await Application.Current.MainPage.Navigation.PushAsync(new OrderReturnReasonPage(jvm, firstOrder.OrderID, false, alertText));
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        private async Task CloseJobAndGoHome(JobViewModel jvm)
        {
            UpdateDriverLocationBeconTimer.Instance.StopLocationBeconTimer();
            DeliveryTimeWindow.Instance.StopDeliveryWindowTimer();
            await App.Database.OngoingDeliveryRepository.DeleteOngoingDeliveryRecord();
            App.OnGoingOrder = null;
            await Application.Current.MainPage.Navigation.PushAsync(new MenuPage());
        }
        #endregion

        #region Events
        /// <summary>
        /// Tells the server a proof was uploaded (event delivery_proof_uploaded).
        /// </summary>
        public async Task ProofUploadEvent(string eventName, int jobId, int orderId, JobViewModel jvm, Orders order)
        {
            var response = await FireEvent(eventName, jobId, orderId, "", order, jvm);
            Common.Instance.WriteDriverActionLog(_strModuleName, nameof(ProofUploadEvent), eventName, "Status : " + response?.Status);
        }

        private Task<ResponseViewModel<JobEventResponseViewModel>> FireEvent(string eventName, int jobId, int orderId, string exceptionalEvent, Orders order, JobViewModel jvm)
        {
            string lat = App.UserCurrentLocation == null ? "0" : Convert.ToString(App.UserCurrentLocation.Latitude);
            string lon = App.UserCurrentLocation == null ? "0" : Convert.ToString(App.UserCurrentLocation.Longitude);
            string eventTime = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);
            return RestService.Instance.JobEvents_ResponseAsync(eventName, jobId, App.CurrentDriver.Driverid, orderId, exceptionalEvent,
                eventTime, App.CurrentDriver.DriverToken, lat, lon, "", "", "", order, jvm);
        }

        private async Task ShowEventError(ResponseViewModel<JobEventResponseViewModel> response)
        {
            if (response != null && response.StatusCode == AppConfig.Statuscode_UnauthorizedUser)
            {
                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.TokenExpiredMessage, AppResources.Ok);
                await Common.Instance.LogOutUserAfterTokenChanged();
                return;
            }
            string text = response == null ? string.Empty
                : (response.Errors != null && response.Errors.Count > 0) ? Common.Instance.GetValueFromKeyError(response.Errors)
                : Common.Instance.GetValueFromKeyMessage(response.KeyMessage);
            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, string.IsNullOrEmpty(text) ? AppResources.cannotConnectToServer : text, AppResources.Ok);
        }
        #endregion

        #region Proof images
        public byte[] GetByteFromStream(Stream input)
        {
            if (input == null)
                return null;
            if (input.CanSeek)
                input.Position = 0;
            using (var memoryStream = new MemoryStream())
            {
                input.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }

        /// <summary>
        /// Takes a photo with the camera and keeps it in the Photo table under imageName (for the
        /// later upload); returns it for display, or null when no photo was taken.
        /// </summary>
        public async Task<ImageSource> ContactLessProofFromCameraAsync(string imageName, int jobId, string orderId)
        {
            try
            {
                await CrossMedia.Current.Initialize();
                if (!CrossMedia.Current.IsCameraAvailable)
                {
                    Common.Instance.WriteDriverActionLog(_strModuleName, nameof(ContactLessProofFromCameraAsync), "No camera available");
                    return null;
                }
                return await Common.Instance.StorePhotoAsync(imageName, null, jobId, orderId, "Proof");
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
                return null;
            }
        }

        /// <summary>
        /// Return-to-store photo of this job (imageName "OrderReturnPhotoproof_JobId").
        /// </summary>
        public Task<ImageSource> ContactLessProofFromCameraAsync(string imageName)
        {
            return ContactLessProofFromCameraAsync(imageName, JobIdInt, "0");
        }

        /// <summary>
        /// Drops the stored "OrderID_suffix" photo of the order; true unless it failed.
        /// </summary>
        public async Task<bool> DeleteContactLessDeliveryProof(string suffix, Orders order)
        {
            try
            {
                string imageName = string.Format("{0}_{1}", order.OrderID, suffix);
                foreach (var photo in (await App.Database.Photo.GetOrderProofPhotosAsync(imageName)).Where(x => x.System_Name == imageName))
                {
                    await App.Database.Photo.DeleteAsync(photo);
                    if (File.Exists(photo.ImagePath))
                        File.Delete(photo.ImagePath);
                }
                return true;
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
                return false;
            }
        }

        /// <summary>
        /// Uploads the order's stored contact-less photo, if one was taken (not awaited by callers).
        /// </summary>
        public async void UploadContactLessDeliveryProof(string suffix, Orders order, JobViewModel jvm)
        {
            try
            {
                string imageName = string.Format("{0}_{1}", order.OrderID, suffix);
                var photos = await App.Database.Photo.GetOrderProofPhotosAsync(imageName);
                foreach (var photo in photos.Where(x => x.System_Name == imageName && File.Exists(x.ImagePath)))
                {
                    var formData = new Dictionary<string, object>
                    {
                        { "remarks", "" }, { "orderid", order.OrderID.ToString() }, { "jobid", order.JobID.ToString() },
                        { "type", suffix }, { "rating", "" }
                    };
                    var response = await RestService.Instance.UploadContactLessDeliveryProofImageAsync(Path.GetFileName(photo.ImagePath), File.ReadAllBytes(photo.ImagePath), formData);
                    Common.Instance.WriteDriverActionLog(_strModuleName, nameof(UploadContactLessDeliveryProof), photo.System_Name, "Status : " + response?.Status);
                    if (response != null && response.Status)
                    {
                        photo.UploadStatus = "Uploaded";
                        await App.Database.Photo.UpdateAsync(photo);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// Uploads the customer's signature for the order with the driver's remark and rating.
        /// </summary>
        public Task<bool> UploadOrderSignatureProofImages(Stream signature, Orders order, string remarks, string rating)
        {
            return UploadOrderSignatureProofImages(GetByteFromStream(signature), order, remarks, rating);
        }

        public async Task<bool> UploadOrderSignatureProofImages(byte[] signature, Orders order, string remarks, string rating)
        {
            try
            {
                if (signature == null || signature.Length == 0 || order == null)
                    return false;
                var response = await RestService.Instance.UploadOrderProofImageAsync(string.Format("{0}_{1}.png", order.OrderID, AppConfig.ImgName_OrderSignatureproof), signature,
                    order.OrderID.ToString(), order.JobID.ToString(), AppConfig.ImgName_OrderSignatureproof, remarks, rating, App.CurrentDriver.DriverToken);
                order.IsSignatureUploded = response != null && response.Status;
                return order.IsSignatureUploded;
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
                return false;
            }
        }

        /// <summary>
        /// Uploads the store's signature for the returned orders (orderIds is their comma list), and
        /// the return photo of the job when one was taken. True when the signature went up.
        /// </summary>
        public async Task<bool> UploadOrderReturnSignatureProofImages(Stream signature, JobViewModel jvm, string orderIds, int firstOrderId)
        {
            try
            {
                var bytes = GetByteFromStream(signature);
                if (bytes == null || bytes.Length == 0 || jvm == null)
                    return false;
                var response = await RestService.Instance.UploadOrderProofImageAsync(string.Format("{0}_{1}.png", firstOrderId, AppConfig.ImgName_OrderReturnSignatureproof), bytes,
                    orderIds, jvm.JobId, AppConfig.ImgName_OrderReturnSignatureproof, jvm.ReturnReason, "", App.CurrentDriver.DriverToken, true);
                bool isUploaded = response != null && response.Status;

                var photo = await App.Database.Photo.FindByImageNameAsync((AppConfig.ImgName_OrderReturnPhotoproof + "_" + jvm.JobId).ToLower());
                if (isUploaded && photo != null && File.Exists(photo.ImagePath))
                {
                    await RestService.Instance.UploadOrderProofImageAsync(Path.GetFileName(photo.ImagePath), File.ReadAllBytes(photo.ImagePath),
                        orderIds, jvm.JobId, AppConfig.ImgName_OrderReturnPhotoproof, jvm.ReturnReason, "", App.CurrentDriver.DriverToken, true);
                }
                return isUploaded;
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
                return false;
            }
        }
        #endregion
    }
}
