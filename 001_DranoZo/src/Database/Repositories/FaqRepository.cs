/*
 * Stores FAQ entries in a local SQLite table and treats inserts as upserts keyed by Id.
 * InsertAllAsync passes each item through InsertAsync one at a time, so a single call can refresh
 * existing entries and add new ones.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DranoZo.Models;
using SQLite;
using System.Linq;

namespace DranoZo.Database.Repositories
{
	public class FaqRepository : IRepository<Faq>
	{
		readonly SQLiteAsyncConnection _conn;
		private const string _strModuleName = "FaqRepository";
		public FaqRepository(SQLiteAsyncConnection conn)
		{
			_conn = conn;
			_conn.CreateTableAsync<Faq>().Wait();
		}
		private static object syncRoot = new object();
		public Task<int> DeleteAsync(Faq entity)
		{
			lock (syncRoot)
			{
				return _conn.DeleteAsync(entity);
			}
		}

		public Task<Faq> FindByIdAsync(int Id)
		{
			lock (syncRoot)
			{
				return _conn.Table<Faq>()
					.Where(x => x.Id == Id)
					.FirstOrDefaultAsync();
			}
		}
		public Task<List<Faq>> GetDataAsync()
		{
			lock (syncRoot)
			{
				return _conn.Table<Faq>().ToListAsync();
			}
		}
		public Task<int> InsertAsync(Faq entity)
		{
			lock (syncRoot)
			{
				// Blocks on the lookup so the insert-or-update choice is made inside the lock;
				// UpdateAsync re-enters the same lock on this thread.
				var objectFAQFirstOrDefault = _conn.Table<Faq>().FirstOrDefaultAsync(x => x.Id == entity.Id).Result;
				if (objectFAQFirstOrDefault == null)
				{
					return _conn.InsertAsync(entity);
				}
				else
				{
					return UpdateAsync(entity);
				}
			}
		}

		public Task<int> UpdateAsync(Faq entity)
		{
			lock (syncRoot)
			{
				return _conn.UpdateAsync(entity);
			}
		}
		public Task<int> InsertAllAsync(List<Faq> list)
		{
			lock (syncRoot)
			{
				int rowCount = 0;
				foreach (var item in list)
				{
					// Each item is written before the next one starts. The sum counts the rows
					// inserted or updated, e.g. three items give 3 when each write touches one
					// row.
					int result = InsertAsync(item).Result;
					rowCount += result;
				}
				return System.Threading.Tasks.Task.FromResult(rowCount);
			}
		}
	}
}
