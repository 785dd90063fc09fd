/*
 * Stores vehicle type and color choices as JSON text in a local SQLite table and reads them back
 * as string lists. InsertVehicleOptionInfo serializes both lists into one new row without removing
 * earlier rows. Since the getters read only the first row returned, clearing first with
 * DeleteVehicleOptionRecord keeps the new row the one they see. The getters fall back to an empty
 * list on any error or blank entry. Inserts and getters block on the connection's tasks.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DranoZo.Helper;
using SQLite;
using Newtonsoft.Json;
using System.Linq;
using System;
using DranoZo.Models;

namespace DranoZo.Database.Repositories
{
    public class VehicleOptionRepository : IRepository<VehicleOption>
    {
        /// <summary>
        /// Because this is static, the lock is shared by all instances; it is held while a call is
        /// issued, not until its task finishes.
        /// </summary>
        private static readonly object syncRoot = new object();
        private readonly SQLiteAsyncConnection _conn;
        private const string _strModuleName = "VehicleOptionRepository";

        public VehicleOptionRepository(SQLiteAsyncConnection conn)
        {
            _conn = conn;
            // Blocks until the table exists, so the synchronous helpers below can read it straight
            // away.
            _conn.CreateTableAsync<VehicleOption>().Wait();
        }
        #region "Common methods"
        public Task<List<VehicleOption>> GetDataAsync()
        {
            lock (syncRoot)
            {
                return _conn.Table<VehicleOption>().ToListAsync();
            }
        }

        public Task<int> InsertAsync(VehicleOption entity)
        {
            lock (syncRoot)
            {
                return _conn.InsertAsync(entity);
            }
        }
        public Task<int> DeleteAsync(VehicleOption entity)
        {
            return null;
        }
        public Task<int> UpdateAsync(VehicleOption entity)
        {
            lock (syncRoot)
            {

                return _conn.UpdateAsync(entity);
            }
        }

        public Task<VehicleOption> FindByIdAsync(int Id)
        {
            return null;
        }



        #endregion

        /// <summary>
        /// This method deletes all VehicleOption records 
        /// </summary>
        /// <returns></returns>
        public Task<int> DeleteVehicleOptionRecord()
        {
            lock (syncRoot)
            {
                string strDeleteQuery = "Delete from VehicleOption";
                return _conn.ExecuteAsync(strDeleteQuery);
            }
        }
        public bool InsertVehicleOptionInfo(List<string> vehicleTypeOptions, List<string> vehicleColorOptions)
        {
            bool IsRecordInserted = false;
            try
            {

                // A null or empty list leaves its column unset rather than storing an empty JSON
                // array.
                VehicleOption objVehicleOption = new VehicleOption();

                //Checking for null or empty
                if (((vehicleTypeOptions != null) && (vehicleTypeOptions.Count > 0)))
                {
                    objVehicleOption.VehicleTypeOptions = JsonConvert.SerializeObject(vehicleTypeOptions);
                }
                if (((vehicleColorOptions != null) && (vehicleColorOptions.Count > 0)))
                {
                    objVehicleOption.VehicleColorOptions = JsonConvert.SerializeObject(vehicleColorOptions);
                }

                // Blocks on the insert outside syncRoot; a positive row count means the row was
                // written, and any exception makes the method return false.
                int iRecordInserted = _conn.InsertAsync(objVehicleOption).Result;
                if (iRecordInserted > 0) //Record inserted
                {
                    IsRecordInserted = true;
                }

            }
            catch (Exception)
            {
                IsRecordInserted = false;
            }

            return IsRecordInserted;
        }
        public List<String> GetVehicleTypeList()
        {
            List<String> lstVehicleTypes= new List<string>();
            try
            {
                // GetDataAsync takes the lock and this blocks on its result; rows come back in
                // table order, and only the first is used.
                var objVehicleData = GetDataAsync().Result;
                if ((objVehicleData != null) && (objVehicleData.Count > 0))
                {
                    // For a stored ["Sedan",""], the empty entry turns the whole result into an
                    // empty list rather than ["Sedan"]; invalid JSON also lands in the catch and
                    // gives an empty list.
                    lstVehicleTypes = JsonConvert.DeserializeObject<List<string>>(objVehicleData[0].VehicleTypeOptions);


                    //Checking for null or empty entries
                    if (lstVehicleTypes.Any(x => string.IsNullOrEmpty(x)))
                    {
                        lstVehicleTypes = new List<string>();
                    }
                }
               
               
            }
            catch (Exception)
            {
                lstVehicleTypes = new List<string>();
            }
            return lstVehicleTypes;
        }
        public List<String> GetVehicleColorList()
        {
            List<String> lstVehicleColor = new List<string>();
            try
            {        
                var objVehicleData = GetDataAsync().Result;
                if ((objVehicleData != null) && (objVehicleData.Count > 0))
                {
                    // The same rules as the type list apply: the first row's VehicleColorOptions
                    // is deserialized, and a blank entry or any exception yields an empty list.
                    lstVehicleColor = JsonConvert.DeserializeObject<List<string>>(objVehicleData[0].VehicleColorOptions);

                    //Checking for null or empty
                    if (lstVehicleColor.Any(x => string.IsNullOrEmpty(x)))
                    {
                        lstVehicleColor = new List<string>();
                    }
                }               
            }
            catch (Exception)
            {
                lstVehicleColor = new List<string>();
            }
            return lstVehicleColor;
        }
    }
}
