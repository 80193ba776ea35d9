using System;
using System.Collections.Generic;
using System.IO;
using IXRITRA.Funktionen.Kompatibilitaet.Datenbank.LiteDb.FileStorage;
using LiteDB;

namespace IXRITRA.Funktionen.Kompatibilitaet.Datenbank.LiteDb
{
	/// <summary>
	/// Eigene Datenbankklasse
	/// </summary>
	public class GsLiteDatabase : LiteDatabase
	{
		/// <summary>
		/// This marks stream-backed databases, so that GetDbLastWriteTimeUtc never touches the file
		/// system for them.
		/// </summary>
		private static string strStream = ":stream:";
		/// <summary>
		/// This is the write time seen at open or at the last Checkpoint, and IsDirty compares
		/// against it.
		/// </summary>
		private DateTime DirtyDate;

		/// <summary>
		/// Neue Datenbank Instanz
		/// </summary>
		public GsLiteDatabase(string ConnectionString, BsonMapper mapper = null)
			: this(new ConnectionString(ConnectionString), mapper)
		{
		}


		/// <summary>
		/// speichert den Pfad der Datenbankdatei
		/// </summary>
		/// <returns>DatabasePath</returns>
		public string DatabasePath { get; } = null;

		private GsFileStorage _FileStorage = null;

		/// <summary>
		/// Neue Datenbank Instanz
		/// </summary>
		public GsLiteDatabase(ConnectionString ConnectionString, BsonMapper mapper = null)
		: base(ConnectionString, mapper) // nach oben reichen
		{
			// This changes the process-wide global mapper for every LiteDatabase using it: empty
			// strings stay empty and whitespace is kept. A passed mapper gets the same settings.
			BsonMapper.Global.EmptyStringToNull = false;
			BsonMapper.Global.TrimWhitespace = false;
			if (mapper != null)
			{
				mapper.EmptyStringToNull = BsonMapper.Global.EmptyStringToNull;
				mapper.TrimWhitespace = BsonMapper.Global.TrimWhitespace;
			}

			DatabasePath = ConnectionString.Filename;
			// The baseline is taken after the base constructor opened the file.
			DirtyDate = GetDbLastWriteTimeUtc();
		}

		/// <summary>
		/// Neue Datenbank Instanz
		/// </summary>
		public GsLiteDatabase(Stream Stream, BsonMapper mapper = null)
			: base(Stream, mapper) // nach oben reichen
		{
			// Same global mapper settings as the file constructor.
			BsonMapper.Global.EmptyStringToNull = false;
			BsonMapper.Global.TrimWhitespace = false;
			if (mapper != null)
			{
				mapper.EmptyStringToNull = BsonMapper.Global.EmptyStringToNull;
				mapper.TrimWhitespace = BsonMapper.Global.TrimWhitespace;
			}

			DatabasePath = strStream;
			// A stream has no file time. Because the stream path also returns DateTime.Now,
			// IsDirty turns true as soon as the clock moves past this moment.
			DirtyDate = DateTime.Now;
		}

		/// <summary>
		/// Datenbank einfache LiteRepository implementierung
		/// </summary>
		/// <returns></returns>
		[Obsolete]
		public LiteRepository GetRepository()
		{
			return new LiteRepository(this);
		}


		/// <summary>
		/// gibt den Schlüssel-Wert-Speicher zurück
		/// </summary>
		/// <returns></returns>
		[Obsolete]
		public GsLiteSchlüsselWertSpeicher GetSchlüsselWertSpeicher(string sharedName = "ohne")
		{
			return new GsLiteSchlüsselWertSpeicher(this, sharedName);
		}

		/// <summary>
		/// Datenbankverbindungsinstanzen sind plattformübergreifend, und sollten also offen bleiben...
		/// </summary>
		public static Dictionary<string, GsLiteDatabase> lstCache = new Dictionary<string, GsLiteDatabase>();

