/*
 * Table access for booking days under one static lock. Its bulk insert can first empty the table
 * so that the new list replaces the stored one.
 */
using DranoZo.Models;
using SQLite;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DranoZo.Database.Repositories
{
    public class BookingDayRepository : IRepository<BookingDay>
    {
        readonly SQLiteAsyncConnection _conn;

        public BookingDayRepository(SQLiteAsyncConnection conn)
        {
            _conn = conn;
            _conn.CreateTableAsync<BookingDay>().Wait();
        }
        static object syncRoot = new object();
        public Task<int> DeleteAsync(BookingDay entity)
        {
            lock (syncRoot)
            {
                return _conn.DeleteAsync(entity);
            }
        }

        public Task<BookingDay> FindByIdAsync(int id)
        {
            lock (syncRoot)
            {
                return _conn.Table<BookingDay>().Where(x => x.BookingId == id).FirstOrDefaultAsync();
            }
        }


        public Task<List<BookingDay>> GetDataAsync()
        {
            lock (syncRoot)
            {
                return _conn.Table<BookingDay>().ToListAsync();
            }
        }

        /// <summary>
        /// Inserts without checking for an existing BookingId.
        /// </summary>
        public Task<int> InsertAsync(BookingDay entity)
        {
            lock (syncRoot)
            {
                return _conn.InsertAsync(entity);
            }
        }

        public Task<int> UpdateAsync(BookingDay entity)
        {
            lock (syncRoot)
            {
                return _conn.UpdateAsync(entity);
            }
        }

        /// <summary>
        /// Deletes every row of the BookingDay table.
        /// </summary>
        public Task<int> DeleteAreaRecord()
        {
            lock (syncRoot)
            {
                var sql = "Delete from BookingDay";
                return _conn.ExecuteAsync(sql);
            }
        }

        /// <summary>
        /// When IsFirstClearRecords is true the table is cleared first. The delete completes
        /// before the bulk insert is started.
        /// </summary>
        public Task<int> InsertAllAsync(List<BookingDay> entityList, bool IsFirstClearRecords)
        {
            // DeleteAreaRecord takes the same lock again on this thread, which is allowed because
            // the lock is reentrant. With IsFirstClearRecords false, the new rows are added to
            // those already stored, and an empty list leaves the table unchanged.
            lock (syncRoot)
            {
                if (IsFirstClearRecords)
                {
                    DeleteAreaRecord().Wait();
                }
               
                return _conn.InsertAllAsync(entityList);
            }
        }
    }
}
