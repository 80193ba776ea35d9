/*
 * Stores whole files as BLOB rows in one SQLite table, keyed by a unique slash-separated path, on
 * a connection the caller supplies. The constructor creates the table and index if they are
 * missing, so an instance can be used at once. Uploads normalize the path, then insert or replace
 * one row inside a transaction. Lookups return GsSQLiteFileInfo objects holding only names and
 * times, and the bytes are fetched separately through GetBytesAsync. Read and delete methods log
 * failures and return null, false or an empty list, while uploads roll back and rethrow.
 */
using IXRITRA.Logging;
using Microsoft.Data.Sqlite;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace IXRITRA.Funktionen.Datenbank.SQLite.FileStorage
{
    public class GsSQLiteFileStorage
    {
        /// <summary>
        /// The SQL strings below spell the table name out literally, so changing this constant
        /// alone does not change which table the queries use.
        /// </summary>
        internal const String TabellenName = "_FileStorasge";

        public SqliteConnection Connection { get; private set; }


        /// <summary>
        /// When true, an upload whose FullName already exists replaces that row; when false, the
        /// UNIQUE constraint makes such an upload fail, roll back and throw.
        /// </summary>
        public bool UpsertMode { get; set; } = true;

        ILogger log = Serilog.Log.ForContext<GsSQLiteFileStorage>();

        public GsSQLiteFileStorage(SqliteConnection connection)
        {
            this.Connection = connection;

            // IF NOT EXISTS lets both statements run on every construction against an existing
            // database without error and without touching stored rows.
            var CreateTAbleString = "CREATE TABLE IF NOT EXISTS _FileStorasge ( FullName TEXT NOT NULL UNIQUE, CreationTimeUtc INTEGER NOT NULL, LastWriteTimeUtc INTEGER NOT NULL, FileData BLOB);";
            var createFullNameIndex = "CREATE INDEX IF NOT EXISTS idx_FileStorage_FullName ON _FileStorasge (FullName);";
            using (var command = connection.CreateCommand())
            {
                command.CommandText = CreateTAbleString;
                command.ExecuteNonQuery();
            }
            using (var command = connection.CreateCommand())
            {
                command.CommandText = createFullNameIndex;     // index erstellen
                command.ExecuteNonQuery();
            }
        }


        /// <summary>
        /// Matches FullName exactly and does not normalize it, so the caller must pass the form
        /// uploads store, e.g. "/docs/a.txt" and not "docs\a.txt". The result is true only when a
        /// row was removed; on an exception the error is logged, the transaction is rolled back and
        /// false is returned.
        /// </summary>
        public async Task<bool> DeleteAsync(string FullName)
        {


            using (SqliteTransaction ta = Connection.BeginTransaction())
            {
                try
                {
                    using (var command = this.Connection.CreateCommand())
                    {
                        command.CommandText = "DELETE FROM _FileStorasge WHERE FullName=@FullName";

                        command.Parameters.AddWithValue("@FullName", FullName);
                        bool ret = await command.ExecuteNonQueryAsync() > 0;
                        ta.Commit();
                        return ret;
                    }
                }
                catch (Exception ex)
                {
                    log.Error(ex, "Delete");
                    ta.Rollback();
                }
                return false;
            }
        }

        public async Task<bool> DeleteAsync(GsSQLiteFileInfo item)
        {
            return await this.DeleteAsync(item.FullName);
        }


        /// <summary>
        /// Returns the first matching row, or null when nothing matches or the query fails.
        /// SQLite's LIKE ignores ASCII case by default, so "/Docs/A.txt" also finds "/docs/a.txt".
        /// </summary>
        public async Task<GsSQLiteFileInfo> GetFileAsync(string Path)
        {
            this.log.TraceStart("GetFileAsync");

            GsSQLiteFileInfo itm = null;
            try
            {


                    using (var cmd = this.Connection.CreateCommand())
                    {
                        // '_' and '%' in the name are escaped, so only this one name matches.
                        cmd.CommandText = "SELECT FullName, CreationTimeUtc, LastWriteTimeUtc FROM _FileStorasge WHERE FullName LIKE @FullName ESCAPE '\\'";
                        // Backslash is escaped first so that the escapes added for '%' and '_' are
                        // not doubled afterwards; "a_b%" becomes "a\_b\%".
                        cmd.Parameters.AddWithValue("@FullName", Path.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_"));
                        SqliteDataReader rd = await cmd.ExecuteReaderAsync();
                        if (await rd.ReadAsync())
                            itm = new GsSQLiteFileInfo(this, rd);
                        rd.Close();
                    }

            }
            catch (Exception ex)
            {
                itm = null;
                log.Error(ex, "GetFiles");
            }

            return itm;
        }
        /// <summary>
        /// Treats Path as a prefix: "/docs" plus '%' matches "/docs/a.txt" and also "/docs2/b.txt".
        /// Any '%' or '_' inside Path still act as wildcards here. On failure the list is replaced
        /// by an empty one, so a caller never gets partial results.
        /// </summary>
        public async Task<List<GsSQLiteFileInfo>> GetFilesAsync(string Path)
        {

            this.log.TraceStart("GetFilesAsync");

            List<GsSQLiteFileInfo> ret = new List<GsSQLiteFileInfo>();
            try
            {


                using (var cmd = this.Connection.CreateCommand())
                {
                    cmd.CommandText = "SELECT FullName, CreationTimeUtc, LastWriteTimeUtc FROM _FileStorasge WHERE FullName LIKE @FullName";
                    cmd.Parameters.AddWithValue("@FullName", Path + "%");
                    SqliteDataReader rd = await cmd.ExecuteReaderAsync();
                    while (await rd.ReadAsync())
                        ret.Add(new GsSQLiteFileInfo(this, rd));
                    rd.Close();
                }
               

            }
            catch (Exception ex)
            {
                ret = new List<GsSQLiteFileInfo>();
                log.Error(ex, "GetFiles");
            }

            return ret;
        }

        /// <summary>
        /// Blocking twin of GetFilesAsync with the same prefix query and the same error handling.
        /// </summary>
        [Obsolete]
        public List<GsSQLiteFileInfo> GetFiles(string Path)
        {
            this.log.TraceStart("GetFiles");

            List<GsSQLiteFileInfo> ret = new List<GsSQLiteFileInfo>();
            try
            {


                using (var cmd = this.Connection.CreateCommand())
                {
                    cmd.CommandText = "SELECT FullName, CreationTimeUtc, LastWriteTimeUtc FROM _FileStorasge WHERE FullName LIKE @FullName";
                    cmd.Parameters.AddWithValue("@FullName", Path + "%");
                    SqliteDataReader rd = cmd.ExecuteReader();
                    while (rd.Read())
                        ret.Add(new GsSQLiteFileInfo(this, rd));
                    rd.Close();
                }

            }
            catch (Exception ex)
            {
                ret = new List<GsSQLiteFileInfo>();
                log.Error(ex, "GetFiles");
            }

            return ret;
        }


        /// <summary>
        /// Rewinds the stream before copying, so the stream must be seekable. The whole content is
        /// buffered in memory, and both times are set to the current UTC time.
        /// </summary>
        public async Task<GsSQLiteFileInfo> UploadAsync(string DbDateiname, Stream stream)
        {

            stream.Position = 0;
            using (MemoryStream fs = new MemoryStream())
            {
                stream.CopyTo(fs);
                return await this.UploadAsync(DbDateiname, DateTime.UtcNow, DateTime.UtcNow, fs.ToArray());
            }
        }

        public async Task<GsSQLiteFileInfo> UploadAsync(string DbDateiname, byte[] data)
        {
            return await this.UploadAsync(DbDateiname, DateTime.UtcNow, DateTime.UtcNow, data);
        }

        [Obsolete("Auf Async Funktion aktualisieren")]
        public GsSQLiteFileInfo Upload(string DbDateiname, byte[] data)
        {
            return this.Upload(DbDateiname, DateTime.UtcNow, DateTime.UtcNow, data);
        }


        private string DateinameAufbereiten(string DbDateiname)
        {
            //Dateinamen aufbereiten
            DbDateiname = DbDateiname.Replace("\\", "/");
            if (!DbDateiname.StartsWith("/"))
                DbDateiname = "/" + DbDateiname;
            return DbDateiname;

        }


        /// <summary>
        /// Keeps the source file's own creation and last-write times; the file is read fully and
        /// synchronously before the upload starts.
        /// </summary>
        public async Task<GsSQLiteFileInfo> UploadAsync(string DbDateiname, System.IO.FileInfo FileInfo)
        {
            return await UploadAsync(DbDateiname, FileInfo.CreationTimeUtc, FileInfo.LastWriteTimeUtc, System.IO.File.ReadAllBytes(FileInfo.FullName));
        }

        /// <summary>
        /// All asynchronous upload overloads end here, so this is where normalization, upsert and
        /// rollback apply.
        /// </summary>
        public async Task<GsSQLiteFileInfo> UploadAsync(string DbDateiname, DateTime CreationTimeUtc, DateTime LastWriteTimeUtc, byte[] data)
        {




            // Normalizing before the insert makes "docs\a.txt" and "/docs/a.txt" address the same
            // row.
            DbDateiname = DateinameAufbereiten(DbDateiname);




            GsSQLiteFileInfo info;
            using (SqliteTransaction ta = this.Connection.BeginTransaction())
            {
                try
                {

                    info = new GsSQLiteFileInfo(this);
                    info.FullName = DbDateiname;
                    info.CreationTimeUtc = CreationTimeUtc;
                    info.LastWriteTimeUtc = LastWriteTimeUtc;


                    using (var cmd = this.Connection.CreateCommand())
                    {
                        // With UpsertMode the statement reads "INSERT OR REPLACE INTO ...";
                        // otherwise it is a plain INSERT, which fails on a duplicate FullName.
                        String Replace = "";
                        if (this.UpsertMode)
                            Replace = "OR REPLACE";

                        cmd.CommandText += "INSERT " + Replace +
                            " INTO _FileStorasge (Fullname, CreationTimeUtc, LastWriteTimeUtc, FileData) VALUES (@FullName, @CreationTimeUtc, @LastWriteTimeUtc, @FileData)";
                        cmd.Parameters.AddWithValue("@FullName", info.FullName);
                        cmd.Parameters.AddWithValue("@CreationTimeUtc", info.CreationTimeUtc);
                        cmd.Parameters.AddWithValue("@LastWriteTimeUtc", info.LastWriteTimeUtc);
                        cmd.Parameters.AddWithValue("@FileData", data);
                        await cmd.ExecuteNonQueryAsync();

                    }

                    ta.Commit();
                    // The returned info holds the values just written; the row is not read back.
                    return info;
                }
                catch (Exception ex)
                {
                    ta.Rollback();
                    this.log.Error(ex, "UploadAsync mit System.IO.FileInfo");
                    throw ex;
                }
            }
        }


        /// <summary>
        /// Blocking copy of UploadAsync with the same normalization, upsert and rollback rules.
        /// </summary>
        [Obsolete("Auf Async Funktion aktualisieren")]
        public GsSQLiteFileInfo Upload(string DbDateiname, DateTime CreationTimeUtc, DateTime LastWriteTimeUtc, byte[] data)
        {

            //Dateinamen aufbereiten
            DbDateiname = DateinameAufbereiten(DbDateiname);

            GsSQLiteFileInfo info = null;
            using (SqliteTransaction ta = this.Connection.BeginTransaction())
            {
                try
                {

                    info = new GsSQLiteFileInfo(this);
                    info.FullName = DbDateiname;
                    info.CreationTimeUtc = CreationTimeUtc;
                    info.LastWriteTimeUtc = LastWriteTimeUtc;


                    using (var cmd = this.Connection.CreateCommand())
                    {
                        String Replace = "";
                        if (this.UpsertMode)
                            Replace = "OR REPLACE";

                        cmd.CommandText += "INSERT " + Replace +
                            " INTO _FileStorasge (Fullname, CreationTimeUtc, LastWriteTimeUtc, FileData) VALUES (@FullName, @CreationTimeUtc, @LastWriteTimeUtc, @FileData)";
                        cmd.Parameters.AddWithValue("@FullName", info.FullName);
                        cmd.Parameters.AddWithValue("@CreationTimeUtc", info.CreationTimeUtc);
                        cmd.Parameters.AddWithValue("@LastWriteTimeUtc", info.LastWriteTimeUtc);
                        cmd.Parameters.AddWithValue("@FileData", data);
                        cmd.ExecuteNonQuery();

                    }

                    ta.Commit();
                    return info;
                }
                catch (Exception ex)
                {
                    ta.Rollback();
                    this.log.Error(ex, "UploadAsync mit System.IO.FileInfo");
                    throw ex;
                }
            }
        }


        /// <summary>
        /// Looks up the row with exactly this FullName. It returns null when there is no such row
        /// or when reading fails.
        /// </summary>
        public async Task<byte[]> GetBytesAsync(string FullName)
        {

            try
            {
                using (var cmd = this.Connection.CreateCommand())
                {

                    cmd.CommandText = "SELECT FileData FROM _FileStorasge WHERE FullName=@FullName";
                    cmd.Parameters.AddWithValue("@FullName", FullName);
                    var rd = await cmd.ExecuteReaderAsync();
                    if (await rd.ReadAsync())
                    {

                        using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                        {
                            await rd.GetStream(0).CopyToAsync(ms);

                            return ms.ToArray();
                        }



                    }
                }
            }
            catch (Exception ex)
            {
                Serilog.Log.ForContext<GsSQLiteFileInfo>().Error(ex, "ToArray");
                return null;
            }
            return null;
        }
    }
}
