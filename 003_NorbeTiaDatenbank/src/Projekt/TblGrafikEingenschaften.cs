using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NorbeTia.Datenbank.Projekt
{
    /// <summary>
    /// Table access for the properties of graphic objects; TblGrafikObjekte joins them to their objects.
    /// </summary>
    public class TblGrafikEingenschaften : ICRUD<GrafikEigenschaft>
    {
        private SQLite.SQLiteAsyncConnection cn;
        private Projekt projekt;

        public event EventHandler<GrafikEigenschaft> TableChanged;

        internal TblGrafikEingenschaften(Projekt projekt)
        {
            this.projekt = projekt;
            this.cn = projekt.cn;
        }

        public async Task<List<GrafikEigenschaft>> GetAllAsync()
        {
            return await cn.Table<GrafikEigenschaft>().ToListAsync().ConfigureAwait(false);
        }

        public async Task InsertAsync(GrafikEigenschaft itm)
        {
            await cn.InsertAsync(itm).ConfigureAwait(false);
        }

        public async Task UpdateAsync(GrafikEigenschaft itm)
        {
            await cn.UpdateAsync(itm).ConfigureAwait(false);
        }

        public async Task DeleteAsync(GrafikEigenschaft itm)
        {
            await cn.DeleteAsync(itm).ConfigureAwait(false);
        }

        public async Task InsertAllAsync(IEnumerable<GrafikEigenschaft> itms)
        {
            await cn.InsertAllAsync(itms).ConfigureAwait(false);
        }

        public async Task UpdateAllAsync(IEnumerable<GrafikEigenschaft> itms)
        {
            await cn.UpdateAllAsync(itms).ConfigureAwait(false);
        }

        public async Task UpsertAsync(GrafikEigenschaft itm)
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

        public async Task UpsertAllAsync(IEnumerable<GrafikEigenschaft> itms)
        {
            foreach (var itm in itms)
            {
                await UpsertAsync(itm).ConfigureAwait(false);
            }
        }
    }
}
