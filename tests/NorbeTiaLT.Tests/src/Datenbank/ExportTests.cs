using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using NorbeTia.Datenbank.Datenaustausch;
using NorbeTia.Datenbank.Datenaustausch.CSV;
using NorbeTia.Datenbank.Datenaustausch.DB2;
using NorbeTia.Datenbank.Datenaustausch.DXF;
using NorbeTia.Datenbank.Datenaustausch.GEOgraf;
using NorbeTia.Datenbank.Datenaustausch.Kivid;
using NorbeTia.Datenbank.Projekt;
using Xunit;

namespace NorbeTiaLT.Tests.Datenbank
{
    public class ExportTests
    {
        /// <summary>
        /// Two measured points (1 and 2) with steps, and point 3 without a step.
        /// </summary>
        private static async Task<TestProjekt> KleinesProjektAsync()
        {
            var t = await TestProjekt.OffenAsync("Klein");
            var b = await t.BerechnungAsync();
            await t.PunktAsync("1", 5600000.123m, 32512345.678m, 101.5m);
            await t.PunktAsync("2", 5600010m, 32512355.5m, 102.25m);
            await t.PunktAsync("3", 5600020m, 32512365m, 103m);
            await t.SchrittAsync(b, "1", 5600000.123m, 32512345.678m, 101.5m);
            await t.SchrittAsync(b, "2", 5600010m, 32512355.5m, 102.25m);
            return t;
        }

