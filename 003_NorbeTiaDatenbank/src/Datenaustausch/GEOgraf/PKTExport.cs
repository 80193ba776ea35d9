using System.Globalization;
using NorbeTia.Datenbank.Projekt;

namespace NorbeTia.Datenbank.Datenaustausch.GEOgraf
{
    /// <summary>
    /// Point file for GEOgraf: the points of the CSV export, one a line in columns separated by
    /// blanks: PNR (15), Y (15), X (15), Z (10), 3 decimals with '.'. PKTImport reads it back.
    /// </summary>
    public class PKTExport : CSV.StandardCSVExport
    {
        public PKTExport(Projekt.Projekt Projekt) : base(Projekt)
        {
        }

        public override string FileExtension { get => ".PKT"; }

        protected override string GetCsvZeile(Berechnungsschritt berechnungsschritt, Punkt punkt, Lage lage, Hoehe hoehe)
        {
            return punkt.PNR.PadLeft(15) + " " + lage.Y.ToString("0.000", Kultur).PadLeft(15) + " " + lage.X.ToString("0.000", Kultur).PadLeft(15) + " " + hoehe.Z.ToString("0.000", Kultur).PadLeft(10) + "\r\n";
        }
    }
}
