/*
 * Stores journey ETA details in a local SQLite table and uses the stored ETA and the delivery
 * window to decide whether a delivery goes to its resume screen. InsertAsync upserts by
 * JourneyEtaId. MoveToResumeScreen reads the row with JourneyEtaId 1, so the values it compares
 * come from that row.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DranoZo.Models;
using SQLite;
using System.Linq;
using System;

namespace DranoZo.Database.Repositories
{
    public class JourneyEtaDetailsRepository : IRepository<JourneyEtaDetails>
    {

        readonly SQLiteAsyncConnection _conn;
        private const string _strModuleName = "JourneyEtaDetailsRepository";
        public JourneyEtaDetailsRepository(SQLiteAsyncConnection conn)
        {
            _conn = conn;
            _conn.CreateTableAsync<JourneyEtaDetails>().Wait();
        }

        private static object syncRoot = new object();
        public Task<int> DeleteAsync(JourneyEtaDetails entity)
        {
            lock (syncRoot)
            {
                return _conn.DeleteAsync(entity);
            }
        }

        public Task<JourneyEtaDetails> FindByIdAsync(int Id)
        {
            lock (syncRoot)
            {
                return _conn.Table<JourneyEtaDetails>()
                    .Where(x => x.JourneyEtaId == Id)
                    .FirstOrDefaultAsync();
            }
        }
        public Task<List<JourneyEtaDetails>> GetDataAsync()
        {
            lock (syncRoot)
            {
                return _conn.Table<JourneyEtaDetails>().ToListAsync();
            }
        }
        public Task<int> InsertAsync(JourneyEtaDetails entity)
        {
            lock (syncRoot)
            {
                // Blocks on the lookup under the lock; a row already stored with this JourneyEtaId
                // is updated, and otherwise a new row is inserted.
                var objJourneyEtaDetails = _conn.Table<JourneyEtaDetails>().FirstOrDefaultAsync(x => x.JourneyEtaId == entity.JourneyEtaId).Result;
                if (objJourneyEtaDetails == null)
                {
                    return _conn.InsertAsync(entity);
                }
                else
                {
                    return UpdateAsync(entity);
                }
            }
        }

        /// <summary>
        /// Goes straight to UpdateAsync, without the lookup-and-insert path of the other overload.
        /// </summary>
        public Task<int> InsertAsync(JourneyEtaDetails entity, int JourneyEtaId)
        {
            lock (syncRoot)
            {
                return UpdateAsync(entity);
            }
        }

        public Task<int> UpdateAsync(JourneyEtaDetails entity)
        {
            lock (syncRoot)
            {
                return _conn.UpdateAsync(entity);
            }
        }


        public bool MoveToResumeScreen(OngoingDelivery onGoingDelivery)
        {
            bool imove = false;
            try
            {
                // The remaining checks run only for screens that IsOrderPicked accepts; any other
                // screen returns false at once.
                imove = Helper.Common.Instance.IsOrderPicked(onGoingDelivery.CurrentUIScreen);
                if (imove)
                {
                    var objJourneyEtaDetails = FindByIdAsync(1).Result;
                    // Only times of day are compared, so dates are ignored. An unset expected time
                    // (DateTime.MinValue) skips this test. An expected door time later than now
                    // keeps the delivery off the resume screen, e.g. expected 14:30 at 14:00 gives
                    // false.
                    if ((objJourneyEtaDetails.AtcustomDoorExpectedTime == DateTime.MinValue ? false : objJourneyEtaDetails.AtcustomDoorExpectedTime.TimeOfDay > DateTime.Now.TimeOfDay))
                    {
                        imove = false;
                    }
                    else
                    {
                        // Otherwise the start of the delivery window decides: at 14:00, a start of
                        // 13:00 gives true and a start of 15:00 gives false.
                        if (onGoingDelivery.DeliveryWindowStartTime.TimeOfDay <= DateTime.Now.TimeOfDay)
                        {
                            imove = true;
                        }
                        else
                        {
                            imove = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception gives false. This includes a missing row 1, whose null result
                // throws when its field is read.
                imove = false;
            }

            return imove;

        }

        public Task<int> DeleteJourneyEtaDetailsRecord()
        {
            lock (syncRoot)
            {
                string commndtext = "Delete from JourneyEtaDetails";
                return _conn.ExecuteAsync(commndtext);
            }
        }

    }

}
