using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using NorbeTiaLT.Formular;
using NorbeTiaLT.Klassen;
using NorbeTiaLT.Tests.Start;
using static NorbeTiaLT.Tests.Start.AppStart;
using Xamarin.Forms;
using Xunit;

namespace NorbeTiaLT.Tests.Daten
{
	// The settings page's undulation table entry: the table catalogue (list.php) and the zipped table come from the
	// web API stand-in's downloads folder (the downloader's address is the setting WebApiClient.Adresse).
	[Collection("Xamarin.Forms headless")]
	public class UndulationTests
	{
		[Fact]
		public async Task Undulationstabelle_wird_heruntergeladen_und_als_Standard_gesetzt()
		{
			using var sitzung = AppStart.Starten();
			string name = "Test_" + Guid.NewGuid().ToString("N").Substring(0, 8);
			string ordner = Path.Combine(Environment.GetEnvironmentVariable("NORBETIA_DATA"), "WebApi", "downloads", "undulationstabellen");
			Directory.CreateDirectory(ordner);
			// a grid of 3 x 3 points from (Y 50, X 8), spacing 0.5; Z = 40 + 2 (Y - 50) + (X - 8)
			string db = Path.Combine(Path.GetTempPath(), name + ".db");
			var cn = new SQLite.SQLiteAsyncConnection(db, false);
			await cn.CreateTableAsync<NorbeTia.Datenbank.GeoId.Modell.Geoid>();
			for (int i = 0; i < 3; i++)
				for (int j = 0; j < 3; j++)
					await cn.InsertAsync(new NorbeTia.Datenbank.GeoId.Modell.Geoid { Y = 50 + i * 0.5, X = 8 + j * 0.5, Z = 40 + i + j * 0.5 });
			await cn.CloseAsync();
			using (var zip = ZipFile.Open(Path.Combine(ordner, name + ".zip"), ZipArchiveMode.Create))
				zip.CreateEntryFromFile(db, name + ".db");
			File.Delete(db);
			File.WriteAllText(Path.Combine(ordner, "list.php"), $"<Liste><Datei><Dateiname>{name}.zip</Dateiname></Datei></Liste>");

			var lokal = Projektmanager.Instanz.Einstellung.LokaleEinstellungen;
			string vorher = sitzung.AufUi(() => lokal.Standard_Undulationstabelle);
			try
			{
				sitzung.AufUi(() => Shell.Current.Navigation.PushAsync(new FormularEinstellungen(), false));
				sitzung.AufRuheWarten();
				string schirm = sitzung.Bildschirm();
				sitzung.Eingabe("tap " + Nummer(schirm, Konstanten.Texte.VerbindungOhneUndulationstabelle));
				schirm = StartTests.WartenAuf(sitzung, name);
				sitzung.Eingabe("tap " + Nummer(schirm, name));
				schirm = StartTests.WartenAuf(sitzung, string.Format(Konstanten.Texte.VerbindungFrageUndulationsDownload, name));
				sitzung.Eingabe("answer " + Konstanten.Texte.AllgemeinJa);
				schirm = StartTests.WartenAuf(sitzung, "Undulationstabelle | " + name);
				Assert.Contains("Undulationstabelle | " + name, schirm);
				Assert.True(sitzung.AufUi(() => Projektmanager.Instanz.Einstellung.Globalparameter.GeoidDatenbanken.ContainsKey(name)));
				Assert.Equal(name, sitzung.AufUi(() => lokal.Standard_Undulationstabelle));

				// a measured height is reduced by the table's geoid height (cell centre: the mean of its four corners)
				var werte = new NorbeTia.Datenbank.Projekt.BerechnungsschrittWerte { GNSS_Y = 50.25m, GNSS_X = 8.25m, GNSS_Z = 350m, GNSS_AH = 2m };
				decimal offset = (decimal)Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.Höhenoffset;
				sitzung.Ausführen(async () => { await werte.GeländeHöheBerechnenAsync(); return true; });
				Assert.Equal(40.75m, werte.GNSS_GEOID);
				Assert.Equal(350m - 2m - offset - 40.75m, werte.Z);
			}
			finally
			{
				sitzung.AufUi(() => { lokal.Standard_Undulationstabelle = vorher; return true; });
				File.Delete(Path.Combine(ordner, "list.php"));
				File.Delete(Path.Combine(ordner, name + ".zip"));
			}
		}
	}
}
