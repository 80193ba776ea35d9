using System.Collections.Generic;
using NorbeTiaLT.KartenZeichnen.Objekte;

namespace NorbeTiaLT.Klassen
{
	public static partial class Konstanten
	{
		/// <summary>Die Symbolgrafiken je Symbolcode (SY); Programmeinstellungen füllt sie aus dem Dateispeicher der Einstellungen.</summary>
		public static Dictionary<string, GrafikSymbol> SymbolcodeGrafiken = new Dictionary<string, GrafikSymbol>();
	}
}
