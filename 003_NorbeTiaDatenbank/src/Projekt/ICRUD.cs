using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NorbeTia.Datenbank.Projekt
{
    /// <summary>
    /// Shared access of every table helper (Tbl*) of a project.
    /// </summary>
    public interface ICRUD<T>
    {
        event EventHandler<T> TableChanged;

        Task<List<T>> GetAllAsync();
        Task InsertAsync(T itm);
        Task UpdateAsync(T itm);
        Task DeleteAsync(T itm);
        Task InsertAllAsync(IEnumerable<T> itms);
        Task UpdateAllAsync(IEnumerable<T> itms);
        Task UpsertAsync(T itm);
        Task UpsertAllAsync(IEnumerable<T> itms);
    }
}
