/*
 * Adds the MIME types Android knows for a fixed list of file extensions to the shared
 * Konstanten.ExtensionMimeType map.
 */
using Android.Webkit;

using NorbeTiaLT.Klassen;

namespace NorbeTiaLT.Droid.Klassen
{
	public class MimetypeExtensionErmittler
	{
		public static void Ermitteln()
		{
			var mimeType = MimeTypeMap.Singleton;
			var extensionsGeneriertServer = Konstanten.ExtensionMimeType;

			var extensionen = new[] { "csv", "txt", "pkt", "db2", "g8m", "g8p" };

			foreach (var extension in extensionen)
			{
				var mimeTypeErmittelGesamt = mimeType.GetMimeTypeFromExtension(extension);

				// Empty lookups are skipped, and keys that already exist keep their value, so
				// calling this again adds nothing twice.
				if (!string.IsNullOrWhiteSpace(mimeTypeErmittelGesamt) && !extensionsGeneriertServer.ContainsKey(extension)) extensionsGeneriertServer.Add(extension, mimeTypeErmittelGesamt);
			}
		}
	}
}
