using System.Collections.Generic;
using System.Threading.Tasks;
using DranoZo.Models;
using DranoZo.ViewModels;
using DranoZo.Helper;
using System.Linq;
using SQLite;
using System;

namespace DranoZo.Database.Repositories
{
    /// <summary>
    /// Caches vehicles keyed on Vehicleid. All instances share one static lock.
    /// </summary>
    public class VehicleRepository : IRepository<Vehicle>
    {
        private static readonly object syncRoot = new object();
        private readonly SQLiteAsyncConnection _conn;
        private const string _strModuleName = "VehicleRepository";

        public VehicleRepository(SQLiteAsyncConnection conn)
        {
            _conn = conn;
            _conn.CreateTableAsync<Vehicle>().Wait();
        }

        /// <summary>
        ///  This method deletes Vehicle object data asynchronously.
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public Task<int> DeleteAsync(Vehicle entity)
        {
            lock (syncRoot)
            {
                return _conn.DeleteAsync(entity);
            }
        }

        /// <summary>
        /// This method returns the Vehicle based on Id asynchronously
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public Task<Vehicle> FindByIdAsync(int Id)
        {
            lock (syncRoot)
            {
                return _conn.Table<Vehicle>().Where(x => x.Vehicleid == Id).FirstOrDefaultAsync();
            }
        }

        public Task<List<Vehicle>> GetDataAsync()
        {
            lock (syncRoot)
            {
                return _conn.Table<Vehicle>().ToListAsync();
            }
        }

        /// <summary>
        /// Acts as an upsert keyed on Vehicleid. The existence check blocks while the lock is held.
        /// </summary>
        public Task<int> InsertAsync(Vehicle entity)
        {
            lock (syncRoot)
            {
                //Check if Vehicle is already there, if yes update it , else insert
                if (_conn.Table<Vehicle>().FirstOrDefaultAsync(x => x.Vehicleid == entity.Vehicleid).Result == null)
                {
                    return _conn.InsertAsync(entity);
                }
                else
                {
                    // Runs from inside the outer lock. This works because a C# lock can be entered
                    // again by the same thread.
                    return UpdateAsync(entity);
                }
            }
        }

        /// <summary>
        /// This method updates the data of Vehicle
        /// </summary>
        /// <param name="entity"></param>
        /// <returns></returns>
        public Task<int> UpdateAsync(Vehicle entity)
        {
            lock (syncRoot)
            {
                return _conn.UpdateAsync(entity);
            }
        }

        /// <summary>
        /// This method returns a new Vehicle for the given view model
        /// </summary>
        /// <returns>The vehicle.</returns>
        /// <param name="item">Item.</param>
        public Vehicle ConvertModelToViewModel(JobViewModel item)
        {
            Vehicle objJob = new Vehicle();
            try
            {
                objJob = new Vehicle()
                {
                };
            }
            catch (System.Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return objJob;
        }

        /// <summary>
        /// This method deletes all Vehicle records 
        /// </summary>
        /// <returns></returns>
        public Task<int> DeleteJobRecord()
        {
            lock (syncRoot)
            {
                string strDeleteQuery = "Delete from Vehicle";
                return _conn.ExecuteAsync(strDeleteQuery);
            }
        }

        /// <summary>
        /// This method deletes a Vehicle record based on Id
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        public Task<int> DeleteVehicleByIdAsync(int Id)
        {
            lock (syncRoot)
            {
                var objJob = _conn.Table<Vehicle>().FirstOrDefaultAsync(x => x.Vehicleid == Id).Result;
                if (objJob != null)
                {
                    return _conn.DeleteAsync(objJob);
                }
                else
                {
                    return Task.FromResult(1);
                }
            }
        }

        /// <summary>
        /// This method deletes the Vehicle records in list
        /// </summary>
        /// <param name="entityList"></param>
        /// <returns></returns>
        public Task<int> DeleteJobListAsync(List<Vehicle> entityList)
        {
            lock (syncRoot)
            {
                int iDeleted = 0;
                if (entityList != null)
                {
                    foreach (Vehicle objVehicle in entityList)
                        iDeleted += _conn.DeleteAsync(objVehicle).Result;
                }
                return Task.FromResult(iDeleted);
            }
        }
    }
}
