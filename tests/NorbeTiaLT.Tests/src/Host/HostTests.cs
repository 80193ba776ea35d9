using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Locations;
using GnssEmpfaenger;
using NorbeTia.Treiber.GNSS;
using NorbeTiaLT.Droid;
using NorbeTiaLT.Klassen;
using NorbeTiaLT.Tests.Start;
using NorbeTiaLT.Tests.Treiber;
using Xamarin.Forms;
using Xunit;

namespace NorbeTiaLT.Tests.Host
{
	// The Android head (007) on the host's stand-ins: Bluetooth devices of bluetooth.txt, the phone's GNSS chip of
	// gnss.txt, the back key, the Shell's flyout, the logger.
	[Collection("Xamarin.Forms headless")]
	public class HostTests
	{
		[Fact]
		public async Task Bluetooth_Geräte_aus_bluetooth_txt_werden_gelistet_und_lesen_NMEA()
		{
			var empfaenger = new Empfaenger { TaktMs = 100 };
			int port = empfaenger.Start(0);
			File.WriteAllText(BluetoothAdapter.GeräteDatei, "Testempfänger;00:11:22:33:44:55;127.0.0.1:" + port + "\n");
			try
			{
				using var sitzung = StartTests.Starten();
				var gerät = Assert.Single(sitzung.AufUi(() => App.Bluetooth.GetParedDevices()));
				Assert.Equal("Testempfänger", gerät.Name);
				var zeilen = new ConcurrentQueue<string>();
				gerät.TextEmpfangen += (s, e) => zeilen.Enqueue(e.Line);
				Assert.True(await gerät.OpenAsync());
				Assert.True(await Warten.BisAsync(() => zeilen.Any(z => z.StartsWith("$") && z.Contains("GGA,"))));
				await gerät.CloseAsync();
			}
			finally
			{
				File.Delete(BluetoothAdapter.GeräteDatei);
				empfaenger.Stop();
			}
		}

		[Fact]
		public async Task Internes_GNSS_liest_NMEA_bis_StopNMEA()
		{
			var empfaenger = new Empfaenger { TaktMs = 100 };
			int port = empfaenger.Start(0);
			File.WriteAllText(LocationManager.GnssDatei, "127.0.0.1:" + port);
			try
			{
				using var sitzung = StartTests.Starten();
				var chip = DependencyService.Get<NorbeTia.Treiber.GNSS.iInternGNSS>();
				int zeilen = 0;
				chip.TextEmpfangen += (s, e) => Interlocked.Increment(ref zeilen);
				sitzung.AufUi(() => { chip.StartNMEA(); return true; });
				Assert.True(await Warten.BisAsync(() => zeilen > 10));
				sitzung.AufUi(() => { chip.StopNMEA(); return true; });
				await Task.Delay(300);
				int danach = zeilen;
				await Task.Delay(500);
				Assert.Equal(danach, zeilen);
			}
			finally
			{
				File.Delete(LocationManager.GnssDatei);
				empfaenger.Stop();
			}
		}

