/*
 * Provides a LiteDB-backed key-value store that keeps values as JSON strings in one collection. An
 * optional name prefix lets several stores share that collection. Every read and write takes one
 * static lock, so all instances in the process are serialized, and the async methods run the
 * synchronous ones on the thread pool.
 */
using LiteDB;
using System;
using System.Threading.Tasks;

namespace IXRITRA.Funktionen.Kompatibilitaet.Datenbank.LiteDb
{
    public class GsLiteSchlüsselWertSpeicher
    {

        public string sharedName { get; private set; }
        public GsLiteDatabase db { get; private set; }

        private ILiteCollection<GsLiteSchlüsselWert> Tabelle { get; set; }

        public GsLiteSchlüsselWertSpeicher(GsLiteDatabase db, string sharedName)
        {
            
            // A null or blank name leaves sharedName null, and concatenating null yields the bare
            // key; otherwise "app" becomes "app." and key "Farbe" is stored as "app.Farbe".
            if (!string.IsNullOrWhiteSpace(sharedName))
                this.sharedName = sharedName + ".";

            this.db = db;
            // LiteDB builds the type's mapping here; under the lock so that no other store reads a half-built one.
            lock (locker) Tabelle = db.GetCollection<GsLiteSchlüsselWert>();

        }

        private static readonly object locker = new object();

        public bool Set<T>(string Key, T value)
        {

            lock (locker)
            {
                Key = sharedName + Key;


                var sw = Tabelle.FindOne(x => x.Id == Key);
                if (sw != null)
                {

                    var P = System.Text.Json.JsonSerializer.Serialize(value);
                    // An unchanged serialized value skips the update and falls through to return
                    // false; an insert or an update returns true.
                    if (P != sw.Value)
                    {
                        sw.Value = P;
                        Tabelle.Update(sw);
                        return true;
                    }

                }
                else
                {
                    sw = new GsLiteSchlüsselWert(Key, System.Text.Json.JsonSerializer.Serialize(value));
                    Tabelle.Insert(sw);
                    return true;
                }

                return false;
            }
        }

        public async Task<bool> SetAsync<T>(string Key, T value)
        {

            // Task.Run moves the blocking lock and the database call off the caller's thread.
            return await Task.Run(() =>
            {
                return Set<T>(Key, value);
            });
        }

        public bool Exists(string Key)
        {
            lock (locker)
            {
                Key = sharedName + Key;

                var sw = Tabelle.FindOne(x => x.Id == Key);
                if (sw == null)
                {
                    return false;
                }
                return true;
            }

        }


        public async Task<bool> ExistsAsync(string Key)
        {

            return await Task.Run(() =>
            {
                return Exists(Key);
            });
        }


        public T Get<T>(string Key, T defaultValue)
        {
            lock (locker)
            {
                Key = sharedName + Key;

                var sw = Tabelle.FindOne(x => x.Id == Key);
                if (sw == null)
                {
                    return defaultValue;
                }
                else
                {
                    // Deserializes with default System.Text.Json options, matching how Set
                    // serializes.
                    return (T)System.Text.Json.JsonSerializer.Deserialize(sw.Value, typeof(T));
                }
            }
        }


        public async Task<T> GetAsync<T>(string Key)
        {
            // Falls back to default(T): null for reference types, zero for numeric types.
            return await GetAsync<T>(Key, default(T));
        }


        public async Task<T> GetAsync<T>(string Key, T defaultValue)
        {
            return await Task.Run(() =>
            {
                return Get<T>(Key, defaultValue);
            });
        }
    }


}
