/*
 * Stores return reasons in a local SQLite table, matched by ReturnReasonId. InsertAsync upserts a
 * single reason, InsertAllAsync adds a list without checks, and DeleteReturnReasonRecord clears
 * the table. All methods start their calls under a static lock shared by every instance.
 */
using SQLite;
using System.Threading.Tasks;
using System.Collections.Generic;
using DranoZo.Models;

namespace DranoZo.Database.Repositories
{
    public class ReturnReasonRepository : IRepository<ReturnReason>
    {
        private readonly SQLiteAsyncConnection _conn;
        private static object syncRoot = new object();
        private const string _strModuleName = "ReturnReasonRepository";

        public ReturnReasonRepository(SQLiteAsyncConnection conn)
        {
            _conn = conn;
            _conn.CreateTableAsync<ReturnReason>().Wait();
        }

        public Task<int> DeleteAsync(ReturnReason entity)
        {
            lock (syncRoot)
            {
                return _conn.DeleteAsync(entity);
            }
        }

        public Task<ReturnReason> FindByIdAsync(int Id)
        {
            lock (syncRoot)
            {
                // The task yields null when no reason has that ReturnReasonId.
                return _conn.Table<ReturnReason>().FirstOrDefaultAsync(x => x.ReturnReasonId == Id);
            }
        }

        public Task<List<ReturnReason>> GetDataAsync()
        {
            lock (syncRoot)
            {
                return _conn.Table<ReturnReason>().ToListAsync();
            }
        }

        public Task<int> InsertAsync(ReturnReason entity)
        {
            lock (syncRoot)
            {
                // The blocking read settles whether the row exists before a write is started.
                var returnReason = _conn.Table<ReturnReason>().FirstOrDefaultAsync(x => x.ReturnReasonId == entity.ReturnReasonId).Result;

                if (returnReason == null)
                    return _conn.InsertAsync(entity);
                else
                   return  UpdateAsync(entity);
            }
        }

        public Task<int> UpdateAsync(ReturnReason entity)
        {
            lock (syncRoot)
            {
                return _conn.UpdateAsync(entity);
            }
        }

        /// <summary>
        /// Adds every entry without looking for existing ids; by default sqlite-net wraps the batch
        /// in one transaction. A null list returns 0.
        /// </summary>
        public Task<int> InsertAllAsync(List<ReturnReason> entityList)
        {
            lock (syncRoot)
            {
                if (entityList != null)
                    return _conn.InsertAllAsync(entityList);
                else
                    return Task.FromResult(0);
            }
        }

        /// <summary>
        /// Deletes all rows but keeps the table.
        /// </summary>
        public Task<int> DeleteReturnReasonRecord()
        {
            lock (syncRoot)
            {
                var sql = @"Delete from ReturnReason";
                return _conn.ExecuteAsync(sql);
            }
        }
    }
}
