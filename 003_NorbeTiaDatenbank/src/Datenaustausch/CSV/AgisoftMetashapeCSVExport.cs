/*
 * Variant of the standard CSV export that writes its own line per point and sets Postfix to
 * "-agisoft".
 */
using NorbeTia.Datenbank.Projekt;
using NorbeTia.Datenbank.Compilerwerweiterung;

namespace NorbeTia.Datenbank.Datenaustausch.CSV
{
    public class AgisoftMetashapeCSVExport : StandardCSVExport
    {
        public AgisoftMetashapeCSVExport(Projekt.Projekt Projekt) : base(Projekt)
        {
            Postfix = "-agisoft";
        }

        protected override string GetCsvZeile(Berechnungsschritt berechnungsschritt, Punkt punkt, Lage lage, Hoehe hoehe)
        {
            // The Y value loses its first two characters, so 32512345.678 becomes 512345.678, and
            // each line ends in CRLF.
            return punkt.PNR + "," + lage.Y.ToString("0.000", Kultur).Substring(2) + "," + lage.X.ToString("0.000", Kultur) + "," + hoehe.Z.ToString("0.000", Kultur) + "\r\n";
        }
    }
}
