using System;
using IXRITRA.Logging;

namespace Ixritra.Funktionen
{
	/// <summary>
	/// Allgemeine Hilfen
	/// </summary>
	public static class Utility
	{
		/// <summary>
		/// Meldet eine Ausnahme (die Bibliothek hat keine Oberfläche: ins Log und in die Debug-Ausgabe)
		/// </summary>
		public static void ExceptionAnzeigen(Exception ex)
		{
			SerilogExtension.Logger.Error(ex);
			System.Diagnostics.Debug.WriteLine(ex?.ToString());
		}
	}
}
