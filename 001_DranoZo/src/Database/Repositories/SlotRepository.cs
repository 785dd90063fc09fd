/*
 * Keeps booking time slots in a local SQLite table over a shared async connection, with CRUD
 * calls, a bulk clear and insert, and date-based queries. The table is created when an instance is
 * built, and most calls lock a static object. Slots that arrive with UTC times go through
 * InsertSlotsInLocalDB. It clears the table, converts the times to local and builds a display
 * range, then inserts the rows one at a time. Several queries load the whole table and filter it
 * in memory, blocking on the connection's tasks.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DranoZo.Models;
using DranoZo.Helper;
using System.Linq;
using SQLite;

namespace DranoZo.Database.Repositories
{
    public class SlotRepository : IRepository<Slot>
    {
        /// <summary>
        /// Because this is static, every SlotRepository instance shares it; the lock is held only
        /// while a call is issued, not until its returned task completes.
        /// </summary>
        private static readonly object syncRoot = new object();
        private readonly SQLiteAsyncConnection _conn;


        public SlotRepository(SQLiteAsyncConnection conn)
        {
            _conn = conn;
            // Blocks until the Slot table exists, so later calls on this instance can rely on it.
            _conn.CreateTableAsync<Slot>().Wait();
        }


        public Task<int> DeleteAsync(Slot entity)
        {
            lock (syncRoot)
            {
                return _conn.DeleteAsync(entity);
            }            
        }

        public Task<Slot> FindByIdAsync(int Id)
        {
            lock (syncRoot)
            {
                return _conn.Table<Slot>().Where(x => x.SlotId == Id).FirstOrDefaultAsync();
            }
        }

        public Task<List<Slot>> GetDataAsync()
        {
            lock (syncRoot)
            {
                return _conn.Table<Slot>().ToListAsync();
            }
        }

        public Task<int> InsertAsync(Slot entity)
        {
            lock (syncRoot)
            {
                return _conn.InsertAsync(entity);
            }
        }
        public Task<int> UpdateAsync(Slot entity)
        {
            lock (syncRoot)
            {
                return _conn.UpdateAsync(entity);
            }
        }
        public Task<int> DeleteSlotsRecord()
        {
            lock (syncRoot)
            {
                string strDeleteQuery = "Delete from Slot";
                return _conn.ExecuteAsync(strDeleteQuery);
            }
        }
        /// <summary>
        /// When IsFirstClearRecords is true, the delete is waited on before the insert is
        /// queued, and both run on the same connection.
        /// </summary>
        public Task<int> InsertAllAsync(List<Slot> entityList, bool IsFirstClearRecords)
        {
            lock (syncRoot)
            {
                if (IsFirstClearRecords)
                    DeleteSlotsRecord().Wait();

                // The true argument runs every insert in one transaction, so a failure part way
                // leaves none of the list inserted.
                return _conn.InsertAllAsync(entityList,true);
            }
        }
        public Task<List<Slot>> GetAllSlotsByBookingId(long BookingId)
        {
            lock (syncRoot)
            {
                return _conn.Table<Slot>().Where(x => x.BookingId == BookingId).ToListAsync();
            }
        }
        /// <summary>
        /// iResult adds up the row count each insert reports, so five slots inserted give 5; if an
        /// exception stops the loop, the count reached so far is returned and the error is only
        /// logged.
        /// </summary>
        public Task<int> InsertSlotsInLocalDB(List<Slot> Slots, long BookingId)
        {
            int iResult = 0;

            try
            {
                DeleteSlotsRecord().Wait();
                // The conversion edits the caller's Slot objects in place and clears the table
                // once more; an error in it is logged inside, and the inserts below still run.
                UpdateSlotsUTCtoLocalTime(Slots, BookingId);

              
                foreach (Slot objSlot in Slots)
                {
                    int iUpdated = InsertAsync(objSlot).Result;
                    iResult = iResult + iUpdated;
                }
            }
            catch (Exception ex)
            {
                Common.Instance.WriteOutputLog("SendExceptionMail" +ex);
            }

            return Task.FromResult(iResult);
        }
        /// <summary>
        /// Clears the Slot table, then rewrites each slot's times to local time and fills
        /// FullTimeText; nothing is written to the database here, and the returned task has already
        /// completed.
        /// </summary>
        public Task<bool> UpdateSlotsUTCtoLocalTime(List<Slot> Slots, long BookingId)
        {
            bool IsSuccess = true;
            try
            {
                DeleteSlotsRecord().Wait();
             
                //AvailableSlots object
                foreach (Slot objSlot in Slots)
                {
                    // ToLocalTime treats Unspecified values as UTC and returns Local values
                    // unchanged, so running this again on the same objects does not shift them
                    // twice.
                    objSlot.StartDateTime = objSlot.StartDateTime.ToLocalTime();
                    objSlot.EndDateTime = objSlot.EndDateTime.ToLocalTime();

                    string StrFromTime = objSlot.StartDateTime.ToString("hh:mmtt");
                    string StrToTime = objSlot.EndDateTime.ToString("hh:mmtt");

                    // With "hh:mmtt", a slot from 14:05 to 15:30 local time gives
                    // "02:05PM-03:30PM"; the AM/PM text follows the current culture.
                    objSlot.FullTimeText = StrFromTime + "-" + StrToTime;
                  
                }

               
            }
            catch (Exception ex)
            {
                IsSuccess = false;
                Common.Instance.WriteOutputLog("SendExceptionMail" + ex);
            }
            return Task.FromResult(IsSuccess);
        }
        public Task<List<Slot>> GetSlotsByDate(DateTime datetime)
        {
            lock (syncRoot)
            {
                // Matches on the calendar day of BookingDate only, ignoring the time of day.
                return _conn.Table<Slot>().Where(x => x.BookingDate.Date == datetime.Date).ToListAsync();
            }
        }
        /// <summary>
        /// Loads every row under the lock and keeps those whose StartDateTime falls on the same
        /// calendar day as datetime; any error gives an empty list.
        /// </summary>
        public Task<List<Slot>> GetSlotsByDateFromLocalDB(DateTime datetime, bool flag = false)
        {
            var lstSlotsResult = new List<Slot>();
            try
            {
                lock (syncRoot)
                {
                    //Fetch all Available Slots data
                    var lstAllSlots = _conn.Table<Slot>().ToListAsync().Result;
                    foreach (var item in lstAllSlots)
                    {
                        if (item.StartDateTime.Date == datetime.Date)
                        {
                            lstSlotsResult.Add(item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                lstSlotsResult = new List<Slot>();
                Common.Instance.WriteOutputLog("SendExceptionMail"+ex);
            }
           return Task.FromResult(lstSlotsResult);
        }
        public Task<List<Slot>> GetDriverConfirmSlotsByDate(DateTime datetime)
        {
            var lstSlotsResult = new List<Slot>();
            
                //Fetch all Available Slots data
                var lstAllSlots = _conn.Table<Slot>().ToListAsync().Result;
                
                foreach (var item in lstAllSlots)
                {
                    // Dates are compared as yyyy-MM-dd strings, so times of day are ignored; this
                    // query and the next read without taking the lock.
                    string BookingDateString = item.BookingDate.ToString("yyyy-MM-dd");
                    string dateSelectedString = datetime.ToString("yyyy-MM-dd");

                    if (BookingDateString == dateSelectedString)
                    {
                        lstSlotsResult.Add(item);
                    }
                }
             
            return Task.FromResult(lstSlotsResult);
        }

        public Task<List<Slot>> GetDriverBookedSlotsByDate(DateTime datetime)
        {
            var AllSlots = _conn.Table<Slot>().ToListAsync().Result;          

            var lstSlotsResult = new List<Slot>();
            foreach (var item in AllSlots)
            {
                // Keeps only slots whose StatusText is exactly "Confirmed" or "WaitingList",
                // compared case-sensitively, and whose BookingDate falls on the given day.
                if (item.StatusText.Equals("Confirmed") == true || item.StatusText.Equals("WaitingList") == true)
                {

                    if (item.BookingDate.Date == datetime.Date)
                    {
                        lstSlotsResult.Add(item);
                    }
                }
            }

            return Task.FromResult(lstSlotsResult);
        }
    }
}
