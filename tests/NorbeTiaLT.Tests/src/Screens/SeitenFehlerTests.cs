using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using NorbeTia.Datenbank.Projekt;
using NorbeTia.Treiber.GNSS;
using NorbeTia.Treiber.Zugangsprofile;
using NorbeTiaLT.Formular;
using NorbeTiaLT.Formular.Messen;
using NorbeTiaLT.Formular.Profil;
using NorbeTiaLT.Formular.Profil.APN;
using NorbeTiaLT.Formular.Symbolcode;
using NorbeTiaLT.Klassen;
using NorbeTiaLT.Tests.Start;
using Xamarin.Forms;
using Xunit;

namespace NorbeTiaLT.Tests.Screens
{
	// Faults mended in the pages, each tested through the page as the user meets it.
	[Collection("Xamarin.Forms headless")]
	public class SeitenFehlerTests
	{
		static object Feld(object o, string name) => o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);

		[Fact]
		public void Universalliste_folgt_ihrer_eigenen_Sortierung_und_legt_keine_Antennenseite_an()
		{
			typeof(FormularAntennenAuswahl).GetField("_instanz", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			using var s = AppStart.Starten();
			var items = new ObservableCollection<UniversalAuswahlItem> { new UniversalAuswahlItem("Eins") { Sortierbar = true }, new UniversalAuswahlItem("Zwei") { Sortierbar = true } };
			var liste = s.AufUi(() => new FormularUniversalAuswahl("Liste", "", null, null, items));
			Task<bool> dialog = s.AufUi(() => liste.ShowDialogAsync());
			s.Bis("Sortierung einschalten");
			s.Tippe("tap {Sortierung einschalten}");
			s.Tippe("tap {Zwei}");
			Assert.False(dialog.IsCompleted);
			Assert.Null(typeof(FormularAntennenAuswahl).GetField("_instanz", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));

			s.Tippe("tap {Sortierung ausschalten}");
			s.Tippe("tap {Zwei}");
			Assert.True(s.Warte(() => dialog));
			Assert.Equal("Zwei", liste.SelectedItem.Bezeichnung);
		}

		[Fact]
		public void Universalliste_stellt_mehrere_Knoepfe_untereinander()
		{
			using var s = AppStart.Starten();
			var optionen = new[] { new UniversalOptionItem("Eins") { AlsButton = true }, new UniversalOptionItem("Zwei") { AlsButton = true } };
			var zeilen = s.AufUi(() => ((Grid)Feld(new FormularUniversalAuswahl("Liste", "", optionen, null, new ObservableCollection<UniversalAuswahlItem>()), "_gridControl"))
				.Children.OfType<NorbeTiaLT.Controls.GsMobileButton>().Select(Grid.GetRow).ToList());
			Assert.Equal(2, zeilen.Distinct().Count());
		}

		[Fact]
		public void Neuer_Punkt_in_leerer_Berechnung()
		{
			using var s = Schirm.ProjektÖffnen("scr-leer");
			var seite = s.AufUi(() => new FormularPunktBearbeitenEigenesFenster());
			s.Warte(async () => { await seite.NeuerPunktAsync(false); return true; });
			var schritte = s.Warte(() => Projektmanager.Instanz.AktivesProjekt.Berechnungsschritte.GetAll(Projektmanager.Instanz.AktiveBerechnung));
			Assert.Equal(seite.Schritt.ID, Assert.Single(schritte).ID);
		}

		[Fact]
		public void Neuer_Punkt_übernimmt_den_Symbolcode_auch_ohne_Bemerkung()
		{
			using var s = Schirm.ProjektÖffnen("scr-sy");
			s.Warte(async () =>
			{
				var gemessen = await Projektmanager.Instanz.GetNächsterBerechnungsschrittAsync(Konstanten.BerechnungsschrittTypen.GPS, "", "3000", "", "7");
				gemessen.Werte.GNSS_ANZEP = 4;
				await Projektmanager.Instanz.UpsertBerechnungsschrittAsync(gemessen);
				return true;
			});
			var seite = s.AufUi(() => new FormularPunktBearbeitenEigenesFenster());
			s.Warte(async () => { await seite.NeuerPunktAsync(false); return true; });
			Assert.Equal(("9", "3000"), (seite.Schritt.Werte.P1, seite.Schritt.Werte.SY));
		}

		/// <summary>
		/// A code only on the "Topografie" tab (as a parameter ZIP's SY.xml may bring it) is reached by tapping the tab;
		/// the chooser opens again on the tab last shown (slip: it always opened on "Kataster").
		/// </summary>
		[Fact]
		public void Symbolcodeauswahl_Reiter_getippt_und_wieder_geöffnet()
		{
			using var s = Schirm.ProjektÖffnen("scr-reiter");
			s.AufUi(() => Projektmanager.Instanz.Einstellung.Globalparameter.Eingabehilfen.SY.Upsert(new NorbeTiaLT.Einstellungen.Eingabehilfen.Eingabehilfe_SY { SY = "4100", Bezeichnung = "Mast", Topografie = true }));
			Task<string> wahl = s.AufUi(() => formularSymbolcodeAuswahl.StartAsync());
			s.Bis("[Reiter] Kataster");
			Assert.DoesNotContain("Mast", s.Tippe("tap {[Reiter] Kataster}"));
			Assert.Contains("Mast", s.Tippe("tap {[Reiter] Topografie}"));
			s.Tippe("back");
			s.Warte(() => wahl);

			wahl = s.AufUi(() => formularSymbolcodeAuswahl.StartAsync());
			s.Bis("== Topografie ==");
			s.Tippe("tap {Mast}");
			Assert.Equal("4100", s.Warte(() => wahl));
		}

		[Fact]
		public void Symbolcodeauswahl_kehrt_bei_Zurück_leer_zurück()
		{
			using var s = Schirm.ProjektÖffnen("scr-zurueck");
			Schirm.SymbolcodeAufBeidenReitern(s);
			Task<string> wahl = s.AufUi(() => formularSymbolcodeAuswahl.StartAsync());
			s.Bis("[Tippbar]");
			s.Tippe("back");
			Assert.Equal(string.Empty, s.Warte(() => wahl, 5));
		}

		[Fact]
		public void APN_Profil_löschen_entfernt_es_aus_den_Einstellungen()
		{
			using var s = AppStart.Starten();
			var apn = new APNProfil { Bezeichnung = "Zum Löschen", APN = "web.test" };
			s.AufUi(() => Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.APNProfile.Upsert(apn));
			var seite = s.AufUi(() => new frmAPNProfilsammlungen());
			s.AufUi(() => Shell.Current.Navigation.PushAsync(seite));
			s.Bis("Zum Löschen");
			var zeile = s.AufUi(() => ((TableSection)Feld(seite, "SektionProfile")).OfType<TextCell>().Single(z => z.Text == "Zum Löschen"));
			s.AufUi(() => { ((IMenuItemController)zeile.ContextActions.Single(m => m.Text == "Profil löschen")).Activate(); return true; });
			s.Bis("löschen?");
			s.Tippe("answer 1");
			Assert.DoesNotContain("Zum Löschen", s.Text());
			Assert.Null(s.AufUi(() => Projektmanager.Instanz.Einstellung.Globalparameter.GNSSProfile.APNProfile.FindOne(p => p.ID == apn.ID)));
		}

		[Fact]
		public void APN_Kennwort_behält_sein_Komma()
		{
			using var s = AppStart.Starten();
			var apn = new APNProfil { Bezeichnung = "Komma" };
			var seite = s.AufUi(() => new frmAPNProfilbearbeiten(apn));
			s.AufUi(() => Shell.Current.Navigation.PushAsync(seite));
			s.Bis("Komma");
			s.Tippe($"text {s.Nr("Kennwort") + 1} ge,heim");
			Assert.Equal("ge,heim", apn.Kennwort);
		}

		[Fact]
		public void TCP_Abbruch_behält_die_gespeicherte_IP()
		{
			using var s = AppStart.Starten();
			var profil = new GNSSProfil { Bezeichnung = "Wlan", Treiber = eGNSSTreiber.EMLIDRTKProTSTCP, IPAdresse = "127.0.0.1:9001" };
			var seite = s.AufUi(() => new frmProfilbearbeiten(profil));
			s.AufUi(() => Shell.Current.Navigation.PushAsync(seite));
			s.Bis("GNSS-Profil bearbeiten");
			// (the button is shown for Wi-Fi drivers, the handler serves this one: its handler as the button calls it)
			s.AufUi(() => seite.GetType().GetMethod("btnTCPVerbindungClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(seite, new object[] { null, System.EventArgs.Empty }));
			s.Bis("Eingabe");
			s.Tippe("answer");
			if (s.Text().Contains("Dialog")) s.Tippe("answer 2");
			Assert.Equal("127.0.0.1:9001", profil.IPAdresse);
		}
			[Fact]
		public void Lizenzstatus_wiederholt_sich_nach_dem_Aktualisieren_nicht()
		{
			// (the start shows the licence page over the project list: the settings page is opened behind it)
			using var s = AppStart.Starten();
			s.Bis("Lizenzschlüssel ==");
			s.AufUi(() => Shell.Current.Navigation.PushAsync(new FormularEinstellungen(), false));
			Assert.Contains("Lizenzstatus | -\n", s.Bis("Lizenz aktualisieren"));
			// a licence stored meanwhile, refreshed: the check (refused: its signature does not hold) loads it, asks for
			// the key again and ends the app when left; the page shows the licence's status, not added to the old text
			string lizenz = System.IO.Path.Combine(Konstanten.Pfade.ParameterVerzeichnis, "Lizenz.lic");
			System.IO.File.WriteAllText(lizenz,
				"<License><Type>Standard</Type><Customer><Name>Vermessung Status</Name></Customer>" +
				"<LicenseAttributes><Attribute name=\"status\">aktiv</Attribute></LicenseAttributes>" +
				"<Signature>MEUCIQ==</Signature></License>");
			try
			{
				s.Tippe("tap {Lizenz aktualisieren}");
				s.Bis("Lizenzschlüssel ==");
				s.Tippe("back");
				Assert.Contains("Lizenzstatus | aktiv\n", s.Bis("Kunde | Vermessung Status"));
				Assert.True(s.Beendet);
			}
			finally
			{
				System.IO.File.Delete(lizenz);
			}
		}
	}
}
