/*
 * Stores jobs in a local SQLite table keyed by JobId. InsertAsync works as an upsert, and jobs can
 * be deleted singly, as a list, or all at once. ConvertJobToJobViewModel builds a Job entity from
 * a JobViewModel. Every table operation is started under the static syncRoot. Methods that block
 * on results inside the lock return tasks that are already completed.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DranoZo.Models;
using SQLite;
using System.Linq;
using System;

namespace DranoZo.Database.Repositories
{
    public class JobRepository : IRepository<Job>
    {
        readonly SQLiteAsyncConnection _conn;
        private const string _strModuleName = "JobRepository";
        public JobRepository(SQLiteAsyncConnection conn)
        {
            _conn = conn;
            _conn.CreateTableAsync<Job>().Wait();
        }
        private static object syncRoot = new object();
        public Task<int> DeleteAsync(Job entity)
        {
            lock (syncRoot)
            {
                return _conn.DeleteAsync(entity);
            }
        }

        public Task<Job> FindByIdAsync(int Id)
        {
            lock (syncRoot)
            {
                return _conn.Table<Job>()
                    .Where(x => x.JobId == Id)
                    .FirstOrDefaultAsync();
            }
        }
        public Task<List<Job>> GetDataAsync()
        {
            lock (syncRoot)
            {
                return _conn.Table<Job>().ToListAsync();
            }
        }
        public Task<int> InsertAsync(Job entity)
        {
            lock (syncRoot)
            {
                // Blocks on the lookup so the choice between insert and update happens under the
                // lock, and UpdateAsync re-enters the lock on the same thread. A JobId that is
                // already stored leads to an update of that row.
                Job job = _conn.Table<Job>()
                        .Where(x => x.JobId == entity.JobId)
                        .FirstOrDefaultAsync().Result;
                if (job == null)
                {
                    return _conn.InsertAsync(entity);
                }
                else
                {
                    return UpdateAsync(entity);
                }
            }
        }

        public Task<int> UpdateAsync(Job entity)
        {
            lock (syncRoot)
            {
                return _conn.UpdateAsync(entity);
            }
        }

        public Job ConvertJobToJobViewModel(ViewModels.JobViewModel item)
        {
            DranoZo.Models.Job job = new Job();
            try
            {
                // A null view model gives back an empty Job rather than an error.
                if (item != null)
                {
                    // The null-conditional reads let a view model without a pick point produce a
                    // Job without throwing; its pickup name and address are then null.
                    job = new Job
                    {
                        JobId = Helper.Common.Instance.ConvertStringToInt(item.JobId),
                        PickupPointId = Convert.ToString(item.DeliveryPickPoint?.id),
                        PickupPointName = item.DeliveryPickPoint?.name,
                        PickupAddress = item.DeliveryPickPoint?.pickupAddress,
                        JobStart = item.JobStart,
                        JobEnd = item.JobEnd,
                        JobStatus = item.JobStatus,
                        OrderCount = Helper.Common.Instance.ConvertStringToInt(item.OrderCount)
                    };
                }
            }
            catch (Exception ex)
            {
                // On failure the job variable is returned after the report; if the initializer
                // threw, it still holds the empty Job created at the start.
                DranoZo.Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            return job;
        }

        public Task<int> DeleteJobRecord()
        {
            lock (syncRoot)
            {
                string commndtext = "Delete from Job";
                return _conn.ExecuteAsync(commndtext);
            }
        }
        public Task<int> DeleteJobByIdAsync(int Id)
        {
            lock (syncRoot)
            {
                var Job = _conn.Table<Job>()
                    .Where(x => x.JobId == Id)
                    .FirstOrDefaultAsync().Result;

                // When no job matches, the method resolves to 1 without deleting anything.
                if (Job != null)
                {
                    //Delete The Record from Table.
                    return _conn.DeleteAsync(Job);
                }
                else
                {
                    return Task.FromResult(1);
                }
            }
        }
        /// <summary>
        /// Deletes the listed jobs row by row.
        /// </summary>
        public Task<int> DeleteJobListAsync(List<Job> entityList)
        {
            lock (syncRoot)
            {
                //Delete The Record from Table.
                int count = 0;
                foreach (var entity in entityList)
                {
                    // Each delete is waited on in turn and its row count added; an empty list
                    // returns 0, and a null list throws.
                    count += _conn.DeleteAsync(entity).Result;
                }
                return Task.FromResult(count);
            }
        }
    }
}
