/*
 * Extensions for input-help object types: one finds the next free point number in the number range
 * of one object type, and the other reloads the list of object types from storage.
 */
using NorbeTiaLT.Klassen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NorbeTiaLT.Einstellungen.Eingabehilfen
{
	public static class ExtensionEingabehilfenObjektart
	{

		public static async Task<string> GetNächsteFreiePunktnummerAsync(this EingabehilfenObjektArt OA)
		{
			IEnumerable<EingabehilfenObjektArt> AufwertsReferenz = Projektmanager.Instanz.Einstellung.Globalparameter.Eingabehilfen.OA;
			if (!AufwertsReferenz.Where(x => (x.OA == OA.OA && x.StartIndex == OA.StartIndex)).Any())
				throw new Exception("EingabehilfenObjektArt -> GetNächsteFreiePunktnummer(AufwertsReferenz) Der übergebene Wert enthällt nicht das Aktuelle Element.");

			AufwertsReferenz = AufwertsReferenz.OrderBy(x => x.StartIndex);

			EingabehilfenObjektArt Next = AufwertsReferenz.Where(x => x.StartIndex > OA.StartIndex).FirstOrDefault();

			// Without a higher start index, the range is 100000 numbers, e.g. 200000 to 299999.
			// With the next start index at 250000, it ends at 249999.
			int RangeEnd = OA.StartIndex + 100000 - 1;
			if (Next != null)
			{
				RangeEnd = Next.StartIndex - 1;
			}

			// The result is also stored on OA as its last queried number.
			OA.LetzteAbgefragtePunktnummer =
				await NächsteFreiePunktnummerFinden.GetNächsteFreiePunktnummerAsync(OA.StartIndex, RangeEnd);

			return OA.LetzteAbgefragtePunktnummer;
		}
		public static void LoadObjektArten(this Eingabehilfen EG)
		{
			// Replaces the whole list instead of merging.
			EG.OA.Clear();
			foreach (EingabehilfenObjektArt I in ObjektArtStartIndexModel.Load().ToList())
				EG.OA.Add(I);
		}
	}
}
