/*
 * Opens one SQLite connection and passes it to a file store and a key-value store. Both stores are
 * built on first use and share that connection. IsSQLiteDb checks a file's header without opening
 * it as a database. The builder-based constructors force shared cache and creation of a missing
 * file. Close or Dispose ends the connection for both stores.
 */
using IXRITRA.Logging;
using Microsoft.Data.Sqlite;
using System;
using System.Text;

namespace IXRITRA.Funktionen.Datenbank.SQLite
{
    public class GsSQLiteDatabase : IDisposable
    {
        IXRITRA.Funktionen.Datenbank.SQLite.FileStorage.GsSQLiteFileStorage _fileStorage;
        IXRITRA.Funktionen.Datenbank.SQLite.KeyValueStore.GsSQLiteKeyValueStore _keyValueStore;

        /// <summary>
        /// Returns false for a blank path, a missing or unreadable file, or a file shorter than 16
        /// bytes; otherwise it compares the first 16 bytes, read as ASCII, with the fixed SQLite
        /// header text.
        /// </summary>
        public static bool IsSQLiteDb(string filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath) || !System.IO.File.Exists(filePath))
            {
                return false;
            }

            try
            {
                // SQLite-Header: "SQLite format 3\0"
                byte[] header = new byte[16];
                using (var fs = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                {
                    if (fs.Read(header, 0, header.Length) < header.Length)
                    {
                        return false;
                    }
                }

                string headerText = Encoding.ASCII.GetString(header);
                return headerText.StartsWith("SQLite format 3\0");
            }
            catch
            {
                return false;
            }
        }

        public SqliteConnection Cn { get; internal set; }

        public static GsSQLiteDatabase OpenFromFile(string DataSource)
        {

            var connectionStringBuilder = new SqliteConnectionStringBuilder();
            connectionStringBuilder.DataSource = DataSource;
            return new GsSQLiteDatabase(connectionStringBuilder);

        }

        public static GsSQLiteDatabase OpenFromFile(SqliteConnectionStringBuilder connectionStringBuilder)
        {
            return new GsSQLiteDatabase(connectionStringBuilder);
        }


        /// <summary>
        /// Uses the connection string as given, without the cache, mode and pooling settings the
        /// builder overload forces.
        /// </summary>
        public GsSQLiteDatabase(string connectionString)
        {

            // Create and open a connection.
            Cn = new SqliteConnection(connectionString);
            Cn.Open();

        }

        /// <summary>
        /// Changes the passed builder in place, so the caller's builder afterwards also carries
        /// shared cache, ReadWriteCreate and pooling off; ReadWriteCreate creates a missing
        /// database file.
        /// </summary>
        public GsSQLiteDatabase(SqliteConnectionStringBuilder connectionStringBuilder)
        {
            // Set SQLite connection properties to allow multiple readers/writers
            connectionStringBuilder.Cache = SqliteCacheMode.Shared;
            connectionStringBuilder.Mode = SqliteOpenMode.ReadWriteCreate;

            // Set connection pooling to off for SQLite 
            connectionStringBuilder.Pooling = false;

            // Create and open a connection.
            Cn = new SqliteConnection(connectionStringBuilder.ToString());
            Cn.Open();
        }

        public void EnableWriteAheadLogging()
        {
            using (var cmd = Cn.CreateCommand())
            {
                // SQLite keeps WAL mode in the database file, so later connections to the same
                // file also use it.
                cmd.CommandText = "PRAGMA journal_mode = WAL;";
                cmd.ExecuteNonQuery();
            }
        }


        public IXRITRA.Funktionen.Datenbank.SQLite.FileStorage.GsSQLiteFileStorage FileStorage
        {
            get
            {

                // Creating the store runs its CREATE TABLE statements, so the first access to this
                // property writes to the database.
                if (_fileStorage == null)
                    _fileStorage = new IXRITRA.Funktionen.Datenbank.SQLite.FileStorage.GsSQLiteFileStorage(Cn);
                return _fileStorage;
            }
        }

        public IXRITRA.Funktionen.Datenbank.SQLite.KeyValueStore.GsSQLiteKeyValueStore KeyValueStore
        {
            get
            {

                if (_keyValueStore == null)
                    _keyValueStore = new IXRITRA.Funktionen.Datenbank.SQLite.KeyValueStore.GsSQLiteKeyValueStore(Cn);
                return _keyValueStore;
            }
        }


        public void Close()
        {
            // Cn is set to null after disposal, so a second Close or Dispose does nothing. The
            // forced collection returns only after pending finalizers have run.
            if (Cn != null)
            {
                Cn.Close();
                Cn.Dispose();
                Cn = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        public void Dispose()
        {
            Close();
            return;
        }
    }
}
