using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PELNOMEX.ImEx.Norbetia2;

namespace NorbeTia.Datenbank.Datenaustausch.CSV
{
    /// <summary>
    /// Reads points "PNR,Y,X[,Z]" (as StandardCSVExport writes them; ';' also separates, numbers
    /// with '.'), one a line. A file is valid when every non-blank line is such a point.
    /// </summary>
    public class CSVImport : IFileImport
    {
        private readonly string Projektname;
        private readonly string dataString;
        protected readonly CultureInfo Kultur = CultureInfo.InvariantCulture;

        public CSVImport(string Projektname, byte[] b)
        {
            this.Projektname = Path.GetFileNameWithoutExtension(Projektname);
            dataString = Encoding.UTF8.GetString(b);
        }

        protected virtual string[] Felder(string Zeile)
        {
            return Zeile.Split(new[] { ',', ';' }).Select(f => f.Trim()).ToArray();
        }

        private bool Lesen(string Zeile, out string PNR, out double Y, out double X, out double Z)
        {
            PNR = null; Y = X = Z = double.NaN;
            var f = Felder(Zeile);
            if (f.Length < 3 || f.Length > 4) return false;
            PNR = f[0];
            if (!double.TryParse(f[1], NumberStyles.Float, Kultur, out Y)) return false;
            if (!double.TryParse(f[2], NumberStyles.Float, Kultur, out X)) return false;
            if (f.Length == 4 && f[3] != "" && !double.TryParse(f[3], NumberStyles.Float, Kultur, out Z)) return false;
            return true;
        }

        private IEnumerable<string> Zeilen()
        {
            return dataString.TrimStart('\uFEFF').Split('\n').Select(z => z.TrimEnd('\r')).Where(z => !string.IsNullOrWhiteSpace(z));
        }

        public Task<Project> ImportAsync()
        {
            var projekt = new Project();
            projekt.Name = Projektname;
            projekt.ProjectSettings.ProjectSetting.Add(new ProjectSetting("Meta~Auftragsnummer", projekt.Name));

            foreach (var zeile in Zeilen())
            {
                if (!Lesen(zeile, out string pnr, out double y, out double x, out double z)) continue;
                var vertex = new Vertex(y, x, z, pnr, "");
                projekt.Objects.Vertices.Add(vertex);
                var punkt = new Point { VertexId = vertex.Id };
                if (!string.IsNullOrEmpty(pnr))
                {
                    var label = new PointLabel { Name = pnr };
                    punkt.PointLabelId = label.Id;
                    projekt.Objects.PointLabels.Add(label);
                }
                punkt.Attributes.Add(new PELNOMEX.ImEx.Norbetia2.Attribute("PUNKTSPEICHER", "1"));
                projekt.Objects.Points.Add(punkt);
            }
            return Task.FromResult(projekt);
        }

        public Task<bool> IstGültigeImportDateiAsync()
        {
            var zeilen = Zeilen().ToList();
            return Task.FromResult(zeilen.Any() && zeilen.All(z => Lesen(z, out _, out _, out _, out _)));
        }
    }
}
