using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AndroidHost;
using NorbeTia.Datenbank.Projekt;
using NorbeTiaLT.Klassen;
using NorbeTiaLT.Tests.Start;
using Xamarin.Essentials;
using Xunit;
using Xunit.Abstractions;

namespace NorbeTiaLT.Tests.Daten
{
	// The export dialog of a project list item (ExtensionProjekt.ExportBenutzerabfrageAsync): export kind, then
	// file type; the file is written to the cache folder and shared or uploaded.
	[Collection("Xamarin.Forms headless")]
	public class ExportTests
	{
		private readonly ITestOutputHelper aus;
		public ExportTests(ITestOutputHelper aus) { this.aus = aus; }

		/// <summary>A new project of the project list with three measured points.</summary>
		static Projekt KleinesProjekt(Sitzung sitzung, string name)
		{
			return sitzung.Ausführen(async () =>
			{
				Projekt p = await Projektmanager.Instanz.ErstelleNeuesProjektAsync(name);
				await p.OpenAsync();
				string lst = Projektmanager.Instanz.Einstellung.LokaleEinstellungen.Standard_LST;
				var b = new Berechnung { AKTIV = true, DATUM = DateTime.Now, TYP = Typdefinitionen.BERECHNUNG };
				await p.Berechnungen.InsertAsync(b);
				for (int i = 0; i < 3; i++)
				{
					var pkt = new Punkt { PNR = (100 + i).ToString(), SY = "1000", OA = "1" };
					await p.Punkte.InsertAsync(pkt);
					await p.Lagen.InsertAsync(new Lage { PunktId = pkt.ID, X = 5600000.125m + i * 10, Y = 32512345.5m + i, LST = lst, ALT = 0 });
					await p.Hoehen.InsertAsync(new Hoehe { PunktId = pkt.ID, Z = 101.25m + i, HST = "170", ALT = 0 });
					var s = new Berechnungsschritt { BERECHNUNG_ID = b.ID, TYP = Typdefinitionen_BS.Messung };
					s.Werte.P1 = pkt.PNR;
					s.Werte.X = 5600000.125m + i * 10;
					s.Werte.Y = 32512345.5m + i;
					s.Werte.Z = 101.25m + i;
					s.Werte.GNSS_Y = 50.5m;
					s.Werte.GNSS_X = 7.4m;
					await p.Berechnungsschritte.InsertAsync(s);
				}
				return p;
			});
		}

		/// <summary>Runs the dialog with export kind and file type (screen numbers); the path shared, or null.</summary>
		static string Exportieren(Sitzung sitzung, Projekt p, int art, int typ, Action vorDemTyp = null)
		{
			Task t = sitzung.AufUi(() => p.ExportBenutzerabfrageAsync());
			sitzung.AufRuheWarten();
			Assert.Contains("Export " + p.Bezeichnung, sitzung.Bildschirm());
			sitzung.Eingabe("tap " + art);
			vorDemTyp?.Invoke();
			if (typ > 0)
			{
				Assert.Contains("Dateityp", sitzung.Bildschirm());
				sitzung.Eingabe("tap " + typ);
			}
			// the export's file work may still run after the UI thread is idle
			bool fertig = t.Wait(30000);
			string schirm = sitzung.Bildschirm();
			Assert.True(fertig && t.IsCompletedSuccessfully, schirm);
			string teilen = schirm.Split('\n').FirstOrDefault(z => z.StartsWith("> Teilen: NorbeTia LT Export " + p.Bezeichnung + ": "));
			return teilen?.Substring(teilen.LastIndexOf(": ") + 2).Trim();
		}

		[Fact]
		public async Task Freigabe_jeder_Dateiart_wird_zurueckgelesen()
		{
			using var sitzung = AppStart.Starten();
			Projekt p = KleinesProjekt(sitzung, "exp" + Guid.NewGuid().ToString("N").Substring(0, 6));
			const int Freigabe = 4;

			string xml = File.ReadAllText(Exportieren(sitzung, p, Freigabe, 2));
			var gm = System.Xml.Linq.XDocument.Parse(xml);
			var p1 = gm.Descendants("string").Select(x => x.Value).Where(v => v.StartsWith("P1=")).ToArray();
			Assert.Equal(new[] { "P1=100", "P1=101", "P1=102" }, p1);

			string db2 = Exportieren(sitzung, p, Freigabe, 3);
			Assert.EndsWith(".db2", db2);
			var kopie = new Projekt(db2);
			await kopie.OpenAsync();
			Assert.Equal(3, (await kopie.Punkte.GetAllAsync()).Count);
			await kopie.CloseAsync();

			Assert.Equal("100,32512345.500,5600000.125,101.250\r\n101,32512346.500,5600010.125,102.250\r\n102,32512347.500,5600020.125,103.250\r\n",
				File.ReadAllText(Exportieren(sitzung, p, Freigabe, 4)));

			string[] pkt = File.ReadAllLines(Exportieren(sitzung, p, Freigabe, 5));
			Assert.Equal(3, pkt.Length);
			Assert.Equal(new[] { "101", "32512346.500", "5600010.125", "102.250" }, pkt[1].Split(' ', StringSplitOptions.RemoveEmptyEntries));

			string[] dxf = File.ReadAllLines(Exportieren(sitzung, p, Freigabe, 6)).Select(z => z.Trim()).ToArray();
			Assert.Equal(3, dxf.Count(z => z == "POINT"));
			Assert.Contains("102", dxf);

			Assert.StartsWith("100,512345.500,5600000.125,101.250\r\n", File.ReadAllText(Exportieren(sitzung, p, Freigabe, 7)));
		}
	
