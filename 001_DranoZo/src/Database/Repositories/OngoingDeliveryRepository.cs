/*
 * Keeps the local record of a delivery in progress in a SQLite table, matched by DeliveryId when
 * saving or finding one. InsertAsync first looks for a row with the same DeliveryId and updates
 * that row instead of adding a second one. The pending-delivery checks read only the first row of
 * the table and compare its DriverId with App.CurrentDriver, using id 0 when no driver is set.
 * Reads that block on .Result finish while the static lock shared by every instance is held.
 */
using System.Linq;
using SQLite;
using System.Threading.Tasks;
using System.Collections.Generic;
using System;
using DranoZo.Models;
using DranoZo.Helper;

namespace DranoZo.Database.Repositories
{
    public class OngoingDeliveryRepository : IRepository<OngoingDelivery>
    {
        private readonly SQLiteAsyncConnection _conn;
        /// <summary>
        /// Static, so all instances of this repository share one lock.
        /// </summary>
        private static object syncRoot = new object();
        private const string _strModuleName = "OngoingDeliveryRepository";

        public OngoingDeliveryRepository(SQLiteAsyncConnection conn)
        {
            _conn = conn;
            _conn.CreateTableAsync<OngoingDelivery>().Wait();
        }

        public Task<List<OngoingDelivery>> GetDataAsync()
        {
            lock (syncRoot)
            {
                return _conn.Table<OngoingDelivery>().ToListAsync();
            }
        }

        public Task<int> InsertAsync(OngoingDelivery entity)
        {
            lock (syncRoot)
            {
                // .Result blocks inside the lock, so the existence check is finished before insert
                // or update is chosen. Example: DeliveryId 42 already stored → UpdateAsync, which
                // sqlite-net matches on the table's primary key.
                var records = _conn.Table<OngoingDelivery>().FirstOrDefaultAsync(x => x.DeliveryId == entity.DeliveryId).Result;
                if (records == null)
                    return _conn.InsertAsync(entity);
                else
                    return _conn.UpdateAsync(entity);
            }
        }
        public Task<int> DeleteAsync(OngoingDelivery entity)
        {
            lock (syncRoot)
            {
                return _conn.DeleteAsync(entity);
            }
        }
        public Task<int> UpdateAsync(OngoingDelivery entity)
        {
            lock (syncRoot)
            {
                return _conn.UpdateAsync(entity);
            }
        }

        /// <summary>
        /// Id is compared with DeliveryId; the task yields null when no row matches.
        /// </summary>
        public Task<OngoingDelivery> FindByIdAsync(int Id)
        {
            lock (syncRoot)
            {
                return _conn.Table<OngoingDelivery>().Where(x => x.DeliveryId == Id).FirstOrDefaultAsync();
            }
        }
        #region Custom Methods
        /// <summary>
        /// Clears every row and returns a task of the deleted count. An exception thrown while the
        /// call is being started is logged, and the method then returns a finished task of 0.
        /// </summary>
        public Task<int> DeleteOngoingDeliveryRecord()
        {
            try
            {
                lock (syncRoot)
                {
                    var sql = @"Delete from OngoingDelivery";
                    return _conn.ExecuteAsync(sql);
                }
            }
            catch (Exception ex)
            {

                Common.Instance.WriteOutputLog(ex.ToString() ?? "");
            }
            return Task.FromResult(0);
        }

        /// <summary>
        /// Looks only at the first row. Example: that row has DriverId 7 and the current driver is
        /// 7 → true; the row belongs to driver 9 → false; empty table → false. The result is
        /// computed synchronously and wrapped in a finished task.
        /// </summary>
        public Task<bool> IsPreviousDeliveryPending()
        {
            OngoingDelivery record = null;
            lock (syncRoot)
            {
                record = _conn.Table<OngoingDelivery>().FirstOrDefaultAsync().Result;

            }
            if (record != null)
            {
                // With no signed-in driver, 0 is used, so a match then needs a row whose DriverId
                // is 0.
                var driverId = App.CurrentDriver == null ? 0 : App.CurrentDriver.Driverid;
                if (record.DriverId == driverId)
                {
                    return Task.FromResult(true);
                }
                else
                {
                    return Task.FromResult(false);
                }

            }
            return Task.FromResult(false);
        }
        /// <summary>
        /// Unlike IsPreviousDeliveryPending, this also returns the row itself, even when it belongs
        /// to another driver; only the flag depends on the driver match. With an empty table the
        /// flag is false and OngoingDeliveryData is left unset.
        /// </summary>
        public Task<PendingDeliveryData> IsPendingDeliveryAvailable()
        {
            PendingDeliveryData pendingDeliveryData = new PendingDeliveryData
            {
                IsPendingDeliveryAvailable = false
            };
            OngoingDelivery ongoingDelivery = null;
            lock (syncRoot)
            {
                ongoingDelivery = _conn.Table<OngoingDelivery>().FirstOrDefaultAsync().Result;
            }
            if (ongoingDelivery != null)
            {
                pendingDeliveryData.OngoingDeliveryData = ongoingDelivery;
                var driverId = App.CurrentDriver == null ? 0 : App.CurrentDriver.Driverid;
                if (ongoingDelivery.DriverId == driverId)
                {
                    pendingDeliveryData.IsPendingDeliveryAvailable = true;
                }
                else
                {
                    pendingDeliveryData.IsPendingDeliveryAvailable = false;
                }
            }

            return Task.FromResult(pendingDeliveryData);
        }
        /// <summary>
        /// Returns the first row whatever its DriverId; the task yields null when the table is
        /// empty.
        /// </summary>
        public Task<OngoingDelivery> GetPendingDeliveryDetails()
        {
            lock (syncRoot)
            {
                return _conn.Table<OngoingDelivery>().FirstOrDefaultAsync();
            }
        }

        /// <summary>
        /// Synchronous form of the same first-row driver check, for callers that cannot await.
        /// </summary>
        public bool IsDriverInJob()
        {
            var isDriverInJob = false;
            OngoingDelivery record = null;
            lock (syncRoot)
            {
                record = _conn.Table<OngoingDelivery>().FirstOrDefaultAsync().Result;

            }
            if (record != null)
            {
                var driverId = App.CurrentDriver == null ? 0 : App.CurrentDriver.Driverid;
                if (record.DriverId == driverId)
                {
                    isDriverInJob = true;
                }
                else
                {
                    isDriverInJob = false;
                }

            }
            return isDriverInJob;
        }
        #endregion
    }


}
