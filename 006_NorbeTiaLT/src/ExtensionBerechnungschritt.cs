/*
 * Derives terrain height Z for a calculation step from its GNSS height by removing antenna height,
 * a global offset and the geoid undulation.
 */
using System;
using System.Threading.Tasks;
using NorbeTia.Datenbank.Projekt;
using NorbeTiaLT.Klassen;
// ReSharper disable ArrangeTypeMemberModifiers

namespace NorbeTiaLT
{
	public static class ExtensionBerechnungschritt
	{
		public static async Task GeländeHöheBerechnenAsync(this BerechnungsschrittWerte Werte)
		{
			// Only a positive GNSS height resets Z; otherwise the existing Z is kept, but the
			// geoid is still subtracted.
			if (Werte.GNSS_Z > 0)
				Werte.Z = Convert.ToDecimal(Werte.GNSS_Z) - Werte.GNSS_AH.Value - (decimal)Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.Höhenoffset;


			// Y is passed before X.
			double GNSS_GEOID = await Funktionen.GetGeoidVonStandard_Undulationstabelle(
				Convert.ToDouble(Werte.GNSS_Y), Convert.ToDouble(Werte.GNSS_X));

			if (GNSS_GEOID != 0)
			{
				Werte.GNSS_GEOID = Convert.ToDecimal(GNSS_GEOID);
				Werte.Z = Werte.Z - Werte.GNSS_GEOID;
			}
			else
				Werte.GNSS_GEOID = 0;
		}
	}
}
