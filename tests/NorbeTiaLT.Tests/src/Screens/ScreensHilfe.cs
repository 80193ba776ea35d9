using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AndroidHost;
using GnssEmpfaenger;
using NorbeTiaLT.Formular;
using NorbeTiaLT.Klassen;
using NorbeTiaLT.Tests.Start;
using NtripCaster;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace NorbeTiaLT.Tests.Screens
{
	// Typed input on the text screen, as a user gives it, with waits that allow for the receiver's epochs
	// (while a receiver is connected the UI thread is never quite idle).
	public static class Schirm
	{
		/// <summary>Carries out a line (element numbers looked up by text: "tap {Speichern}") and waits briefly.</summary>
		public static string Tippe(this Sitzung s, string zeile)
		{
			int a = zeile.IndexOf('{'), b = zeile.IndexOf('}');
			if (a >= 0)
				zeile = zeile.Substring(0, a) + s.Nr(zeile.Substring(a + 1, b - a - 1)) + zeile.Substring(b + 1);
			string fehler = s.AufUi(() => Textbildschirm.Aktuell.Ausführen(zeile));
			Assert.Null(fehler);
			s.AufRuheWarten(800);
			return s.Text();
		}

		/// <summary>The screen as text (without the lines shown meanwhile).</summary>
		public static string Text(this Sitzung s) => s.AufUi(() => Textbildschirm.Aktuell.Zeichnen());

		/// <summary>The number of the first element whose line contains the text.</summary>
		public static int Nr(this Sitzung s, string text)
		{
			string zeile = s.Text().Split('\n').FirstOrDefault(z => z.Contains(text) && z.TrimStart().Length > 0 && char.IsDigit(z.TrimStart()[0]));
			Assert.True(zeile != null, "nicht auf dem Schirm: " + text + "\n" + s.Text());
			return int.Parse(zeile.TrimStart().Split(':')[0]);
		}

		/// <summary>Waits until the screen shows the text; returns the screen.</summary>
		public static string Bis(this Sitzung s, string text, double sekunden = 20)
		{
			var ende = DateTime.UtcNow.AddSeconds(sekunden);
			string schirm;
			while (!(schirm = s.Text()).Contains(text))
			{
				Assert.True(DateTime.UtcNow < ende, "nicht erschienen: " + text + "\n" + schirm);
				Thread.Sleep(100);
			}
			return schirm;
		}

		/// <summary>Runs an async step of the app on its UI thread and waits for it (not for idle).</summary>
		public static T Warte<T>(this Sitzung s, Func<Task<T>> f, double sekunden = 20)
		{
			Task<T> t = s.AufUi(f);
			Assert.True(t.Wait(TimeSpan.FromSeconds(sekunden)), "nicht fertig geworden");
			return t.Result;
		}

		/// <summary>Waits until the condition holds.</summary>
		public static void Bis(Func<bool> bedingung, double sekunden = 20)
		{
			var ende = DateTime.UtcNow.AddSeconds(sekunden);
			while (!bedingung())
			{
				Assert.True(DateTime.UtcNow < ende, "Bedingung nicht erfüllt");
				Thread.Sleep(100);
			}
		}

		/// <summary>Adds a bonded Bluetooth device whose serial port is the given TCP port.</summary>
		public static void BluetoothGerät(string name, int port)
		{
			string ordner = Environment.GetEnvironmentVariable("NORBETIA_DATA");
			Directory.CreateDirectory(ordner);
			lock (typeof(Schirm))
				File.AppendAllText(Path.Combine(ordner, "bluetooth.txt"), $"{name};00:11:22:33:{port % 100:00}:{port / 100 % 100:00};127.0.0.1:{port}\n");
		}

		/// <summary>
		/// On the antenna page: a GNSS profile (EMLID RX over a bonded Bluetooth device reaching the receiver, RTK from the caster) chosen as the
		/// page's profile, connected by its button; waits for the map.
		/// </summary>
		public static void Verbinden(this Sitzung s, int port, int casterPort, string name)
		{
			BluetoothGerät(name, port);
			s.AufUi(() =>
			{
				var profile = Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile;
				var rtk = new NorbeTia.Treiber.Zugangsprofile.RTKProfil { Bezeichnung = name, IPAdresse = "127.0.0.1", Port = casterPort, Mountpoint = "NORB00", Benutzername = "nutzer", Kennwort = "geheim" };
				rtk.ID = profile.RTKProfile.FindAll().Max(x => x.ID) + 1;
				profile.RTKProfile.Insert(rtk);
				var gnss = new NorbeTia.Treiber.Zugangsprofile.GNSSProfil { Bezeichnung = name, Treiber = NorbeTia.Treiber.GNSS.eGNSSTreiber.EMLID_RX, BluetoothGerät = name, RTKProfil = rtk.ID, APNProfil = profile.APNProfile.FindAll().First(x => x.IstLocal).ID };
				FormularAntennenAuswahl.Instanz.AddProfile(gnss);
				FormularVerbindungZurAntenne.Instanz.aktuelleAntenne = gnss;
				return true;
			});
			s.Tippe("tap {Antenne verbinden}");
			s.Bis("Fehlende Tabelle");
			s.Tippe("answer Fortfahren");
			s.Bis("== Karte ==");
		}

		/// <summary>A symbol code on both tabs of the chooser (other tests may have replaced the default list).</summary>
		public static void SymbolcodeAufBeidenReitern(Sitzung s) =>
			s.AufUi(() => Projektmanager.Instanz.Einstellung.Globalparameter.Eingabehilfen.SY.Upsert(new NorbeTiaLT.Einstellungen.Eingabehilfen.Eingabehilfe_SY { SY = "1000", Bezeichnung = "Grenzpunkt", Kataster = true, Topografie = true }));

		/// <summary>Starts the app, creates a project of this name and opens it (the antenna page).</summary>
		public static Sitzung ProjektÖffnen(string projekt)
		{
			// the pages kept once per process (singletons) belong to the app of an earlier test: a new app gets its own
			foreach (var typ in new[] { typeof(FormularAntennenAuswahl) })
				typ.GetField("_instanz", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
			var s = AppStart.Starten();
			s.Ausführen(async () => { await Projektmanager.Instanz.ErstelleNeuesProjektAsync(projekt); return true; });
			Task t = s.AufUi(() => FormularProjektauswahl.Current.ProjektLadenAsync(projekt));
			s.Bis("Antenne verbinden");
			return s;
		}

		/// <summary>
		/// A project opened from the start, the receiver and caster stand-ins connected the app's way (the map is on
		/// show) under the profile name; afterwards the antenna is disconnected and the stand-ins stopped.
		/// </summary>
		public static void MitEmpfänger(string projekt, string profil, Action<Sitzung, Empfaenger> test)
		{
			var empfaenger = new Empfaenger { TaktMs = 300 };
			var caster = new Caster();
			int port = empfaenger.Start(0);
			int casterPort = caster.Start(0);
			using var s = ProjektÖffnen(projekt);
			try
			{
				s.Verbinden(port, casterPort, profil);
				test(s, empfaenger);
			}
			finally
			{
				s.Warte(async () => { if (App.Instance.GNSSAntenne != null) await App.Instance.GNSSAntenne.AntenneTrennenAsync(); return true; });
				caster.Stop();
				empfaenger.Stop();
			}
		}
	}
}
