/*
 * Table access for device information rows under one static lock shared by all instances. Reads
 * return the first row instead of doing a keyed lookup, and a separate method clears the table.
 */
using DranoZo.Helper;
using DranoZo.Models;
using SQLite;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DranoZo.Database.Repositories
{
    public class DeviceInformationRepository : IRepository<DeviceInformation>
    {
        readonly SQLiteAsyncConnection _conn;
        private const string _strModuleName = "DeviceInformationRepository";

        public DeviceInformationRepository(SQLiteAsyncConnection conn)
        {
            _conn = conn;
            _conn.CreateTableAsync<DeviceInformation>().Wait();
        }
        static object syncRoot = new object();
        public Task<int> DeleteAsync(
            DeviceInformation entity)
        {
            lock (syncRoot)
            {
                return _conn.DeleteAsync(entity);
            }
        }

        public Task<List<DeviceInformation>> GetDataAsync()
        {
            lock (syncRoot)
            {
                return _conn.Table<DeviceInformation>().ToListAsync();
            }
        }

        /// <summary>
        /// Adds a row without removing existing ones; GetAllDataAsync still returns only one row.
        /// </summary>
        public Task<int> InsertAsync(DeviceInformation entity)
        {
            lock (syncRoot)
            {
                return _conn.InsertAsync(entity);
            }
        }

        public Task<int> UpdateAsync(DeviceInformation entity)
        {
            lock (syncRoot)
            {
                return _conn.UpdateAsync(entity);
            }
        }

        public Task<DeviceInformation> FindByIdAsync(int Id)
        {
            lock (syncRoot)
            {
                return Task.FromResult<DeviceInformation>(null);
            }
        }

        /// <summary>
        /// Returns only the first row, or null when the table is empty, rather than a list.
        /// </summary>
        public Task<DeviceInformation> GetAllDataAsync()
        {
            lock (syncRoot) 
            { 

            var val = _conn.Table<DeviceInformation>().FirstOrDefaultAsync();
            return val ;
        }
    }



    /// <summary>
    /// Deletes every device information row under the same lock as the other methods.
    /// </summary>
    public Task<int> DeleteDeviceInformation()
        {
            lock (syncRoot)
            {

                var sql = "Delete from DeviceInformation";
                return _conn.ExecuteAsync(sql);
            }
        }
    

       
    }
}
