/*
 * Stores states in a local SQLite table over a shared async connection, creating the table on
 * construction and guarding calls with a lock shared by all instances of this class. InsertAsync
 * acts as an upsert keyed on StateId, and GetDataAsync returns rows sorted by StateName.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DranoZo.Models;
using System.Linq;
using SQLite;

namespace DranoZo.Database.Repositories
{
    public class StateRepository : IRepository<State>
    {
        private static readonly object syncRoot = new object();
        private readonly SQLiteAsyncConnection _conn;
       

        public StateRepository(SQLiteAsyncConnection conn)
        {
            _conn = conn;
            _conn.CreateTableAsync<State>().Wait();
            
        }
        public Task<int> DeleteAsync(State entity)
        {
            lock (syncRoot)
            {
                return _conn.DeleteAsync(entity);
            }
        }

        public Task<State> FindByIdAsync(int Id)
        {
            lock (syncRoot)
            {
                return _conn.Table<State>().Where(x => x.StateId == Id).FirstOrDefaultAsync();
            }
        }

        public Task<List<State>> GetDataAsync()
        {
            lock (syncRoot)
            {
                return _conn.Table<State>().OrderBy(o => o.StateName).ToListAsync();
            }
        }

        public Task<int> InsertAsync(State entity)
        {
            // The lookup blocks inside the lock, so the check and the insert or update are issued
            // with no other call of this class between them; UpdateAsync takes the same lock
            // again, which works because C# locks are reentrant.
            lock (syncRoot)
            {
                //Check if State is already there, if yes then update else insert
                if (_conn.Table<State>().FirstOrDefaultAsync(x => x.StateId == entity.StateId).Result == null)
                {
                    return _conn.InsertAsync(entity);
                }
                else
                {
                    return UpdateAsync(entity);
                }
            }
        }
        public Task<int> UpdateAsync(State entity)
        {
            lock (syncRoot)
            {
                return _conn.UpdateAsync(entity);
            }
        }
        public Task<int> InsertAllAsync(List<State> entityList)
        {
            lock (syncRoot)
            {
                // A null list returns a completed task with 0 and never reaches the connection.
                if (entityList != null)
                    return _conn.InsertAllAsync(entityList);
                else
                    return Task.FromResult(0);
            }
        }
        public Task<int> DeleteStoreRecord()
        {
            lock (syncRoot)
            {
                // Clears every State row; the task yields the number of rows deleted.
                string strDeleteQuery = "Delete from State";
                return _conn.ExecuteAsync(strDeleteQuery);
            }
        }
       

      
    }
}
