/*
 * Stores per-job settings in a local SQLite table, keyed by JobId both for lookups and for the
 * upsert in InsertAsync. Each operation is started under the static syncRoot shared by all
 * instances.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DranoZo.Models;
using SQLite;
using System.Linq;

namespace DranoZo.Database.Repositories
{
	public class JobSettingRepository : IRepository<JobSettings>
	{
		readonly SQLiteAsyncConnection _conn;
		private const string _strModuleName = "JobSettingRepository";
		public JobSettingRepository(SQLiteAsyncConnection conn)
		{
			_conn = conn;
			_conn.CreateTableAsync<JobSettings>().Wait();
		}

		private static object syncRoot = new object();
		public Task<int> DeleteAsync(JobSettings entity)
		{
			lock (syncRoot)
			{
				return _conn.DeleteAsync(entity);
			}
		}

		public Task<JobSettings> FindByIdAsync(int Id)
		{
			lock (syncRoot)
			{
				return _conn.Table<JobSettings>()
					.Where(x => x.JobId == Id)
					.FirstOrDefaultAsync();
			}
		}
		public Task<List<JobSettings>> GetDataAsync()
		{
			lock (syncRoot)
			{
				return _conn.Table<JobSettings>().ToListAsync();
			}
		}
		public Task<int> InsertAsync(JobSettings entity)
		{
			lock (syncRoot)
			{
				// Blocks on the lookup so the insert-or-update choice is made under the lock. An
				// existing JobId is updated rather than inserted a second time, and UpdateAsync
				// re-enters the lock on the same thread.
				var objJobSettings = _conn.Table<JobSettings>().FirstOrDefaultAsync(x => x.JobId == entity.JobId).Result;
				if (objJobSettings == null)
				{
					return _conn.InsertAsync(entity);
				}
				else
				{
					return UpdateAsync(entity);
				}
			}
		}

		public Task<int> UpdateAsync(JobSettings entity)
		{
			lock (syncRoot)
			{
				return _conn.UpdateAsync(entity);
			}
		}

	}
}
