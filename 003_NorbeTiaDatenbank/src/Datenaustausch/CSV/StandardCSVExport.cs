using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using NorbeTia.Datenbank.Projekt;

namespace NorbeTia.Datenbank.Datenaustausch.CSV
{
    /// <summary>
    /// Writes one line "PNR,Y,X,Z" (3 decimals, '.') for every numbered point that has a current
    /// position (ALT 0) in the system LST, a current height, and a calculation step in some
    /// calculation. Derived exports change the line (GetCsvZeile).
    /// </summary>
    public class StandardCSVExport : IFileExport
    {
        protected readonly Projekt.Projekt Projekt;
        protected CultureInfo Kultur = CultureInfo.InvariantCulture;

        public string Postfix { get; set; } = "";

        public StandardCSVExport(Projekt.Projekt Projekt)
        {
            this.Projekt = Projekt;
        }

        public virtual string FileExtension { get => ".CSV"; }

        protected virtual string GetCsvZeile(Berechnungsschritt berechnungsschritt, Punkt punkt, Lage lage, Hoehe hoehe)
        {
            return punkt.PNR + "," + lage.Y.ToString("0.000", Kultur) + "," + lage.X.ToString("0.000", Kultur) + "," + hoehe.Z.ToString("0.000", Kultur) + "\r\n";
        }

        public async Task ExportAsync(string Ziel, string LST)
        {
            var sb = new StringBuilder();
            List<Berechnung> lstBerechnungen = await Projekt.Berechnungen.GetAllAsync();

            foreach (Punkt punkt in await Projekt.Punkte.GetAllAsync())
            {
                if (punkt.PNR == null) continue;
                foreach (Lage lage in punkt.Lagen.Where(l => l.ALT == 0 && l.LST == LST))
                {
                    Hoehe hoehe = (await Projekt.Hoehen.GetAsync(punkt)).FirstOrDefault(h => h.ALT == 0);
                    if (hoehe == null) continue;

                    Berechnungsschritt berechnungsschritt = null;
                    foreach (Berechnung berechnung in lstBerechnungen)
                    {
                        berechnungsschritt = (await Projekt.Berechnungsschritte.GetAllByPNR(berechnung, punkt.PNR)).FirstOrDefault();
                        if (berechnungsschritt != null) break;
                    }
                    if (berechnungsschritt != null)
                        sb.Append(GetCsvZeile(berechnungsschritt, punkt, lage, hoehe));
                }
            }

            await File.WriteAllTextAsync(Ziel, sb.ToString(), new UTF8Encoding(false));
        }
    }
}
