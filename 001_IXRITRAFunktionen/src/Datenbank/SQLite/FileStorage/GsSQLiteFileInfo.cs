/*
 * Describes one row of the SQLite file store: its path, its creation and last-write times, and the
 * store it came from. It holds no file bytes. ToArrayAsync and DeleteAsync hand FullName back to
 * that store, so content is read or removed only when asked for.
 */
using IXRITRA.Logging;
using Microsoft.Data.Sqlite;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace IXRITRA.Funktionen.Datenbank.SQLite.FileStorage
{
    public class GsSQLiteFileInfo
    {
        GsSQLiteFileStorage connection { get; set; }

        public GsSQLiteFileInfo(GsSQLiteFileStorage connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// Columns are looked up by name, so the reader must come from a query that selects
        /// FullName, CreationTimeUtc and LastWriteTimeUtc.
        /// </summary>
        public GsSQLiteFileInfo(GsSQLiteFileStorage connection, SqliteDataReader reader) : this(connection)
        {
            int FullName = reader.GetOrdinal("FullName");
            int CreationTimeUtc = reader.GetOrdinal("CreationTimeUtc");
            int LastWriteTimeUtc = reader.GetOrdinal("LastWriteTimeUtc");

            this.FullName = reader.GetString(FullName);
            this.CreationTimeUtc = reader.GetDateTime(CreationTimeUtc);
            this.LastWriteTimeUtc = reader.GetDateTime(LastWriteTimeUtc);
        }

        public DateTime? CreationTimeUtc { get; internal set; }
        public DateTime? LastWriteTimeUtc { get; internal set; }

        public string FullName { get; internal set; }

        public string FileName
        {
            get
            {
                // Keeps the part after the last '/', so "/docs/a.txt" gives "a.txt"; a name
                // without '/' is returned whole.
                return FullName.Split('/').Last();
            }
        }

        public async Task<Byte[]> ToArrayAsync()
        {
            return await connection.GetBytesAsync(FullName);

        }

        public async Task<bool> DeleteAsync()
        {

            return await connection.DeleteAsync(FullName);
        }


    }
}
