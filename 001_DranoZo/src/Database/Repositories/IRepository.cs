/*
 * Generic asynchronous data access for BaseModel types: list all, insert, delete, update, and find
 * by an integer id.
 */
using DranoZo.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DranoZo.Database.Repositories
{
    public interface IRepository<T> where T : BaseModel
    {
        Task<List<T>> GetDataAsync();
        Task<int> InsertAsync(T entity);
        Task<int> DeleteAsync(T entity);
        Task<int> UpdateAsync(T entity);
        Task<T> FindByIdAsync(int Id);
    }
}
