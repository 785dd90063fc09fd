/*
 * Holds the home screen's job list and reads jobs from the local database. The constructor seeds
 * JobList with two entries, with JobId "1" and "2". The database methods block on
 * App.Database.Job.GetDataAsync through .Result instead of awaiting it.
 */
using System;
using System.Collections.Generic;
using DranoZo.Models;
using System.Collections.ObjectModel;
using DranoZo.Validation;
using System.Threading.Tasks;
using System.Windows.Input;
using DranoZo.Helper;
using Xamarin.Forms;
using DranoZo.MVVM;

namespace DranoZo.ViewModels
{
    public class HomePageViewModel : BindableBase
    {
        private const string _strModuleName = "HomePageViewModel";

        /// <summary>
        /// A public field, not a property, filled in the constructor.
        /// </summary>
        public ObservableCollection<JobViewModel> JobList;
        public HomePageViewModel()
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, _strModuleName, "HomePageViewModel Contructor loading");
            JobList = new ObservableCollection<JobViewModel>();
            JobList.Add(new JobViewModel() { JobId = "1" });
            JobList.Add(new JobViewModel() { JobId = "2" });
        }
        /// <summary>
        /// Blocks the calling thread until the read completes. On an exception the error is mailed
        /// and the empty list created here is returned.
        /// </summary>
        public List<Job> GetJobListFromLocalDb()
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "GetJobListFromLocalDb", "Get Job List From Local Database");
            List<Job> jobItemData = new List<Job>();
            try
            {
                jobItemData = App.Database.Job.GetDataAsync().Result;
            }
            catch (Exception e)
            {
                Common.Instance.SendExceptionMail(_strModuleName, e, "", "");
            }
            return jobItemData;
        }

        /// <summary>
        /// Logs the manufacturer argument and reads the job table; exceptions are mailed and
        /// swallowed.
        /// </summary>
        public void LoadItems(String manufacturer)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "LoadItems", "Manufacturer :" + manufacturer);
                var response = App.Database.Job.GetDataAsync().Result;
            }
            catch (Exception e)
            {
                Common.Instance.SendExceptionMail(_strModuleName, e, "", "");
            }
        }

        public ICommand ClipBoardCopyTextCommand
        {
            get
            {
                // Each read creates a new Command that passes its parameter to
                // ClipBoardCopyTextAsync, which completes after a 100 millisecond delay.
                return new Command(async (e) => await ClipBoardCopyTextAsync(e));
            }
        }

        private async Task ClipBoardCopyTextAsync(object e)
        {
            await Task.Delay(100);
        }
    }
}
