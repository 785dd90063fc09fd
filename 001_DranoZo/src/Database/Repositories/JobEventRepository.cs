/*
 * Keeps job events in a local SQLite table and turns loosely typed dictionaries into JobEvent
 * entities. Events are written as new rows by InsertUnFiredEventAsync and read back by their
 * IsEventFired flag. RemoveFiredEvents clears the rows flagged as fired. Only the delete, the
 * lookup by id, RemoveFiredEvents and DeleteEventsRecord take the static syncRoot; the other
 * queries go straight to the connection. Conversion failures are reported through
 * SendExceptionMail. Dictionary read errors and failures in the two bulk deletes are swallowed and
 * yield empty or zero results.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DranoZo.Models;
using SQLite;
using System.Linq;
using System;
using DranoZo.Database;

namespace DranoZo.Database.Repositories
{
    public class JobEventRepository : IRepository<JobEvent>
    {
        private const string _strModuleName = "JobEventRepository";
        readonly SQLiteAsyncConnection _conn;
        public JobEventRepository(SQLiteAsyncConnection conn)
        {
            _conn = conn;
            _conn.CreateTableAsync<JobEvent>().Wait();
        }

        /// <summary>
        /// Returns the value's ToString for a present key, and an empty string for a missing key, a
        /// null value or any exception. Example: with {"jobid": 42}, "jobid" gives "42" and
        /// "orderid" gives "".
        /// </summary>
        private string GetDictionaryValueFromKey(Dictionary<string, Object> dictionary, string key)
        {
            string val = "";
            try
            {
                if (dictionary.ContainsKey(key))
                {
                    val = dictionary[key] == null ? null : dictionary[key].ToString();
                }
            }
            catch (Exception ex)
            {
            }
            // Folds the null value case into an empty string, so callers never receive null.
            return val == null ? "" : val;
        }

        private static object syncRoot = new object();

        public Task<int> DeleteAsync(JobEvent entity)
        {
            lock (syncRoot)
            {
                return _conn.DeleteAsync(entity);
            }
        }

        public Task<JobEvent> FindByIdAsync(int Id)
        {
            lock (syncRoot)
            {
                return _conn.Table<JobEvent>()
                    .Where(x => x.EventId == Id)
                    .FirstOrDefaultAsync();
            }
        }
        public Task<List<JobEvent>> GetDataAsync()
        {
            return _conn.Table<JobEvent>().ToListAsync();
        }
        public Task<int> InsertAsync(JobEvent entity)
        {
            return Task.FromResult(0);
        }

        public Task<int> UpdateAsync(JobEvent entity)
        {
            return _conn.UpdateAsync(entity);
        }

        public Task<List<JobEvent>> GetEventListByEventName(string EventName)
        {
            return _conn.Table<JobEvent>().Where(x => x.EventName == EventName).ToListAsync();
        }

        public JobEvent GetJobEventEntityItem(Dictionary<string, Object> dictionary)
        {
            JobEvent item = new JobEvent();
            try
            {
                // A null dictionary yields a default JobEvent instead of an error.
                if (dictionary != null)
                {
                    // Keys are matched in lowercase exactly as written. Numeric fields pass
                    // through ConvertStringToInt, so a missing key hands it an empty string.
                    item.EventId = Helper.Common.Instance.ConvertStringToInt(GetDictionaryValueFromKey(dictionary, "eventid"));
                    item.EventName = GetDictionaryValueFromKey(dictionary, "eventname");
                    item.JobId = Helper.Common.Instance.ConvertStringToInt(GetDictionaryValueFromKey(dictionary, "jobid"));
                    item.DriverId = Helper.Common.Instance.ConvertStringToInt(GetDictionaryValueFromKey(dictionary, "driverid"));
                    item.OrderId = Helper.Common.Instance.ConvertStringToInt(GetDictionaryValueFromKey(dictionary, "orderid"));
                    item.ExceptionalEvent = GetDictionaryValueFromKey(dictionary, "exceptionalevent");
                    item.EventDatetime = GetDictionaryValueFromKey(dictionary, "eventdatetime");
                    item.Latitude = GetDictionaryValueFromKey(dictionary, "latitude");
                    item.Longitude = GetDictionaryValueFromKey(dictionary, "longitude");
                    item.Distance = GetDictionaryValueFromKey(dictionary, "distance");
                    item.Duration = GetDictionaryValueFromKey(dictionary, "duration");
                    item.OrderCount = GetDictionaryValueFromKey(dictionary, "ordercount");
                    item.JobStatus = GetDictionaryValueFromKey(dictionary, "jobstatus");
                    item.DriverReplaced = GetDictionaryValueFromKey(dictionary, "driverreplaced");
                    item.CustomerMaskNumbers = GetDictionaryValueFromKey(dictionary, "maskednumbers");
                }

            }
            catch (Exception ex)
            {
                // On failure, the partly filled event is returned after the report.
                DranoZo.Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }

            return item;
        }
        /// <summary>
        /// Writes the entity as a new row; its IsEventFired value decides whether the unfired
        /// queries below return it.
        /// </summary>
        public Task<int> InsertUnFiredEventAsync(JobEvent entity)
        {
            return _conn.InsertAsync(entity);
        }
        public Task<int> UnFiredEventsCountAsync()
        {
            // Counts rows whose IsEventFired flag is false.
            return _conn.Table<JobEvent>().Where(x => x.IsEventFired == false).CountAsync();
        }
        public Task<List<JobEvent>> GetUnFiredEventsAsync()
        {
            return _conn.Table<JobEvent>().Where(x => x.IsEventFired == false).ToListAsync();
        }
        public int RemoveFiredEvents()
        {
            int deletedRows = 0;
            try
            {
                lock (syncRoot)
                {
                    // Loads every fired row and deletes the rows one at a time, blocking on each,
                    // so the count is final when the method returns. If a delete throws, the rows
                    // removed so far are still counted and returned.
                    List<JobEvent> items = _conn.Table<JobEvent>().Where(x => x.IsEventFired == true).ToListAsync().Result;
                    foreach (JobEvent item in items)
                    {
                        deletedRows += _conn.DeleteAsync(item).Result;
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return deletedRows;
        }
        public Task<int> DeleteEventsRecord()
        {
            try
            {
                lock (syncRoot)
                {
                    string commndtext = "Delete from JobEvent";
                    // The lock covers only issuing the command. An exception thrown while starting
                    // it falls through to the completed 0 below.
                    return _conn.ExecuteAsync(commndtext);
                }
            }
            catch (Exception ex)
            {

            }
            return Task.FromResult(0);
        }
    }
}
