/*
 * Gives CRUD access to Berechnung rows over the project's shared connection, passing each call
 * straight to sqlite-net; the upsert methods choose between insert and update by the ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using NorbeTia.Datenbank.Konstanten;

namespace NorbeTia.Datenbank.Projekt
{
    public class TblBerechnungen : ICRUD<Berechnung>
    {
        private Projekt projekt;
        private SQLiteAsyncConnection cn;
        public event EventHandler<Berechnung> TableChanged;

        internal TblBerechnungen(Projekt projekt)
        {
            this.projekt = projekt;
            this.cn = projekt.cn;
            // Blocks the constructor until the table exists; creating a table that already exists
            // leaves its rows in place.
            this.cn.CreateTableAsync<Berechnung>().GetAwaiter().GetResult();
        }

        public async Task<List<Berechnung>> GetAllAsync()
        {
            return await cn.Table<Berechnung>().ToListAsync();
        }

        public async Task InsertAsync(Berechnung itm)
        {
            await cn.InsertAsync(itm);
        }

        public async Task UpdateAsync(Berechnung itm)
        {
            await cn.UpdateAsync(itm);
        }

        public async Task DeleteAsync(Berechnung itm)
        {
            await cn.DeleteAsync(itm);
        }

        public async Task InsertAllAsync(IEnumerable<Berechnung> itms)
        {
            await cn.InsertAllAsync(itms);
        }

        public async Task UpdateAllAsync(IEnumerable<Berechnung> itms)
        {
            await cn.UpdateAllAsync(itms);
        }

        /// <summary>
        /// ID 0 means the row was never stored. For example, a new Berechnung with ID 0 is inserted
        /// and sqlite-net writes the generated key back into itm.ID, while any other ID updates the
        /// row with that key.
        /// </summary>
        public async Task UpsertAsync(Berechnung itm)
        {
            if (itm.ID == 0)
                await InsertAsync(itm);
            else
                await UpdateAsync(itm);
        }

        public async Task UpsertAllAsync(IEnumerable<Berechnung> itms)
        {
            foreach (var item in itms)
                await UpsertAsync(item);
        }


    }
}
