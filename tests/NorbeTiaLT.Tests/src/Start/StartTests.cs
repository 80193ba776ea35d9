using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JallaTia.Data.Fremdprogramm;
using NorbeTia.Datenbank.Projekt;
using NorbeTiaLT.Formular;
using NorbeTiaLT.Klassen;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

namespace NorbeTiaLT.Tests.Start
{
	[Collection("Xamarin.Forms headless")]
	public class StartTests
	{
		/// <summary>
		/// Starts the app and waits until its start has run up to the licence check (the list of projects is loaded
		/// then; the UI thread can be idle before, while the settings load in the background).
		/// </summary>
		internal static AndroidHost.Sitzung Starten(params string[] argumente)
		{
			var sitzung = AppStart.Starten(argumente);
			WartenAuf(sitzung, Konstanten.Texte.Lizenzschlüssel);
			return sitzung;
		}

		/// <summary>
		/// Waits until the screen shows the text (a dialog comes up after the app's continuations have run, which
		/// may take longer than the host's idle wait on a busy machine); returns the screen.
		/// </summary>
		internal static string WartenAuf(AndroidHost.Sitzung sitzung, string text)
		{
			var ende = DateTime.UtcNow.AddSeconds(15);
			string schirm;
			while (!(schirm = sitzung.AufUi(() => Xamarin.Forms.Platform.Android.Textbildschirm.Aktuell.Zeichnen())).Contains(text) && DateTime.UtcNow < ende)
				System.Threading.Thread.Sleep(50);
			return schirm;
		}

		static string Name(string vorne) => vorne + Guid.NewGuid().ToString("N").Substring(0, 8);

		static Type OberstePage(AndroidHost.Sitzung sitzung) =>
			sitzung.AufUi(() => Shell.Current.Navigation.NavigationStack.Last()?.GetType() ?? Shell.Current.CurrentPage.GetType());

		[Fact]
		public void Start_ohne_Lizenz_zeigt_die_Lizenzeingabe_über_der_Projektliste()
		{
			using var sitzung = Starten();
			string schirm = sitzung.Bildschirm();
			Assert.Contains(Konstanten.Texte.Lizenzschlüssel, schirm);
			Assert.True(File.Exists(Path.Combine(Konstanten.Pfade.ParameterVerzeichnis, "NorbeTiaEinstellungen.liteDb")));

			Assert.NotNull(FormularProjektauswahl.Current);

			// back does not pass the check: without an active licence the app ends
			sitzung.Eingabe("back");
			Assert.True(sitzung.Beendet);
		}

		[Fact]
		public void Einstellungsdatenbank_wird_beim_nächsten_Start_wieder_geladen()
		{
			string hst;
			using (var sitzung = Starten())
			{
				var einstellung = Projektmanager.Instanz.Einstellung;
				Assert.NotEmpty(einstellung.Globalparameter.Eingabehilfen.SY.FindAll());
				Assert.Contains(einstellung.Globalparameter.Eingabehilfen.HST.FindAll(), h => h.HST == "300");
				hst = einstellung.LokaleEinstellungen.Standard_HST == "300" ? "170" : "300";
				sitzung.AufUi(() => einstellung.LokaleEinstellungen.Standard_HST = hst);
			}
			using (var sitzung = Starten())
			{
				Assert.Equal(hst, Projektmanager.Instanz.Einstellung.LokaleEinstellungen.Standard_HST);
			}
		}

		[Fact]
		public void Nach_der_Übernahme_einer_alten_ini_wird_die_Einstellungsdatenbank_neu_geöffnet()
		{
			// an old installation: NorbeTia.ini and no settings database (the folder of the test run is put aside)
			string parameter = Konstanten.Pfade.ParameterVerzeichnis;
			string beiseite = Path.Combine(Path.GetTempPath(), Name("Parameter"));
			NorbeTiaLT.Einstellungen.Programmeinstellungen.CnKonfig?.Dispose();
			NorbeTiaLT.Einstellungen.Programmeinstellungen.CnKonfig = null;
			Directory.Move(parameter, beiseite);
			Directory.CreateDirectory(parameter);
			File.WriteAllText(Path.Combine(parameter, "NorbeTia.ini"), "[NorbeTia]\r\n");
			Preferences.Set("LokaleEinstellungen.Standard_HST", "150");
			try
			{
				using var sitzung = Starten();
				Assert.False(File.Exists(Path.Combine(parameter, "NorbeTia.ini")));
				// read through the database opened after the migration (slip: the disposed one was kept)
				Assert.Equal("150", Projektmanager.Instanz.Einstellung.LokaleEinstellungen.Standard_HST);
			}
			finally
			{
				Preferences.Set("LokaleEinstellungen.Standard_HST", "170");
				NorbeTiaLT.Einstellungen.Programmeinstellungen.CnKonfig?.Dispose();
				NorbeTiaLT.Einstellungen.Programmeinstellungen.CnKonfig = null;
				Directory.Delete(parameter, true);
				Directory.Move(beiseite, parameter);
			}
		}

