/*
 * Reads and writes Punkt rows and fills the Lagen list of every point it returns. Each method that
 * returns points first queries the Punkt table and then passes the rows to MitLagenAsync. That
 * method loads the whole Lage table, groups it by PunktId and gives each point a new list of its
 * Lagen. Point numbers are matched by upper-casing both sides, and IstPunktnummerVergeben uses the
 * same test without loading Lagen. Writes go straight to sqlite-net and touch only the Punkt
 * table.
 */
using IXRITRA.Logging;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NorbeTia.Datenbank.Projekt
{
    public class TblPunkte : ICRUD<Punkt>
    {
        private SQLite.SQLiteAsyncConnection cn;
        private Projekt projekt;

        public event EventHandler<Punkt> TableChanged;

        internal TblPunkte(Projekt projekt)
        {
            this.projekt = projekt;
            this.cn = projekt.cn;
        }

        public async Task<List<Punkt>> GetAllAsync()
        {
            var dPunkte = await cn.Table<Punkt>().ToListAsync();

            return await MitLagenAsync(dPunkte);
        }

        public async Task<Punkt> GetAsync(string Punktnummer)
        {
            // Returns the first case-insensitive match, or null when none exists.
            return (await GetAllAsync(Punktnummer).ConfigureAwait(false)).FirstOrDefault();
        }

        public async Task<Punkt> GetAsync(int dbID)
        {
            var dPunkte = await cn.Table<Punkt>().Where(x => x.ID == dbID).ToListAsync();
            return (await MitLagenAsync(dPunkte)).FirstOrDefault();
        }

        /// <summary>
        /// Liefert die zugehörigen Punkte. Die Eigentschaft <see cref="Punkt.Lagen"/> ist gesetzt!
        /// </summary>
        public async Task<List<Punkt>> GetAllAsync(string Punktnummer)
        {
            // Both sides are upper-cased, so "p1" finds a row whose PNR is "P1"; a null
            // Punktnummer throws here.
            Punktnummer = Punktnummer.ToUpper();
            var dPunkte = await cn.Table<Punkt>().Where(x => x.PNR.ToUpper() == Punktnummer).ToListAsync();

            return await MitLagenAsync(dPunkte);

        }

        private async Task<List<Punkt>> MitLagenAsync(List<Punkt> Punkte)
        {
            // The entire Lage table is loaded even when only one point is requested, so the cost
            // grows with the table, not with the result.
            var lArr = await cn.Table<Lage>().ToListAsync();
            var dict = lArr.ToLookup(x => x.PunktId);
            Parallel.ForEach(Punkte, p =>
            {
                // Every point gets a fresh list, so a point without Lagen gets an empty list
                // rather than null, and earlier contents are replaced.
                p.Lagen = new List<Lage>();
                if (dict.Contains(p.ID))
                {
                    var l = dict[p.ID];
                    p.Lagen.AddRange(l);
                }
            });
            // Only the local list is emptied; the points keep their own lists, which AddRange
            // filled.
            lArr.Clear();
            dict = null;

            return Punkte;
        }

        /// <summary>
        /// Liefert alle, deren PNR mit der Nummer endet. Die Eigentschaft <see cref="Punkt.Lagen"/> ist gesetzt!
        /// </summary>
        public async Task<List<Punkt>> LikeAsync(string Punktnummer)
        {
            Punktnummer = Punktnummer.ToUpper();
            // Suffix match: "12" finds "A12" and "12" but not "120".
            var dPunkte = await cn.Table<Punkt>().Where(x => x.PNR.ToUpper().EndsWith(Punktnummer)).ToListAsync();

            return await MitLagenAsync(dPunkte);
        }

        public async Task<bool> IstPunktnummerVergeben(string Punktnummer)
        {
            SerilogExtension.TraceStart(Konstanten.Logger.ForContext<TblPunkte>(), nameof(IstPunktnummerVergeben));
            Konstanten.Logger.ForContext<TblPunkte>().Debug("Punktnummer {pnr}", Punktnummer);

            Punktnummer = Punktnummer.ToUpper();
            // All matching rows are loaded just to test whether any exist.
            var lst = await cn.Table<Punkt>().Where(x => x.PNR.ToUpper() == Punktnummer).ToListAsync();

            if (lst.Any())
            {
                Konstanten.Logger.ForContext<TblPunkte>().Debug("Ergebnis {value}", true);
                return true;
            }
            Konstanten.Logger.ForContext<TblPunkte>().Debug("Ergebnis {value}", false);
            return false;
        }

        public async Task InsertAsync(Punkt itm)
        {
            await cn.InsertAsync(itm).ConfigureAwait(false);
        }

        public async Task UpdateAsync(Punkt itm)
        {
            await cn.UpdateAsync(itm).ConfigureAwait(false);
        }

        public async Task DeleteAsync(Punkt itm)
        {
            await cn.DeleteAsync(itm);
        }

        public async Task InsertAllAsync(IEnumerable<Punkt> itms)
        {
            await cn.InsertAllAsync(itms).ConfigureAwait(false);
        }

        public async Task UpdateAllAsync(IEnumerable<Punkt> itms)
        {
            await cn.UpdateAllAsync(itms).ConfigureAwait(false);
        }

        public async Task UpsertAsync(Punkt itm)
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

        public async Task UpsertAllAsync(IEnumerable<Punkt> itms)
        {
            // Items are upserted one after another with separate statements.
            foreach (var itm in itms)
            {
                await UpsertAsync(itm).ConfigureAwait(false);
            }
        }
    }
}
