/*
 * Stores driver action log rows in a local SQLite table and runs each query through sqlite-net
 * async calls; the constructor creates the table if it is missing. Every method takes the
 * class-wide static syncRoot, so calls from all instances are serialized while each operation is
 * issued. The returned task runs after the lock is released unless the method blocks on it.
 * InsertAllLog and CheckAndDeleteActionLogAsync both use DeleteDriverActionLog, so the table is
 * cleared before a bulk insert, or once it reaches a size limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DranoZo.Models;
using SQLite;

namespace DranoZo.Database.Repositories
{
    public class DriverActionLogRepository : IRepository<DriverActionLog>
    {
        private const string _strModuleName = "DriverActionLogRepository";
        private readonly SQLiteAsyncConnection _conn;
        public DriverActionLogRepository(SQLiteAsyncConnection conn)
        {
            _conn = conn;
            // The constructor blocks until the table exists, so every later query can rely on it.
            _conn.CreateTableAsync<DriverActionLog>().Wait();
        }
        /// <summary>
        /// Static, so one lock is shared by every instance of this repository; the other
        /// repositories each have their own.
        /// </summary>
        private static object syncRoot = new Object();
        public Task<int> DeleteAsync(DriverActionLog entity)
        {
            lock (syncRoot)
            {
                return _conn.DeleteAsync(entity);
            }
        }

        public Task<DriverActionLog> FindByIdAsync(int Id)
        {
            lock (syncRoot)
            {
                return _conn.Table<DriverActionLog>()
                    .Where(x => x.ActionLogId == Id)
                    .FirstOrDefaultAsync();
            }
        }
        public Task<List<DriverActionLog>> GetDataAsync()
        {
            lock (syncRoot)
            {
                return _conn.Table<DriverActionLog>().ToListAsync();
            }
        }
        public Task<int> InsertAsync(DriverActionLog entity)
        {
            lock (syncRoot)
            {
                return _conn.InsertAsync(entity);
            }
        }

        public Task<int> UpdateAsync(DriverActionLog entity)
        {
            lock (syncRoot)
            {
                return _conn.UpdateAsync(entity);
            }
        }
        public Task<List<DriverActionLog>> GetDriverActionLogListByDriverID(int DriverId)
        {
            lock (syncRoot)
            {
                return _conn.Table<DriverActionLog>().Where(x => x.DriverId == DriverId).ToListAsync();
            }
        }
        public Task<int> DeleteMultipleActionLog(List<DriverActionLog> driverActionLogs)
        {
            lock (syncRoot)
            {
                // Joins the ids into a comma list for the IN clause, e.g. ids 3, 7 and 9 give
                // "3,7,9"; the resulting task reports how many rows were removed.
                string strActionLogId = string.Join(",",
                    driverActionLogs.Select(p => p.ActionLogId).ToList());

                return _conn.ExecuteAsync(
                    "delete from DriverActionLog where ActionLogId in (" + strActionLogId + ");");
            }
        }
        public Task<int> DeleteDriverActionLog()
        {
            lock (syncRoot)
            {
                string commndtext = "Delete from DriverActionLog";
                return _conn.ExecuteAsync(commndtext);
            }
        }
        public Task<int> InsertAllLog(List<DriverActionLog> Logs)
        {
            lock (syncRoot)
            {
                // The delete is waited on, so the inserts below begin only after
                // it finishes.
                DeleteDriverActionLog().Wait();
                // The true argument makes sqlite-net run all the inserts in one transaction.
                return _conn.InsertAllAsync(Logs, true);
            }
        }
        public Task<bool> CheckAndDeleteActionLogAsync(int maxCountRange)
        {
            bool res = true;
            try
            {
                lock (syncRoot)
                {
                    // Blocks on the count inside the lock so the comparison uses a settled value.
                    // With a limit of 500, a table of 500 or more rows is emptied, while 499 rows
                    // are left as they are.
                    int count = _conn.Table<DriverActionLog>().CountAsync().Result;
                    if (count >= maxCountRange)
                    {
                        DeleteDriverActionLog();
                        count = _conn.Table<DriverActionLog>().CountAsync().Result;
                    }
                }
            }
            catch (Exception ex)
            {
                // Only an exception raised while counting or starting the delete makes the result
                // false; the returned task is already complete.
                res = false;
            }
            return Task.FromResult(res);
        }
    }
}