		[Fact]
		public void Wiederhergestellte_Parameter_behalten_keine_alten_Bytes()
		{
			// a fresh parameter folder (the one of the test run is put aside) and a parameter backup whose
			// settings database is shorter than the one the first start writes
			string parameter = Konstanten.Pfade.ParameterVerzeichnis;
			string beiseite = Path.Combine(Path.GetTempPath(), Name("Parameter"));
			string leer = Path.Combine(Path.GetTempPath(), Name("leer") + ".liteDb");
			new LiteDB.LiteDatabase(leer).Dispose();
			byte[] datenbank = File.ReadAllBytes(leer);
			File.Delete(leer);
			var zip = new MemoryStream();
			using (var archiv = new System.IO.Compression.ZipArchive(zip, System.IO.Compression.ZipArchiveMode.Create, true))
			using (var eintrag = archiv.CreateEntry("NorbeTiaEinstellungen.liteDb").Open())
				eintrag.Write(datenbank, 0, datenbank.Length);
			string sicherungen = NorbeTiaLT.SicherungUndWiederherstellung.Sicherung.Instance.GetSicherungsPfad("Parameter");
			var vorher = Directory.GetFiles(sicherungen).ToList();
			NorbeTiaLT.SicherungUndWiederherstellung.Sicherung.Instance.AddSicherung("Parameter", zip.ToArray(), true).Wait();
			NorbeTiaLT.Einstellungen.Programmeinstellungen.CnKonfig?.Dispose();
			NorbeTiaLT.Einstellungen.Programmeinstellungen.CnKonfig = null;
			Directory.Move(parameter, beiseite);
			Directory.CreateDirectory(parameter);
			try
			{
				using var sitzung = AppStart.Starten();
				WartenAuf(sitzung, "Ja, Sicherung wiederherstellen");
				Assert.Null(sitzung.Eingabe("answer Ja, Sicherung wiederherstellen"));
				WartenAuf(sitzung, Konstanten.Texte.Lizenzschlüssel);
				Assert.Equal(datenbank.Length, new FileInfo(Path.Combine(parameter, "NorbeTiaEinstellungen.liteDb")).Length);
				Assert.NotNull(Projektmanager.Instanz.Einstellung.LokaleEinstellungen);
			}
			finally
			{
				foreach (string neu in Directory.GetFiles(sicherungen).Except(vorher))
					File.Delete(neu);
				NorbeTiaLT.Einstellungen.Programmeinstellungen.CnKonfig?.Dispose();
				NorbeTiaLT.Einstellungen.Programmeinstellungen.CnKonfig = null;
				Directory.Delete(parameter, true);
				Directory.Move(beiseite, parameter);
			}
		}

