/*
 * Holds the driver record in a local SQLite table and maps sign-up form data into a Driver entity.
 * When InsertAsync sees a new Driverid, it wipes the table before inserting, so that path leaves
 * at most one driver. A known Driverid is updated in place. GetCurrentDataAsync returns the first
 * row, which under that rule is the stored driver. Table operations run under the static syncRoot,
 * and the nested call into DeleteDriverRecord re-enters that lock on the same thread.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DranoZo.Models;
using SQLite;
using System.Linq;
using System;

namespace DranoZo.Database.Repositories
{
    public class DriverRepository : IRepository<Driver>
    {
        private const string _strModuleName = "DriverRepository";
        private readonly SQLiteAsyncConnection _conn;
        public DriverRepository(SQLiteAsyncConnection conn)
        {
            _conn = conn;
            _conn.CreateTableAsync<Driver>().Wait();
        }
        private static object syncRoot = new object();
        public Task<int> DeleteAsync(Driver entity)
        {
            lock (syncRoot)
            {
                return _conn.DeleteAsync(entity);
            }
        }

        public Task<Driver> FindByIdAsync(int Id)
        {
            lock (syncRoot)
            {
                return _conn.Table<Driver>()
                    .FirstOrDefaultAsync(x => x.Driverid == Id);
            }
        }
        public Task<List<Driver>> GetDataAsync()
        {
            lock (syncRoot)
            {
                return _conn.Table<Driver>().ToListAsync();
            }
        }
        public Task<Driver> GetCurrentDataAsync()
        {
            lock (syncRoot)
            {
                // Resolves to the first row, or to null on an empty table.
                return _conn.Table<Driver>().FirstOrDefaultAsync();
            }
        }
        public Task<int> InsertAsync(Driver entity)
        {
            lock (syncRoot)
            {
                // Blocks on the lookup inside the lock so the insert-or-update choice cannot
                // interleave with another call to this repository. Example: with stored Driverid
                // 12, incoming 15 gives a delete and then an insert, while incoming 12 gives an
                // update.
                if (_conn.Table<Driver>().FirstOrDefaultAsync(x => x.Driverid == entity.Driverid).Result == null)
                {
                    // Waited on so the old row is gone before the new one is inserted.
                    DeleteDriverRecord().Wait();
                    return _conn.InsertAsync(entity);
                }
                return _conn.UpdateAsync(entity);
            }
        }

        public Task<int> UpdateAsync(Driver entity)
        {
            lock (syncRoot)
            {
                Driver driverdata = _conn.Table<Driver>().Where(x => x.Driverid == entity.Driverid).FirstOrDefaultAsync().Result;

                // Only an existing driver is updated; for an unknown Driverid the task completes
                // with 0 and nothing is written.
                if (driverdata != null)
                {
                    return _conn.UpdateAsync(entity);
                }
                return Task.FromResult(0);
            }
        }

        public Task<int> DeleteDriverRecord()
        {
            lock (syncRoot)
            {
                string commndtext = "Delete from Driver";
                return _conn.ExecuteAsync(commndtext);
            }
        }
        public Driver GetDriverInformation(ViewModels.SignUpPageViewModel data)
        {
            Driver DriverInformation = new Driver();
            try
            {
                // A null or empty Driverid becomes "0" before conversion.
                DriverInformation.Driverid = Helper.Common.Instance.ConvertStringToInt(string.IsNullOrEmpty(data.Driverid) ? "0" : data.Driverid);
                // Fields the form does not supply are set to empty strings rather than left null.
                DriverInformation.Contact = "";
                DriverInformation.CreatedOn = "";
                DriverInformation.CreatedBy = "";
                DriverInformation.DriverToken = "";
                DriverInformation.UpdatedBy = "";
                DriverInformation.UpdatedOn = "";

                // Each null form value becomes an empty string, so the stored row holds no null
                // text for these fields.
                DriverInformation.FirstName = data.FirstName == null ? "" : data.FirstName;
                DriverInformation.LastName = data.LastName == null ? "" : data.LastName;
                DriverInformation.MobileNumber = data.Mobileno == null ? "" : data.Mobileno;
                DriverInformation.Address = data.Address == null ? "" : data.Address;
                DriverInformation.DriverRatings = data.Driverratings == null ? "" : data.Driverratings;
                DriverInformation.Status = data.Status == null ? "" : data.Status;
                DriverInformation.BirthDate = data.Dateofbirth == null ? "" : data.Dateofbirth;
                DriverInformation.Gender = data.Gender == null ? "" : data.Gender;
                DriverInformation.Emergencycontactname = data.Emergencycontactname == null ? "" : data.Emergencycontactname;
                DriverInformation.Emergencycontactno = data.Emergencycontactno == null ? "" : data.Emergencycontactno;
                DriverInformation.CurrentStatus = data.Currentstatus == null ? "" : data.Currentstatus;
                DriverInformation.Email = data.Email == null ? "" : data.Email;
                DriverInformation.Driverlicenseno = data.Driverlicenseno == null ? "" : data.Driverlicenseno;
                DriverInformation.Licensevalidtill = data.Licensevalidtill == null ? "" : data.Licensevalidtill;
            }
            catch (Exception ex)
            {
                // The failure is reported through SendExceptionMail, and the partly filled Driver
                // is still returned instead of the exception.
                DranoZo.Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return DriverInformation;
        }
    }
}
