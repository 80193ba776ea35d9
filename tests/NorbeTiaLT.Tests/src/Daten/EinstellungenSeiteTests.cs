using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NorbeTiaLT.Formular;
using NorbeTiaLT.Klassen;
using NorbeTiaLT.Tests.Start;
using static NorbeTiaLT.Tests.Start.AppStart;
using Xamarin.Forms;
using Xunit;
using Xunit.Abstractions;

namespace NorbeTiaLT.Tests.Daten
{
	// The settings page (FormularEinstellungen, opened from the flyout header), its settings export and import
	// through the QR code exchange, and the update check it forces against the web API stand-in's downloads folder.
	[Collection("Xamarin.Forms headless")]
	public class EinstellungenSeiteTests
	{
		private readonly ITestOutputHelper aus;
		public EinstellungenSeiteTests(ITestOutputHelper aus) { this.aus = aus; }

		[Fact]
		public void Updatepruefung_ohne_und_mit_neuerer_Version()
		{
			using var sitzung = AppStart.Starten();
			string info = Path.Combine(Environment.GetEnvironmentVariable("NORBETIA_DATA"), "WebApi", "downloads", Xamarin.Essentials.AppInfo.PackageName, "info.json");
			Task<bool> t = sitzung.AufUi(() => NorbeTiaLT.Klassen.Funktionen.CheckForUpdateAsync((ContentPage)Shell.Current.CurrentPage, true));
			sitzung.AufRuheWarten();
			Assert.Contains("Sie verwenden die neueste Version", sitzung.Bildschirm());
			sitzung.Eingabe("answer OK");
			Assert.False(t.Result);

			Directory.CreateDirectory(Path.GetDirectoryName(info));
			File.WriteAllText(info, "{\"versionCode\": 999999, \"versionName\": \"99.0\"}");
			try
			{
				t = sitzung.AufUi(() => NorbeTiaLT.Klassen.Funktionen.CheckForUpdateAsync((ContentPage)Shell.Current.CurrentPage, true));
				sitzung.AufRuheWarten();
				Assert.Contains("Möchten Sie das Update auf Version 99.0 installieren?", sitzung.Bildschirm());
				sitzung.Eingabe("tap 4");
				Assert.True(t.Result);
			}
			finally { File.Delete(info); }
		}
	
		static void Öffnen(AndroidHost.Sitzung sitzung)
		{
			sitzung.AufUi(() => Shell.Current.Navigation.PushAsync(new FormularEinstellungen(), false));
			sitzung.AufRuheWarten();
		}

		static TableView Tabelle(Element e) => e as TableView
			?? ((IElementController)e).LogicalChildren.Select(Tabelle).FirstOrDefault(t => t != null);

		[Fact]
		public void Einstellungsseite_speichert_und_liest_aus_der_Einstellungsdatenbank()
		{
			using var sitzung = AppStart.Starten();
			Öffnen(sitzung);
			string schirm = sitzung.Bildschirm();
			sitzung.Eingabe("tap " + Nummer(schirm, "Elevationswinkel"));
			sitzung.Eingabe("answer 15");
			sitzung.Eingabe("tap " + Nummer(schirm, "ausführlich protokollieren"));
			try
			{
				sitzung.Eingabe("back");
				Öffnen(sitzung);
				schirm = sitzung.Bildschirm();
				Assert.Contains("Elevationswinkel | 15°", schirm);
				Assert.Contains("ausführlich protokollieren: an", schirm);
				var db = NorbeTiaLT.Einstellungen.Programmeinstellungen.CnKonfig;
				Assert.True(sitzung.AufUi(() => new NorbeTiaLT.Einstellungen.LokaleEinstellungen(db).LogAusfuhrlich));
			}
			finally
			{
				sitzung.AufUi(() =>
				{
					Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.Elevationswinkel = 10;
					Projektmanager.Instanz.Einstellung.LokaleEinstellungen.LogAusfuhrlich = false;
					return true;
				});
			}
		}

