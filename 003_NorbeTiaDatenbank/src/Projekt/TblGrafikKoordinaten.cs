using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NorbeTia.Datenbank.Projekt
{
    /// <summary>
    /// Table access for the coordinates of graphic objects; TblGrafikObjekte joins them to their objects.
    /// </summary>
    public class TblGrafikKoordinaten : ICRUD<Grafikkoordinate>
    {
        private SQLite.SQLiteAsyncConnection cn;
        private Projekt projekt;

        public event EventHandler<Grafikkoordinate> TableChanged;

        internal TblGrafikKoordinaten(Projekt projekt)
        {
            this.projekt = projekt;
            this.cn = projekt.cn;
        }

        public async Task<List<Grafikkoordinate>> GetAllAsync()
        {
            return await cn.Table<Grafikkoordinate>().ToListAsync().ConfigureAwait(false);
        }

        public async Task InsertAsync(Grafikkoordinate itm)
        {
            await cn.InsertAsync(itm).ConfigureAwait(false);
        }

        public async Task UpdateAsync(Grafikkoordinate itm)
        {
            await cn.UpdateAsync(itm).ConfigureAwait(false);
        }

        public async Task DeleteAsync(Grafikkoordinate itm)
        {
            await cn.DeleteAsync(itm).ConfigureAwait(false);
        }

        public async Task InsertAllAsync(IEnumerable<Grafikkoordinate> itms)
        {
            await cn.InsertAllAsync(itms).ConfigureAwait(false);
        }

        public async Task UpdateAllAsync(IEnumerable<Grafikkoordinate> itms)
        {
            await cn.UpdateAllAsync(itms).ConfigureAwait(false);
        }

        public async Task UpsertAsync(Grafikkoordinate itm)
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

        public async Task UpsertAllAsync(IEnumerable<Grafikkoordinate> itms)
        {
            foreach (var itm in itms)
            {
                await UpsertAsync(itm).ConfigureAwait(false);
            }
        }
    }
}
