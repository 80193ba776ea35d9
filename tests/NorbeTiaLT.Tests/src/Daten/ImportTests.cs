using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using AndroidHost;
using NorbeTia.Datenbank.Projekt;
using NorbeTiaLT.Klassen;
using NorbeTiaLT.Tests.Start;
using Xunit;

namespace NorbeTiaLT.Tests.Daten
{
	// A file shared to the app (Android's share intent) goes through ImportData.DoImportAsync and arrives as
	// the points of a new project in the project folder (or, a parameter ZIP, in the settings).
	[Collection("Xamarin.Forms headless")]
	public class ImportTests
	{
		static string Name(string art) => art + Guid.NewGuid().ToString("N").Substring(0, 8);

		static async Task<string[]> PunkteAsync(string name)
		{
			var p = new Projekt(Path.Combine(Konstanten.Pfade.Projektverzeichnis, name + ".db2"));
			await p.OpenAsync();
			try
			{
				return (await p.Punkte.GetAllAsync()).Select(x => x.PNR.Trim()).OrderBy(x => x).ToArray();
			}
			finally { await p.CloseAsync(); }
		}

		/// <summary>The shared file as MainActivity.GetSendToData hands it over: name without extension, extension, bytes.</summary>
		static Task Importieren(Sitzung sitzung, string name, string extension, byte[] daten, string mime = null)
		{
			return sitzung.AufUi(() => new ImportData { FileName = name, Extension = extension, MimeType = mime, Data = daten }.DoImportAsync());
		}

