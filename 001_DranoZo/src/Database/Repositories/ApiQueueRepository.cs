/*
 * Plain table access for queued API calls. Each call is issued under one static lock shared by all
 * instances of the repository.
 */
using DranoZo.Models;
using SQLite;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DranoZo.Database.Repositories
{
    public class ApiQueueRepository : IRepository<ApiQueue>
    {
        readonly SQLiteAsyncConnection _conn;

        public ApiQueueRepository(SQLiteAsyncConnection conn)
        {
            _conn = conn;
            _conn.CreateTableAsync<ApiQueue>().Wait();
        }

        public Task<int> DeleteAsync(ApiQueue entity)
        {
            lock (syncRoot)
            {
                return _conn.DeleteAsync(entity);
            }
        }

        static object syncRoot = new object();

        /// <summary>
        /// Looks up the first entry whose MethodCode equals id. When several queued entries share a
        /// method code, only one of them is returned.
        /// </summary>
        public Task<ApiQueue> FindByIdAsync(int id)
        {
            lock (syncRoot)
            {
                return _conn.Table<ApiQueue>().Where(x => x.MethodCode == id).FirstOrDefaultAsync();
            }
        }

        public Task<List<ApiQueue>> GetDataAsync()
        {
            lock (syncRoot)
            {
                return _conn.Table<ApiQueue>().ToListAsync();
            }
        }

        /// <summary>
        /// Adds a new row every time, with no check for an existing entry.
        /// </summary>
        public Task<int> InsertAsync(ApiQueue entity)
        {
            lock (syncRoot)
            {
                return _conn.InsertAsync(entity);
            }
        }

        public Task<int> UpdateAsync(ApiQueue entity)
        {
            lock (syncRoot)
            {
                return _conn.UpdateAsync(entity);
            }
        }
    }
}