		/// <summary>The picture of the QR code the desktop program shows (drawn by the app's FormularQrCodeAnzeige).</summary>
		static string QrBild(Sitzung sitzung, string daten)
		{
			string bild = Path.Combine(Path.GetTempPath(), "nt-qr-" + Guid.NewGuid().ToString("N") + ".png");
			sitzung.AufUi(() =>
			{
				var seite = new NorbeTiaLT.Formular.FormularAllgemein.FormularQrCodeAnzeige("Scannen", daten);
				((Xamarin.Forms.StackLayout)seite.Content).Children.OfType<SkiaSharp.Views.Forms.SKCanvasView>().Single().SaveAsPng(bild);
				return true;
			});
			return bild;
		}

		[Fact]
		public async Task PELNOMEX_und_PC_Programm_laden_ueber_den_gescannten_QrCode_hoch()
		{
			using var sitzung = AppStart.Starten();
			Projekt p = KleinesProjekt(sitzung, "expqr" + Guid.NewGuid().ToString("N").Substring(0, 6));
			var vorher = ZXing.Mobile.MobileBarcodeScanner.BildDateiAbfragen;
			try
			{
				// PELNOMEX: the GM XML goes up under "GMLTP"
				using var pelnomex = new IXRITRA.Funktionen.QrCodeAustausch.QrCodeAustausch<byte[]>("GMLTP");
				string bild = QrBild(sitzung, pelnomex.GetQrCodeData());
				ZXing.Mobile.MobileBarcodeScanner.BildDateiAbfragen = _ => Task.FromResult(bild);
				Assert.Null(Exportieren(sitzung, p, 2, 0));
				string xml = System.Text.Encoding.UTF8.GetString(await pelnomex.DownloadAsync());
				Assert.Contains("<string>P1=101</string>", xml);

				// with the desktop program's RPC address, which does not answer: the web exchange takes it
				using var rpc = new IXRITRA.Funktionen.QrCodeAustausch.QrCodeAustausch<byte[]>("GMLTP");
				bild = QrBild(sitzung, rpc.GetQrCodeData("RPC=127.0.0.1:1"));
				Assert.Null(Exportieren(sitzung, p, 2, 0));
				Assert.Contains("<string>P1=101</string>", System.Text.Encoding.UTF8.GetString(await rpc.DownloadAsync()));

				// PC program: the chosen file with its name under "GMLTDA"
				using var pc = new IXRITRA.Funktionen.QrCodeAustausch.QrCodeAustausch<Tuple<string, byte[]>>("GMLTDA");
				bild = QrBild(sitzung, pc.GetQrCodeData());
				Assert.Null(Exportieren(sitzung, p, 3, 4));
				Tuple<string, byte[]> datei = await pc.DownloadAsync();
				Assert.Equal("GMLT " + p.Bezeichnung + ".csv", datei.Item1);
				Assert.StartsWith("100,32512345.500,5600000.125,101.250", System.Text.Encoding.UTF8.GetString(datei.Item2));
			}
			finally
			{
				ZXing.Mobile.MobileBarcodeScanner.BildDateiAbfragen = vorher;
			}
		}

		[Fact]
		public async Task PRIRILOR_Export_eines_Auftrags_aus_dem_Link_meldet_sich_am_Hub_an()
		{
			// the order hub stand-in knows the user token "nutzer-7"
			var empfangen = new StringWriter();
			await using var hub = await PririlorHub.HubServer.StartAsync(0, new[] { "nutzer-7" }, TextWriter.Synchronized(empfangen));
			string vorher = Preferences.Get("PririlorServer", "http://127.0.0.1:5000/v2/hub/");
			Preferences.Set("PririlorServer", hub.Urls.First() + "/v2/hub/");
			try
			{
				string nummer = Guid.NewGuid().ToString("N").Substring(0, 8);
				using var sitzung = StartTests.Starten("norbetia://auftrag?servertoken=s&usertoken=nutzer-7&auftrag=AB" + nummer);
				const int Pririlor = 3, Csv = 4;
				Assert.Null(Exportieren(sitzung, Projektmanager.Instanz.Projekts.Single(p => p.Bezeichnung == nummer), Pririlor, Csv));
				Assert.Contains("SendeRpc von nutzer-7", empfangen.ToString());
				Assert.Contains("api/Authentifizierung/IstAuthentifiziert", empfangen.ToString());

				// an order link with a user token the hub does not know: the export is refused
				string zweite = Guid.NewGuid().ToString("N").Substring(0, 8);
				sitzung.NeuerIntent(Sitzung.IntentAus(new[] { "norbetia://auftrag?servertoken=s&usertoken=falsch&auftrag=AB" + zweite }));
				var ende = DateTime.UtcNow.AddSeconds(15);
				while (Projektmanager.Instanz.AktivesProjekt.Bezeichnung != zweite && DateTime.UtcNow < ende)
					sitzung.AufRuheWarten();
				Task t = sitzung.AufUi(() => Projektmanager.Instanz.AktivesProjekt.ExportBenutzerabfrageAsync());
				StartTests.WartenAuf(sitzung, "Export nach PRIRILOR");
				sitzung.Eingabe("tap " + Pririlor);
				StartTests.WartenAuf(sitzung, "Dateityp");
				sitzung.Eingabe("tap " + Csv);
				Assert.Contains("Es konnte keine Verbindung zu PRIRILOR aufgebaut werden.", StartTests.WartenAuf(sitzung, "Es konnte keine Verbindung"));
				Assert.Contains("SendeRpc von falsch", empfangen.ToString());
				sitzung.Eingabe("answer OK");
				Assert.True(t.Wait(30000));
			}
			finally
			{
				Preferences.Set("PririlorServer", vorher);
			}
		}
	}
}