		[Fact]
		public async Task Zurück_auf_der_Projektliste_mit_verbundener_Antenne_fragt_vor_dem_Beenden()
		{
			// a receiver that accepts the connection and stays silent
			var stumm = new TcpListener(IPAddress.Loopback, 0);
			stumm.Start();
			File.WriteAllText(BluetoothAdapter.GeräteDatei, "Stumm;00:11:22:33:44:66;127.0.0.1:" + ((IPEndPoint)stumm.LocalEndpoint).Port + "\n");
			// a shared file of unknown kind: its alert holds the start before the licence check, so the project
			// list is the current page (the licence page would be on top of it after the check)
			string datei = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N") + ".unbekannt");
			File.WriteAllText(datei, "kein Format");
			try
			{
				using var sitzung = AppStart.Starten(datei);
				StartTests.WartenAuf(sitzung, Konstanten.Texte.ProjekttauswahlUnbekannteImportDatei);
				var antenne = new BTNMEA(sitzung.AufUi(() => App.Bluetooth.GetParedDevices()).Single());
				Assert.True(sitzung.Ausführen(() => antenne.AntenneVerbindenAsync(new CancellationTokenSource())));
				sitzung.AufUi(() => App.Instance.GNSSAntenne = antenne);

				sitzung.AufUi(() => { MainActivity.Instanz.OnBackPressed(); return true; });
				sitzung.Eingabe("answer 1");
				Assert.Contains(Konstanten.Texte.AllgemeinNorbeTiaBeenden2, StartTests.WartenAuf(sitzung, Konstanten.Texte.AllgemeinNorbeTiaBeenden2));
				Assert.False(sitzung.Beendet);
				sitzung.Eingabe("answer " + Konstanten.Texte.AllgemeinJa);
				Assert.True(sitzung.Beendet);
				await antenne.Socket.CloseAsync();
			}
			finally
			{
				File.Delete(BluetoothAdapter.GeräteDatei);
				File.Delete(datei);
				stumm.Stop();
			}
		}

		[Fact]
		public void Erster_Start_fragt_nach_Berechtigungen_und_startet_dann_mit_der_geteilten_Datei()
		{
			string name = "Erlaubt" + Guid.NewGuid().ToString("N").Substring(0, 8);
			string datei = Path.Combine(Path.GetTempPath(), name + ".csv");
			File.WriteAllText(datei, "1,32512345.678,5600000.123,101.500\r\n");
			// a fresh process: no logger yet when the deferred start (AppStarten) reads the intent
			App.Log = null;
			try
			{
				using var sitzung = StartTests.Starten("--berechtigungen-fragen", datei);
				Assert.Contains(Projektmanager.Instanz.Projekts, p => p.Bezeichnung == name);
				Assert.NotNull(App.Instance.OnBatterieNotification);
			}
			finally
			{
				File.Delete(datei);
			}
		}

		[Fact]
		public void Flyout_schliesst_mit_Zurueck_und_oeffnet_ueber_den_Kopf_die_Einstellungen()
		{
			using var sitzung = StartTests.Starten();
			sitzung.Eingabe("tap " + AppStart.Nummer(sitzung.Bildschirm(), "[Menü] Flyout"));
			string schirm = sitzung.Bildschirm();
			Assert.Contains("[Flyout] Projekte laden / öffnen", schirm);
			Assert.Contains("[Knopf] abmelden", schirm);
			sitzung.Eingabe("back");
			Assert.Contains("== " + Konstanten.Texte.Lizenzschlüssel + " ==", sitzung.Bildschirm());

			sitzung.Eingabe("tap " + AppStart.Nummer(sitzung.Bildschirm(), "[Menü] Flyout"));
			sitzung.Eingabe("tap " + AppStart.Nummer(sitzung.Bildschirm(), "[Tippbar] gm_lite_splash_logo"));
			Assert.Contains("Elevationswinkel", sitzung.Bildschirm());
			sitzung.Eingabe("back");
			Assert.Contains("== " + Konstanten.Texte.Lizenzschlüssel + " ==", sitzung.Bildschirm());
		}

		[Fact]
		public void Logger_der_MainActivity_schreibt_ohne_DSN_und_Logserver()
		{
			using (StartTests.Starten()) { }
			// a second start in the same process (a new activity) logs on into the same file
			using var sitzung = StartTests.Starten();
			string id = Guid.NewGuid().ToString("N");
			App.Log.Information("zweiter Start {Id}", id);
			string datei = Path.Combine(Konstanten.Pfade.vLog, DateTime.Now.ToString("yyyy-MM-dd") + " NorbeTiaLT.xml");
			using var leser = new StreamReader(new FileStream(datei, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
			string inhalt = leser.ReadToEnd();
			Assert.Contains("<event", inhalt);
			Assert.Contains("Starte LadenAsync", inhalt);
			Assert.Contains(id, inhalt);
		}
	}
}
