/*
 * Runs app-wide driver checks and routing from one lazily created shared instance. Each redirect
 * first maps the driver's onboarding and background status to a screen name, then RedirectUserPage
 * swaps the application's root page. The feedback check fetches requested feedback at most once
 * per session, while App.IserRequestedFeedbackList stays set. It posts the oldest qualifying entry
 * and reports the outcome through the shared IsFeedback field, which CheckIsFeedbackRequired
 * resets before the call and reads after it. The invoice check is gated the same way by
 * App.IserRequestedDriverInvoice and shows one alert per outcome. Failures in the async checks are
 * reported through Common.Instance.SendExceptionMail rather than thrown.
 */
using Acr.UserDialogs;
using Plugin.Connectivity;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.Services;
using DranoZo.View;
using DranoZo.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace DranoZo.Helper
{
    public class EssentialHelper
    {
        /// <summary>
        /// Module tag passed with every exception report from this class.
        /// </summary>
        private readonly string strModuleName = "EssentialHelper";

        /// <summary>
        /// Result slot shared between CheckForFeedbackRequired, which writes it, and
        /// CheckIsFeedbackRequired, which reads it after awaiting. It is public, so any caller can
        /// read or overwrite it between those steps.
        /// </summary>
        public bool IsFeedback;

        #region Singleton_Code ...

        /// <summary>
        /// Created on first access to Instance and then reused for the life of the process.
        /// </summary>
        private static EssentialHelper _instance;

        /// <summary>
        /// The private constructor makes this property the only way to obtain the helper.
        /// </summary>
        public static EssentialHelper Instance
        {
            get
            {
                return _instance ?? (_instance = new EssentialHelper());
            }
        }

        private EssentialHelper()
        {
        }

        #endregion Singleton_Code ...

        /// <summary>
        /// Returns false on any exception, because IsResult keeps its initial value when the catch
        /// block runs.
        /// </summary>
        public async Task<bool> CheckIsFeedbackRequired()
        {
            bool IsResult = false;

            try
            {
                // Cleared first so a value left by an earlier run cannot leak into this result.
                IsFeedback = false;

                await CheckForFeedbackRequired();

                IsResult = IsFeedback;
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(strModuleName, ex);
            }

            return IsResult;
        }

        /// <summary>
        /// Chooses a screen from App.CurrentDriver.OnbordStatus and hands it to RedirectUserPage.
        /// Statuses Create and UploadDocument, and any unlisted status, go to the upload page.
        /// DocumentIsVerified, BankAccountInformationSaved, TrainingToBeDone and DriverOTPFailed
        /// all go to the training page. Only TrainingDone looks further, at the background status
        /// and the online flag. App.CurrentDriver must be set, and for TrainingDone its
        /// BackgroundStatus must be non-null, since this method has no try/catch around ToUpper.
        /// </summary>
        public void RedirectUser_As_Per_DriverOnboardingStatus()
        {
            string strNavigationScreenName = "";

            switch (App.CurrentDriver.OnbordStatus)
            {
                case AppConstants.DriverOnbordStatusCreate:
                    strNavigationScreenName = AppConstants.ScreenNameUploadPage;
                    break;

                case AppConstants.DriverOnbordStatusUploadDocument:
                    strNavigationScreenName = AppConstants.ScreenNameUploadPage;
                    break;

                case AppConstants.DriverOnbordStatusDocumentIsVerified:
                    strNavigationScreenName = AppConstants.ScreenNameTrainingBeingDonePage;
                    break;

                case AppConstants.DriverOnbordStatusBankAccountInformationSaved:
                    strNavigationScreenName = AppConstants.ScreenNameTrainingBeingDonePage;
                    break;

                case AppConstants.DriverOnbordStatusTrainingToBeDone:
                    strNavigationScreenName = AppConstants.ScreenNameTrainingBeingDonePage;
                    break;
                //"driver_otp_failed" return onboarding status in case of otp failed 4 times
                case AppConstants.DriverOnbordStatusDriverOTPFailed:
                    strNavigationScreenName = AppConstants.ScreenNameTrainingBeingDonePage;
                    break;

                case AppConstants.DriverOnbordStatusTrainingDone:
                    // ToUpper makes the match case-insensitive on the driver's side; for example
                    // "confirmed" matches only if the constant is held in upper case.
                    if (App.CurrentDriver.BackgroundStatus.ToUpper() == AppConstants.BgStatusCheckConfirmed ||
                        App.CurrentDriver.BackgroundStatus.ToUpper() == AppConstants.BgStatusCheckCompleted)
                    {
                        // Condition for Driver can not go online
                        if (!App.CurrentDriver.Is_driver_online)
                        {
                            strNavigationScreenName = AppConstants.ScreenNameGoOnlinePage;
                        }
                        else
                        {
                            // Mutates the in-memory driver status before navigating to the main
                            // tabbed page, so later reads of OnbordStatus see the welcome-seen
                            // value instead of TrainingDone.
                            App.CurrentDriver.OnbordStatus = AppConstants.DriverOnbordStatusSeenDranoZoWelcome;
                            strNavigationScreenName = AppConstants.ScreenNameMainTabbedPage;
                        }
                    }
                    else
                    {
                        // Any background status other than the two accepted values sends the
                        // driver to the background-check page, whatever the online flag.
                        strNavigationScreenName = AppConstants.ScreenNameBackgroundCheckPage;
                    }

                    break;

                default:
                    strNavigationScreenName = AppConstants.ScreenNameUploadPage;
                    break;
            }

            RedirectUserPage(strNavigationScreenName);
        }

        /// <summary>
        /// Only the first call per session contacts the server; later calls copy
        /// App.UserRequestedFeedbackList into IsFeedback. On the first call it filters the
        /// requested list and takes the single oldest entry by Id. It marks the driver restricted
        /// when the parsed rating key equals 6, posts that one comment with the next order's
        /// JobStartsIn when available, and then shows the matching message.
        /// </summary>
        public async Task CheckForFeedbackRequired()
        {
            try
            {
                if (!App.IserRequestedFeedbackList)
                {
                    // Set before the await, so a second call arriving during the fetch takes the
                    // else branch instead of fetching again. An exception leaves the flag set,
                    // which also stops any retry in this session.
                    App.IserRequestedFeedbackList = true;

                    List<Models.RequestedFeedback> lstRequestedFeedback = await DranoZo.Helper.Common.Instance.GetRequestedFeedbackList();

                    if (lstRequestedFeedback != null && lstRequestedFeedback.Any())
                    {
                        // Set from the unfiltered list, so later calls report true whenever any
                        // requested feedback existed at fetch time.
                        App.UserRequestedFeedbackList = true;
                        IsFeedback = true;

                        // Feedback is collected from all job sources, only in case of new jobs.
                        int jobSourceStartsAt = Convert.ToInt32(Common.Instance.GetPreferenceConfig(PreferenceConfigConstants.FeedbackJobSourceStartsAt));

                        // Keeps positive JobIds at or above the configured start and orders by Id.
                        // Example: start 100 and entries (Id 7, JobId 50), (Id 3, JobId 120), (Id
                        // 5, JobId 130) leave JobIds 120 and 130. Id 3 sorts first, so only the
                        // feedback for job 120 is handled in this run.
                        List<Models.RequestedFeedback> lstOrderedPendingFeedback = lstRequestedFeedback.Where(r => r.JobId > 0 && r.JobId >= jobSourceStartsAt).OrderBy(r => r.Id).ToList();

                        if (lstOrderedPendingFeedback != null && lstOrderedPendingFeedback.Any())
                        {
                            // The returned pair drives two things: Key chooses both the
                            // restriction and the message shown, and Value is the rating sent to
                            // the server.
                            KeyValuePair<int, int> feedbackJobRating = DranoZo.Helper.Common.Instance.ConvertFeedbackJson(lstOrderedPendingFeedback[0].DuplicateExplanation);

                            // In case of case only > number is there insted of 6 means >6 e.g.,> 9
                            if (feedbackJobRating.Key == 6)
                            {
                                await App.Update_Driver_Is_Restricted(true, lstOrderedPendingFeedback[0].Id);
                            }

                            string strExtraJsonFeedback = DranoZo.Helper.Common.Instance.GetFeedbackStringById(lstOrderedPendingFeedback[0].FeedbackTags);

                            ResponseViewModel<List<DriverOrders>> objNextResDriOrderVM = await RestService.Instance.GetNextDriverOrderByDriverNoAsync(
                                App.CurrentDriver.DriverPhone, DranoZo.Helper.Common.Instance.GetDriverToken(), DranoZo.Helper.Common.Instance.LastOrderId());

                            if (objNextResDriOrderVM != null && objNextResDriOrderVM.Status && objNextResDriOrderVM.Result != null)
                            {
                                List<DriverOrders> listDriverOrdersViewModel = objNextResDriOrderVM.Result;
                                // An empty result list yields an empty remaining-time string, the
                                // same value the else branch sends when the order lookup fails.
                                string jobRemainingTime = (listDriverOrdersViewModel.Any()) ? listDriverOrdersViewModel[0].JobStartsIn : "";

                                await RestService.Instance.PostFeedbackComments(lstOrderedPendingFeedback[0].JobId, DranoZo.Helper.Common.Instance.GetDriverToken(), lstOrderedPendingFeedback[0].Comment, feedbackJobRating.Value, strExtraJsonFeedback, "", jobRemainingTime);
                            }
                            else
                            {
                                await RestService.Instance.PostFeedbackComments(lstOrderedPendingFeedback[0].JobId, DranoZo.Helper.Common.Instance.GetDriverToken(), lstOrderedPendingFeedback[0].Comment, feedbackJobRating.Value, strExtraJsonFeedback, "", "");
                            }

                            string strMessage = DranoZo.Helper.Common.Instance.GetFeedbackMessageToDisplay(feedbackJobRating.Key);

                            // Shown after the post completes, whichever post branch ran.
                            await UserDialogs.Instance.AlertAsync(strMessage, null, DranoZo.Resx.AppResources.GoodLabel);
                        }
                        else
                        {
                            IsFeedback = false;
                        }
                    }
                    else
                    {
                        IsFeedback = false;
                    }
                }
                else
                {
                    IsFeedback = App.UserRequestedFeedbackList;
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(strModuleName, ex);
            }
        }

        /// <summary>
        /// Example: "5551234567" becomes "(555)-123-4567". Input without ten consecutive digits,
        /// such as "555-123-4567", has no match and is returned unchanged. Regex.Replace throws on
        /// null input, which lands in the catch block and returns an empty string.
        /// </summary>
        public string FormatToPhoneNumber(string strPhoneNumber)
        {
            string strResult = "";

            try
            {
                strResult = Regex.Replace(strPhoneNumber, @"(\d{3})(\d{3})(\d{4})", "($1)-$2-$3");
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(strModuleName, ex);
            }

            return strResult;
        }

        /// <summary>
        /// Replaces App.Current.MainPage with a new page instead of pushing onto a stack, so the
        /// previous page tree is dropped. A replacement is skipped only when the root is a
        /// NavigationPage whose CurrentPage already has the target type. A bare root page is always
        /// replaced, even if it is already that same page type. Unknown names fall to default and
        /// do nothing.
        /// </summary>
        public void RedirectUserPage(string pageName)
        {
            switch (pageName)
            {
                case AppConstants.ScreenNameUploadPage:
                   {
                        if (App.Current.MainPage is NavigationPage navigationPage)
                        {
                            if (!(navigationPage.CurrentPage is UploadPage))
                            {
                                App.Current.MainPage = new UploadPage();
                            }
                        }
                        else
                        {
                            App.Current.MainPage = new UploadPage();
                        }
                    }
                    break;

                case AppConstants.ScreenNameBankAccountPage:
                    {
                        if (App.Current.MainPage is NavigationPage navigationPage)
                        {
                            if (!(navigationPage.CurrentPage is BankAccountPage))
                            {
                                App.Current.MainPage = new BankAccountPage();
                            }
                        }
                        else
                        {
                            App.Current.MainPage = new BankAccountPage();
                        }
                    }
                    break;

                case AppConstants.ScreenNameTrainingBeingDonePage:
                    {
                        if (App.Current.MainPage is NavigationPage navigationPage)
                        {
                            if (!(navigationPage.CurrentPage is TrainingBeingDonePage))
                            {
                                App.Current.MainPage = new TrainingBeingDonePage();
                            }
                        }
                        else
                        {
                            App.Current.MainPage = new TrainingBeingDonePage();
                        }
                    }
                    break;

                case AppConstants.ScreenNameBackgroundCheckPage:
                    {
                        if (App.Current.MainPage is NavigationPage navigationPage)
                        {
                            if (!(navigationPage.CurrentPage is BackgroundCheckPage))
                            {
                                App.Current.MainPage = new BackgroundCheckPage();
                            }
                        }
                        else
                        {
                            App.Current.MainPage = new BackgroundCheckPage();
                        }
                    }
                    break;

                case AppConstants.ScreenNameGoOnlinePage:
                    {
                        if (App.Current.MainPage is NavigationPage navigationPage)
                        {
                            if (!(navigationPage.CurrentPage is GoOnlinePage))
                            {
                                App.Current.MainPage = new GoOnlinePage();
                            }
                        }
                        else
                        {
                            App.Current.MainPage = new GoOnlinePage();
                        }
                    }
                    break;

                case AppConstants.ScreenNameMainTabbedPage:
                    {
                        if (App.Current.MainPage is NavigationPage navigationPage)
                        {
                            if (!(navigationPage.CurrentPage is MainTabbedPage))
                            {
                                App.Current.MainPage = new MainTabbedPage();
                            }
                        }
                        else
                        {
                            App.Current.MainPage = new MainTabbedPage();
                        }
                    }
                    break;

                case AppConstants.ScreenNameHomePage:
                    {
                        if (App.Current.MainPage is NavigationPage navigationPage)
                        {
                            if (!(navigationPage.CurrentPage is HomePage))
                            {
                                App.Current.MainPage = new HomePage();
                            }
                        }
                        else
                        {
                            App.Current.MainPage = new HomePage();
                        }
                    }
                    break;

                // Behaves differently from the other cases: any NavigationPage root is left alone,
                // whatever page it shows, and a new LoginPage is set only when the root is not a
                // NavigationPage.
                case AppConstants.ScreenNameLoginPage:
                    {
                        if (!(App.Current.MainPage is NavigationPage))
                        {
                            App.Current.MainPage = new LoginPage();
                        }
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Treats null and zero items alike; IsListWithItems returns the exact opposite for every
        /// input.
        /// </summary>
        public bool IsNullOrEmptyList<T>(List<T> items)
        {
            return items == null || items.Count == 0;
        }

        public bool IsListWithItems<T>(List<T> items)
        {
            return !(items == null || items.Count == 0);
        }

        /// <summary>
        /// Reports only whether the device has a network connection according to
        /// Plugin.Connectivity, not whether the server can be reached.
        /// </summary>
        public bool IsNetworkAvailable()
        {
            return CrossConnectivity.Current.IsConnected;
        }

        #region Payment Deduction ...

        /// <summary>
        /// Checks the driver's acceptance state once, then shows at most one alert per run.
        /// Restriction takes priority, then inability to accept payment, then the first
        /// cancellation shift. The first two outcomes push the response to
        /// App.Update_Driver_Is_DriverInvoiceReportCheck_Response and leave
        /// App.IserRequestedDriverInvoice set, so those checks do not repeat this session. The
        /// normal outcome and a failed or empty response clear the flag, so the next call asks the
        /// server again. An exception also leaves the flag set.
        /// </summary>
        public async Task CheckForPriceDeductionAndCancellationShift()
        {
            try
            {
                if (!App.IserRequestedDriverInvoice)
                {
                    App.IserRequestedDriverInvoice = true;

                    ResponseViewModel<DriverPaymentReportCheckResViewModel> objResponseViewModel = await RestService.Instance.GetDriverInvoiceReportCheck(App.CurrentDriver.DriverPhone, Common.Instance.GetDriverToken());

                    if (objResponseViewModel != null && objResponseViewModel.Status && objResponseViewModel.Result != null)
                    {
                        DriverPaymentReportCheckResViewModel objDriverPaymentCheckResViewModel = objResponseViewModel.Result;

                        if (objDriverPaymentCheckResViewModel.IsDriverRestricted)
                        {
                            App.CurrentDriver.DriverJobReportedToday = objDriverPaymentCheckResViewModel.DriverJobReportedToday;

                            await UserDialogs.Instance.AlertAsync(DranoZo.Resx.AppResources.LowAcceptanceRateRestricted, null, DranoZo.Resx.AppResources.Ok);

                            await App.Update_Driver_Is_DriverInvoiceReportCheck_Response(objDriverPaymentCheckResViewModel);
                        }
                        else if (!objDriverPaymentCheckResViewModel.CanDriverAcceptPayment)
                        {
                            // The first-time deduction message needs both flags; every other case
                            // in this branch, including a repeat deduction, gets the minimum-jobs
                            // message.
                            if (objDriverPaymentCheckResViewModel.IsPaymentDeducted && objDriverPaymentCheckResViewModel.IsPaymentDeductedFirstTime)
                            {
                                await UserDialogs.Instance.AlertAsync(DranoZo.Resx.AppResources.LowAcceptanceRatePaymentDeductedFirstTime, null, DranoZo.Resx.AppResources.Ok);
                            }
                            else
                            {
                                await UserDialogs.Instance.AlertAsync(DranoZo.Resx.AppResources.LowAccReachMinimumTwoJobPerShift, null, DranoZo.Resx.AppResources.Ok);
                            }

                            await App.Update_Driver_Is_DriverInvoiceReportCheck_Response(objDriverPaymentCheckResViewModel);
                        }
                        else
                        {
                            // Driver figures and the alert change only on the first cancellation
                            // shift. Later shifts pass through silently, and the flag is reset
                            // below either way.
                            if (objDriverPaymentCheckResViewModel.IsDriverOnCancellationShift && objDriverPaymentCheckResViewModel.IsDriverOnCancellationShiftFirstTime)
                            {
                                App.CurrentDriver.DriverJobReportedToday = objDriverPaymentCheckResViewModel.DriverJobReportedToday;
                                App.CurrentDriver.JobAcceptanceRate = objDriverPaymentCheckResViewModel.JobAcceptanceRate;

                                await UserDialogs.Instance.AlertAsync(DranoZo.Resx.AppResources.LowAccOn2NdCancellationShift, null, DranoZo.Resx.AppResources.Ok);
                            }

                            App.IserRequestedDriverInvoice = false;
                        }
                    }
                    else
                    {
                        App.IserRequestedDriverInvoice = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(strModuleName, ex);
            }
        }

        #endregion Payment Deduction ...
    }
}
