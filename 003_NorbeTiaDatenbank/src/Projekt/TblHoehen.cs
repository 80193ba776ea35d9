/*
 * Reads and writes Hoehe rows through the project's SQLite connection. The GetAsync overloads
 * select the heights of one point by its ID, and optionally also by HST. Writes go straight to
 * sqlite-net, and UpsertAsync inserts when ID is 0 and updates otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NorbeTia.Datenbank.Projekt
{
    public class TblHoehen : ICRUD<Hoehe>
    {
        /// <summary>
        /// Taken from the Projekt once, when this table object is built.
        /// </summary>
        private SQLite.SQLiteAsyncConnection cn;
        private Projekt projekt;

        public event EventHandler<Hoehe> TableChanged;

        internal TblHoehen(Projekt projekt)
        {
            this.projekt = projekt;
            this.cn = projekt.cn;
        }

        public async Task<List<Hoehe>> GetAllAsync()
        {
            return await cn.Table<Hoehe>().ToListAsync().ConfigureAwait(false);
        }

        public async Task<List<Hoehe>> GetAsync(Punkt Punkt)
        {
            // Only Punkt.ID is used; a point without heights yields an empty list.
            return await cn.Table<Hoehe>()
                .Where(l => l.PunktId == Punkt.ID)
                .ToListAsync()
                .ConfigureAwait(false);
        }

        public async Task<List<Hoehe>> GetAsync(Punkt Punkt, string HST)
        {
            // Both conditions must hold, so heights of the point with a different HST are not
            // returned.
            return await cn.Table<Hoehe>()
                .Where(l => l.PunktId == Punkt.ID && l.HST == HST)
                .ToListAsync()
                .ConfigureAwait(false);
        }

        public async Task InsertAsync(Hoehe itm)
        {
            await cn.InsertAsync(itm).ConfigureAwait(false);
        }

        public async Task UpdateAsync(Hoehe itm)
        {
            await cn.UpdateAsync(itm).ConfigureAwait(false);
        }

        public async Task DeleteAsync(Hoehe itm)
        {
            await cn.DeleteAsync(itm).ConfigureAwait(false);
        }

        public async Task InsertAllAsync(IEnumerable<Hoehe> itms)
        {
            await cn.InsertAllAsync(itms).ConfigureAwait(false);
        }

        public async Task UpdateAllAsync(IEnumerable<Hoehe> itms)
        {
            await cn.UpdateAllAsync(itms).ConfigureAwait(false);
        }

        public async Task UpsertAsync(Hoehe itm)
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

        public async Task UpsertAllAsync(IEnumerable<Hoehe> itms)
        {
            // Each item is upserted in turn with its own statement; a failure leaves the earlier
            // items saved.
            foreach (var itm in itms)
            {
                await UpsertAsync(itm).ConfigureAwait(false);
            }
        }
    }
}