		[Fact]
		public async Task Projektliste_legt_an_öffnet_und_löscht_Projekte()
		{
			using var sitzung = Starten();
			var formular = FormularProjektauswahl.Current;
			string name = Name("Liste");

			// create: the prompt is answered on the text screen; the new project is opened at once
			Task neu = sitzung.AufUi(() => formular.NeuesProjektAsync());
			WartenAuf(sitzung, Konstanten.Texte.LabelBezeichnung);
			Assert.Null(sitzung.Eingabe("answer " + name));
			await neu;
			Projekt projekt = Projektmanager.Instanz.Projekts.Single(p => p.Bezeichnung == name);
			Assert.True(File.Exists(projekt.Pfad));
			Assert.Same(projekt, Projektmanager.Instanz.AktivesProjekt);
			Assert.Equal(typeof(FormularVerbindungZurAntenne), OberstePage(sitzung));
			sitzung.Ausführen(async () => { await Shell.Current.Navigation.PopToRootAsync(); return true; });

			// open through the tapped item's actions, after another project with its current step was open
			var fremd = NorbeTiaLT.Tests.Karte.KartenseiteTests.ProjektMitPunkt(sitzung, "9001", 32500000m, 5710000m);
			sitzung.AufUi(() => Projektmanager.Instanz.AktuellerSchritt = fremd);
			Task öffnen = sitzung.AufUi(() => formular.ProjektAktionAsync(projekt));
			WartenAuf(sitzung, Konstanten.Texte.Öffnen);
			Assert.Null(sitzung.Eingabe("answer " + Konstanten.Texte.Öffnen));
			await öffnen;
			Assert.Same(projekt, Projektmanager.Instanz.AktivesProjekt);
			Assert.NotNull(Projektmanager.Instanz.AktiveBerechnung);
			Assert.NotNull(Projektmanager.Instanz.AktuellerSchritt);
			Assert.NotSame(fremd, Projektmanager.Instanz.AktuellerSchritt);
			Assert.Equal(typeof(FormularVerbindungZurAntenne), OberstePage(sitzung));
			sitzung.Ausführen(async () => { await Shell.Current.Navigation.PopToRootAsync(); return true; });

			// delete, confirmed
			Task löschen = sitzung.AufUi(() => formular.ProjektAktionAsync(projekt));
			WartenAuf(sitzung, Konstanten.Texte.AllgemeinLöschen);
			Assert.Null(sitzung.Eingabe("answer " + Konstanten.Texte.AllgemeinLöschen));
			Assert.Contains(string.Format(Konstanten.Texte.ProjektLöschen, name), WartenAuf(sitzung, Konstanten.Texte.AllgemeinJaUnwiderruflich));
			Assert.Null(sitzung.Eingabe("answer " + Konstanten.Texte.AllgemeinJaUnwiderruflich));
			await löschen;
			Assert.DoesNotContain(Projektmanager.Instanz.Projekts, p => p.Bezeichnung == name);
			Assert.False(File.Exists(projekt.Pfad));
		}

		[Fact]
		public async Task Projektname_der_aus_dem_Projektordner_führt_wird_abgelehnt()
		{
			using var sitzung = Starten();
			string name = Name("Weg");
			Task neu = sitzung.AufUi(() => FormularProjektauswahl.Current.NeuesProjektAsync());
			WartenAuf(sitzung, Konstanten.Texte.LabelBezeichnung);
			sitzung.Eingabe("answer ../" + name);
			Assert.Contains("Ungültiger Projektname", WartenAuf(sitzung, "Ungültiger Projektname"));
			sitzung.Eingabe("answer 1");
			await neu;
			Assert.False(File.Exists(Path.Combine(Konstanten.Pfade.Datenordner, name + ".db2")));
			Assert.DoesNotContain(Projektmanager.Instanz.Projekts, p => p.Bezeichnung.Contains(name));
		}

		[Fact]
		public void Nächste_Punktnummer_hängt_nicht_von_der_Kultur_ab()
		{
			using var sitzung = Starten();
			string name = Name("Pnr");
			string[] p1 = sitzung.Ausführen(async () =>
			{
				var projekt = await Projektmanager.Instanz.ErstelleNeuesProjektAsync(name);
				await Projektmanager.Instanz.SetAktivesProjektAsync(projekt);
				// the UI thread runs in de-DE (MainActivity.OnCreate)
				var punkt = await Projektmanager.Instanz.GetNächsterBerechnungsschrittAsync(Typdefinitionen_BS.BERECHNUNG, "", "", "", "12.5");
				var komma = await Projektmanager.Instanz.GetNächsterBerechnungsschrittAsync(Typdefinitionen_BS.BERECHNUNG, "", "", "", "12,5");
				return new[] { System.Globalization.CultureInfo.CurrentCulture.Name, punkt.Werte.P1, komma.Werte.P1 };
			});
			Assert.Equal(new[] { "de-DE", "13.5", "13.5" }, p1);
		}

