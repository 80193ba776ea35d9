using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using NorbeTia.Datenbank.Datenaustausch.CSV;
using NorbeTia.Datenbank.Datenaustausch.GEOgraf;
using NorbeTia.Datenbank.Datenaustausch.NorbeTia1;
using NorbeTia.Datenbank.GeoId;
using PELNOMEX.ImEx.Norbetia2;
using Xunit;

namespace NorbeTiaLT.Tests.Datenbank
{
    public class ImportTests
    {
        private static byte[] B(string s) => Encoding.UTF8.GetBytes(s);

        /// <summary>
        /// (number, east, north, height) of every point, through its vertex and label.
        /// </summary>
        private static (string, double, double, double)[] Punkte(Project p)
        {
            return p.Objects.Points.Select(pt =>
            {
                var v = p.Objects.Vertices.Single(x => x.Id == pt.VertexId);
                var l = p.Objects.PointLabels.SingleOrDefault(x => x.Id == pt.PointLabelId);
                return (l?.Name, v.East, v.North, v.Elevation);
            }).ToArray();
        }

        [Fact]
        public async Task NorbeTia1_Text_liest_Punkte_auch_nach_Linienzeile()
        {
            string text =
                "P100         |32512345,678|5600000,123|101,500\r\n" +
                "Vermessung Musterstrasse 12, Blatt 2\r\n" + // a heading row is skipped, the rows after it are read
                "L1           |32512345.678 5600000.123|32512355.500 5600010.000|0\r\n" +
                "P101         |32512355,500|5600010,000|102,250\r\n" +
                "|32512365,500|5600020,000|103,000\r\n"; // a point without remark keeps its columns
            var imp = new PktNorbetia1Import("auftrag.txt", B(text));
            Assert.True(await imp.IstGültigeImportDateiAsync());
            var p = await imp.ImportAsync();
            Assert.Equal("auftrag", p.GetProjektBezeichnung());
            var pkte = Punkte(p);
            Assert.Equal(3, pkte.Length);
            Assert.Equal(("P101         ", 32512355.5, 5600010.0, 102.25), pkte[1]);
            Assert.Equal((null, 32512365.5, 5600020.0, 103.0), pkte[2]);
            Assert.Single(p.Objects.LineStrings);
            var seg = p.Objects.Segments.Single(s => s.Id == p.Objects.LineStrings[0].SegmentList[0].ID);
            Assert.Equal(5600010.0, p.Objects.Vertices.Single(v => v.Id == seg.EndVertexId).North);
            // 006 asks "Punktspeicher"; the importer writes "PUNKTSPEICHER"
            Assert.All(p.Objects.Points, pt => Assert.Equal("1", pt.GetAttributeValue("Punktspeicher")));
        }

        [Fact]
        public async Task CSV_Import_liest_Punkte()
        {
            var imp = new CSVImport("messung.csv", B("1,32512345.678,5600000.123,101.500\r\n2;32512355.5;5600010;\r\n3,32512365,5600020,103\r\n"));
            Assert.True(await imp.IstGültigeImportDateiAsync());
            var pkte = Punkte(await imp.ImportAsync());
            Assert.Equal(3, pkte.Length);
            Assert.Equal(("1", 32512345.678, 5600000.123, 101.5), pkte[0]);
            Assert.True(double.IsNaN(pkte[1].Item4));
            Assert.False(await new CSVImport("x.csv", B("Name,Y,X\r\n1,2,3\r\n")).IstGültigeImportDateiAsync());
        }

        [Fact]
        public async Task PKT_Import_liest_Punkte_und_lehnt_NorbeTia1_ab()
        {
            string pkt =
                "              1    32512345.678     5600000.123    101.500\r\n" +
                "              2    32512355.500     5600010.000    102.250\r\n" +
                "            A 3    32512365.000     5600020.000\r\n";
            var imp = new PKTImport("p.pkt", B(pkt.Replace("A 3", "A3")));
            Assert.True(await imp.IstGültigeImportDateiAsync());
            var pkte = Punkte(await imp.ImportAsync());
            Assert.Equal(3, pkte.Length);
            Assert.Equal(("2", 32512355.5, 5600010.0, 102.25), pkte[1]);
            Assert.Equal("A3", pkte[2].Item1);
            Assert.False(await new PKTImport("p.pkt", B("P100         |32512345,678|5600000,123|101,500\r\n")).IstGültigeImportDateiAsync());
        }

        private const string G8m =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n" +
            "<Project>\n" +
            "  <Name>Flur 7</Name>\n" +
            "  <ProjectSettings><ProjectSetting Name=\"Meta~Auftragsnummer\" Type=\"System.String\" Value=\"A-2024-7\" /><ProjectSetting Name=\"LST\" Type=\"System.String\" Value=\"489\" /></ProjectSettings>\n" +
            "  <Objects>\n" +
            "    <Vertices>\n" +
            "      <Vertex Id=\"1\"><East>32512345.678</East><North>5600000.123</North><Elevation>101.5</Elevation></Vertex>\n" +
            "      <Vertex Id=\"2\"><East>32512355.5</East><North>5600010</North><Elevation>NaN</Elevation></Vertex>\n" +
            "    </Vertices>\n" +
            "    <PointLabels><PointLabel Id=\"3\"><Name>100</Name><Region>7</Region></PointLabel><PointLabel Id=\"4\"><Name>101</Name></PointLabel></PointLabels>\n" +
            "    <Segments><Segment Id=\"5\"><StartVertexId>1</StartVertexId><EndVertexId>2</EndVertexId></Segment></Segments>\n" +
            "    <Points>\n" +
            "      <Point Id=\"6\"><Attributes><Attribute Name=\"PUNKTSPEICHER\" Value=\"1\" /><Attribute Name=\"SY\" Value=\"100\" /></Attributes><VertexId>1</VertexId><PointLabelId>3</PointLabelId></Point>\n" +
            "      <Point Id=\"7\"><Attributes><Attribute Name=\"PUNKTSPEICHER\" Value=\"1\" /></Attributes><VertexId>2</VertexId><PointLabelId>4</PointLabelId></Point>\n" +
            "    </Points>\n" +
            "    <Texts><Text Id=\"8\"><Attributes><Attribute Name=\"TEXT\" Value=\"Zaun\" /></Attributes><VertexId>1</VertexId></Text></Texts>\n" +
            "    <LineStrings><LineString Id=\"9\"><Attributes /><SegmentList><SegmentId Reversed=\"true\">5</SegmentId></SegmentList></LineString></LineStrings>\n" +
            "  </Objects>\n" +
            "</Project>\n";

