/*
 * Holds job statistics in a local SQLite table, creating it on construction. Only inserting,
 * deleting and reading the first row through GetStatsDataAsync are supported, while FindByIdAsync,
 * GetDataAsync and UpdateAsync throw NotSupportedException.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.ViewModels;
using SQLite;


namespace DranoZo.Database.Repositories
{
    public class StatsRepository : IRepository<Stats>
    {
        /// <summary>
        /// Because this is static, the lock spans all StatsRepository instances; it covers issuing
        /// a call, not the completion of its task.
        /// </summary>
        private static readonly object syncRoot = new object();
        private readonly SQLiteAsyncConnection _conn;
        private const string _strModuleName = "StatsRepository";

        public StatsRepository(SQLiteAsyncConnection conn)
        {
            _conn = conn;
            _conn.CreateTableAsync<Stats>().Wait();
        }
        public Task<int> DeleteAsync(Stats entity)
        {
            lock (syncRoot)
            {
                return _conn.DeleteAsync(entity);
            }
        }

        public Task<Stats> FindByIdAsync(int Id)
        {
            throw new System.NotSupportedException();
        }

        public Task<List<Stats>> GetDataAsync()
        {
            throw new System.NotSupportedException();
        }
        /// <summary>
        /// This method return stats data of job
        /// </summary>
        /// <returns></returns>
        public Task<Stats> GetStatsDataAsync()
        {
            lock (syncRoot)
            {
                // Returns the first row in table order, or null when the table is empty.
                return _conn.Table<Stats>().FirstOrDefaultAsync();
            }
        }

        public Task<int> InsertAsync(Stats entity)
        {
            lock (syncRoot)
            {
                return _conn.InsertAsync(entity);
            }
        }

        public Task<int> UpdateAsync(Stats entity)
        {
            throw new System.NotSupportedException();
        }
    }
}