		/// <summary>
		/// Öffnet eine Datenbank im Cache
		/// </summary>
		/// <param name="Filename"></param>
		/// <returns></returns>
		[Obsolete]
		public static GsLiteDatabase OpenFromCache(string Filename)
		{
			// The key is the lowercased name, so names differing only in case share one instance.
			if (!lstCache.TryGetValue(Filename.ToLower(), out GsLiteDatabase db))
			{
				db = new GsLiteDatabase(Filename);
				lstCache.Add(Filename.ToLower(), db);
			}

			try
			{
				// Checkpoint doubles as a liveness test. If it throws, for example on a disposed
				// instance, the entry is replaced by a freshly opened one. It also resets the
				// dirty baseline.
				db.Checkpoint();
			}
			catch
			{
				lstCache.Remove(Filename.ToLower());
				db = new GsLiteDatabase(Filename);
				lstCache.Add(Filename.ToLower(), db);
			}

			return db;
		}

		/// <summary>
		/// gibt das DatenbankdateiLastWriteTime zurück
		/// </summary>
		/// <returns>DateTime</returns>
		private DateTime GetDbLastWriteTimeUtc()
		{
			if (DatabasePath == strStream) return DateTime.Now;

			DateTime dt;
			// This builds the log file path next to the data file, so data.db becomes data-log.db.
			// If that file exists its write time is used, otherwise the data file's.
			var LogFilename = Path.Combine(Path.GetDirectoryName(DatabasePath), Path.GetFileNameWithoutExtension(DatabasePath) + "-log" + Path.GetExtension(DatabasePath));

			if (!File.Exists(LogFilename)) dt = File.GetLastWriteTimeUtc(DatabasePath);
			else dt = File.GetLastWriteTimeUtc(LogFilename);

			return dt;
		}

		/// <summary>
		/// Prüft, ob die Datenbank noch aktuell ist
		/// </summary>
		public bool IsDirty => GetDbLastWriteTimeUtc() > DirtyDate ? true : false;

		/// <summary>
		/// Checkpoint
		/// </summary>
		public new void Checkpoint()
		{
			// This hides the base method rather than overriding it, so calls through a
			// LiteDatabase reference skip the baseline reset. The reset runs after the checkpoint
			// so earlier writes stop counting as dirty.
			base.Checkpoint();
			DirtyDate = GetDbLastWriteTimeUtc();
		}

		/// <summary>
		/// Schließt die Datenbank aus dem Cache
		/// </summary>
		public void Close()
		{
			this.Dispose();
			// The key removed is DatabasePath lowercased. It matches the OpenFromCache key only
			// when that was called with a plain file name, and it is ":stream:" for stream
			// databases.
			lstCache.Remove(DatabasePath.ToLower());
		}

		/// <summary>
		/// Eigene <see cref="FileStorage"/> Klasse, ähnlich der <see cref="LiteDB.LiteStorage{TFileId}"/> Klasse
		/// </summary>
		public GsFileStorage FileStorage
		{
			get
			{
				// This is created on first access and then reused for the life of this instance.
				if (_FileStorage == null) _FileStorage = new GsFileStorage(base.FileStorage);
				return _FileStorage;
			}
		}

	}

	/// <summary>
	/// Simple Key Value Pair
	/// </summary>
	[Obsolete]
	class GsLiteSchlüsselWert
	{
		/// <summary>
		/// leerer Konstruktor
		/// </summary>
		public GsLiteSchlüsselWert()
		{

		}

		/// <summary>
		/// Init
		/// </summary>
		internal GsLiteSchlüsselWert(string Id, string Value)
		{
			this.Id = Id;
			this.Value = Value;
		}

		/// <summary>
		/// Key
		/// </summary>
		/// <returns></returns>
		public string Id { get; set; }

		/// <summary>
		/// Value
		/// </summary>
		public string Value { get; set; }
	}

}
