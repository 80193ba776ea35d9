/*
 * Reads and writes Lage rows through the project's SQLite connection and reports the extent of all
 * stored coordinates. Query hands out the table query without running it, and Get selects the rows
 * of one point. MinX, MaxX, MinY and MaxY each sort the whole table and take the first row's
 * value. Writes go straight to sqlite-net; UpsertAsync inserts when ID is 0 and updates otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NorbeTia.Datenbank.Projekt
{
    public class TblLagen : ICRUD<Lage>
    {
        private SQLite.SQLiteAsyncConnection cn;
        private Projekt projekt;

        public event EventHandler<Lage> TableChanged;

        internal TblLagen(Projekt projekt)
        {
            this.projekt = projekt;
            this.cn = projekt.cn;
        }

        public SQLite.AsyncTableQuery<Lage> Query()
        {
            // Nothing is read until the caller executes the query, so filters and sorting the
            // caller adds become part of the SQL.
            return cn.Table<Lage>();
        }

        public async Task<List<Lage>> GetAllAsync()
        {
            return await cn.Table<Lage>().ToListAsync().ConfigureAwait(false);
        }

        public async Task<List<Lage>> Get(Punkt Punkt)
        {
            // Matches on Punkt.ID only; a point without rows gives an empty list.
            return await cn.Table<Lage>()
                .Where(l => l.PunktId == Punkt.ID)
                .ToListAsync()
                .ConfigureAwait(false);
        }

        /// <summary>
        /// The extremes are taken from the row sorted first; on an empty table FirstOrDefaultAsync
        /// returns null and the result is 0.
        /// </summary>
        public async Task<decimal> MinX()
        {
            return (await cn.Table<Lage>().OrderBy(x => x.X).FirstOrDefaultAsync())?.X ?? 0m;
        }

        public async Task<decimal> MaxX()
        {
            // Descending order puts the largest X first: X values 3.5, 10.2 and 7 give 10.2.
            return (await cn.Table<Lage>().OrderByDescending(x => x.X).FirstOrDefaultAsync())?.X ?? 0m;
        }

        /// <summary>
        /// As with X, an empty table makes this return 0.
        /// </summary>
        public async Task<decimal> MinY()
        {
            return (await cn.Table<Lage>().OrderBy(x => x.Y).FirstOrDefaultAsync())?.Y ?? 0m;
        }

        public async Task<decimal> MaxY()
        {
            // Descending order puts the largest Y first; because an empty table also gives 0, it
            // cannot be told apart from a table whose largest Y is 0.
            return (await cn.Table<Lage>().OrderByDescending(x => x.Y).FirstOrDefaultAsync())?.Y ?? 0m;
        }

        public async Task InsertAsync(Lage itm)
        {
            await cn.InsertAsync(itm).ConfigureAwait(false);
        }

        public async Task UpdateAsync(Lage itm)
        {
            await cn.UpdateAsync(itm).ConfigureAwait(false);
        }

        public async Task DeleteAsync(Lage itm)
        {
            await cn.DeleteAsync(itm).ConfigureAwait(false);
        }

        public async Task InsertAllAsync(IEnumerable<Lage> itms)
        {
            await cn.InsertAllAsync(itms).ConfigureAwait(false);
        }

        public async Task UpdateAllAsync(IEnumerable<Lage> itms)
        {
            await cn.UpdateAllAsync(itms).ConfigureAwait(false);
        }

        public async Task UpsertAsync(Lage itm)
        {
            if (itm.ID == 0)
            {
                await InsertAsync(itm).ConfigureAwait(false);
            }
            else
            {
                await UpdateAsync(itm).ConfigureAwait(false);
            }
        }

        public async Task UpsertAllAsync(IEnumerable<Lage> itms)
        {
            // Items are upserted one after another, not as one batch.
            foreach (var itm in itms)
            {
                await UpsertAsync(itm).ConfigureAwait(false);
            }
        }
    }
}
