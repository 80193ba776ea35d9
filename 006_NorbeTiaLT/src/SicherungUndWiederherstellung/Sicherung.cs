using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NorbeTiaLT.Klassen;

namespace NorbeTiaLT.SicherungUndWiederherstellung
{
	/// <summary>
	/// Lokale Datensicherung: jede Sicherung ist eine Datei im Sicherungsverzeichnis
	/// (Datenordner/Sicherung/&lt;Name&gt;/&lt;Zeitstempel&gt;.bak). Projekte werden unter ihrer Bezeichnung
	/// gesichert, die Einstellungen unter "Parameter".
	/// </summary>
	public class Sicherung
	{
		public static Sicherung Instance { get; } = new Sicherung();

		private const string Zeitformat = "yyyyMMdd_HHmmss_fff";

		public Sicherung()
		{
		}

		/// <summary>
		/// True, wenn das Sicherungsverzeichnis angelegt und beschrieben werden kann.
		/// </summary>
		public bool CheckUnterstützungDatensicherung()
		{
			try
			{
				return Directory.Exists(GetSicherungsPfad(""));
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Das Verzeichnis der Sicherungen eines Namens ("" gibt das Sicherungsverzeichnis selbst); es wird angelegt.
		/// </summary>
		public string GetSicherungsPfad(string Name)
		{
			string pfad = Path.Combine(Konstanten.Pfade.Datenordner, "Sicherung");
			if (!string.IsNullOrEmpty(Name)) pfad = Path.Combine(pfad, Path.GetFileName(Name));
			Directory.CreateDirectory(pfad);
			return pfad;
		}

		/// <summary>
		/// Legt eine Sicherung an. Mit Versionieren bleiben die älteren Sicherungen des Namens erhalten,
		/// sonst ersetzt die neue sie.
		/// </summary>
		public async Task AddSicherung(string Name, byte[] Daten, bool Versionieren)
		{
			string pfad = GetSicherungsPfad(Name);
			if (!Versionieren)
			{
				foreach (string alt in Directory.GetFiles(pfad, "*.bak")) File.Delete(alt);
			}
			string datei = Path.Combine(pfad, DateTime.Now.ToString(Zeitformat) + ".bak");
			await File.WriteAllBytesAsync(datei, Daten);
		}

		/// <summary>
		/// Die Sicherungen eines Namens, in keiner bestimmten Reihenfolge.
		/// </summary>
		public Task<IEnumerable<Sicherungsdatensatz>> GetDateiTabelleAsync(string Name)
		{
			string pfad = GetSicherungsPfad(Name);
			IEnumerable<Sicherungsdatensatz> liste = Directory.GetFiles(pfad, "*.bak").Select(x => new Sicherungsdatensatz(x)).ToList();
			return Task.FromResult(liste);
		}
	}

	/// <summary>
	/// Eine Sicherungsdatei: Datum, Größe in Bytes und ihr Inhalt.
	/// </summary>
	public class Sicherungsdatensatz
	{
		private readonly string _pfad;

		public Sicherungsdatensatz(string Pfad)
		{
			_pfad = Pfad;
			var info = new FileInfo(Pfad);
			Größe = info.Length;
			if (!DateTime.TryParseExact(Path.GetFileNameWithoutExtension(Pfad), "yyyyMMdd_HHmmss_fff", null, System.Globalization.DateTimeStyles.None, out DateTime datum))
				datum = info.LastWriteTime;
			Datum = datum;
		}

		public DateTime Datum { get; }
		public long Größe { get; }

		public Task<byte[]> Laden() => File.ReadAllBytesAsync(_pfad);
	}
}
