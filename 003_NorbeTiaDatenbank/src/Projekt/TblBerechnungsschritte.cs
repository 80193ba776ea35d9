/*
 * Reads and writes Berechnungsschritt rows and serves lists of recently used SY and BEM values.
 * Queries skip rows whose GELOESCHT is "1", reset the Dirty flag of each loaded step, and filter
 * on values inside Werte in memory after loading. Single-row writes require a BERECHNUNG_ID and
 * raise TableChanged with the affected step. Deleting a step first removes its blobs through the
 * project's TblBlobs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;
using NorbeTia.Datenbank.Konstanten;

namespace NorbeTia.Datenbank.Projekt
{
    public class TblBerechnungsschritte : ICRUD<Berechnungsschritt>
    {
        private Projekt projekt;
        private SQLiteAsyncConnection cn;
        public event EventHandler<Berechnungsschritt> TableChanged;

        /// <summary>
        /// Unlike TblBerechnungen, this constructor does not create its table; it relies on
        /// Projekt.OpenAsync having done so.
        /// </summary>
        internal TblBerechnungsschritte(Projekt projekt)
        {
            this.projekt = projekt;
            this.cn = projekt.cn;
        }
        public async Task<List<Berechnungsschritt>> GetAllAsync()
        {
            var t = await cn.Table<Berechnungsschritt>().ToListAsync();
            foreach (Berechnungsschritt x in t)
                x.Dirty = false;
            return t;
        }

        public async Task<List<Berechnungsschritt>> GetAll(Berechnung Berechnung)
        {
            try
            {
                var t = await cn.Table<Berechnungsschritt>().Where(x => x.BERECHNUNG_ID == Berechnung.ID && x.GELOESCHT != "1").ToListAsync();
                foreach (Berechnungsschritt x in t)
                    x.Dirty = false;
                return t;
            }
            catch (Exception)
            {
                // Any failure, including a null Berechnung, ends in an empty list instead of an
                // exception.
                return new List<Berechnungsschritt>();
            }
        }

        /// <summary>
        /// Takes the TOP newest steps by ID and only then removes duplicates, so fewer than TOP
        /// values can come back and a blank SY is kept. For TOP 5 and SY values A, A, B, null, B,
        /// the result is A, B, null.
        /// </summary>
        public async Task<List<string>> GetTopSY(int TOP = 5)
        {
            var l = await cn.Table<Berechnungsschritt>().Where(x => x.GELOESCHT != "1").OrderByDescending(x => x.ID).Take(TOP).ToListAsync();
            return l.Select(x => x.Werte.SY).Distinct().ToList();
        }

        /// <summary>
        /// Loads every undeleted step, newest first, drops blank SY values and keeps the first LAST
        /// distinct ones in order of most recent use. SY values X, Y, X, Z give X, Y for LAST 2.
        /// </summary>
        public async Task<List<string>> GetLastSYGrouped(int LAST = 5)
        {
            var l = await cn.Table<Berechnungsschritt>().Where(x => x.GELOESCHT != "1").OrderByDescending(x => x.ID).ToListAsync();
            return l.Where(x => !string.IsNullOrWhiteSpace(x.Werte.SY)).GroupBy(x => (x.Werte.SY)).Select(g => { return g.Key; }).Distinct().Take(LAST).ToList();
        }

        /// <summary>
        /// Works like GetLastSYGrouped, applied to BEM.
        /// </summary>
        public async Task<List<string>> GetLastBEMGrouped(int LAST = 5)
        {
            var l = await cn.Table<Berechnungsschritt>().Where(x => x.GELOESCHT != "1").OrderByDescending(x => x.ID).ToListAsync();
            return l.Where(x => !string.IsNullOrWhiteSpace(x.Werte.BEM)).GroupBy(x => (x.Werte.BEM)).Select(g => { return g.Key; }).Distinct().Take(LAST).ToList();
        }

        public async Task<List<string>> GetAllBEM()
        {
            var l = await cn.Table<Berechnungsschritt>().Where(x => x.GELOESCHT != "1").OrderByDescending(x => x.ID).ToListAsync();
            return l.Where(x => !string.IsNullOrWhiteSpace(x.Werte.BEM)).Select(g => { return g.Werte.BEM; }).Distinct().ToList();
        }

        /// <summary>
        /// Works like GetTopSY, applied to BEM.
        /// </summary>
        public async Task<List<string>> GetTopBEM(int TOP = 5)
        {
            var l = await cn.Table<Berechnungsschritt>().Where(x => x.GELOESCHT != "1").OrderByDescending(x => x.ID).Take(TOP).ToListAsync();
            return l.Select(x => x.Werte.BEM).Distinct().ToList();
        }

        /// <summary>
        /// Keeps only steps that have Werte and whose OA equals the argument exactly, including
        /// case.
        /// </summary>
        public async Task<List<Berechnungsschritt>> GetAll(Berechnung Berechnung, string OA)
        {
            var t1 = await cn.Table<Berechnungsschritt>().Where(x => x.BERECHNUNG_ID == Berechnung.ID && x.GELOESCHT != "1").ToListAsync();
            foreach (Berechnungsschritt x in t1)
                x.Dirty = false;
            return t1.Where(x => x.Werte != null && x.Werte.OA == OA).ToList();
        }

        public async Task<List<Berechnungsschritt>> GetAllByPNR(Berechnung Berechnung, string PNR)
        {
            var t = await cn.Table<Berechnungsschritt>().Where(x => x.BERECHNUNG_ID == Berechnung.ID && x.GELOESCHT != "1").ToListAsync();
            foreach (Berechnungsschritt x in t)
                x.Dirty = false;
            // Point numbers are compared without regard to case; a step without P1 matches no
            // point number, and a null point number matches no step.
            PNR = PNR?.ToUpper();
            return t.Where(x => x.Werte?.P1 != null && x.Werte.P1.ToUpper() == PNR).ToList();
        }

        public async Task InsertAsync(Berechnungsschritt itm)
        {
            // A step must belong to a stored Berechnung, so ID 0 is rejected before anything is
            // written.
            if (itm.BERECHNUNG_ID == 0) throw new Exception("BerechnungsId nicht definiert");
            await cn.InsertAsync(itm);
            TableChanged?.Invoke(this, itm);
        }

        public async Task UpdateAsync(Berechnungsschritt itm)
        {
            if (itm.BERECHNUNG_ID == 0) throw new Exception("BerechnungsId nicht definiert");
            // Each '=' in BEM is replaced by the word gleich, so a=b becomes agleichb; InsertAsync
            // does not do this.
            itm.Werte.BEM = itm.Werte.BEM?.Replace("=", "gleich");
            await cn.UpdateAsync(itm);
            TableChanged?.Invoke(this, itm);
        }

        public async Task DeleteAsync(Berechnungsschritt itm)
        {
            // The step's blobs are deleted first. The two deletes are not in one transaction, so
            // if the second one fails, the blobs are already gone.
            await projekt.Blobs.GetTableQuery(itm).DeleteAsync();
            await cn.DeleteAsync(itm);
            TableChanged?.Invoke(this, itm);
        }

        /// <summary>
        /// Bulk writes skip the BERECHNUNG_ID check and the BEM replacement, and raise TableChanged
        /// once with a null step.
        /// </summary>
        public async Task InsertAllAsync(IEnumerable<Berechnungsschritt> itms)
        {
            await cn.InsertAllAsync(itms);
            TableChanged?.Invoke(this, null);
        }

        public async Task UpdateAllAsync(IEnumerable<Berechnungsschritt> itms)
        {
            await cn.UpdateAllAsync(itms);
            TableChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Routes through InsertAsync or UpdateAsync, so their checks apply and TableChanged fires
        /// once per item.
        /// </summary>
        public async Task UpsertAsync(Berechnungsschritt itm)
        {
            if (itm.ID == 0)
                await InsertAsync(itm);
            else
                await UpdateAsync(itm);
        }

        public async Task UpsertAllAsync(IEnumerable<Berechnungsschritt> itms)
        {
            foreach (var item in itms)
                await UpsertAsync(item);
        }


    }
}
