/*
 * Persists values of any type as serialized text in one SQLite key-value table, and puts a name
 * prefix on every key to keep groups of entries apart in the shared table. The constructor opens
 * the connection if needed, picks a JSON serializer when none is given and creates the table.
 * After that, each Set, Get, Exists and Remove call prefixes the key and runs one parameterized
 * statement. Writes use a transaction and rethrow after rollback, while reading a missing key
 * yields the caller's default.
 */
using IXRITRA.Funktionen.Datenbank.SQLite.KeyValueStore.Serializer;
using Microsoft.Data.Sqlite;
using System;
using System.Data;
using System.Text;
using System.Threading.Tasks;

namespace IXRITRA.Funktionen.Datenbank.SQLite.KeyValueStore
{
    public class GsSQLiteKeyValueStore
    {
        private static readonly object locker = new object();

        SqliteConnection Cn { get; set; }
        public string SharedName { get; internal set; }
        ISqliteKeyValueStoreSerializer Serializer { get; set; }


        /// <summary>
        /// With the default sharedName "ohne", key "Farbe" is stored as "ohne.Farbe". A null, empty
        /// or whitespace sharedName leaves SharedName null, and because null concatenates as empty
        /// text, keys are then stored without a prefix.
        /// </summary>
        public GsSQLiteKeyValueStore (
            SqliteConnection cn,
            string sharedName = "ohne",
            ISqliteKeyValueStoreSerializer serializer = null)
        {

            Cn = cn;
            if (cn.State != ConnectionState.Open)
            {
                cn.Open();
            }

            if (serializer == null)
                Serializer = new SystemTextJsonSerializer();
            else
                Serializer = serializer;

            if (!String.IsNullOrWhiteSpace(sharedName))
                SharedName = sharedName + ".";



            using (var transaction = Cn.BeginTransaction())
            {
                using (var cmd = Cn.CreateCommand())
                {
                    // key is UNIQUE. The ON CONFLICT(key) upsert in SetAsync relies on this, and
                    // it keeps COUNT(*) in ExistsAsync at 0 or 1.
                    cmd.CommandText = @"CREATE TABLE IF NOT EXISTS KeyValueTable (key TEXT UNIQUE,value TEXT);";
                    cmd.ExecuteNonQuery();
                }
                transaction.Commit();
            }
        }


        /// <summary>
        /// Speichert einen Wert in der Datenbank.
        /// </summary>
        /// <typeparam name="T">Typ des zu speichernden Wertes.</typeparam>
        /// <param name="Key">Der eindeutige Schlüssel für den Wert.</param>
        /// <param name="value">Der zu speichernde Wert.</param>
        /// <returns>Gibt true zurück, wenn der Wert gespeichert wurde, andernfalls false.</returns>
        public async Task<bool> SetAsync<T>(string Key, T value)
        {
            Key = this.SharedName + Key;

            using (SqliteTransaction transaction = Cn.BeginTransaction())
            {
                try
                {
                    using (SqliteCommand cmd = Cn.CreateCommand())
                    {
                        // An existing key gets its value overwritten instead of raising a
                        // constraint error. One row is affected either way, so the result is true
                        // whenever the statement succeeds.
                        cmd.CommandText = @"
                            INSERT INTO KeyValueTable (key, value)
                            VALUES (@key, @value)
                            ON CONFLICT(key) DO UPDATE SET value = excluded.value;";

                        cmd.Parameters.AddWithValue("@key", Key ?? throw new ArgumentNullException(nameof(Key)));
                        cmd.Parameters.AddWithValue("@value", this.Serializer.Serialize(value));
                        int affectedRows = await cmd.ExecuteNonQueryAsync();
                        transaction.Commit(); // Commit bei Erfolg
                        return affectedRows > 0;
                    }
                }
                catch
                {
                    // Serializer or database errors undo the write and reach the caller unchanged.
                    transaction.Rollback();
                    throw;
                }
            }

        }

