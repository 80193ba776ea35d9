/*
 * Stores named text values as Parameter rows and offers CRUD access to them. GetParameterAsync
 * returns the row whose Key matches or, when there is none, an in-memory Parameter holding the
 * given default. SetParameterAsync reuses the row for a key or creates one and upserts it, so
 * setting a key again changes its existing row instead of adding another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SQLite;

namespace NorbeTia.Datenbank.Projekt
{
    public class TblParameter : ICRUD<Parameter>
    {
        private SQLiteAsyncConnection cn;
        private Projekt projekt;

        public event EventHandler<Parameter> TableChanged;

        internal TblParameter(Projekt projekt)
        {
            this.projekt = projekt;
            this.cn = projekt.cn;
        }

        public async Task<List<Parameter>> GetAllAsync()
        {
            return await cn.Table<Parameter>().ToListAsync();
        }

        public async Task InsertAsync(Parameter itm)
        {
            await cn.InsertAsync(itm).ConfigureAwait(false);
        }

        public async Task UpdateAsync(Parameter itm)
        {
            await cn.UpdateAsync(itm).ConfigureAwait(false);
        }

        public async Task DeleteAsync(Parameter itm)
        {
            await cn.DeleteAsync(itm).ConfigureAwait(false);
        }

        public async Task InsertAllAsync(IEnumerable<Parameter> itms)
        {
            await cn.InsertAllAsync(itms).ConfigureAwait(false);
        }

        public async Task UpdateAllAsync(IEnumerable<Parameter> itms)
        {
            await cn.UpdateAllAsync(itms).ConfigureAwait(false);
        }

        public async Task UpsertAsync(Parameter itm)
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

        public async Task UpsertAllAsync(IEnumerable<Parameter> itms)
        {
            foreach (var itm in itms)
            {
                await UpsertAsync(itm).ConfigureAwait(false);
            }
        }

        public async Task<Parameter> GetParameterAsync(string parameter, string Default = null)
        {
            Parameter ret = null;

            try
            {
                // Key is compared exactly; if several rows share a key, no ORDER BY decides which
                // one is returned.
                ret = await cn.Table<Parameter>().Where(x => x.Key == parameter).FirstOrDefaultAsync();
            }
            finally
            {
                if (ret == null)
                {
                    // The fallback is not written to the table, so a later GetParameterAsync for
                    // the same key builds it again.
                    ret = new Parameter() { Key = parameter, Value = Default };
                }
            }
            return ret;
        }

        public async Task<Parameter> SetParameterAsync(string parameter, string value)
        {
            var ret = await cn.Table<Parameter>().Where(x => x.Key == parameter).FirstOrDefaultAsync();
            if (ret == null)
            {
                // When the key is absent a new object is built, and UpsertAsync inserts it as long
                // as its ID is 0.
                ret = new Parameter();
            }
            ret.Key = parameter;
            ret.Value = value;
            // Example: setting "a" to "1" inserts a row; setting "a" to "2" afterwards finds that
            // row and updates its Value.
            await UpsertAsync(ret).ConfigureAwait(false);

            return ret;
        }
    }
}
