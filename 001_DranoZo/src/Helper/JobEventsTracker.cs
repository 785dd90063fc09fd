/*
 * Stores selected job events in the local database as unfired and later replays them to the
 * server, deleting each one the server accepts. Callers save events through either
 * StoreUnFiredEventsAsync overload, which keeps only the seven names accepted by
 * IsValidUnFireEventForStore. TriggeredUnFiredEventsAsync, or its fire-and-forget wrapper
 * TriggeredUnFiredEvents, reads the pending rows, clears rows already marked fired, and posts each
 * pending event through RestService with the current driver token. The replay runs only when there
 * are events, a token and internet access. One shared instance is reached through Instance.
 */
using Newtonsoft.Json;
using DranoZo.Models;
using DranoZo.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DranoZo.Helper
{
    public class JobEventsTracker
    {
        const string _strModuleName = "JobEventsTracker";
        public int UnFiredEventCount = 0;
        private static readonly object syncRoot = new object();
        /// <summary>
        /// Instance creates this once, using double-checked locking on syncRoot. The field is
        /// volatile, so other threads see the object only after it is fully built.
        /// </summary>
        private static volatile JobEventsTracker instance;


        /// <summary>
        /// return current instance of JobEventsTracker
        /// </summary>
        public static JobEventsTracker Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null) instance = new JobEventsTracker();
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// Store Single Event
        /// </summary>
        public bool StoreUnFiredEventsAsync(JobEvent eventDetails)
        {
            // Starts as true, so a null event or a name outside the accepted list stores nothing
            // and still reports success.
            bool isEventSaved = true;
            try
            {
                #region Storing data into local DB - Event Handling and Tracking

                if (eventDetails != null && IsValidUnFireEventForStore(eventDetails.EventName))
                {
                    // Marks the row as pending so the replay loop picks it up.
                    eventDetails.IsEventFired = false;
                    // Blocks on the insert and treats any row count other than 1 as a failed save.
                    if (App.Database.JobEvent.InsertUnFiredEventAsync(eventDetails).Result != 1)
                    {
                        isEventSaved = false;
                        // Error in storing data into db
                    }

                   
                }

                #endregion
            }
            catch (Exception ex)
            {
                isEventSaved = false;
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }

            return isEventSaved;
        }

        /// <summary>
        /// Store Multiple Event 
        /// </summary>
        /// <param name="list"></param>
        public bool StoreUnFiredEventsAsync(List<JobEvent> list)
        {
            // A null or empty list also returns true.
            bool isEventSaved = true;
            try
            {
                if (list != null && list.Count > 0)
                {
                    // A failed insert does not stop the loop, so later items are still stored. An
                    // exception ends the loop, and items after it are not stored.
                    foreach (var item in list)
                    {
                        #region Storing data into local DB - Event Handling and Tracking

                        if (item != null && IsValidUnFireEventForStore(item.EventName))
                        {
                            item.IsEventFired = false;
                            if (App.Database.JobEvent.InsertUnFiredEventAsync(item).Result != 1)
                            {
                                isEventSaved = false;
                                // Error in storing data into db
                            }
                        }

                        #endregion
                    }
                }
            }
            catch (Exception ex)
            {
                isEventSaved = false;
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }

            return isEventSaved;
        }


        /// <summary>
        /// Loop to call UnFiredEvents Async
        /// GetUnFiredEventsAsync - Call
        /// TriggerUnFiredJobEventsAsync - Call
        /// </summary>
        public async Task<bool> TriggeredUnFiredEventsAsync()
        {
            bool result = false;
            try
            {
                /// Extract driverToken
                string userToken = (App.CurrentDriver == null) ? string.Empty : App.CurrentDriver.DriverToken;
                /// 1. Get All unfired event from local DB

                List<JobEvent> details = App.Database.JobEvent.GetUnFiredEventsAsync().Result;


                // Runs after the pending list has been read, so it removes only rows flagged as
                // fired and does not shrink details.
                App.Database.JobEvent.RemoveFiredEvents(); // Delete all records with event fire success

                bool isNetAvailable = EssentialHelper.Instance.IsNetworkAvailable();

                // Without a driver the token is empty, so stored events wait for a later call.
                if (details != null && details.Count > 0 && !string.IsNullOrEmpty(userToken) && isNetAvailable)
                {
                    string msg = "Unfired jobeventCount: " + details.Count;

                    Common.Instance.WriteDriverActionLog(_strModuleName, "Start loop of Api call for Trigger unfire jobevent", string.Empty, msg);

                    /// 2.Loop to call REST method TriggerUnFiredJobEventsAsync
                    foreach (JobEvent eventDetails in details)
                    {
                        if (eventDetails != null)
                        {
                            // Serialized before the REST call, so the log entry holds the event as
                            // it was sent.
                            string msgEvent = JsonConvert.SerializeObject(eventDetails);
                            /// 3. if success then Delete all records with fired events
                            if (await RestService.Instance.TriggerUnFiredJobEventsAsync(eventDetails, userToken))
                            {
                                /// 4. if success then Clear-up Delete all records with fired events
                                int deleteEvent = App.Database.JobEvent.DeleteAsync(eventDetails).Result;
                                // A delete count of 1 means the row is gone; any other count falls
                                // back to updating the row instead. An event whose REST call fails
                                // is left untouched for the next run.
                                if (deleteEvent == 1)
                                {
                                    Common.Instance.WriteDriverActionLog(_strModuleName, "Delete unfired jobevent entery from local db", "Delete action done after successfully Refired jobevent", msgEvent);
                                }
                                else
                                {
                                    int eventfired = App.Database.JobEvent.UpdateAsync(eventDetails).Result;
                                }

                            }
                        }
                    }
                }
                else
                {
                    string msg = "Unfired jobeventCount: " + details.Count + " Network status: " + isNetAvailable + " User Token available : " + !string.IsNullOrEmpty(userToken);
                    Common.Instance.WriteDriverActionLog(_strModuleName, "loop of Api call for Trigger unfire jobevent Not Started", "Reason for loop not started >> " + msg, string.Empty);
                }
            }
            catch (Exception ex)
            {
                result = false;
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }

            return result;
        }

        /// <summary>
        /// Loop to call UnFiredEvents - 
        /// GetUnFiredEventsAsync - Call
        /// TriggerUnFiredJobEventsAsync - Call
        /// </summary>
        public void TriggeredUnFiredEvents()
        {
            // Runs the replay on the thread pool without waiting, so the caller continues at once
            // and the bool result is dropped.
            Task.Run(async () => { return await TriggeredUnFiredEventsAsync(); });
        }

        /// <summary>
        /// Define Valid event fire event name in list
        /// </summary>
        /// <param name="strEventName"></param>
        /// <returns></returns>
        public bool IsValidUnFireEventForStore(string strEventName)
        {
            /// Exit if undefined event name
            if (string.IsNullOrEmpty(strEventName))
            {
                return false;
            }

            // Matching is exact and case-sensitive, so "Order_expired" or a name with trailing
            // spaces is rejected.
            if (strEventName.Equals("enroute_to_pickup") || strEventName.Equals("enroute_to_delivery") || strEventName.Equals("return_enroute_to_store") ||
               strEventName.Equals("order_expired") || strEventName.Equals("customer_refused") || strEventName.Equals("return_started") || strEventName.Equals("app_recovered_from_crash"))
            {
                return true;
            }
            return false;
        }
    }
}
