/*
 * Keeps time zone rows in a local SQLite table over a shared async connection, creating the table
 * on construction. It offers lookup by TimeZoneId, a listing in table order, single and bulk
 * inserts, update, single delete and a clear-all. Most of these calls run under a lock shared by
 * every instance of this class.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DranoZo.Models;
using System.Linq;
using SQLite;

namespace DranoZo.Database.Repositories
{
    public class TimeZoneRepository : IRepository<TimeZone>
    {
        private static readonly object syncRoot = new object();
        private readonly SQLiteAsyncConnection _conn;
       

        public TimeZoneRepository(SQLiteAsyncConnection conn)
        {
            _conn = conn;
            _conn.CreateTableAsync<TimeZone>().Wait();
           
        }
      
        public Task<int> DeleteAsync(TimeZone entity)
        {
            lock (syncRoot)
            {
                return _conn.DeleteAsync(entity);
            }          
        }

        public Task<TimeZone> FindByIdAsync(int Id)
        {
            lock (syncRoot)
            {
                return _conn.Table<TimeZone>().Where(x => x.TimeZoneId == Id).FirstOrDefaultAsync();
            }
        }

        public Task<List<TimeZone>> GetDataAsync()
        {
            lock (syncRoot)
            {
                return _conn.Table<TimeZone>().ToListAsync();
            }
        }

        public Task<int> InsertAsync(TimeZone entity)
        {
            // This call is issued without the syncRoot lock.
            return _conn.InsertAsync(entity);
        }
        public Task<int> UpdateAsync(TimeZone entity)
        {
            lock (syncRoot)
            {
                return _conn.UpdateAsync(entity);
            }
        }
        public Task<int> InsertAllAsync(List<TimeZone> entityList)
        {
            lock (syncRoot)
            {
                // A null list yields a completed task with 0, and nothing is inserted.
                if (entityList != null)
                    return _conn.InsertAllAsync(entityList);
                else
                    return Task.FromResult(0);
            }
        }
        public Task<int> DeleteTimeZoneRecord()
        {
            lock (syncRoot)
            {
                string strDeleteQuery = "Delete from TimeZone";
                // Clears every TimeZone row; the task yields the number of rows deleted.
                return _conn.ExecuteAsync(strDeleteQuery);
            }
        }

      
    }
}
