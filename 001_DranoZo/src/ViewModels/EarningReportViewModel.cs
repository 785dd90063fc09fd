/*
 * Loads a driver's earning history from RestService and turns it into two bindable lists: one row
 * per local calendar day and one row per reported week. Each public loader checks connectivity,
 * logs the request, shows a loading dialog, awaits the service and logs the serialized response.
 * On a successful status it replaces DailyEarningReportItems, WeeklyEarningReportItems or both
 * with lists built by SetEarningList and SetWeeklyEarningList. GetDriverEarningReports fills both
 * lists from one response and also handles unauthorized and error responses, while the other two
 * loaders fill one list each and show nothing on a failed status. Exceptions in every loader are
 * passed to Common.Instance.SendExceptionMail and not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using DranoZo.Models;
using DranoZo.Helper;
using DranoZo.Resx;
using System.ComponentModel.DataAnnotations;
using Acr.UserDialogs;
using DranoZo.Services;
using Newtonsoft.Json;
using OxyPlot.Axes;
using OxyPlot.Series;
using DranoZo.Validation;

namespace DranoZo.ViewModels
{
    /// <summary>
    /// Exposes the earning rows for binding; the loaders replace each collection as a whole rather
    /// than adding to or clearing the existing one.
    /// </summary>
    public class EarningReportViewModel : ValidatableBase
    {
        #region Private members
        /// <summary>
        /// Passed as the module name to every log and exception-mail call in this class, so entries
        /// can be traced back to this view model.
        /// </summary>
        private readonly string _strModuleName = "EarningReportViewModel";
        /// <summary>
        /// Stays null until a loader assigns it; GetDriverEarningReports assigns an empty
        /// collection rather than null when the daily section is missing or empty.
        /// </summary>
        private ObservableCollection<EarningReport> dailyearningreportItems;
        /// <summary>
        /// Same lifecycle as the daily field, filled from weekly data by GetDriverWeeklyEarning or
        /// GetDriverEarningReports.
        /// </summary>
        private ObservableCollection<EarningReport> weeklyearningreportItems;
        /// <summary>
        /// Neither Date nor Earned is assigned by the loaders in this class; they change only
        /// through their setters.
        /// </summary>
        private string date;
        private string earned;

        #endregion

        #region Daily Earning Report Items

        public ObservableCollection<EarningReport> DailyEarningReportItems
        {
            get { return dailyearningreportItems; }
            set { SetProperty(ref dailyearningreportItems, value); }
        }
        #endregion

        #region Weekly Earning Report Items

        public ObservableCollection<EarningReport> WeeklyEarningReportItems
        {
            get { return weeklyearningreportItems; }
            set { SetProperty(ref weeklyearningreportItems, value); }
        }
        #endregion

        #region Date property

        public string Date
        {
            get { return date; }
            set
            {
                SetProperty(ref date, value);
            }
        }

        #endregion

        #region Earned Property

        public string Earned
        {
            get { return earned; }
            set
            {
                SetProperty(ref earned, value);
            }
        }

        #endregion

        #region Get Daily Earning Report Method

        /// <summary>
        /// Get Driver Earning Report
        /// </summary>
        /// <returns></returns>
        public async Task GetDriverEarning()
        {
            try
            {
                // Without connectivity no request is made and only an alert is shown; both
                // collections keep their previous values.
                if (Helper.EssentialHelper.Instance.IsNetworkAvailable())
                {
                    // Reads App.CurrentDriver without a null check, so a missing driver throws
                    // here and ends in the catch block below.
                    string strRequestParams = App.CurrentDriver.Driverid.ToString();
                    Common.Instance.WriteDriverActionLog(_strModuleName, "GetDriverEarning", "baseUrl/Report/HistorySummary", "requestparams:" + strRequestParams, false);

                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                    ResponseViewModel<List<EarningReport>> model = await RestService.Instance.GetEarningReportDetails(App.CurrentDriver.DriverToken, App.CurrentDriver.Driverid);

                    // A null response produces no further log, no alert and no change to the list.
                    if (model != null)
                    {
                        Common.Instance.WriteDriverActionLog(_strModuleName, "GetDriverEarning", "baseUrl/Report/HistorySummary", "response:" + JsonConvert.SerializeObject(model), false);
                        // A failed status or a null Result leaves DailyEarningReportItems
                        // unchanged and shows no message; the outcome is only logged below.
                        if (model.Status && model.Result != null)
                        {
                            List<EarningReport> lst = SetEarningList(model.Result);
                            DailyEarningReportItems = new ObservableCollection<EarningReport>(lst);
                        }
                        // Logged for every non-null response. Concatenating Result uses List's
                        // ToString, which yields its type name, so the full payload appears only
                        // in the serialized log above.
                        string strError = "Status:" + model.Status + ":: " + "Result:" + model.Result + "Message:" + model.Message;
                        Common.Instance.WriteDriverActionLog(_strModuleName, "GetDriverEarning", "baseUrl/Report/HistorySummary", strError, false);
                    }

                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                // Failures from the network call, the service or list building are mailed and
                // swallowed, so the returned Task still completes normally.
                Common.Instance.SendExceptionMail(_strModuleName, ex, "");
            }
        }
        #endregion

        #region Get Weekly Earning Report Method

        /// <summary>
        /// Get Driver Weekly Earning Report
        /// </summary>
        /// <returns></returns>
        public async Task GetDriverWeeklyEarning()
        {
            try
            {
                if (Helper.EssentialHelper.Instance.IsNetworkAvailable())
                {
                    string strRequestParams = App.CurrentDriver.Driverid.ToString();
                    Common.Instance.WriteDriverActionLog(_strModuleName, "GetDriverWeeklyEarning", "baseUrl/Report/HistorySummary", "requestparams:" + strRequestParams, false);

                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                    // Same flow as GetDriverEarning, but using the weekly service call and filling
                    // the weekly collection.
                    ResponseViewModel<List<EarningReport>> model = await RestService.Instance.GetWeeklyEarningReportDetails(App.CurrentDriver.DriverToken, App.CurrentDriver.Driverid);

                    if (model != null)
                    {
                        Common.Instance.WriteDriverActionLog(_strModuleName, "GetDriverWeeklyEarning", "baseUrl/Report/HistorySummary", "response:" + JsonConvert.SerializeObject(model), false);
                        // A failed status or a null Result leaves WeeklyEarningReportItems
                        // unchanged, with no alert.
                        if (model.Status && model.Result != null)
                        {
                            List<EarningReport> lst = SetWeeklyEarningList(model.Result);
                            WeeklyEarningReportItems = new ObservableCollection<EarningReport>(lst);
                        }
                        string strError = "Status:" + model.Status + ":: " + "Result:" + model.Result + "Message:" + model.Message;
                        Common.Instance.WriteDriverActionLog(_strModuleName, "GetDriverWeeklyEarning", "baseUrl/Report/HistorySummary", strError, false);
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex, "");
            }
        }
        #endregion

        #region Get Driver Earning Reports Method

        /// <summary>
        /// Get Driver Earning Reports
        /// </summary>
        /// <returns></returns>
        public async Task GetDriverEarningReports()
        {
            try
            {
                if (Helper.EssentialHelper.Instance.IsNetworkAvailable())
                {
                    string strRequestParams = App.CurrentDriver.Driverid.ToString();
                    Common.Instance.WriteDriverActionLog(_strModuleName, "GetDriverEarningReports", "baseUrl/Report/EarningReport", "requestparams:" + strRequestParams, false);

                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                    ResponseViewModel<EarningReportType> response = await RestService.Instance.GetEarningReportInformation(App.CurrentDriver.DriverToken, App.CurrentDriver.Driverid);

                    if (response != null)
                    {
                        Common.Instance.WriteDriverActionLog(_strModuleName, "GetDriverEarningReports", "baseUrl/Report/EarningReport", "response:" + JsonConvert.SerializeObject(response), false);
                        if (response.Status)
                        {
                            // A successful status with a null Result changes neither collection.
                            if (response.Result != null)
                            {
                                // Daily?.Count is null when Daily is null, and null > 0 is false,
                                // so a missing list and an empty list both reset the daily rows to
                                // an empty collection instead of keeping the old ones.
                                if (response.Result.Daily?.Count > 0)
                                {
                                    List<EarningReport> lst = SetEarningList(response.Result.Daily);
                                    DailyEarningReportItems = new ObservableCollection<EarningReport>(lst);
                                }
                                else 
                                {
                                    DailyEarningReportItems = new ObservableCollection<EarningReport>();
                                }

                                // The same null-or-empty rule applies to the weekly section,
                                // independently of the daily one.
                                if (response.Result.Weekly?.Count > 0)
                                {
                                    List<EarningReport> lst = SetWeeklyEarningList(response.Result.Weekly);
                                    WeeklyEarningReportItems = new ObservableCollection<EarningReport>(lst);
                                }
                                else 
                                {
                                    WeeklyEarningReportItems = new ObservableCollection<EarningReport>();
                                }
                            }
                        }
                        else if (response.StatusCode == AppConfig.Statuscode_UnauthorizedUser)
                        {
                            App.CurrentDriver.IsAppFlowChanged = true;
                        }
                        else
                        {
                            string strError = string.Empty;
                            // Errors take precedence over KeyMessage; Common helpers turn
                            // whichever one is chosen into display text.
                            if (response.Errors != null && response.Errors.Count > 0)
                            {
                                strError = Common.Instance.GetValueFromKeyError(response.Errors);
                            }
                            else
                            {
                                strError = Common.Instance.GetValueFromKeyMessage(response.KeyMessage);
                            }
                            // The loading dialog is dismissed before the alert so the alert is not
                            // hidden behind it.
                            UserDialogs.Instance.HideLoading();
                            // An empty message means no alert is shown at all.
                            if (!string.IsNullOrEmpty(strError))
                            {
                                await Application.Current.MainPage.DisplayAlert(AppResources.TitleError, strError, AppResources.Ok);
                            }
                        }
                        // Written for every non-null response, whatever branch ran above.
                        string strResponse = "Status:" + response.Status + ":: " + "Result:" + response.Result + "Message:" + response.Message;
                        Common.Instance.WriteDriverActionLog(_strModuleName, "GetDriverEarningReports", "baseUrl/Report/EarningReport", strResponse, false);
                    }
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex, "");
            }
        }
        #endregion

        #region Private Set Methods

        /// <summary>
        /// Set Earning List
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        private List<EarningReport> SetEarningList(List<EarningReport> list)
        {
            // Starts from an empty list and returns it empty when the input has no items or
            // anything throws, including a null input failing at list.Count, so callers always
            // receive a non-null list.
            List<EarningReport> lstEarning = new List<EarningReport>();
            try
            {
                
                Common.Instance.WriteDriverActionLog(_strModuleName, "SetEarningList", "Set earning list for Earning report List : " + JsonConvert.SerializeObject(list), "", false);
                if (list.Count > 0)
                {
                    // The Select assigns the local-time StartDate back onto each input item, so
                    // the caller's objects are changed. Grouping uses the local calendar day, and
                    // GroupBy keeps first-appearance order, so rows follow the input order rather
                    // than being sorted by date.
                    foreach (var grp in list.Select(x => { x.StartDate = x.StartDate.ToLocalTime(); return x; }).GroupBy(x => x.StartDate.Date))
                    {
                        EarningReport earningReport = new EarningReport();
                        // Totals all entries of one local day, e.g. 12.5 and 7.25 on the same day
                        // give one row with Earned 19.75.
                        earningReport.Earned = grp.Sum(x => x.Earned);
                        // Uses the current culture's abbreviated month name, followed by a
                        // two-digit day and a four-digit year.
                        earningReport.StrEarningDate = grp.Key.ToString("MMM dd, yyyy"); ;
                        // Rounds to two decimals in the current culture, e.g. 19.75 becomes
                        // "$19.75", 9 becomes "$9.00" and 3.456 becomes "$3.46".
                        earningReport.StrEarned = "$" + string.Format("{0:0.00}", earningReport.Earned);
                        lstEarning.Add(earningReport);
                    }
                }
            }
            catch (Exception ex)
            {
                lstEarning = new List<EarningReport>();
                Common.Instance.SendExceptionMail(_strModuleName, ex, "");
            }
            return lstEarning;
        }

        /// <summary>
        /// Set Weekly Earning List
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        private List<EarningReport> SetWeeklyEarningList(List<EarningReport> list)
        {
            // Unlike the daily list, this produces one row per input item, with no grouping and no
            // local-time conversion.
            List<EarningReport> lstEarning = new List<EarningReport>();
            try
            {

                Common.Instance.WriteDriverActionLog(_strModuleName, "SetWeeklyEarningList", "Set earning list for Earning report List : " + JsonConvert.SerializeObject(list), "", false);
                if (list.Count > 0)
                {
                    foreach (var item in list)
                    {
                        EarningReport earningReport = new EarningReport();
                        // Each end of the range is shown as a two-digit day and an abbreviated
                        // month, joined by " - ".
                        var startDate = item.StartDate.ToString("dd MMM") + " - " + item.EndDate.ToString("dd MMM");
                        earningReport.StrEarningDate = startDate;
                        // Only the display strings are set on the new row; its Earned property
                        // keeps its default value.
                        earningReport.StrEarned = "$" + string.Format("{0:0.00}", item.Earned);
                        lstEarning.Add(earningReport);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception empties the result, so a partly built list is never returned.
                lstEarning = new List<EarningReport>();
                Common.Instance.SendExceptionMail(_strModuleName, ex, "");
            }
            return lstEarning;
        }
        #endregion
    }
}