		[Fact]
		public async Task NorbeTia1_Textdatei_vom_Start_geteilt_wird_Projekt()
		{
			string name = Name("imptxt");
			string ordner = Path.Combine(Path.GetTempPath(), "nt-imp-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(ordner);
			string pfad = Path.Combine(ordner, name + ".txt");
			File.WriteAllText(pfad,
				"P100         |32512345,678|5600000,123|101,500\r\n" +
				"P101         |32512355,500|5600010,000|102,250\r\n" +
				"P102         |32512365,500|5600020,000|103,250\r\n");
			using var sitzung = AppStart.Starten(pfad);
			Assert.Equal(new[] { "P100", "P101", "P102" }, await PunkteAsync(name));
		}

		[Fact]
		public async Task GEOgraf_PKT_und_CSV_werden_Projekte()
		{
			using var sitzung = AppStart.Starten();
			string pkt = Name("imppkt"), csv = Name("impcsv");
			await Importieren(sitzung, pkt, ".pkt", Encoding.UTF8.GetBytes(
				"              1    32512345.678     5600000.123    101.500\r\n" +
				"              2    32512355.500     5600010.000    102.250\r\n" +
				"              3    32512365.000     5600020.000    103.000\r\n"));
			sitzung.AufRuheWarten();
			Assert.Equal(new[] { "1", "2", "3" }, await PunkteAsync(pkt));

			await Importieren(sitzung, csv, ".csv", Encoding.UTF8.GetBytes("11;32512345.678;5600000.123;101.500\r\n12;32512355.5;5600010;102\r\n13;32512365;5600020;103\r\n"));
			sitzung.AufRuheWarten();
			Assert.Equal(new[] { "11", "12", "13" }, await PunkteAsync(csv));
		}

		[Fact]
		public async Task G8m_Projektdatei_wird_Projekt_des_Auftrags()
		{
			using var sitzung = AppStart.Starten();
			string auftrag = Name("A-");
			string g8m =
				"<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<Project>\n  <Name>Flur 7</Name>\n" +
				"  <ProjectSettings><ProjectSetting Name=\"Meta~Auftragsnummer\" Type=\"System.String\" Value=\"" + auftrag + "\" /><ProjectSetting Name=\"LST\" Type=\"System.String\" Value=\"489\" /></ProjectSettings>\n" +
				"  <Objects>\n    <Vertices>\n" +
				"      <Vertex Id=\"1\"><East>32512345.678</East><North>5600000.123</North><Elevation>101.5</Elevation></Vertex>\n" +
				"      <Vertex Id=\"2\"><East>32512355.5</East><North>5600010</North><Elevation>102</Elevation></Vertex>\n" +
				"      <Vertex Id=\"3\"><East>32512365.5</East><North>5600020</North><Elevation>103</Elevation></Vertex>\n" +
				"    </Vertices>\n" +
				"    <PointLabels><PointLabel Id=\"4\"><Name>100</Name></PointLabel><PointLabel Id=\"5\"><Name>101</Name></PointLabel><PointLabel Id=\"6\"><Name>102</Name></PointLabel></PointLabels>\n" +
				"    <Points>\n" +
				"      <Point Id=\"7\"><Attributes><Attribute Name=\"PUNKTSPEICHER\" Value=\"1\" /></Attributes><VertexId>1</VertexId><PointLabelId>4</PointLabelId></Point>\n" +
				"      <Point Id=\"8\"><Attributes><Attribute Name=\"PUNKTSPEICHER\" Value=\"1\" /></Attributes><VertexId>2</VertexId><PointLabelId>5</PointLabelId></Point>\n" +
				"      <Point Id=\"9\"><Attributes><Attribute Name=\"PUNKTSPEICHER\" Value=\"1\" /></Attributes><VertexId>3</VertexId><PointLabelId>6</PointLabelId></Point>\n" +
				"    </Points>\n  </Objects>\n</Project>\n";
			await Importieren(sitzung, "flur7", ".g8m", Encoding.UTF8.GetBytes(g8m));
			sitzung.AufRuheWarten();
			Assert.Equal(new[] { "100", "101", "102" }, await PunkteAsync(auftrag));
		}

		[Fact]
		public void Parameter_ZIP_fuehrt_Symbolcodes_in_die_Einstellungen()
		{
			using var sitzung = AppStart.Starten();
			using var ms = new MemoryStream();
			using (var z = new ZipArchive(ms, ZipArchiveMode.Create, true))
			using (var w = new StreamWriter(z.CreateEntry("Eingabehilfen/SY.xml").Open()))
				w.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?><ArrayOfEingabehilfe_SY>" +
					"<Eingabehilfe_SY><SY>4100</SY><Bezeichnung>Mast</Bezeichnung></Eingabehilfe_SY>" +
					"<Eingabehilfe_SY><SY>4200</SY><Bezeichnung>Schacht</Bezeichnung></Eingabehilfe_SY></ArrayOfEingabehilfe_SY>");
			using (var z = new ZipArchive(ms, ZipArchiveMode.Update, true))
			using (var w = new StreamWriter(z.CreateEntry("Eingabehilfen/Meßstapel.xml").Open()))
				w.Write("<?xml version=\"1.0\" encoding=\"utf-8\"?><ArrayOfEingabehilfe_Meßstapel>" +
					"<Eingabehilfe_Meßstapel><Bezeichnung>Lattenstapel</Bezeichnung></Eingabehilfe_Meßstapel></ArrayOfEingabehilfe_Meßstapel>");
			// the names' UTF-8 flag (bit 11 of the local and central headers) cleared, as other zip programs write them
			byte[] zip = ms.ToArray();
			for (int i = 0; i + 10 < zip.Length; i++)
				if (zip[i] == 'P' && zip[i + 1] == 'K' && (zip[i + 2] == 1 && zip[i + 3] == 2 || zip[i + 2] == 3 && zip[i + 3] == 4))
					zip[i + (zip[i + 2] == 1 ? 9 : 7)] &= 0xF7;
			// MainActivity hands the file name over without its extension
			Task t = Importieren(sitzung, "parameter", ".zip", zip, "application/zip");
			sitzung.AufRuheWarten();
			Assert.Contains(Konstanten.Texte.EinstellungenSYImportieren, sitzung.Bildschirm());
			sitzung.Eingabe("answer " + Konstanten.Texte.AllgemeinJa);
			Assert.Contains(Konstanten.Texte.EinstellungenImportAbgeschlossen, sitzung.Bildschirm());
			sitzung.Eingabe("answer " + Konstanten.Texte.AllgemeinOK);
			Assert.True(t.IsCompletedSuccessfully);
			var sy = sitzung.AufUi(() => Projektmanager.Instanz.Einstellung.Globalparameter.Eingabehilfen.SY.FindAll().Select(x => x.SY).ToList());
			Assert.Contains("4100", sy);
			Assert.Contains("4200", sy);
			Assert.Contains("Lattenstapel", sitzung.AufUi(() => Projektmanager.Instanz.Einstellung.Globalparameter.Eingabehilfen.Messtapel.FindAll().Select(x => x.Bezeichnung).ToList()));
		}
	}
}