		[Fact]
		public void Diagnosedaten_werden_gemailt()
		{
			using var sitzung = AppStart.Starten();
			Öffnen(sitzung);
			string schirm = sitzung.Bildschirm();
			string mails = Path.Combine(Environment.GetEnvironmentVariable("NORBETIA_DATA"), "WebApi", "mails");
			int vorher = Directory.Exists(mails) ? Directory.GetDirectories(mails).Length : 0;
			sitzung.Eingabe("tap " + Nummer(schirm, "nur Diagnosedaten senden"));
			Assert.Contains("Diagnosedaten wurden an IXRITRA versendet.", sitzung.Bildschirm());
			sitzung.Eingabe("answer 1");
			string mail = Directory.GetDirectories(mails).OrderBy(d => d).Last();
			Assert.Equal(vorher + 1, Directory.GetDirectories(mails).Length);
			// the log and parameter folders copied below the diagnosis folder (they were copied onto themselves)
			using var zip = System.IO.Compression.ZipFile.OpenRead(Path.Combine(mail, "Diagnosedaten.zip"));
			Assert.Contains(zip.Entries, e => e.FullName.Contains("Parameter/NorbeTiaEinstellungen.liteDb"));
			Assert.Contains(zip.Entries, e => e.FullName.Contains("Log/"));
		}
			[Fact]
		public void Einstellungen_per_QrCode_exportiert_kommen_beim_Import_zurueck()
		{
			using var sitzung = AppStart.Starten();
			var hilfen = Projektmanager.Instanz.Einstellung.Globalparameter.Eingabehilfen;
			string sy = new Random().Next(60000, 69999).ToString();
			sitzung.AufUi(() => hilfen.SY.Insert(new NorbeTiaLT.Einstellungen.Eingabehilfen.Eingabehilfe_SY { SY = sy, Bezeichnung = "QR-Austausch" }));
			Öffnen(sitzung);
			var seite = sitzung.AufUi(() => (FormularEinstellungen)Shell.Current.Navigation.NavigationStack.Last());
			string schirm = sitzung.Bildschirm();
			sitzung.Eingabe("tap " + Nummer(schirm, Konstanten.Texte.EinstellungenEinstellungenExportieren));
			schirm = StartTests.WartenAuf(sitzung, "Scannen Sie diesen Qr-Code");
			sitzung.Eingabe("shot");
			schirm = sitzung.Bildschirm();
			string bild = schirm.Split('\n').First(z => z.StartsWith("> Bild gespeichert: ")).Substring(20).Trim();

			// changed in between: the code is gone
			sitzung.AufUi(() => hilfen.SY.DeleteMany(x => x.SY == sy));
			Assert.DoesNotContain(hilfen.SY.FindAll(), x => x.SY == sy);

			// the other device scans the code shown (here the same app, the settings page under the code's page)
			sitzung.AufUi(() =>
			{
				var knopf = Tabelle(seite).Root.SelectMany(s => s).OfType<ViewCell>().Select(c => c.View).OfType<Button>()
					.Single(b => b.Text == Konstanten.Texte.EinstellungenEinstellungenimportieren);
				((IButtonController)knopf).SendClicked();
				return true;
			});
			sitzung.AufRuheWarten();
			Assert.Null(sitzung.Eingabe("answer " + bild));
			StartTests.WartenAuf(sitzung, "Importoptionen");
			sitzung.Eingabe("tap 1"); // the options as given: symbol codes and remarks are taken over
			Assert.Contains(hilfen.SY.FindAll(), x => x.SY == sy);

			// OK closes the code's page (its settings are taken off the exchange)
			sitzung.Eingabe("tap " + Nummer(sitzung.Bildschirm(), "[Knopf] OK"));
			Assert.Contains(Konstanten.Texte.EinstellungenEinstellungenimportieren, sitzung.Bildschirm());
			File.Delete(bild);
		}
	}
}
