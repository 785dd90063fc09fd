/*
 * Turns stored jobs into JobViewModel rows for display. Each job's orders are loaded from the
 * local database, and jobs without orders are dropped. The first two orders' delivery addresses
 * fill the two customer address slots. StoreViewModel extends Store and exposes such rows through
 * ListOfAvailableJob.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DranoZo.Models;
using DranoZo.Helper;
using Newtonsoft.Json;
using System.Linq;
using System;

namespace DranoZo.ViewModels
{
    public class StoreViewModel : Store
    {
        const string _strModuleName = "StoreViewModel";
        /// <summary>
        /// Builds one JobViewModel per job that has at least one order, keeping the order of
        /// jobList; StoreData is only written to the action log. If any step throws, the exception
        /// is mailed and the rows built up to that point are returned instead of an error.
        /// </summary>
        public async Task<List<JobViewModel>> ConvertJobListToJobViewModelList(List<Job> jobList, Store StoreData)
        {
            var lstOfJobViewModel = new List<JobViewModel>();
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "ConvertJobListToJobViewModelList", "JobList" + Newtonsoft.Json.JsonConvert.SerializeObject(jobList) + "Store :" + Newtonsoft.Json.JsonConvert.SerializeObject(StoreData), "", false);
                foreach (var _job in jobList)
                {
                    var jobViewModel = new JobViewModel();
                    var _lstOrders = await App.Database.Order.GetOrderListByJobId(_job.JobId);
                    // A job whose order lookup returns an empty list produces no row at all, so
                    // the result can be shorter than jobList.
                    if (_lstOrders.Count > 0)
                    {
                        jobViewModel.ListOfOrders = _lstOrders;
                        jobViewModel.JobId = _job.JobId.ToString();
                        jobViewModel.JobStart = _job.JobStart;
                        jobViewModel.JobEnd = _job.JobEnd;
                        jobViewModel.OrderCount = _job.OrderCount.ToString();
                        jobViewModel.JobStatus = _job.JobStatus;
                        jobViewModel.isspecialdelivery = _job.isspecialdelivery;
                        // Only indexes 0 and 1 are used. With three orders, the first and second
                        // addresses go to Customer1_Address and Customer2_Address and the third is
                        // skipped. With a single order, Customer2_Address stays unset.
                        for (int i = 0; i < _lstOrders.Count; i++)
                        {
                            if (i == 0)
                            {
                                jobViewModel.Customer1_Address = _lstOrders[i].DeliveryAddress;
                            }
                            else if (i == 1)
                            {
                                jobViewModel.Customer2_Address = _lstOrders[i].DeliveryAddress;
                            }
                            else
                            {
                                continue;
                            }
                        }
                        lstOfJobViewModel.Add(jobViewModel);
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex, "", "D:\\NorlelixData\\Projects\\Dranozo_2017\\DranoZo\\DranoZo\\ViewModels\\StoreViewModel.cs", nameof(ConvertJobListToJobViewModelList), 58);
            }

            _ = lstOfJobViewModel.Select(async c =>
            {
                var allTask = await App.Database.Order.GetOrderListByJobId(Common.Instance.ConvertStringToInt(c.JobId));
                c.ListOfOrders = allTask;
                c.Customer1_Address = c.ListOfOrders.FirstOrDefault().DeliveryAddress;
                c.Customer1_Address = c.ListOfOrders.FirstOrDefault().DeliveryAddress;
                return c;
            }).ToList();
            return lstOfJobViewModel;
        }

        public List<JobViewModel> ListOfAvailableJob { get; set; }
    }
}
