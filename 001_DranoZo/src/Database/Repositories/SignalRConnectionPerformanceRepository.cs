/*
 * Records SignalR connection performance log entries in a local SQLite table. Entries are looked
 * up by LogId, and inserts are never checked for existing rows. Every method starts its call under
 * a static lock shared by all instances of this repository.
 */
using SQLite;
using System.Threading.Tasks;
using System.Collections.Generic;
using DranoZo.Models;

namespace DranoZo.Database.Repositories
{
    public class SignalRConnectionPerformanceRepository : IRepository<SignalRConnectionPerformanceLog>
    {
        private readonly SQLiteAsyncConnection _conn;
        /// <summary>
        /// Static, so separate instances still share one lock.
        /// </summary>
        private static object syncRoot = new object();
        private const string _strModuleName = "SignalRConnectionPerformanceRepository";

        public SignalRConnectionPerformanceRepository(SQLiteAsyncConnection conn)
        {
            _conn = conn;
            _conn.CreateTableAsync<SignalRConnectionPerformanceLog>().Wait();
        }

        public Task<int> DeleteAsync(SignalRConnectionPerformanceLog entity)
        {
            lock (syncRoot)
            {
                return _conn.DeleteAsync(entity);
            }
        }

        public Task<SignalRConnectionPerformanceLog> FindByIdAsync(int Id)
        {
            lock (syncRoot)
            {
                // The task yields null when no entry has that LogId.
                return _conn.Table<SignalRConnectionPerformanceLog>().Where(x => x.LogId == Id).FirstOrDefaultAsync();
            }
        }

        public Task<List<SignalRConnectionPerformanceLog>> GetDataAsync()
        {
            lock (syncRoot)
            {
                return _conn.Table<SignalRConnectionPerformanceLog>().ToListAsync();
            }
        }

        /// <summary>
        /// Unlike the other repositories, there is no existence check: each call adds a new row,
        /// even for an entry that was saved before.
        /// </summary>
        public Task<int> InsertAsync(SignalRConnectionPerformanceLog entity)
        {
            lock (syncRoot)
            {
                return _conn.InsertAsync(entity);
            }
        }

        /// <summary>
        /// sqlite-net matches the update on the entry's primary key.
        /// </summary>
        public Task<int> UpdateAsync(SignalRConnectionPerformanceLog entity)
        {
            lock (syncRoot)
            {
                return _conn.UpdateAsync(entity);
            }
        }
    }
}
