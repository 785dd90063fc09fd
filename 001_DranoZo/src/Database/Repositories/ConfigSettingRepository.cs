/*
 * Stores configuration settings as key and value pairs under one static lock. A bulk insert always
 * replaces the whole table. Values are read by key through a blocking lookup that returns an empty
 * string when the key is absent.
 */
using DranoZo.Helper;
using DranoZo.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DranoZo.Database.Repositories
{
    public class ConfigSettingRepository : IRepository<ConfigSetting>
    {
        readonly SQLiteAsyncConnection _conn;
        private const string _strModuleName = "ConfigSettingRepository";
        public ConfigSettingRepository(SQLiteAsyncConnection conn)
        {
            _conn = conn;
            _conn.CreateTableAsync<ConfigSetting>().Wait();
        }
        static object syncRoot = new object();
        public Task<int> DeleteAsync(ConfigSetting entity)
        {
            lock (syncRoot)
            {
                return _conn.DeleteAsync(entity);
            }
        }

        public Task<ConfigSetting> FindByIdAsync(int Id)
        {
            lock (syncRoot)
            {
               return _conn.Table<ConfigSetting>().Where(x => x.ConfigId == Id).FirstOrDefaultAsync();
            }
        }

        public Task<List<ConfigSetting>> GetDataAsync()
        {
            lock (syncRoot)
            {
                return _conn.Table<ConfigSetting>().ToListAsync();
            }
        }

        public Task<int> InsertAsync(ConfigSetting entity)
        {
          
            lock (syncRoot)
            {
                return _conn.InsertAsync(entity);
            }
        }

        /// <summary>
        /// Waits for the table to be emptied before inserting, so the stored settings become
        /// exactly the given list. The nested DeleteAreaRecord call re-enters the same lock.
        /// </summary>
        public Task<int> InsertAllAsync(List<ConfigSetting> entityList)
        {
            lock (syncRoot)
            {
                DeleteAreaRecord().Wait();

                return _conn.InsertAllAsync(entityList);
            }
        }

        public Task<int> DeleteAreaRecord()
        {
            lock (syncRoot)
            {
                var sql = "Delete from ConfigSetting";
                return _conn.ExecuteAsync(sql);

            }
        }

        public Task<int> UpdateAsync(ConfigSetting entity)
        {
           
            lock (syncRoot)
            {
                return _conn.UpdateAsync(entity);
            }
        }

        /// <summary>
        /// Blocks until it has the first row whose Configkey equals key, and returns that row's
        /// Configvalue. When no row matches it returns an empty string rather than null, so a
        /// missing key cannot be told apart from a stored empty value.
        /// </summary>
        public string FindByConfigKeyAsync(string key)
        {
            
            lock (syncRoot)
            {
                var cfg = _conn.Table<ConfigSetting>().FirstOrDefaultAsync(x => x.Configkey.Equals(key)).Result;

                return cfg == null ? "" : cfg.Configvalue;
            }
        }
    }
}