        [Fact]
        public void G8m_wird_geladen()
        {
            var p = Project.LadenFürNorbetiaLT(B(G8m));
            Assert.Equal("A-2024-7", p.GetProjektBezeichnung());
            Assert.Equal("Flur 7", p.Name);
            var pkte = Punkte(p);
            Assert.Equal(("100", 32512345.678, 5600000.123, 101.5), pkte[0]);
            Assert.True(double.IsNaN(pkte[1].Item4));
            Assert.Equal("7", p.Objects.PointLabels[0].Region);
            Assert.Equal("100", p.Objects.Points[0].GetAttributeValue("sy"));
            Assert.Equal("Zaun", p.Objects.Texts.Single().GetAttributeValue("TEXT"));
            var ls = p.Objects.LineStrings.Single().SegmentList.Single();
            Assert.True(ls.Reversed);
            Assert.Equal(2, p.Objects.Segments.Single(s => s.Id == ls.ID).EndVertexId);
            Assert.Equal(B(G8m), p.RAWDATA);
        }

        [Fact]
        public void G8m_im_ZIP_mit_Symbolen()
        {
            using var ms = new MemoryStream();
            using (var z = new ZipArchive(ms, ZipArchiveMode.Create, true))
            {
                using (var w = new StreamWriter(z.CreateEntry("SY.xml").Open())) w.Write("<SY/>");
                using (var w = new StreamWriter(z.CreateEntry("Projekt.g8m").Open())) w.Write(G8m);
                using (var w = new StreamWriter(z.CreateEntry("Symbole/100.svg").Open())) w.Write("<svg/>");
            }
            var p = Project.LadenFürNorbetiaLT(ms.ToArray());
            Assert.Equal(2, p.Objects.Points.Count);
            Assert.Equal("<SY/>", Encoding.UTF8.GetString(p.ImportParameterSyCode));
            Assert.Equal("<svg/>", Encoding.UTF8.GetString(p.ImportParameterSvgSymbole["100.svg"]));
        }

        [Fact]
        public void Neue_Objekte_bekommen_eigene_Ids()
        {
            var a = new Vertex();
            var b = new Vertex(1, 2, 3);
            var l = new PointLabel();
            Assert.NotEqual(a.Id, b.Id);
            Assert.NotEqual(b.Id, l.Id);
        }
    }

    public class GeoidTests
    {
        /// <summary>
        /// A grid of 4 x 4 points from (Y 50, X 8) with the given spacing; Z = 100 (Y - 50) + 10 (X - 8).
        /// </summary>
        private static async Task<string> TabelleAsync(string ordner, string name, double abstand)
        {
            string pfad = Path.Combine(ordner, name + ".db");
            var cn = new SQLite.SQLiteAsyncConnection(pfad, false);
            await cn.CreateTableAsync<NorbeTia.Datenbank.GeoId.Modell.Geoid>();
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                {
                    double y = 50 + i * abstand, x = 8 + j * abstand;
                    await cn.InsertAsync(new NorbeTia.Datenbank.GeoId.Modell.Geoid { Y = y, X = x, Z = 100 * (y - 50) + 10 * (x - 8) });
                }
            await cn.CloseAsync();
            return pfad;
        }

        [Fact]
        public async Task Geoidhoehe_aus_kleiner_Tabelle_auch_mit_zweiter_Tabelle_offen()
        {
            string ordner = Path.Combine(Path.GetTempPath(), "ntlt-geoid-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(ordner);
            try
            {
                var a = new GeoidDatenbank(await TabelleAsync(ordner, "A", 0.25));
                a.Open();
                // cell centre: the four corners weigh the same, 100*0.125 + 10*0.125
                Assert.Equal(13.75, await a.TabelleGeoId.GetHöheAsync(50.125, 8.125));
                Assert.Equal(32.5, await a.TabelleGeoId.GetHöheAsync(50.25, 8.75));

                var b = new GeoidDatenbank(await TabelleAsync(ordner, "B", 1.0));
                b.Open();
                Assert.Equal(55.0, await b.TabelleGeoId.GetHöheAsync(50.5, 8.5));
                // table A keeps its own grid spacing
                Assert.Equal(13.75, await a.TabelleGeoId.GetHöheAsync(50.125, 8.125));
                await a.CloseAsync();
                await b.CloseAsync();
            }
            finally
            {
                try { Directory.Delete(ordner, true); } catch (IOException) { }
            }
        }
    }
}
