using NorbeTia.Datenbank.Projekt;

namespace NorbeTiaLT.Klassen
{
	public static partial class Konstanten
	{
		/// <summary>Die Typen der Berechnungsschritte, die die App anlegt.</summary>
		public static class BerechnungsschrittTypen
		{
			/// <summary>Ein mit GNSS (NMEA) gemessener Punkt.</summary>
			public const Typdefinitionen_BS GPS = Typdefinitionen_BS.BSA_NMEA_ST;
		}
	}
}
