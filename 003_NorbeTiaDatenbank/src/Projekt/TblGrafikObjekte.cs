/*
 * Reads and writes GrafikObjekt rows through the project's SQLite connection and attaches their
 * child rows on read. Both GetAllAsync overloads load the objects, every Grafikkoordinate row and
 * every GrafikEigenschaft row in three parallel tasks. They group the child rows by OBJEKT_ID and
 * set lstKoordinaten and lstGrafikEigenschaften on each object that has matching rows. The write
 * methods pass objects straight to sqlite-net and touch only the GrafikObjekt table.
 */
using SQLite;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NorbeTia.Datenbank.Projekt
{
    public class TblGrafikObjekte : ICRUD<GrafikObjekt>
    {
        private SQLiteAsyncConnection cn;
        private Projekt projekt;

        public event EventHandler<GrafikObjekt> TableChanged;

        internal TblGrafikObjekte(Projekt projekt)
        {
            this.projekt = projekt;
            // The connection reference is taken once, so the Projekt must have its connection open
            // before it builds this table.
            this.cn = projekt.cn;
        }

        public async Task<List<GrafikObjekt>> GetAllAsync()
        {
            // Filled by the tasks below and read only after Task.WaitAll, which makes their writes
            // visible here.
            List<GrafikObjekt> lstGrafikObjekt = null;
            ILookup<int, Grafikkoordinate> lstGrafikkoordinate = null;
            ILookup<int, GrafikEigenschaft> lstGrafikEigenschaft = null;

            var t1 = Task.Run(async () =>
            {
                var ret = await cn.Table<GrafikObjekt>().OrderBy(x => x.ID).ToListAsync();
                lstGrafikObjekt = ret;
            });
            var t2 = Task.Run(async () =>
            {
                var ret = await cn.Table<Grafikkoordinate>().ToArrayAsync();
                // Sorting before grouping keeps each group in ascending ID order, because ToLookup
                // preserves source order: coordinates 7, 3, 5 of one object become 3, 5, 7.
                lstGrafikkoordinate = ret.OrderBy(x => x.ID).ToLookup(x => x.OBJEKT_ID);
            });
            var t3 = Task.Run(async () =>
            {
                var ret = await cn.Table<GrafikEigenschaft>().ToArrayAsync();
                lstGrafikEigenschaft = ret.OrderBy(x => x.ID).ToLookup(x => x.OBJEKT_ID);
            });
            // WaitAll blocks a thread-pool thread instead of the caller; if any query fails,
            // awaiting this throws an AggregateException holding the failures.
            await Task.Run(() =>
            {
                Task.WaitAll(t1, t2, t3);
            }).ConfigureAwait(false);

            // Each iteration writes only its own object and only reads the lookups, so the
            // parallel loop shares no mutable state; objects without child rows keep whatever
            // lists they already had.
            Parallel.ForEach(lstGrafikObjekt, p =>
            {
                if (lstGrafikkoordinate.Contains(p.ID))
                    p.lstKoordinaten = lstGrafikkoordinate[p.ID].ToList();
                if (lstGrafikEigenschaft.Contains(p.ID))
                    p.lstGrafikEigenschaften = lstGrafikEigenschaft[p.ID].ToList();
            });

            return lstGrafikObjekt;
        }

        /// <summary>
        /// Only objects whose ID is in Id are read, but all child rows are still loaded and
        /// grouped.
        /// </summary>
        public async Task<List<GrafikObjekt>> GetAllAsync(List<int> Id)
        {
            List<GrafikObjekt> lstGrafikObjekt = null;
            ILookup<int, Grafikkoordinate> lstGrafikkoordinate = null;
            ILookup<int, GrafikEigenschaft> lstGrafikEigenschaft = null;

            var t1 = Task.Run(async () =>
            {
                var ret = await cn.Table<GrafikObjekt>().Where(x => Id.Contains(x.ID))
                .OrderBy(x => x.ID).ToListAsync();
                lstGrafikObjekt = ret;
            });
            var t2 = Task.Run(async () =>
            {
                var ret = await cn.Table<Grafikkoordinate>().ToArrayAsync();
                lstGrafikkoordinate = ret.OrderBy(x => x.ID).ToLookup(x => x.OBJEKT_ID);
            });
            var t3 = Task.Run(async () =>
            {
                var ret = await cn.Table<GrafikEigenschaft>().ToArrayAsync();
                lstGrafikEigenschaft = ret.OrderBy(x => x.ID).ToLookup(x => x.OBJEKT_ID);
            });
            await Task.Run(() =>
            {
                Task.WaitAll(t1, t2, t3);
            }).ConfigureAwait(false);

            Parallel.ForEach(lstGrafikObjekt, p =>
            {
                if (lstGrafikkoordinate.Contains(p.ID))
                    p.lstKoordinaten = lstGrafikkoordinate[p.ID].ToList();
                if (lstGrafikEigenschaft.Contains(p.ID))
                    p.lstGrafikEigenschaften = lstGrafikEigenschaft[p.ID].ToList();
            });

            return lstGrafikObjekt;
        }

        public async Task InsertAsync(GrafikObjekt itm)
        {
            await cn.InsertAsync(itm).ConfigureAwait(false);
        }

        public async Task UpdateAsync(GrafikObjekt itm)
        {
            await cn.UpdateAsync(itm).ConfigureAwait(false);
        }

        public async Task DeleteAsync(GrafikObjekt itm)
        {
            await cn.DeleteAsync(itm).ConfigureAwait(false);
        }

        public async Task InsertAllAsync(IEnumerable<GrafikObjekt> itms)
        {
            await cn.InsertAllAsync(itms).ConfigureAwait(false);
        }

        public async Task UpdateAllAsync(IEnumerable<GrafikObjekt> itms)
        {
            await cn.UpdateAllAsync(itms).ConfigureAwait(false);
        }

        public async Task UpsertAsync(GrafikObjekt itm)
        {
            // An ID of 0 marks an object not yet stored; any other ID leads to an update of the
            // row with that key.
            if (itm.ID == 0)
            {
                await InsertAsync(itm).ConfigureAwait(false);
            }
            else
            {
                await UpdateAsync(itm).ConfigureAwait(false);
            }
        }

        public async Task UpsertAllAsync(IEnumerable<GrafikObjekt> itms)
        {
            // Items are saved one after another with separate statements, so a failure stops the
            // loop with earlier items already written.
            foreach (var itm in itms)
            {
                await UpsertAsync(itm).ConfigureAwait(false);
            }
        }
    }
}
