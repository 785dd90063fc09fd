/*
 * Builds the list of a job's orders that are not yet delivered, each wrapped as a ResumeOrders
 * entry for the terminate page. Only a non-null job with at least one order produces a list;
 * otherwise ResumeOrderList stays null. Any exception is mailed rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.Validation;

namespace DranoZo.ViewModels

{
    /// <summary>
    /// Class OrderTerminatePageViewModel.
    /// </summary>
    public class OrderTerminatePageViewModel : ValidatableBase
    {
        readonly static string _strModuleName = "OrderTerminatePageViewModel";
        /// <summary>
        /// Null until the constructor finds orders, so callers need to check it before enumerating.
        /// </summary>
        public List<ResumeOrders> ResumeOrderList;

        public OrderTerminatePageViewModel(JobViewModel jobviewModel, bool IsOrerPicked)
        {
            try
            {
                if (jobviewModel != null && jobviewModel.ListOfOrders.Count > 0)
                {
                    Common.Instance.WriteDriverActionLog(_strModuleName
                        , "OrderTerminatePageViewModel"
                        , "JobViewModel : " + JsonConvert.SerializeObject(jobviewModel) + "IsOrerPicked : " + IsOrerPicked.ToString());
                    ResumeOrderList = new List<ResumeOrders>();
                    // Orders whose status is exactly "delivered" are left out. The comparison is
                    // case-sensitive, so "Delivered" would be kept.
                    foreach (var objOrder in jobviewModel.ListOfOrders.Where(x => x.Status != "delivered"))
                    {
                        ResumeOrders objResume = new ResumeOrders();
                        objResume.ResumeOrderObj = objOrder;
                        objResume.OrderPartnerId = objOrder.PartnerOrderId;
                        objResume.CustomerName = objOrder.CustomeName_LastInitialName;

                        // The address parts are joined with single spaces. A null part leaves a
                        // doubled space: "12 Main" + null + "90210" gives "12 Main  90210".
                        objResume.CustomerAddress = objOrder.DeliveryAddress1 + " " + objOrder.DeliveryCity + " " + objOrder.DeliveryZipCode;
                        // Every entry gets the same picked flag passed in by the caller.
                        objResume.IsOrderPicked = IsOrerPicked;
                        objResume.PickUpAdress = objOrder.PickupAddress;
                        objResume.LblMarkAsReturnToStore = AppResources.OrderTerminatePageMarkAsReturnDelivered;
                        objResume.LblMarkAsDelivered = AppResources.OrderTerminatePageMarkAsDelivered;
                        if(objOrder.Status.Equals("delivered"))
                        {
                            objResume.IsMarkedAsDelivered = true;
                        }
                    
                        ResumeOrderList.Add(objResume);
                    }
                }
               
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }

        }
    }
}
