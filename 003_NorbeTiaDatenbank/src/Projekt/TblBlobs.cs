/*
 * Gives CRUD access to Blob rows, which are tied to a step through BerechnungsschrittID, and hands
 * out unexecuted queries that callers can refine, list or delete.
 * TblBerechnungsschritte.DeleteAsync uses GetTableQuery(Schritt) to remove all blobs of a step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using NorbeTia.Datenbank.Konstanten;

namespace NorbeTia.Datenbank.Projekt
{
    public class TblBlobs : ICRUD<Blob>
    {
        private Projekt projekt;
        private SQLiteAsyncConnection cn;
        public event EventHandler<Blob> TableChanged;

        internal TblBlobs(Projekt projekt)
        {
            this.projekt = projekt;
            this.cn = projekt.cn;
        }
        public async Task<List<Blob>> GetAllAsync()
        {
            return await cn.Table<Blob>().ToListAsync();
        }

        public async Task<List<Blob>> Get(Berechnungsschritt Schritt)
        {
            return await cn.Table<Blob>().Where(l => l.BerechnungsschrittID == Schritt.ID).ToListAsync();
        }

        public AsyncTableQuery<Blob> GetTableQuery()
        {
            return cn.Table<Blob>();
        }

        public AsyncTableQuery<Blob> GetTableQuery(Berechnungsschritt Schritt)
        {
            // Returns the query without running it, so the caller decides whether to read or to
            // delete the matching rows.
            return cn.Table<Blob>().Where(l => l.BerechnungsschrittID == Schritt.ID);
        }

        public AsyncTableQuery<Blob> GetFotos(int BerechnungsschrittID)
        {
            // Returns only the photos of one step; blobs of other types are excluded.
            return cn.Table<Blob>().Where(l => l.BerechnungsschrittID == BerechnungsschrittID && l.TYP == Blob.eType.Foto);
        }

        public AsyncTableQuery<Blob> GetProjektFotos()
        {
            // Selects photos stored with BerechnungsschrittID -1 instead of under a step; this
            // method treats these as project photos.
            return cn.Table<Blob>().Where(l => l.BerechnungsschrittID == -1 && l.TYP == Blob.eType.Foto);
        }
        public async Task InsertAsync(Blob itm)
        {
            await cn.InsertAsync(itm);
        }

        public async Task UpdateAsync(Blob itm)
        {
            await cn.UpdateAsync(itm);
        }

        public async Task DeleteAsync(Blob itm)
        {
            await cn.DeleteAsync(itm);
        }

        public async Task InsertAllAsync(IEnumerable<Blob> itms)
        {
            await cn.InsertAllAsync(itms);
        }

        public async Task UpdateAllAsync(IEnumerable<Blob> itms)
        {
            await cn.UpdateAllAsync(itms);
        }

        /// <summary>
        /// ID 0 inserts and lets sqlite-net assign the key; any other ID updates the existing row.
        /// </summary>
        public async Task UpsertAsync(Blob itm)
        {
            if (itm.ID == 0)
                await InsertAsync(itm);
            else
                await UpdateAsync(itm);
        }

        public async Task UpsertAllAsync(IEnumerable<Blob> itms)
        {
            foreach (var item in itms)
                await UpsertAsync(item);
        }


    }
}
