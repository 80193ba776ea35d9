using System.Text;
using Serilog;

namespace IXRITRA.Funktionen
{
	/// <summary>
	/// Allgemeine Funktionen
	/// </summary>
	public static class Funktionen
	{
		/// <summary>
		/// Logger der Bibliothek
		/// </summary>
		public static ILogger Logger => IXRITRA.Logging.SerilogExtension.Logger;

		/// <summary>
		/// Gibt nur die Ziffern des Textes zurück, mit KommaErlaubt auch Komma und Punkt
		/// </summary>
		public static string ZiffernFilter(string Text, bool KommaErlaubt)
		{
			var sb = new StringBuilder();
			foreach (char c in Text ?? "")
			{
				if (char.IsDigit(c) || (KommaErlaubt && (c == ',' || c == '.'))) sb.Append(c);
			}
			return sb.ToString();
		}
	}
}
