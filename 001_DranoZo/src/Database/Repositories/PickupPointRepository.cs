/*
 * Stores pickup points in a local SQLite table. When saving, pickupAddress is the identity:
 * InsertAsync updates the row with the same address, or adds a new row. The whole table can be
 * cleared with raw SQL. PickupPointVmToPickupPoint builds a fresh PickupPoint field by field from
 * another one, leaving out the id.
 */
using SQLite;
using System.Threading.Tasks;
using System.Collections.Generic;
using DranoZo.Models;
using System.Linq;

namespace DranoZo.Database.Repositories
{
    public class PickupPointRepository : IRepository<PickupPoint>
    {
        private readonly SQLiteAsyncConnection _conn;
        /// <summary>
        /// Static, so all instances share the lock.
        /// </summary>
        private static object syncRoot = new object();

        public PickupPointRepository(SQLiteAsyncConnection conn)
        {
            _conn = conn;
            _conn.CreateTableAsync<PickupPoint>().Wait();
        }

        public Task<int> DeleteAsync(PickupPoint entity)
        {
            lock (syncRoot)
            {
                return _conn.DeleteAsync(entity);
            }
        }

        public Task<PickupPoint> FindByIdAsync(int Id)
        {
            lock (syncRoot)
            {
                return Task.FromResult<PickupPoint>(null);
            }
        }

        public Task<List<PickupPoint>> GetDataAsync()
        {
            lock (syncRoot)
            {
                return _conn.Table<PickupPoint>().ToListAsync();
            }
        }

        public Task<int> InsertAsync(PickupPoint entity)
        {
            lock (syncRoot)
            {
                // Blocks inside the lock, so the address lookup finishes before insert or update
                // is chosen.
                var record = _conn.Table<PickupPoint>().FirstOrDefaultAsync(x => x.pickupAddress == entity.pickupAddress).Result;
                // Match is by address, but UpdateAsync targets the entity's own key, so the existing
                // row's key is copied onto the entity before the update.
                if (record != null)
                {
                    entity.id = record.id;
                    return _conn.UpdateAsync(entity);
                }
                else
                    return _conn.InsertAsync(entity);
            }
        }

        public Task<int> UpdateAsync(PickupPoint entity)
        {
            lock (syncRoot)
            {
                return _conn.UpdateAsync(entity);
            }
        }

        /// <summary>
        /// Removes every row, keeps the table, and returns a task of the deleted count.
        /// </summary>
        public Task<int> DeletePickupPointRecord()
        {

            lock (syncRoot)
            {
                var sql = @"Delete from PickupPoint";
                return _conn.ExecuteAsync(sql);
            }
        }
        /// <summary>
        /// Copies eight fields and leaves id out, so the copy keeps the default id. If the copy is
        /// later passed to InsertAsync and its address matches a stored row, that row's id is
        /// copied onto it.
        /// </summary>
        public PickupPoint PickupPointVmToPickupPoint(PickupPoint pickupViewModel)
        {
            return new PickupPoint
            {
                availableJobCount = pickupViewModel.availableJobCount,
                city = pickupViewModel.city,
                state = pickupViewModel.state,
                zipcode = pickupViewModel.zipcode,
                name = pickupViewModel.name,
                pickupAddress = pickupViewModel.pickupAddress,
                latitude = pickupViewModel.latitude,
                longitude = pickupViewModel.longitude
            };
        }
    }
}
