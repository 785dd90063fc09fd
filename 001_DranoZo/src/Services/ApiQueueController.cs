/*
 * Stores API calls in the local ApiQueue table, first posting them when the device is online.
 * ArrangeApiCallQueue turns an ApiCallDetails into an ApiQueue row through
 * GetApiQueueTableDetails, which serializes the parameter and header dictionaries to strings. It
 * then tries the POST and inserts the row as "Complete" only when the response reports success,
 * otherwise as "InProgress". GetApiDetails runs the conversion the other way, deserializing the
 * stored strings back into dictionaries. Failures inside these methods are logged through
 * Common.WriteOutputLog and not rethrown.
 */
using DranoZo.Database;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DranoZo.Services
{
    public class ApiQueueController
    {
        RestService restService;

        public ApiQueueController()
        {

        }

        /// <summary>
        /// T only shapes how the POST result is read, as ResponseViewModel&lt;T&gt;; the stored row
        /// does not depend on it.
        /// </summary>
        public async Task ArrangeApiCallQueue<T>(ApiCallDetails callDetails, int RequestMode)
        {
            try
            {
                bool isInternetOn = await Common.Instance.CheckInternetStatus();
                // A new RestService is created on each call and kept in the field, replacing any
                // earlier one.
                restService = new RestService();
                // If the conversion fails it returns null, the Status assignment below then
                // throws, and the outer catch logs that, so no row is inserted.
                ApiQueue queueItem = GetApiQueueTableDetails(callDetails);
                queueItem.Status = "InProgress";
                if (isInternetOn)
                {
                    // If the post throws, the error is logged and the item is stored as "InProgress".
                    try
                    {
                        var response = await restService.PostRequest<ResponseViewModel<T>>(callDetails.RequestUrl, callDetails.RequestParams, false, false);
                        // A null response or one whose Status is false leaves the row as
                        // InProgress; either way the row is inserted below.
                        if (response != null && response.Status)
                        {
                            queueItem.Status = "Complete";
                        }
                    }
                    catch (Exception postEx)
                    {
                        Common.Instance.WriteOutputLog(postEx.Message);
                    }
                    await AppData.Instance.ApiQueue.InsertAsync(queueItem);
                }
                else
                {
                    // Offline, no request is attempted and the row is stored as InProgress for a
                    // later attempt.
                    await AppData.Instance.ApiQueue.InsertAsync(queueItem);
                }
            }
            catch (Exception ex)
            {
                Common.Instance.WriteOutputLog(ex.Message);
            }
        }

        public ApiQueue GetApiQueueTableDetails(ApiCallDetails item)
        {
            ApiQueue data = new ApiQueue();
            try
            {
                data.RequestUrl = item.RequestUrl;
                // Dictionaries are flattened to strings so they fit table columns; GetApiDetails
                // reads them back as Dictionary<string, object>.
                data.RequestParams = Common.Instance.SetStringFromObj(item.RequestParams);
                data.Headers = Common.Instance.SetStringFromObj(item.HeaderParams);
                data.UserToken = item.UserToken;
                data.MethodCode = item.MethodCode;
                data.MethodName = item.MethodName;
                data.DateTime = item.DateTime;
            }
            catch (Exception ex)
            {
                // On any failure the caller gets null instead of a partly filled row.
                data = null;
                Common.Instance.WriteOutputLog(ex.Message);
            }
            return data;
        }

        public ApiCallDetails GetApiDetails(ApiQueue item)
        {
            ApiCallDetails data = new ApiCallDetails();
            try
            {
                data.RequestUrl = item.RequestUrl;
                // Both stored strings must deserialize as Dictionary<string, object>; a failure on
                // either makes the method return null.
                data.RequestParams = Common.Instance.GetObjFromString<Dictionary<string, object>>(item.RequestParams);
                data.HeaderParams = Common.Instance.GetObjFromString<Dictionary<string, object>>(item.Headers);
                data.UserToken = item.UserToken;
                data.MethodCode = item.MethodCode;
                data.MethodName = item.MethodName;
                data.DateTime = item.DateTime;
            }
            catch (Exception ex)
            {
                data = null;
                Common.Instance.WriteOutputLog(ex.Message);
            }
            return data;
        }

        
        public class HeaderInfo
        {
            public string Key = "";
            public string Value = "";
        }

        public class ApiCallDetails
        {
            public string RequestUrl { get; set; }
            public Dictionary<string, object> RequestParams { get; set; }
            public Dictionary<string, object> HeaderParams { get; set; }
            public string UserToken { get; set; }
            public int MethodCode { get; set; }
            public string MethodName { get; set; }
            public string DateTime { get; set; }
        }
        
        public static class MethodCode
        {
            public const int Login = 1;
            public const int Registration = 2;            
        }
    }
}
