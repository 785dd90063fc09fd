/*
 * Keeps the stored announcements and runs every call under one static lock shared by all
 * instances. Inserting an announcement whose id is not yet stored first clears the whole table, so
 * that new announcement is left as the only row. Inserting an id that is already stored updates
 * that row instead.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DranoZo.Models;
using SQLite;

namespace DranoZo.Database.Repositories
{
    public class AnnouncementsRepository : IRepository<Announcements>
    {
        readonly SQLiteAsyncConnection _conn;
        private const string _strModuleName = "AnnouncementsRepository";

        public AnnouncementsRepository(SQLiteAsyncConnection conn)
        {

            _conn = conn;
            _conn.CreateTableAsync<Announcements>().Wait();
        }
        static object syncRoot = new Object();
        public Task<int> DeleteAsync(Announcements entity)
        {
            lock (syncRoot) { 
            return _conn.DeleteAsync(entity);
            }
        }

        public Task<Announcements> FindByIdAsync(int Id)
        {
            lock (syncRoot)
            {
                return _conn.Table<Announcements>().Where(x => x.AnnouncementId == Id).FirstOrDefaultAsync();
            }
        }

        public Task<List<Announcements>> GetDataAsync()
        {
            lock (syncRoot)
            {
                return _conn.Table<Announcements>().ToListAsync();
            }
        }

        /// <summary>
        /// The nested call to DeleteAannouncementRecord takes the same lock again. C# locks are
        /// reentrant on the same thread, so this does not deadlock.
        /// </summary>
        public Task<int> InsertAsync(Announcements entity)
        {
           
            lock (syncRoot)
            {
                if (_conn.Table<Announcements>().Where(x => x.AnnouncementId == entity.AnnouncementId).FirstOrDefaultAsync().Result == null)
                {

                    // Waited on so the table is cleared before the insert runs.
                    DeleteAannouncementRecord().Wait();
                    return _conn.InsertAsync(entity);
                }

                return _conn.UpdateAsync(entity);
            }
        }

        /// <summary>
        /// Updates only when a row with the same AnnouncementId exists; otherwise it writes nothing
        /// and returns a completed task with 0.
        /// </summary>
        public Task<int> UpdateAsync(Announcements entity)
        {
           

            lock (syncRoot)
            {
                if (_conn.Table<Announcements>().FirstOrDefaultAsync(x => x.AnnouncementId == entity.AnnouncementId).Result != null)
                {
                    return _conn.UpdateAsync(entity);
                }
                return Task.FromResult(0);
            }
        }

        /// <summary>
        /// Deletes every announcement; the task's result is the row count reported by ExecuteAsync.
        /// </summary>
        public Task<int> DeleteAannouncementRecord()
        {
           

            lock (syncRoot)
            {


                var sql = "Delete from Announcements";
                return _conn.ExecuteAsync(sql);
            }
        }

    }
}
