/*
 * Extends a LiteDB database with a process-wide cache of open instances, a dirty check, and a
 * lazily created file-storage wrapper. The dirty check compares the file's current write time with
 * the time recorded at open or at the last Checkpoint. Both constructors set the global
 * BsonMapper, and any supplied mapper, to keep empty strings and whitespace as written.
 * OpenFromCache probes a cached instance with Checkpoint and reopens it if that throws, while
 * Close disposes the instance and drops its cache entry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using IXRITRA.Funktionen.Datenbank.FileStorage;
using LiteDB;

namespace IXRITRA.Funktionen.Datenbank.LiteDb
{
    public class GsLiteDatabase : LiteDatabase
    {
        
        private const string strStream = ":stream:";

        /// <summary>
        /// Write time captured at construction and after each Checkpoint; IsDirty turns true once
        /// the file's write time moves past it.
        /// </summary>
        private DateTime DirtyDate;

        /// <summary>
        /// Holds the connection string's filename, or the stream marker constant for stream-backed
        /// databases; GetDbLastWriteTimeUtc and Close key off it.
        /// </summary>
        public string DatabasePath { get; } = null;

        public GsLiteDatabase(string ConnectionString, BsonMapper mapper=null) : this( new LiteDB.ConnectionString(ConnectionString),mapper) 
        {

        }


        private GsFileStorage _FileStorage = null;


        public GsLiteDatabase(ConnectionString ConnectionString, BsonMapper mapper = null):base(ConnectionString, mapper)
        {
            // This changes the process-wide mapper, so it affects every LiteDB use in the process,
            // not only this instance.
            BsonMapper.Global.EmptyStringToNull = false;
            BsonMapper.Global.TrimWhitespace = false;
            if (mapper != null)
            {
                mapper.EmptyStringToNull = BsonMapper.Global.EmptyStringToNull;
                mapper.TrimWhitespace = BsonMapper.Global.TrimWhitespace;
            }

            DatabasePath = ConnectionString.Filename;


            DirtyDate = GetDbLastWriteTimeUtc();
        }

        public GsLiteDatabase(Stream Stream, BsonMapper mapper = null):base(Stream, mapper, null)
        {
            BsonMapper.Global.EmptyStringToNull = false;
            BsonMapper.Global.TrimWhitespace = false;
            if (mapper != null)
            {
                mapper.EmptyStringToNull = BsonMapper.Global.EmptyStringToNull;
                mapper.TrimWhitespace = BsonMapper.Global.TrimWhitespace;
            }

            // StreamDaten
            DatabasePath = strStream;
            DirtyDate =  DateTime.Now;

            
        }

        public LiteRepository GetRepository()
        {
            return new LiteRepository(this);
        }

        public SchluesselWertSpeicher.GsLiteSchlüsselWertSpeicher GetSchlüsselWertSpeicher(string sharedName = "ohne")
        {

            return new SchluesselWertSpeicher.GsLiteSchlüsselWertSpeicher(this,sharedName);

        }

        public static GsLiteDatabase OpenFromCache(string Filename)
        {

            // Keys are lowercased, so paths that differ only in case share one instance.
            if (!lstCache.TryGetValue(Filename.ToLower(), out GsLiteDatabase DB))
            {
                DB = new GsLiteDatabase(Filename);

                lstCache.Add(Filename.ToLower(), DB);
            }

            // Checkpoint doubles as a liveness probe: if the cached instance throws, its entry is
            // replaced by a freshly opened one.
            try
            {
                DB.Checkpoint();
            }
            catch
            {
                lstCache.Remove(Filename.ToLower());

                DB = new GsLiteDatabase(Filename);

                lstCache.Add(Filename.ToLower(), DB);
            }

            return DB;
        }

        private DateTime GetDbLastWriteTimeUtc()
        {
            // A stream database has no file, so the current local time stands in.
            if (DatabasePath == strStream) return DateTime.Now;

            DateTime d;
            // The log file sits beside the data file with "-log" inserted before the extension,
            // e.g. C:\data\app.db gives C:\data\app-log.db; its time wins when it exists.
            string Log = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(DatabasePath),System.IO.Path.GetFileNameWithoutExtension(DatabasePath) + "-log" + System.IO.Path.GetExtension(DatabasePath) );
            
            if(!System.IO.File.Exists(Log)) d = System.IO.File.GetLastWriteTimeUtc(DatabasePath);            
            else d = System.IO.File.GetLastWriteTimeUtc(Log);
            

            return d;
        }

        public bool IsDirty
        {

            get
            {
                DateTime d= GetDbLastWriteTimeUtc();

                if (d > DirtyDate) return true;
                else return false;

            }
        }

        /// <summary>
        /// This hides rather than overrides the base method, so only calls made through a
        /// GsLiteDatabase-typed reference refresh DirtyDate.
        /// </summary>
        public new void Checkpoint()
        {
            base.Checkpoint();
            
            DirtyDate = GetDbLastWriteTimeUtc();

        }

        public void Close()
        {
            this.Dispose();

            lstCache.Remove(DatabasePath.ToLower());
        }

        public new GsFileStorage FileStorage { 
            
            get
            {
                // The wrapper is created on first access and reused afterwards, so all callers
                // share one wrapper around the base storage.
                if (_FileStorage == null) _FileStorage = new GsFileStorage(base.FileStorage);

                return _FileStorage;
            }
        } 


        public static Dictionary<string, GsLiteDatabase> lstCache = new Dictionary<string, GsLiteDatabase>();
    }
}