        private static async Task<string[]> ExportZeilenAsync(TestProjekt t, IFileExport exp)
        {
            string ziel = Path.Combine(t.Ordner, "export" + exp.FileExtension);
            await exp.ExportAsync(ziel, "489");
            return File.ReadAllText(ziel).Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public async Task Standard_CSV_schreibt_Punkte_mit_Schritt()
        {
            await using var t = await KleinesProjektAsync();
            Assert.Equal(new[] { "1,32512345.678,5600000.123,101.500", "2,32512355.500,5600010.000,102.250" },
                await ExportZeilenAsync(t, new StandardCSVExport(t.Projekt)));
        }

        [Fact]
        public async Task Agisoft_CSV_schneidet_Zone_ab()
        {
            await using var t = await KleinesProjektAsync();
            Assert.Equal(new[] { "1,512345.678,5600000.123,101.500", "2,512355.500,5600010.000,102.250" },
                await ExportZeilenAsync(t, new AgisoftMetashapeCSVExport(t.Projekt)));
        }

        [Fact]
        public async Task PKT_Export_schreibt_Spalten()
        {
            await using var t = await KleinesProjektAsync();
            var z = await ExportZeilenAsync(t, new PKTExport(t.Projekt));
            Assert.Equal(2, z.Length);
            Assert.Equal("              1    32512345.678     5600000.123    101.500", z[0]);
        }

        [Fact]
        public async Task Export_nur_im_gewaehlten_Lagesystem()
        {
            await using var t = await KleinesProjektAsync();
            string ziel = Path.Combine(t.Ordner, "anderes.csv");
            await new StandardCSVExport(t.Projekt).ExportAsync(ziel, "999");
            Assert.Equal("", File.ReadAllText(ziel));
        }

        [Fact]
        public async Task DXF_Export_Ost_auf_x_Achse_und_Text()
        {
            await using var t = await KleinesProjektAsync();
            string ziel = Path.Combine(t.Ordner, "a.dxf");
            await new DXFExport(t.Projekt).ExportAsync(ziel, "489");
            var z = File.ReadAllLines(ziel).Select(s => s.Trim()).ToList();
            int p = z.IndexOf("POINT");
            Assert.Equal(new[] { "8", "0", "10", "32512345.678", "20", "5600000.123", "30", "101.5" }, z.Skip(p + 1).Take(8));
            int tx = z.IndexOf("TEXT");
            Assert.Equal(new[] { "10", "32512345.678", "20", "5600000.123" }, z.Skip(tx + 3).Take(4));
            Assert.Equal("1", z[z.IndexOf("40", tx) + 3]);
            Assert.Equal(2, z.Count(s => s == "POINT"));
            Assert.Equal("EOF", z.Last());
        }

        [Fact]
        public async Task DB2_Export_ist_lesbares_Projekt()
        {
            await using var t = await KleinesProjektAsync();
            string ziel = Path.Combine(t.Ordner, "kopie.db2");
            await new NorbeTiaDB2Exporter(t.Projekt).ExportAsync(ziel, "489");
            var kopie = new Projekt(ziel);
            await kopie.OpenAsync();
            Assert.Equal(3, (await kopie.Punkte.GetAllAsync()).Count);
            Assert.Equal(2, (await kopie.Berechnungsschritte.GetAllAsync()).Count);
            await kopie.CloseAsync();
        }

        [Fact]
        public async Task GM_XML_schreibt_Berechnungen_und_Fotoblock_einmal()
        {
            await using var t = await KleinesProjektAsync();
            var b1 = (await t.Projekt.Berechnungen.GetAllAsync()).Single();
            var s1 = (await t.Projekt.Berechnungsschritte.GetAllAsync()).First();
            s1.Werte.GNSS_X = 9.1m;
            s1.Werte.GNSS_Y = 50.5m;
            await t.Projekt.Berechnungsschritte.UpdateAsync(s1);
            await t.Projekt.Parameter.SetParameterAsync("HST", "170");
            await t.Projekt.Blobs.InsertAsync(new Blob { BerechnungsschrittID = s1.ID, TYP = Blob.eType.Foto, Datum = new DateTime(2024, 1, 2, 3, 4, 5), Data = new byte[] { 1, 2, 3 } });
            var b2 = await t.BerechnungAsync();
            await t.SchrittAsync(b2, "4", 1m, 2m, 3m);

            string ziel = Path.Combine(t.Ordner, "gm.xml");
            await new GM_ProjektXMLExporter(t.Projekt, null).ExportAsync(ziel, "489");
            var x = XDocument.Load(ziel);
            var berechnungen = x.Descendants("GM_Berechnung").ToList();
            Assert.Equal(3, berechnungen.Count);
            Assert.Single(berechnungen, e => e.Element("Typ").Value == ((int)Typdefinitionen.Bild).ToString());
            var werte = berechnungen[0].Descendants("GM_Berechnungsschritt").Select(s => s.Element("Werte").Elements().Select(w => w.Value).ToList()).ToList();
            Assert.Contains("HST=170", werte[0]);
            Assert.Contains("P1=1", werte[1]);
            Assert.Contains("GNSS_X=5600000.123", werte[1]);
            Assert.Contains("FOTO=M-Klein_20240102_030405.jpg", werte[1]);
            Assert.Equal(2, werte.Count);
        }

        [Fact]
        public async Task GM_XML_schreibt_Projektfotos_auch_ohne_Berechnung()
        {
            await using var t = await TestProjekt.OffenAsync("Leer");
            await t.Projekt.Blobs.InsertAsync(new Blob { BerechnungsschrittID = -1, TYP = Blob.eType.Foto, Datum = new DateTime(2024, 1, 2, 3, 4, 5), Data = new byte[] { 1 } });
            string ziel = Path.Combine(t.Ordner, "gm.xml");
            await new GM_ProjektXMLExporter(t.Projekt, null).ExportAsync(ziel, "489");
            Assert.Contains("FOTO=P-Leer_20240102_030405.jpg", File.ReadAllText(ziel));
        }

        [Fact]
        public async Task Kivid_XML_wird_geschrieben()
        {
            await using var t = await KleinesProjektAsync();
            var s1 = (await t.Projekt.Berechnungsschritte.GetAllAsync()).First();
            s1.Werte.GNSS_Y = 50.5m;
            await t.Projekt.Berechnungsschritte.UpdateAsync(s1);
            string ziel = Path.Combine(t.Ordner, "kivid.xml");
            await new KividXmlExporter(t.Projekt, null).ExportAsync(ziel, "489");
            var punkt = Assert.Single(XDocument.Load(ziel).Descendants("Punkt"));
            Assert.Equal("1", punkt.Attribute("Name").Value);
            Assert.Equal("32512345.678", punkt.Descendants("Y").Single().Value);
        }
    }
}
