/*
 * Stores regions in a local SQLite table, matched by RegionId. InsertAsync upserts a single
 * region, and InsertAllAsync adds a whole list without checking for existing rows.
 * DeleteRegionRecord clears the table. Every method holds the static lock shared by all instances
 * while it starts its call.
 */
using SQLite;
using System.Threading.Tasks;
using System.Collections.Generic;
using DranoZo.Models;

namespace DranoZo.Database.Repositories
{
    public class RegionRepository : IRepository<Region>
    {
        private readonly SQLiteAsyncConnection _conn;
        private static object syncRoot = new object();

        public RegionRepository(SQLiteAsyncConnection conn)
        {
            _conn = conn;
            _conn.CreateTableAsync<Region>().Wait();
        }

        public Task<int> DeleteAsync(Region entity)
        {
            lock (syncRoot)
            {
                return _conn.DeleteAsync(entity);
            }
        }

        public Task<Region> FindByIdAsync(int Id)
        {
            lock (syncRoot)
            {
                // The task yields null when no region has that RegionId.
                return _conn.Table<Region>().Where(x => x.RegionId == Id).FirstOrDefaultAsync();
            }
        }

        public Task<List<Region>> GetDataAsync()
        {
            lock (syncRoot)
            {
                return _conn.Table<Region>().ToListAsync();
            }
        }

        public Task<int> InsertAsync(Region entity)
        {
            lock (syncRoot)
            {
                // Blocking lookup under the lock. Example: RegionId 3 already stored →
                // UpdateAsync; otherwise the region is inserted.
                var region = _conn.Table<Region>().FirstOrDefaultAsync(x => x.RegionId == entity.RegionId).Result;
                if (region != null)
                    return _conn.UpdateAsync(entity);
                else
                   return _conn.InsertAsync(entity);
            }
        }

        public Task<int> UpdateAsync(Region entity)
        {
            lock (syncRoot)
            {
                return _conn.UpdateAsync(entity);
            }
        }

        /// <summary>
        /// No existence check, so lists that repeat stored RegionIds depend on the table's
        /// constraints. sqlite-net runs the batch in one transaction by default. A null list gives
        /// a finished task of 0.
        /// </summary>
        public Task<int> InsertAllAsync(List<Region> entityList)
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
        /// Removes every region row but keeps the table.
        /// </summary>
        public Task<int> DeleteRegionRecord()
        {
            lock (syncRoot)
            {
                var sql = @"Delete from Region";
                return _conn.ExecuteAsync(sql);
            }
        }
    }
}
