/*
 * Stores delivery orders in a local SQLite table, using OrderID to identify an order and JobID to
 * group orders. The single and batch insert methods both look for an existing OrderID and update
 * that row instead of adding a new one. DeleteCompletedOrderListAsync selects orders with both the
 * proof photo and the signature flagged as uploaded. It deletes those orders and their jobs one
 * job at a time, through App.Database.Order and App.Database.Job, and returns a text summary. Most
 * methods hold the static lock shared by all instances while they start their queries, or while
 * they finish them with .Result.
 */
using System.Linq;
using SQLite;
using System.Threading.Tasks;
using System.Collections.Generic;
using DranoZo.Models;
using DranoZo.Helper;
using System;

namespace DranoZo.Database.Repositories
{
    public class OrderRepository : IRepository<Orders>
    {
        private readonly SQLiteAsyncConnection _conn;
        private static object syncRoot = new object();
        private const string _strModuleName = "OrderRepository";
        public OrderRepository(SQLiteAsyncConnection conn)
        {
            _conn = conn;
            _conn.CreateTableAsync<Orders>().Wait();
        }

        public Task<int> DeleteAsync(Orders entity)
        {
            lock (syncRoot)
            {
                return _conn.DeleteAsync(entity);
            }
        }

        public Task<Orders> FindByIdAsync(int Id)
        {
            lock (syncRoot)
            {
                return _conn.Table<Orders>().Where(x => x.OrderID == Id).FirstOrDefaultAsync();
            }
        }

        /// <summary>
        /// The returned list is sorted by OrderSequenceId in ascending order.
        /// </summary>
        public Task<List<Orders>> GetDataAsync()
        {
            lock (syncRoot)
            {
                var pagedetail = _conn.Table<Orders>().ToListAsync().Result;

                return _conn.Table<Orders>().OrderBy(o => o.OrderSequenceId).ToListAsync();
            }
        }

        /// <summary>
        /// Upsert by OrderID: the blocking lookup inside the lock settles whether the row exists
        /// before the write is started.
        /// </summary>
        public Task<int> InsertAsync(Orders entity)
        {
            lock (syncRoot)
            {
                var record = _conn.Table<Orders>().FirstOrDefaultAsync(x => x.OrderID == entity.OrderID).Result;

                if (record == null)
                    return _conn.InsertAsync(entity);
                else
                    return _conn.UpdateAsync(entity);
            }
        }

        /// <summary>
        /// Unlike the other methods, this takes no lock. GetOrderAsync calls it while already
        /// holding syncRoot. sqlite-net matches the update on the primary key.
        /// </summary>
        public Task<int> UpdateAsync(Orders entity)
        {
            return _conn.UpdateAsync(entity);
        }

        #region Custom Method
        /// <summary>
        /// Every order of one job; the list is empty when the job has none.
        /// </summary>
        public Task<List<Orders>> GetOrderListByJobId(int JobId)
        {
            lock (syncRoot)
            {
                return _conn.Table<Orders>().Where(x => x.JobID == JobId).ToListAsync();
            }
        }

        /// <summary>
        /// Performs the same upsert as InsertAsync, but sends the update through this class's
        /// UpdateAsync.
        /// </summary>
        public Task<int> GetOrderAsync(Orders entity)
        {
            lock (syncRoot)
            {
                // Checks for this entity's OrderID, so the entity is updated only when its own row
                // exists.
                var record = _conn.Table<Orders>().FirstOrDefaultAsync(x => x.OrderID == entity.OrderID).Result;

                if (record == null)
                    return _conn.InsertAsync(entity);
                else
                    return UpdateAsync(entity);
            }
        }

        /// <summary>
        /// Clears the table and returns a task of the deleted count. An exception raised while
        /// starting the call is logged, and the method then returns 0.
        /// </summary>
        public Task<int> DeleteOrderRecord()
        {
            try
            {
                lock (syncRoot)
                {
                    var sql = @"Delete from Orders";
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
        /// Upserts each order in turn and blocks on every write, so the returned task is already
        /// complete. Example: three orders, two new and one already stored → 1 + 1 + 1 = 3 affected
        /// rows. A null or empty list gives 0.
        /// </summary>
        public Task<int> InsertEntitiesAsync(List<Orders> entities)
        {
            int insertedRecords = 0;
            if (entities != null && entities.Count > 0)
            {
                foreach (Orders entity in entities)
                {
                    // The lock is taken per order, so other callers can run between two orders of
                    // the same batch.
                    lock (syncRoot)
                    {
                        var record = _conn.Table<Orders>().FirstOrDefaultAsync(x => x.OrderID == entity.OrderID).Result;
                        if (record == null)
                        {
                            insertedRecords += _conn.InsertAsync(entity).Result;
                        }
                        else
                        {
                            insertedRecords += _conn.UpdateAsync(entity).Result;
                        }
                    }
                }

            }
            return Task.FromResult(insertedRecords);
        }
        /// <summary>
        /// Deletes each order and skips null entries. Returns the total of rows removed. entityList
        /// itself must not be null, because the foreach would throw.
        /// </summary>
        public Task<int> DeleteOrderListAsync(List<Orders> entityList)
        {
            int DeletedCount = 0;
            foreach (Orders order in entityList)
            {
                lock (syncRoot)
                {
                    if (order != null)
                        DeletedCount += _conn.DeleteAsync(order).Result;
                }
            }
            return Task.FromResult(DeletedCount);
        }
        /// <summary>
        /// Only the read runs under the lock. The deletes go through App.Database and await outside
        /// it.
        /// </summary>
        public async Task<string> DeleteCompletedOrderListAsync()
        {
            int delOrder = 0;
            int delJob = 0;
            List<Orders> completedOrderList = null;
            lock (syncRoot)
            {
                completedOrderList = _conn.Table<Orders>().Where(x => x.IsOrderProofPhotoUploded && x.IsSignatureUploded).ToListAsync().Result;
            }
            if (completedOrderList != null && completedOrderList.Count > 0)
            {
                // Groups the completed orders by job so that each job's orders are deleted just
                // before the job row. Example: orders with JobID 5, 5 and 9 form two groups,
                // handled as job 5 then job 9.
                var groupedRecords = completedOrderList.GroupBy(g => g.JobID);
                foreach (var item in groupedRecords)
                {
                    delOrder = await App.Database.Order.DeleteOrderListAsync(item.ToList());
                    delJob = await App.Database.Job.DeleteJobByIdAsync(item.Key);
                }
            }
            else
            {
                return "Record not availeable.";
            }
            return "deleted: OrderCount: " + delOrder + ":: deleted: JobCount: " + delJob;

        }

        /// <summary>
        /// Reads all orders of the job under the lock, then hands them to DeleteOrderListAsync,
        /// which takes the same lock again; Monitor allows this on the same thread.
        /// </summary>
        public Task<int> DeleteOrdersByJobIdAsync(int JobId)
        {
            lock (syncRoot)
            {
                var dgposall = _conn.Table<Orders>().Where(x =>x.JobID == JobId).ToListAsync().Result;
                return DeleteOrderListAsync(dgposall);
            }
        }

        /// <summary>
        /// Finds the order by OrderID with a blocking read, then deletes that row through
        /// DeleteAsync.
        /// </summary>
        public Task<int> DeleteOrdersByOrderIdAsync(int orderId)
        {
            lock (syncRoot)
            {
                var dgpos = _conn.Table<Orders>().Where(x => x.OrderID == orderId).FirstOrDefaultAsync().Result;
                return DeleteAsync(dgpos);
            }
        }
        #endregion

    }
}
