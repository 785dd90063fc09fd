/*
 * Stores areas and offers reads filtered by selection flag and by region, plus a bulk insert that
 * skips areas already stored. Every method takes one static lock. Methods that call other methods
 * of this class take the lock again on the same thread, which reentrant locks allow.
 */
using DranoZo.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DranoZo.Database.Repositories
{
    public class AreaRepository : IRepository<Area>
    {
        readonly SQLiteAsyncConnection _conn;

        public AreaRepository(SQLiteAsyncConnection conn)
        {
            _conn = conn;
            _conn.CreateTableAsync<Area>().Wait();
        }
        static object syncRoot = new Object();
        public Task<int> DeleteAsync(Area entity)
        {
            lock (syncRoot)
            {
                return _conn.DeleteAsync(entity);
            }
        }

        public Task<Area> FindByIdAsync(int id)
        {
            lock (syncRoot)
            {
                return _conn.Table<Area>().Where(x => x.AreaID == id).FirstOrDefaultAsync();
            }
        }

        public Task<List<Area>> GetDataAsync()
        {
            lock (syncRoot)
            {
                return _conn.Table<Area>().ToListAsync();
            }
        }

        public Task<int> InsertAsync(Area entity)
        {
            lock (syncRoot)
            {
                return _conn.InsertAsync(entity);
            }
        }

        public Task<int> UpdateAsync(Area entity)
        {
            lock (syncRoot)
            {
                return _conn.UpdateAsync(entity);
            }
        }

        public Task<int> DeleteAreaRecord()
        {
            lock (syncRoot)
            {
                var sql = "Delete from Area";
                return _conn.ExecuteAsync(sql);
            }
        }

        /// <summary>
        /// Inserts each area whose AreaID is not yet stored, one at a time and blocking, and
        /// returns the number of rows inserted. For example, three areas of which one already
        /// exists give 2. An empty list gives 0. An exception stops the loop, and the count reached
        /// so far is returned.
        /// </summary>
        public Task<int> InsertAllAsync(List<Area> entityList)
        {
            int i = 0;
            try
            {
                lock (syncRoot)
                {
                    if (entityList.Count > 0)
                    {
                        
                        foreach (Area data in entityList)
                        {

                            if (_conn.Table<Area>().FirstOrDefaultAsync(x => x.AreaID == data.AreaID).Result == null)
                            {

                                var val = _conn.InsertAsync(data).Result;
                                i = i + val;
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            { }
            return Task.FromResult(i);
        }

        /// <summary>
        /// IsSelected is stored as text. A row counts as selected when its lowercased value is
        /// exactly "true", so "True" and "TRUE" match as well.
        /// </summary>
        public Task<List<Area>> GetSelectedAreaAsync()
        {
            lock (syncRoot)
            {
                return _conn.Table<Area>().Where(x => x.IsSelected.ToLower().Equals("true")).ToListAsync();
            }
        }


        /// <summary>
        /// Runs synchronously: it blocks while loading every area and then filters by RegionId in
        /// memory.
        /// </summary>
        public List<Area> GetAreaDatabyRegionIdAsync(long id)
        {
            lock (syncRoot)
            {

                List<Area> lstAreadata = ((this.GetDataAsync()).Result.Where<Area>(x => x.RegionId == id)).ToList();
                return lstAreadata;
            }

        }
    }
}
