using System;
using System.IO;
using System.Threading.Tasks;

namespace IXRITRA.Funktionen
{
	/// <summary>
	/// Zugriffsprüfung, Ordner kopieren, freie Dateinamen
	/// </summary>
	public static class Dateisystem
	{
		/// <summary>
		/// Prüft, ob eine Datei oder ein Ordner gelesen (und mit Schreibzugriff auch beschrieben) werden kann
		/// </summary>
		public static bool ZugriffVorhanden(string Pfad, bool Schreibzugriff)
		{
			try
			{
				if (File.Exists(Pfad))
				{
					using (File.Open(Pfad, FileMode.Open, Schreibzugriff ? FileAccess.ReadWrite : FileAccess.Read, FileShare.ReadWrite)) { }
					return true;
				}
				if (Directory.Exists(Pfad))
				{
					Directory.GetFileSystemEntries(Pfad);
					if (Schreibzugriff)
					{
						string test = Path.Combine(Pfad, "." + Guid.NewGuid().ToString("N"));
						File.WriteAllBytes(test, new byte[0]);
						File.Delete(test);
					}
					return true;
				}
			}
			catch (Exception)
			{
			}
			return false;
		}

		/// <summary>
		/// Kopiert einen Ordner mit allen Unterordnern
		/// </summary>
		public static async Task OrdnerKopierenAsync(string Quelle, string Ziel, bool Überschreiben)
		{
			await Task.Run(() =>
			{
				Directory.CreateDirectory(Ziel);
				foreach (string ordner in Directory.GetDirectories(Quelle, "*", SearchOption.AllDirectories))
					Directory.CreateDirectory(Path.Combine(Ziel, Path.GetRelativePath(Quelle, ordner)));
				foreach (string datei in Directory.GetFiles(Quelle, "*", SearchOption.AllDirectories))
				{
					string ziel = Path.Combine(Ziel, Path.GetRelativePath(Quelle, datei));
					if (Überschreiben || !File.Exists(ziel)) File.Copy(datei, ziel, Überschreiben);
				}
			});
		}

		/// <summary>
		/// Gibt den Pfad zurück, wenn die Datei nicht existiert, sonst "Name (n).ext" mit der ersten freien Nummer
		/// </summary>
		public static string GetNächstenFreienDateiNamen(string Pfad)
		{
			if (!File.Exists(Pfad)) return Pfad;

			string ordner = Path.GetDirectoryName(Pfad) ?? "";
			string name = Path.GetFileNameWithoutExtension(Pfad);
			string ext = Path.GetExtension(Pfad);
			for (int i = 1; ; i++)
			{
				string neu = Path.Combine(ordner, $"{name} ({i}){ext}");
				if (!File.Exists(neu)) return neu;
			}
		}
	}
}
