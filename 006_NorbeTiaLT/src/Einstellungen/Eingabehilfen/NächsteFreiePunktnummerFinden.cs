using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using NorbeTia.Datenbank.Projekt;
using NorbeTiaLT.Klassen;

namespace NorbeTiaLT.Einstellungen.Eingabehilfen
{
	/// <summary>
	/// Sucht im aktiven Projekt die nächste freie Punktnummer eines Nummernbereichs.
	/// </summary>
	public static class NächsteFreiePunktnummerFinden
	{
		/// <summary>
		/// Die Nummer nach der größten belegten Punktnummer im Bereich [von, bis]; ist der Bereich leer, von.
		/// Ist die Nummer nach der größten schon außerhalb des Bereichs, die kleinste freie im Bereich.
		/// </summary>
		public static async Task<string> GetNächsteFreiePunktnummerAsync(int von, int bis)
		{
			List<Berechnungsschritt> schritte = await Projektmanager.Instanz.AktivesProjekt.Berechnungsschritte.GetAll(Projektmanager.Instanz.AktiveBerechnung);
			HashSet<double> belegt = new HashSet<double>(schritte
				.Select(x => x.Werte.GetNumerischePunktnummer())
				.Where(x => x >= von && x <= bis));

			double nummer = belegt.Any() ? belegt.Max() + 1 : von;
			if (nummer > bis)
			{
				nummer = von;
				while (belegt.Contains(nummer) && nummer <= bis) nummer++;
			}
			return nummer.ToString(CultureInfo.InvariantCulture);
		}
	}
}
