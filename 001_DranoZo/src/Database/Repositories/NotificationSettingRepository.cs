/*
 * Keeps notification settings in a local SQLite table reached through a shared async connection.
 * InsertAsync clears the table before adding the new entity, so each insert replaces whatever rows
 * were there. Reads return either every row or only the first one found. Each method takes a
 * static lock shared by all instances while it starts its call; most methods return the task
 * without awaiting it, so the database work can finish after the lock is released.
 */
using System.Linq;
using SQLite;
using System.Threading.Tasks;
using System.Collections.Generic;
using DranoZo.Models;
using System;

namespace DranoZo.Database.Repositories
{
    public class NotificationSettingRepository : IRepository<NotificationSetting>
    {
        /// <summary>
        /// Connection supplied by the caller; the table is created on it in the constructor.
        /// </summary>
        private readonly SQLiteAsyncConnection _conn;
        /// <summary>
        /// Static, so every instance of this repository serialises on the same lock.
        /// </summary>
        private static object syncRoot = new object();
        private const string _strModuleName = "NotificationSettingRepository";

        /// <summary>
        /// Blocks until the table exists, so no later method has to create it.
        /// </summary>
        public NotificationSettingRepository(SQLiteAsyncConnection conn)
        {
            _conn = conn;
            _conn.CreateTableAsync<NotificationSetting>().Wait();
        }

        public Task<int> DeleteAsync(NotificationSetting entity)
        {
            lock (syncRoot)
            {
                return _conn.DeleteAsync(entity);
            }
        }

        public Task<NotificationSetting> FindByIdAsync(int Id)
        {
            lock (syncRoot)
            {
                return null;
            }
        }

        public Task<List<NotificationSetting>> GetDataAsync()
        {
            lock (syncRoot)
            {
                return _conn.Table<NotificationSetting>().ToListAsync();
            }
        }

        public Task<int> InsertAsync(NotificationSetting entity)
        {
            lock (syncRoot)
            {
                // Clears every existing row so the new entity becomes the only one; the insert
                // starts only after the delete has finished.
                DeleteNotificationTokenRecord().Wait();
                return _conn.InsertAsync(entity);
            }
           
        
        }

        public Task<int> UpdateAsync(NotificationSetting entity)
        {
            lock (syncRoot)
            {
                return _conn.UpdateAsync(entity);
            }
        }

        #region Custom Methods

        /// <summary>
        /// Returns the first row, or a task of null when the table is empty; rows are not ordered,
        /// so with several rows any one may come back.
        /// </summary>
        public Task<NotificationSetting> GetAppSettingsAsync()
        {
            try
            {
                lock (syncRoot)
                {
                    return _conn.Table<NotificationSetting>().FirstOrDefaultAsync();
                }
            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// Removes every row with raw SQL and returns how many were deleted. The table itself
        /// stays.
        /// </summary>
        public async Task<int> DeleteNotificationTokenRecord()
        {


            var sql = @"Delete from NotificationSetting";
            // ConfigureAwait(false) lets the continuation run without the caller's context;
            // InsertAsync blocks on this method with Wait(), and a continuation waiting for a
            // blocked UI thread could never resume.
            var deleteCount = await _conn.ExecuteAsync(sql).ConfigureAwait(false);
            return deleteCount;
        }



        #endregion
    }
}
