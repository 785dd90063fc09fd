/*
 * Keeps driver event rows in a local SQLite table, which the constructor creates if it is missing.
 * It offers basic create, read, update and delete, plus a lookup by event name. Each method issues
 * its sqlite-net call under the static syncRoot and returns the pending task, so the lock guards
 * only the start of the operation.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DranoZo.Models;
using SQLite;
using System.Linq;

namespace DranoZo.Database.Repositories
{
    public class DriverEventRepository : IRepository<DriverEvent>
    {
        readonly SQLiteAsyncConnection _conn;
        private const string _strModuleName = "DriverEventRepository";

        public DriverEventRepository(SQLiteAsyncConnection conn)
        {
            _conn = conn;
            _conn.CreateTableAsync<DriverEvent>().Wait();
        }
        private static object syncRoot = new object();
        public Task<int> DeleteAsync(DriverEvent entity)
        {
            lock (syncRoot)
            {
                return _conn.DeleteAsync(entity);
            }
        }

        public Task<DriverEvent> FindByIdAsync(int Id)
        {
            lock (syncRoot)
            {
                // Resolves to null when no row has this EventId.
                return _conn.Table<DriverEvent>()
                    .Where(x => x.EventId == Id)
                    .FirstOrDefaultAsync();
            }
        }
        public Task<List<DriverEvent>> GetDataAsync()
        {
            lock (syncRoot)
            {
                return _conn.Table<DriverEvent>().ToListAsync();
            }
        }
        public Task<int> InsertAsync(DriverEvent entity)
        {
            lock (syncRoot)
            {
                return _conn.InsertAsync(entity);
            }
        }

        public Task<int> UpdateAsync(DriverEvent entity)
        {
            lock (syncRoot)
            {
                return _conn.UpdateAsync(entity);
            }
        }
        public Task<List<DriverEvent>> GetEventListByEventName(string EventName)
        {
            lock (syncRoot)
            {
                // Matches rows whose EventName equals the argument; the list is empty when none
                // match.
                return _conn.Table<DriverEvent>().Where(x => x.EventName == EventName).ToListAsync();
            }
        }
    }
}
