/*
 * Builds the weekly earnings bar chart and fetches week earnings for a date window from
 * RestService. LoadBarChart turns the Deliveries of a WeekEarnings into one column per entry
 * labelled with its weekday, then publishes the finished model through EarningChart with an
 * explicit property-changed notification. LoadNextWeekEarningsData and
 * LoadPreviousWeekEarningsData share the same request and error handling and return the week or
 * null. GetCurrentWeekEarningsData returns the raw response without a connectivity check or
 * alerts. MockDataOfEarningWeeks supplies fixed sample data, and LoadWeekRequest works out week
 * date strings through Common helpers.
 */
using Acr.UserDialogs;
using CarouselView.FormsPlugin.Abstractions;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using DranoZo.Controls;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.Services;
using Xamarin.Forms;
using DranoZo.Validation;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace DranoZo.ViewModels
{
    /// <summary>
    /// Holds the chart model bound by the earnings page and the week currently shown; the fetch
    /// methods return data and leave it to the caller to store it and call LoadBarChart.
    /// </summary>
    public class EarningsPageViewModel : ValidatableBase
    {
        /// <summary>
        /// Private auto-property behind the public EarningChart. Its setter raises no change
        /// notification, which is why LoadBarChart calls OnPropertyChanged itself.
        /// </summary>
        private EarningChart earningChart { get; set; }

        public EarningChart EarningChart
        {
            get
            {
                return earningChart;
            }
            set
            {
                earningChart = value;
            }
        }

        /// <summary>
        /// Passed as the module name to every exception-mail call in this class.
        /// </summary>
        private readonly string _strModuleName = "EarningsPageViewModel";
        /// <summary>
        /// Parsed with OxyColor.Parse for every column, so all bars share one colour.
        /// </summary>
        string BarColor = "#A1D3FC";
        /// <summary>
        /// Not assigned in this class; LoadWeekRequest reads its WeekStartDate when NextWeek is
        /// set, so it must be non-null by then.
        /// </summary>
        public WeekEarnings ThisWeekEarning;
        public BarChartModel BarChartModelData;

        public EarningsPageViewModel()
        {
        }

        public void LoadBarChart(WeekEarnings thisWeekEarning) {
            // This assignment raises no notification. If building the model throws, EarningChart
            // stays null rather than keeping the previous chart.
            EarningChart = null;
            EarningChart modelData = new EarningChart();
            ColumnSeries barChartSeries = new ColumnSeries();
            // Labels are filled in the same loop as the columns, so label i always belongs to
            // column i.
            string[] Days = new string[7];
            int dayCount = 0;
            foreach (var item in thisWeekEarning.Deliveries)
            {
                // Uses the current culture's abbreviated day name, in upper case.
                Days[dayCount] = item.TodayDate.ToString("ddd").ToUpper();
                // Bar height is the day's DelTotalAmount.
                barChartSeries.Items.Add(new ColumnItem { Value = item.DelTotalAmount, Color = OxyColor.Parse(BarColor) });
                dayCount++;
            }
            barChartSeries.ColumnWidth = 150;
            modelData.Series.Add(barChartSeries);
             
            // The bottom category axis supplies the weekday labels; pan, zoom and selection are
            // off, and tick sizes are 0, so only the text is drawn.
            modelData.Axes.Add(new CategoryAxis { Position = AxisPosition.Bottom, Key = "Week", ItemsSource = Days, IsPanEnabled = false, IsZoomEnabled = false, Selectable = false, MinorTickSize = 0, MajorTickSize = 0, TextColor = OxyColors.White, FontWeight = 25 });
            // The left axis is added but hidden, so no value scale is drawn beside the bars.
            modelData.Axes.Add(new CategoryAxis { Position = AxisPosition.Left, Key = string.Empty, ItemsSource = null, IsPanEnabled = false, IsZoomEnabled = false, Selectable = false, MinorTickSize = 0, MajorTickSize = 0, IsAxisVisible = false });
            modelData.PlotAreaBorderColor = OxyColors.Transparent;
            EarningChart = modelData;
            // This is the single notification that tells bindings to redraw with the new model.
            OnPropertyChanged("EarningChart");
        }

        /// <summary>
        /// Returns the week for the given window, or null after showing a suitable alert.
        /// </summary>
        public async Task<WeekEarnings> LoadNextWeekEarningsData(DateTime startDate, DateTime endDate)
        {
            WeekEarnings resultWeek = null;
            try
            {
                if (Helper.EssentialHelper.Instance.IsNetworkAvailable())
                {
                    // The window is sent as date-only strings, so any time part of startDate and
                    // endDate is dropped.
                    string strStartDate = startDate.ToString("yyyy-MM-dd");
                    string strEndDate = endDate.ToString("yyyy-MM-dd");
                    // With no current driver, an id of 0 is sent instead of throwing.
                    int DriverID = App.CurrentDriver == null ? 0 : App.CurrentDriver.Driverid;
                    var response = await RestService.Instance.GetCurrentDriverEarningsByDateWindow(strStartDate, strEndDate, DriverID);
                    if (response != null)
                    {
                        if (response.Status)
                        {
                            // Result is returned as received and may itself be null even on
                            // success.
                            resultWeek = response.Result;                            
                        }
                        else {
                            var strError = string.Empty;
                            // The message is taken from Errors first, then KeyMessage, and falls
                            // back to Message.
                            if (response.Errors != null && response.Errors.Count > 0)
                            {
                                strError = Common.Instance.GetValueFromKeyError(response.Errors);
                            }
                            else if (response.KeyMessage != null && response.KeyMessage.Count > 0)
                            {
                                strError = Common.Instance.GetValueFromKeyMessage(response.KeyMessage);
                            }
                            else
                            {
                                strError = response.Message;
                            }
                            // The loading dialog is dismissed before the alert; an empty message
                            // shows no alert, and null is returned.
                            UserDialogs.Instance.HideLoading();
                            if (!string.IsNullOrEmpty(strError))
                            {
                                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, strError, AppResources.Ok);
                            }
                        }
                        
                    }
                    else
                    {
                        // A null response is reported as the server being unreachable.
                        UserDialogs.Instance.HideLoading();
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.cannotConnectToServer, AppResources.Ok);
                    }
                }
                else
                {
                    // Without connectivity no request is made.
                    UserDialogs.Instance.HideLoading();                   
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are mailed and swallowed, and the method returns null.
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex, "");
            }
            // Null on every path except a successful status, so callers must check for it before
            // using the week.
            return resultWeek;
        }

        /// <summary>
        /// Same request and error handling as LoadNextWeekEarningsData; which week is fetched
        /// depends only on the dates the caller passes.
        /// </summary>
        public async Task<WeekEarnings> LoadPreviousWeekEarningsData(DateTime startDate, DateTime endDate)
        {
            WeekEarnings resultWeek = null;
            try
            {
                if (Helper.EssentialHelper.Instance.IsNetworkAvailable())
                {
                    string strStartDate = startDate.ToString("yyyy-MM-dd");
                    string strEndDate = endDate.ToString("yyyy-MM-dd");
                    int DriverID = App.CurrentDriver == null ? 0 : App.CurrentDriver.Driverid;
                    var response = await RestService.Instance.GetCurrentDriverEarningsByDateWindow(strStartDate, strEndDate, DriverID);
                    if (response != null)
                    {
                        if (response.Status)
                        {
                            resultWeek = response.Result;
                        }
                        else
                        {
                            var strError = string.Empty;
                            if (response.Errors != null && response.Errors.Count > 0)
                            {
                                strError = Common.Instance.GetValueFromKeyError(response.Errors);
                            }
                            else if (response.KeyMessage != null && response.KeyMessage.Count > 0)
                            {
                                strError = Common.Instance.GetValueFromKeyMessage(response.KeyMessage);
                            }
                            else
                            {
                                strError = response.Message;
                            }
                            UserDialogs.Instance.HideLoading();
                            if (!string.IsNullOrEmpty(strError))
                            {
                                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, strError, AppResources.Ok);
                            }
                        }

                    }
                    else
                    {
                        UserDialogs.Instance.HideLoading();
                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.cannotConnectToServer, AppResources.Ok);
                    }
                }
                else
                {
                    UserDialogs.Instance.HideLoading();
                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex, "");
            }
            return resultWeek;
        }

        /// <summary>
        /// Skips the connectivity check and all alerts, and returns the service response unchanged,
        /// including responses with a failed status.
        /// </summary>
        public async Task<ResponseViewModel<WeekEarnings>> GetCurrentWeekEarningsData(DateTime startDate, DateTime endDate)
        {
            ResponseViewModel<WeekEarnings> response = null;
            try
            {
                string strStartDate = startDate.ToString("yyyy-MM-dd");
                string strEndDate = endDate.ToString("yyyy-MM-dd");
                int DriverID = App.CurrentDriver == null ? 0 : App.CurrentDriver.Driverid;
                response = await RestService.Instance.GetCurrentDriverEarningsByDateWindow(strStartDate, strEndDate, DriverID);             
                return response;
            }
            catch (Exception ex)
            {
                // On an exception the response is still null here, so null is returned after the
                // failure is mailed.
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex, "");
                return response;
            }
        }

        /// <summary>
        /// Builds seven TodayEarnings entries, each holding the same seven sample deliveries.
        /// </summary>
        public List<TodayEarnings> MockDataOfEarningWeeks() {
            List<TodayEarnings> today = new List<TodayEarnings>();

            for (int i = 0; i < 7; i++)
            {
                List<DeliveryEarnings> delivery = new List<DeliveryEarnings>
                {
                    new DeliveryEarnings { DelAmount  = 1, DelDate = DateTime.Now.ToString(), DelExtraAmount = 0.501, DelMiles = "2.3 Miles", PartnerName = "chipotle", DelStartTime=new DateTime(2019,8,4,10,47,0),DelTipAmount= 5, DelTotalAmount= 9, DelCurrency = "$" },
                    new DeliveryEarnings { DelAmount  = 1, DelDate = DateTime.Now.ToString(), DelExtraAmount = 0.5, DelMiles = "2.3 Miles", PartnerName = "walmart", DelStartTime=new DateTime(2019,8,4,11,35,0),DelTipAmount= 5, DelTotalAmount= 9 , DelCurrency = "$"},
                    new DeliveryEarnings { DelAmount  = 1, DelDate = DateTime.Now.ToString(), DelExtraAmount = 0.5, DelMiles = "2.3 Miles", PartnerName = "711", DelStartTime=new DateTime(2019,8,4,15,50,0),DelTipAmount= 5, DelTotalAmount= 9 , DelCurrency = "$"},
                    new DeliveryEarnings { DelAmount  = 1, DelDate = DateTime.Now.ToString(), DelExtraAmount = 0.5, DelMiles = "2.3 Miles", PartnerName = "5 Guys", DelStartTime=new DateTime(2019,8,4,12,10,0),DelTipAmount= 5, DelTotalAmount= 9 , DelCurrency = "$"},
                    new DeliveryEarnings { DelAmount  = 1, DelDate = DateTime.Now.ToString(), DelExtraAmount = 0.5, DelMiles = "2.3 Miles", PartnerName = "Walmart", DelStartTime=new DateTime(2019,8,4,13,9,0),DelTipAmount= 5, DelTotalAmount= 9 , DelCurrency = "$"},
                    new DeliveryEarnings { DelAmount  = 1, DelDate = DateTime.Now.ToString(), DelExtraAmount = 0.5, DelMiles = "2.3 Miles", PartnerName = "wing shop", DelStartTime=new DateTime(2019,8,4,14,25,0),DelTipAmount= 5, DelTotalAmount= 9, DelCurrency = "$" },
                    new DeliveryEarnings { DelAmount  = 1, DelDate = DateTime.Now.ToString(), DelExtraAmount = 0.5, DelMiles = "2.3 Miles", PartnerName = "711", DelStartTime=new DateTime(2019,8,4,15,50,0),DelTipAmount= 5, DelTotalAmount= 9 , DelCurrency = "$"},
                };

                // The summary amounts, count, miles and hours are fixed literals and are not
                // calculated from the deliveries list. TodayDate moves forward one day for each
                // index.
                today.Add(new TodayEarnings
                {
                    DelAmount = 64.45,
                    DelTipAmount = 47.33,
                    DelExtraAmount = 33.57,
                    DelTotalAmount = 145.5,
                    DelCount = 16,
                    Deliveries = delivery,
                    DelTotalMiles = "32",
                    DelTotalHours = 5,
                    DelCurrency = "$",
                    DelUnPaidAmount = 145.5,
                    TodayDate = new DateTime(2019, 8, 4 + i)
                });
            }
            return today;
        }

          

        /// <summary>
        /// Takes the view model whose ThisWeekEarning is used for the next-week case; the driver id
        /// falls back to 0 when no driver is set.
        /// </summary>
        public void LoadWeekRequest(EarningsPageViewModel earningViewModel, bool NextWeek = false, bool PreviousWeek = false)
        {
            int DriverID = App.CurrentDriver == null ? 0 : App.CurrentDriver.Driverid;

            string strStartDate = "";
            string strEndDate = "";

            // With neither flag set, the window runs from Common.ExpectedDate.LastWeekStart to
            // LastWeekEnd, each formatted by GetWeekDateWithTimeZoneFormate.
            if (!NextWeek && !PreviousWeek)
            {
                 strStartDate = Common.Instance.GetWeekDateWithTimeZoneFormate(Common.ExpectedDate.LastWeekStart);
                 strEndDate = Common.Instance.GetWeekDateWithTimeZoneFormate(Common.ExpectedDate.LastWeekEnd);
            }
            else if (NextWeek && !PreviousWeek)
            {
                // Dereferences earningViewModel.ThisWeekEarning, so both the argument and that
                // field must be non-null when NextWeek is set.
                Common.Instance.GetNextWeekStartDate(earningViewModel.ThisWeekEarning.WeekStartDate);
            }

            var req = new { DriverID, StartDate = strStartDate, EndDate = strEndDate };
        }
    }
}