		[Fact]
		public void Die_vorige_Antenne_bestimmt_die_Statusfarbe_nicht_mehr()
		{
			using var sitzung = Starten();
			var alt = new NorbeTiaLT.Tests.Treiber.TestSocket();
			var antenne = new NorbeTia.Treiber.GNSS.BTNMEA(alt);
			sitzung.AufUi(() => App.Instance.GNSSAntenne = antenne);
			sitzung.AufUi(() => App.Instance.GNSSAntenne = new NorbeTia.Treiber.GNSS.BTNMEA(new NorbeTiaLT.Tests.Treiber.TestSocket()));
			foreach (string zeile in new GnssEmpfaenger.Empfaenger().Epoche(DateTime.UtcNow, 1))
				alt.Senden(zeile);
			sitzung.AufRuheWarten();
			Assert.Null(App.Instance.EpochenAbschluss);
		}

		[Fact]
		public void Gespeicherte_Lizenz_wird_abgelehnt_und_die_Lizenzeingabe_geöffnet()
		{
			string lizenz = Path.Combine(Konstanten.Pfade.ParameterVerzeichnis, "Lizenz.lic");
			File.WriteAllText(lizenz,
				"<License><Type>Standard</Type><Customer><Name>Vermessung Test</Name></Customer>" +
				"<LicenseAttributes><Attribute name=\"status\">aktiv</Attribute></LicenseAttributes>" +
				"<Signature>MEUCIQ==</Signature></License>");
			try
			{
				using var sitzung = Starten();
				Assert.Equal("Vermessung Test", Konstanten.Lizenzprüfung.LizenzDatei.Customer.Name);
				Assert.Contains(Konstanten.Texte.Lizenzschlüssel, sitzung.Bildschirm());
				sitzung.Eingabe("back");
				Assert.True(sitzung.Beendet);
			}
			finally
			{
				File.Delete(lizenz);
			}
		}

		[Fact]
		public void Geteilte_Datei_beim_Start_wird_als_Projekt_importiert()
		{
			string name = Name("Geteilt");
			string datei = Path.Combine(Path.GetTempPath(), name + ".csv");
			File.WriteAllText(datei, "1,32512345.678,5600000.123,101.500\r\n2,32512355.5,5600010,102.25\r\n");
			// a fresh process: no logger yet when MainActivity builds the ImportData
			App.Log = null;
			try
			{
				using var sitzung = Starten(datei);
				Projekt projekt = Projektmanager.Instanz.Projekts.Single(p => p.Bezeichnung == name);
				int punkte = sitzung.Ausführen(async () =>
				{
					await projekt.OpenAsync();
					int n = (await projekt.Punkte.GetAllAsync()).Count;
					await projekt.CloseAsync();
					return n;
				});
				Assert.Equal(2, punkte);
			}
			finally
			{
				File.Delete(datei);
			}
		}

		[Fact]
		public void Norbetia_Link_legt_das_Projekt_des_Auftrags_an()
		{
			string nummer = Name("");
			using var sitzung = Starten("norbetia://auftrag?servertoken=server-1&usertoken=benutzer-1&auftrag=AB" + nummer);
			Projekt projekt = Projektmanager.Instanz.Projekts.Single(p => p.Bezeichnung == nummer);
			Assert.Same(projekt, Projektmanager.Instanz.AktivesProjekt);
			byte[] json = System.Text.Encoding.UTF8.GetBytes(sitzung.Ausführen(async () => (await projekt.Parameter.GetParameterAsync("GTG_Fremdprogramm_Command")).Value));
			var gfc = global::JallaTia.Data.Datenhaltung.JsonDB.JsonDatenSpeicherung.FromByte<GTG_Fremdprogramm_Command>(ref json);
			Assert.Equal("server-1", gfc.ServerToken);
			Assert.Equal("benutzer-1", gfc.UserToken);
			Assert.Equal(Preferences.Get("PririlorServer", "http://127.0.0.1:5000/v2/hub/"), gfc.PririlorBaseAdress);

			// a link while the app runs (OnNewIntent) creates the order's project at once
			string zweite = Name("");
			sitzung.NeuerIntent(AndroidHost.Sitzung.IntentAus(new[] { "norbetia://auftrag?servertoken=s&usertoken=u&auftrag=AB" + zweite }));
			var ende = DateTime.UtcNow.AddSeconds(15);
			while (Projektmanager.Instanz.AktivesProjekt.Bezeichnung != zweite && DateTime.UtcNow < ende)
				sitzung.AufRuheWarten();
			// the antenna page is open already (under the licence page): it is not pushed a second time
			Assert.DoesNotContain("Ausnahme", sitzung.Bildschirm());
			Assert.Equal(zweite, Projektmanager.Instanz.AktivesProjekt.Bezeichnung);
		}
	}
}