        /// <summary>
        /// Überprüft, ob ein Schlüssel in der Datenbank vorhanden ist.
        /// </summary>
        /// <param name="Key">Der zu überprüfende Schlüssel.</param>
        /// <returns>Gibt true zurück, wenn der Schlüssel existiert, andernfalls false.</returns>
        public async Task<bool> ExistsAsync(string Key)
        {
            Key = this.SharedName + Key;
            using (SqliteCommand cmd = Cn.CreateCommand())
            {
                cmd.CommandText = "SELECT COUNT(*) FROM KeyValueTable WHERE key=@key";
                cmd.Parameters.AddWithValue("@key", Key ?? throw new ArgumentNullException(nameof(Key)));
                // SQLite returns COUNT(*) as a 64-bit integer, so the cast is to long rather than
                // int.
                long count = (long)await cmd.ExecuteScalarAsync(); // Gibt die Anzahl zurück
                return count > 0; // Rückgabewert ist true, wenn der Schlüssel existiert
            }
        }

        /// <summary>
        /// Ergebnisklasse für die Rückgabe von SQLite-Abfragen.
        /// </summary>
        internal class SchlüsselWert
        {
            public SchlüsselWert()
            {

            }

            /// <summary>
            /// Initialisiert ein neues Objekt der SchlüsselWert-Klasse.
            /// </summary>
            /// <param name="Key">Der Schlüssel des KV-Speichers.</param>
            /// <param name="Value">Der Wert des KV-Speichers.</param>
            internal SchlüsselWert(string Key, string Value)
            {
                this.Key = Key;
                this.Value = Value;
            }

            /// <summary>
            /// Speichert den Schlüssel des KV-Speichers.
            /// </summary>
            public string Key { get; set; }

            /// <summary>
            /// Speichert den Wert des KV-Speichers.
            /// </summary>
            public string Value { get; set; }
        }

        /// <summary>
        /// Ruft einen Wert aus der Datenbank ab.
        /// </summary>
        /// <typeparam name="T">Typ des abzurufenden Wertes.</typeparam>
        /// <param name="Key">Der eindeutige Schlüssel für den Wert.</param>
        /// <param name="defaultValue">Der Standardwert, falls der Schlüssel nicht gefunden wird.</param>
        /// <returns>Der abgerufene Wert oder der Standardwert.</returns>
        public async Task<T> GetAsync<T>(string Key, T defaultValue)
        {
            // The same prefixing as in SetAsync applies, so a value is found only through a store
            // with the same sharedName as the one that wrote it.
            Key = this.SharedName + Key;
            using (var cmd = this.Cn.CreateCommand())
            {
                cmd.CommandText = @"SELECT value FROM KeyValueTable WHERE key = @key;";
                cmd.Parameters.AddWithValue("@key", Key ?? throw new ArgumentNullException(nameof(Key)));

                using (var reader = await cmd.ExecuteReaderAsync())
                {
                    if (reader.Read())
                    {
                        var value = reader.GetString(0);
                        // Deserializes by typeof(T), so the value comes back as the type requested
                        // here, not necessarily the type it was saved as; stored JSON that does
                        // not fit T throws.
                        return (T)this.Serializer.Deserialize(value, typeof(T));
                    }
                }
            }
            return defaultValue;
        }



        /// <summary>
        /// Entfernt einen Schlüssel aus der Datenbank.
        /// </summary>
        /// <param name="Key">Der zu entfernende Schlüssel.</param>
        /// <returns>Gibt true zurück, wenn der Schlüssel erfolgreich entfernt wurde, andernfalls false.</returns>
        public async Task<bool> RemoveAsync(string Key)
        {
            Key = this.SharedName + Key;
            // The check sees the prefixed key, so it can only reject when SharedName is null and
            // Key is null or empty.
            if (string.IsNullOrEmpty(Key))
                throw new ArgumentException("Key darf nicht null oder leer sein.", nameof(Key));

            using (var cmd = Cn.CreateCommand())
            {
                cmd.CommandText = @"DELETE FROM KeyValueTable WHERE key = @key;";
                cmd.Parameters.AddWithValue("@key", Key);

                // Unlike SetAsync, this delete runs without an explicit transaction.
                int rowsAffected = await cmd.ExecuteNonQueryAsync();
                return rowsAffected > 0; // true, wenn mindestens eine Zeile gelöscht wurde
            }
        }
    }
}
