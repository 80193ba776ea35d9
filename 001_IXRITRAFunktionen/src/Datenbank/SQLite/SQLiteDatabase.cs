/*
 * Wraps a sqlite-net async connection and exposes a key-value store on it. The store keeps values
 * as JSON text in a single table keyed by string. Every store method prefixes the caller's key
 * with SharedName, so stores with different shared names keep separate entries in the same table.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using SQLite;



namespace IXRITRA.Funktionen.Datenbank.Sqlite
{
    public class GsSQLiteDatabase
    {

        public SQLiteAsyncConnection Connection { get; private set; }

        public GsSQLiteDatabase(SQLiteConnectionString ConnectionString)
        {
            Connection = new SQLiteAsyncConnection(ConnectionString);
        }

        public GsSqlLiteSchlüsselwertspeicher GetSchlüsselWertSpeicher(string sharedName = "ohne")
        {

            return new GsSqlLiteSchlüsselwertspeicher(Connection, sharedName);

        }

    }

    public class GsSqlLiteSchlüsselwertspeicher
    {

        private SQLiteAsyncConnection Cn { get; set; }

        public string SharedName { get; internal set; }

        public AsyncTableQuery<SchlüsselWert> Tabelle { get; internal set; }

        public GsSqlLiteSchlüsselwertspeicher(SQLiteAsyncConnection db, string sharedName = "ohne")
        {
            Cn = db;
            this.SharedName = sharedName;

            // Blocks until the table exists; CreateTableAsync only creates it when missing, so
            // several stores on one connection reuse the same table.
            Cn.CreateTableAsync<SchlüsselWert>().GetAwaiter().GetResult();

            Tabelle = Cn.Table<SchlüsselWert>();
        }


        public class SchlüsselWert
        {
            /// <summary>
            /// sqlite-net needs a public parameterless constructor to materialize rows.
            /// </summary>
            public SchlüsselWert()
            {
            }

            internal SchlüsselWert(string Key, string Value)
            {
                this.Key = Key;
                this.Value = Value;
            }

            [PrimaryKey]
            public string Key { get; set; }
            public string Value { get; set; }
        }

        private static readonly object locker = new object();


        public async Task<bool> SetAsync<T>(string Key, T value)
        {


            // The prefix is joined without a separator: SharedName "ohne" and key "Farbe" give
            // "ohneFarbe".
            Key = SharedName + Key;

            SchlüsselWert sw = await Tabelle.Where(x => x.Key == Key).FirstOrDefaultAsync();
            if (sw != null)
            {

                var P = System.Text.Json.JsonSerializer.Serialize(value);
                // Comparing the serialized JSON skips the write when the value is unchanged, and
                // the method then returns false; an insert or an update returns true.
                if (P != sw.Value)
                {
                    sw.Value = P;
                    await Cn.UpdateAsync(sw);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                sw = new SchlüsselWert(Key, System.Text.Json.JsonSerializer.Serialize(value));
                await Cn.InsertAsync(sw);
                return true;
            }

        }




        public async Task<bool> ExistsAsync(string Key)
        {

            Key = SharedName + Key;

            var C = await Tabelle.CountAsync(x => x.Key == Key);
            if (C > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public async Task<T> GetAsync<T>(string Key, T defaultValue)
        {

            Key = SharedName + Key;

            var sw = await Tabelle.Where(x => x.Key == Key).FirstOrDefaultAsync();

            if (sw == null)
            {
                return defaultValue;
            }
            else
            {
                // Deserializes with default System.Text.Json options, the same ones SetAsync
                // serializes with.
                return (T)System.Text.Json.JsonSerializer.Deserialize(sw.Value, typeof(T));
            }

        }



    }


}
