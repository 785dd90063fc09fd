/*
 * Keeps photo records in a local SQLite table and looks them up by name, path or id. InsertAsync
 * uses System_Name as the identity: if a row with the same System_Name exists, that row's ImageId
 * is copied onto the entity and the row is updated. Otherwise a new row is added. The query
 * helpers filter on substrings of ImagePath or System_Name, or compare a lowercased System_Name or
 * ImageName with the name passed in.
 */
using System.Linq;
using SQLite;
using System.Threading.Tasks;
using System.Collections.Generic;
using DranoZo.Models;

namespace DranoZo.Database.Repositories
{
    public class PhotoRepository : IRepository<Photo>
    {
        private readonly SQLiteAsyncConnection _conn;
        private static object syncRoot = new object();

        /// <summary>
        /// Deletes every photo row but keeps the table. It takes no lock.
        /// </summary>
        public Task<int> DeletePhotoTable()
        {

            var sql = @"Delete from Photo";
            return _conn.ExecuteAsync(sql);
        }

        public PhotoRepository(SQLiteAsyncConnection conn)
        {
            _conn = conn;
            _conn.CreateTableAsync<Photo>().Wait();
        }

        public Task<int> DeleteAsync(Photo entity)
        {
            lock (syncRoot)
            {
                return _conn.DeleteAsync(entity);
            }
        }

        public Task<Photo> FindByIdAsync(int Id)
        {
            lock (syncRoot)
            {
                return _conn.Table<Photo>().Where(x => x.ImageId.Equals(Id.ToString())).FirstOrDefaultAsync();
            }
        }

        public Task<List<Photo>> GetDataAsync()
        {
            lock (syncRoot)
            {
                return _conn.Table<Photo>().ToListAsync();
            }
        }

        public Task<int> InsertAsync(Photo entity)
        {
            lock (syncRoot)
            {
                var recordOK = _conn.Table<Photo>().Where(x => x.System_Name == entity.System_Name).FirstOrDefaultAsync().Result;
                if (recordOK != null)
                {
                    // Copies the stored row's ImageId onto the entity, so the update carries the
                    // id already recorded for this System_Name.
                    entity.ImageId = recordOK.ImageId;
                    return _conn.UpdateAsync(entity);
                }
                else
                {
                    return _conn.InsertAsync(entity);
                }
            }
        }

        public Task<int> UpdateAsync(Photo entity)
        {
            lock (syncRoot)
            {
                return _conn.UpdateAsync(entity);
            }
        }

        /// <summary>
        /// Photos whose ImagePath contains "Driver" or "Vehicle".
        /// </summary>
        public Task<List<Photo>> GetDriverRegistrationPhotosAsync()
        {
            lock (syncRoot)
            {
                return _conn.Table<Photo>().Where(x => x.ImagePath.Contains("Driver") || x.ImagePath.Contains("Vehicle")).ToListAsync();
            }
        }

        /// <summary>
        /// Substring match, so several photos can come back. Example: imageName "order12" matches
        /// "order12_1.jpg" and "order12_2.jpg".
        /// </summary>
        public Task<List<Photo>> GetOrderProofPhotosAsync(string imageName)
        {
            lock (syncRoot)
            {
                return _conn.Table<Photo>().Where(x => x.System_Name.Contains(imageName)).ToListAsync();
            }
        }

        /// <summary>
        /// Only the stored name is lowercased, so Name must already be lowercase to match. Example:
        /// stored "IMG1.JPG" matches "img1.jpg" but not "IMG1.JPG". The task yields null when no
        /// row matches.
        /// </summary>
        public Task<Photo> FindByImageNameAsync(string Name)
        {
            lock (syncRoot)
            {
                return _conn.Table<Photo>().FirstOrDefaultAsync(x => x.System_Name.ToLower().Equals(Name));
            }
        }

        /// <summary>
        /// Same lowercase rule as FindByImageNameAsync, applied to ImageName instead of
        /// System_Name.
        /// </summary>
        public Task<Photo> GetImageByNameAsync(string Name)
        {
            lock (syncRoot)
            {
                return _conn.Table<Photo>().Where(x => x.ImageName.ToLower().Equals(Name)).FirstOrDefaultAsync();
            }
        }
    }
}
