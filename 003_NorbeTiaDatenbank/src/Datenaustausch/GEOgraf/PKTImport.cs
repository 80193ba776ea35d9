using System;
using System.Linq;

namespace NorbeTia.Datenbank.Datenaustausch.GEOgraf
{
    /// <summary>
    /// Reads GEOgraf point files as PKTExport writes them: PNR, Y, X and optionally Z separated
    /// by blanks, numbers with '.'. Files with '|' or ':' fields (NorbeTia 1) are not valid here.
    /// </summary>
    public class PKTImport : CSV.CSVImport
    {
        public PKTImport(string Projektname, byte[] b) : base(Projektname, b)
        {
        }

        protected override string[] Felder(string Zeile)
        {
            if (Zeile.IndexOfAny(new[] { '|', ':', ',', ';' }) >= 0) return Array.Empty<string>();
            return Zeile.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
