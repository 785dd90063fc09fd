/*
 * Provides plain create, read, update and delete for earning report rows in a local SQLite table.
 * Each call is started under the static syncRoot, which all instances share, and the pending
 * sqlite-net task is handed back to the caller.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DranoZo.Models;
using SQLite;
using System.Linq;

namespace DranoZo.Database.Repositories
{
    public class EarningRepostRepository : IRepository<EarningReport>
    {
        private const string _strModuleName = "EarningRepostRepository";
        private readonly SQLiteAsyncConnection _conn;

        public EarningRepostRepository(SQLiteAsyncConnection conn)
        {
            _conn = conn;
            // Blocks until the table exists, so the repository is ready once it is constructed.
            _conn.CreateTableAsync<EarningReport>().Wait();
        }
        private static object syncRoot = new object();
        public Task<int> DeleteAsync(EarningReport entity)
        {
            lock (syncRoot)
            {
                return _conn.DeleteAsync(entity);
            }
        }

        public Task<EarningReport> FindByIdAsync(int Id)
        {
            lock (syncRoot)
            {
                // Looks up by the Id column and resolves to null when no row matches.
                return _conn.Table<EarningReport>()
                    .FirstOrDefaultAsync(x => x.Id == Id);
            }
        }
        public Task<List<EarningReport>> GetDataAsync()
        {
            lock (syncRoot)
            {
                return _conn.Table<EarningReport>().ToListAsync();
            }
        }
        public Task<int> InsertAsync(EarningReport entity)
        {
            lock (syncRoot)
            {
                return _conn.InsertAsync(entity);
            }
        }

        public Task<int> UpdateAsync(EarningReport entity)
        {
            lock (syncRoot)
            {
                return _conn.UpdateAsync(entity);
            }
        }
    }
}
