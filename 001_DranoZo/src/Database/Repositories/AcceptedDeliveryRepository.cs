/*
 * Stores accepted deliveries keyed by job id. Its insert updates an existing row instead of adding
 * a second one, and its read discards the stored delivery once the notification window has passed.
 * Several methods block on .Result or .Wait, so they finish synchronously even though they return
 * tasks.
 */
using DranoZo.Helper;
using DranoZo.Models;
using SQLite;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DranoZo.Database.Repositories
{
    public class AcceptedDeliveryRepository : IRepository<AcceptedDelivery>
    {
        readonly SQLiteAsyncConnection _conn;
        private const string _strModuleName = "AcceptedDeliveryRepository";
        /// <summary>
        /// Waits for the table to be created and swallows any exception, including a failure to
        /// create the table, so construction never throws.
        /// </summary>
        public AcceptedDeliveryRepository(SQLiteAsyncConnection conn)
        {
            try
            {
                _conn = conn;
                 _conn.CreateTableAsync<AcceptedDelivery>().Wait(); 
            }
            catch (Exception)
            {
            }
        }
       
        public Task<int> DeleteAsync(AcceptedDelivery entity)
        {
            return _conn.DeleteAsync(entity);
        }

        public Task<AcceptedDelivery> FindByIdAsync(int id)
        {
            // Matches on JobId, not on a row id.
            return _conn.Table<AcceptedDelivery>().Where(x => x.JobId == id).FirstOrDefaultAsync();
        }

        public Task<List<AcceptedDelivery>> GetDataAsync()
        {
            return _conn.Table<AcceptedDelivery>().ToListAsync();
        }

        /// <summary>
        /// Works as an upsert by JobId: it blocks while it looks for a row with the same JobId,
        /// inserts when none exists and updates otherwise. A failure in the lookup is reported and
        /// gives a task whose result is -1.
        /// </summary>
        public Task<int> InsertAsync(AcceptedDelivery entity)
        {
            try
            {
                if (_conn.Table<AcceptedDelivery>().FirstOrDefaultAsync(x => x.JobId == entity.JobId).Result == null)
                {
                    return _conn.InsertAsync(entity);
                }
                    
                return UpdateAsync(entity);
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return Task.FromResult(-1);
        }

        public Task<int> UpdateAsync(AcceptedDelivery entity)
        {
            return _conn.UpdateAsync(entity);
        }
        static object syncRoot = new Object();
        public Task<int> DeleteAllAcceptedDel()
        {
            try
            {
                lock (syncRoot)
                {

                    var sql = "Delete from AcceptedDelivery";

                    return _conn.ExecuteAsync(sql);
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return Task.FromResult(-1);
        }

        /// <summary>
        /// Reads the first stored delivery and treats it as expired when PromptLocalDateTime plus
        /// NotifyTenure seconds is earlier than now. For example, a delivery prompted at 10:00:00
        /// with a tenure of 30 is returned until 10:00:30; after that it is deleted and null is
        /// returned. An empty table gives null.
        /// </summary>
        public async Task<AcceptedDelivery> GetAvailableDelivery()
        {
            AcceptedDelivery delivery = null;
            try
            {
                delivery = await _conn.Table<AcceptedDelivery>().FirstOrDefaultAsync();
                if(delivery != null)
                {
                    if (DateTime.Compare(delivery.PromptLocalDateTime.AddSeconds(delivery.NotifyTenure), DateTime.Now) < 0)
                    {
                        await DeleteAsync(delivery);
                        return null;
                    }
                }
            }
            catch(Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return delivery;
        }
    }
}
