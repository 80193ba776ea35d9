using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using NorbeTia.Datenbank.Projekt;
using NorbeTiaLT.Einstellungen.Eingabehilfen;
using NorbeTiaLT.Formular.Absteckung;
using NorbeTiaLT.Formular.Messen;
using NorbeTiaLT.KartenZeichnen;
using NorbeTiaLT.KartenZeichnen.Werkzeuge.Absteckung.Punkte;
using NorbeTiaLT.Klassen;
using NorbeTiaLT.Tests.Start;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static NorbeTiaLT.Tests.Karte.KartenseiteTests;

namespace NorbeTiaLT.Tests.Screens
{
	/// <summary>
	/// Stake-out page, point lists with their search, attribute query, universal editor, target height and the RS3's
	/// web pages, through the pages' own handlers as the app opens them.
	/// </summary>
	[Collection("Xamarin.Forms headless")]
	public class AbsteckungUndListenTests
	{
		// The receiver stand-in's position in UTM zone 32 (as in MessenTests).
		const double Rechts = 32393496.860, Hoch = 5707913.766;

		/// <summary>
		/// A stored point 30 m east and 40 m north of the receiver, staked out on FormularAbsteckung (pushed as the map
		/// popup's stake-out button does): the receiver's epochs give the offsets across (east, arrow right) and along
		/// (north, arrow up) and the distance 50 m; measuring there stores a stake-out step of the point.
		/// </summary>
		[Fact]
		public void Absteckung_zeigt_Ablage_und_Strecke_vom_Empfänger()
		{
			Schirm.MitEmpfänger("scr-absteckung", "Absteckung", (s, empfaenger) =>
			{
				var (punkt, lage) = s.Warte(async () =>
				{
					var pm = Projektmanager.Instanz;
					var schritt = await pm.GetNächsterBerechnungsschrittAsync(Typdefinitionen_BS.Messung, "", "", "", "");
					schritt.Werte.P1 = "500"; schritt.Werte.Y = (decimal)Rechts + 30m; schritt.Werte.X = (decimal)Hoch + 40m; schritt.Werte.Z = 100m;
					await pm.UpsertBerechnungsschrittAsync(schritt, true);
					// an old point: stored without a step of this calculation
					await pm.AktivesProjekt.Berechnungsschritte.DeleteAsync(schritt);
					var p = await pm.AktivesProjekt.Punkte.GetAsync("500");
					return (p, p.Lagen.Where(x => x.LST == pm.Einstellung.LokaleEinstellungen.Standard_LST).FirstOrDefault());
				});
				Assert.NotNull(lage);

				var seite = s.AufUi(() => new FormularAbsteckung(punkt, lage));
				s.Warte(async () => { await Shell.Current.Navigation.PushAsync(seite, false); return true; });
				s.Bis("== Absteckung ==");
				Assert.Contains("500", s.Text());

				var richtung = s.AufUi(() => ((StackLayout)seite.Content).Children.OfType<NorbeTiaLT.Controls.ctrlAbsteckungRichtung>().Single());
				// labels: N, ΔQ, ΔL, distance; images: north, ΔQ arrow, ΔL arrow, target
				double[] werte = null;
				Schirm.Bis(() =>
				{
					werte = s.AufUi(() => richtung.Children.OfType<Label>().Skip(1)
						.Select(l => double.TryParse(l.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double d) ? d : double.NaN).ToArray());
					return werte.All(z => !double.IsNaN(z));
				});
				// the stand-in's position runs round a 5 mm circle from epoch to epoch
				Assert.Equal(30, werte[0], 0.02);
				Assert.Equal(40, werte[1], 0.02);
				Assert.Equal(50, werte[2], 0.02);
				var pfeile = s.AufUi(() => richtung.Children.OfType<Image>().Select(i => ((FileImageSource)i.Source).File).ToArray());
				Assert.Equal(Konstanten.Icons.PfeilRechts.Farbig.File, pfeile[1]);
				Assert.Equal(Konstanten.Icons.PfeilHoch.Farbig.File, pfeile[2]);

				// measured on the target: a stake-out step (BSA_NMEA_ST) of that point number with the receiver's position
				s.AufUi(() => Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.Messung_automatisch_beenden_Epochen = 4);
				s.Tippe("tap {Messung starten}");
				Berechnungsschritt abgesteckt = null;
				Schirm.Bis(() => (abgesteckt = s.Warte(async () => (await Projektmanager.Instanz.AktivesProjekt.Berechnungsschritte.GetAll(Projektmanager.Instanz.AktiveBerechnung))
					.FirstOrDefault(x => x.TYP == Typdefinitionen_BS.BSA_NMEA_ST))) != null, 30);
				Assert.Equal("500", abgesteckt.Werte.P1);
				Assert.Equal(Rechts, (double)abgesteckt.Werte.Y, 0.01);
				Assert.Equal(Hoch, (double)abgesteckt.Werte.X, 0.01);
				s.Bis("== Absteckung ==");
				s.Tippe("back");
			});
		}

		/// <summary>
		/// The map's point lists: NEU-Punkte lists the measured steps sorted by number, deletes one by its swipe item
		/// and shows the chosen one on the map; the stake-out list lists every point of the project, its search box (FenstersuchHandler) finds one by
		/// the end of its number, and the chosen point is staked out on the map.
		/// </summary>
		[Fact]
		public void Punktlisten_zeigen_Neu_und_Altpunkte_und_die_Suche_findet_einen()
		{
			using var s = AppStart.Starten();
			ProjektMitPunkt(s, "10", 32500000m, 5710000m);
			s.Ausführen(async () =>
			{
				var pm = Projektmanager.Instanz;
				foreach (var (pnr, y) in new[] { ("2", 32500010m), ("7001", 32500020m) })
				{
					var schritt = await pm.GetNächsterBerechnungsschrittAsync(Typdefinitionen_BS.Messung, "", "", "", "");
					schritt.Werte.P1 = pnr; schritt.Werte.Y = y; schritt.Werte.X = 5710000m; schritt.Werte.Z = 100m;
					await pm.UpsertBerechnungsschrittAsync(schritt, true);
					// 7001 is an old point: stored without a step of this calculation
					if (pnr == "7001")
						await pm.AktivesProjekt.Berechnungsschritte.DeleteAsync(schritt);
				}
				return true;
			});
			KarteZeigen(s);

			s.AufUi(() => { FormularKarte.Current.NeuPunktlisteAnzeigen(); return true; });
			string neu = s.Bis("== NEU-Punkte ==");
			s.Bis("Tippbar] 10");
			neu = s.Text();
			Assert.DoesNotContain("7001", neu);
			Assert.True(neu.IndexOf("Tippbar] 2") < neu.IndexOf("Tippbar] 10"), neu);
			// a step deleted by its swipe item
			s.Tippe("tap " + (s.Nr("Tippbar] 2") + 1));
			s.Bis("Berechnungsschritt '2' löschen?");
			s.Tippe("answer Ja, unwiderruflich");
			Schirm.Bis(() => !s.Text().Contains("Tippbar] 2"));
			Assert.DoesNotContain(s.Warte(() => Projektmanager.Instanz.AktivesProjekt.Berechnungsschritte.GetAll(Projektmanager.Instanz.AktiveBerechnung)), x => x.Werte.P1 == "2");
			s.Tippe("tap {Tippbar] 10}");
			Assert.Contains("PNR: 10", s.Bis("== Karte =="));
			// its point popup closed (an open one stays over the map whichever tool is shown)
			s.Tippe("tap {icon_close_hell}");

			s.AufUi(() => { FormularKarte.Current.AltPunktlisteAnzeigen(); return true; });
			s.Bis("== Absteckung ==");
			string alt = s.Bis("Tippbar] 7001");
			Assert.Contains("Tippbar] 10", alt);

			// the search box (the end of the number)
			s.Tippe("text {[Suche] (PNR...)} 001");
			Schirm.Bis(() => !s.Text().Contains("Tippbar] 10"));
			alt = s.Text();
			Assert.Contains("[Suche] 001", alt);
			Assert.Contains("Tippbar] 7001", alt);
			Assert.DoesNotContain("Tippbar] 10", alt);

			s.Tippe("tap {Tippbar] 7001}");
			// the map with the live stake-out tool (its title is the tool's)
			s.Bis("[Knopf] Hintergrund");
			Assert.Equal("7001", s.AufUi(() => GrafikBasisWerkzeugLivePunktAbsteckung.Current.Punkt.PNR));
		}

		/// <summary>
		/// The attribute query of a symbol code with a numeric (2 decimals, at most 5), a text and a list field: an empty
		/// mandatory field is refused, the answers typed and chosen are the step's attributes and fill the remark's
		/// placeholders; remembered, they are the next new point's answers.
		/// </summary>
		[Fact]
		public void Sachdatenabfrage_speichert_die_Antworten()
		{
			using var s = AppStart.Starten();
			var schritt = ProjektMitPunkt(s, "20", 32500000m, 5710000m);
			s.AufUi(() =>
			{
				Projektmanager.Instanz.Einstellung.Globalparameter.Eingabehilfen.SY.Upsert(new Eingabehilfe_SY
				{
					SY = "8800",
					Bezeichnung = "Baum @Art@ @Stamm@",
					Sachdatenfelder = new List<Eingabehilfe_SY.Sachdatenfeld>
					{
						new Eingabehilfe_SY.Sachdatenfeld { Name = "Stamm", Typ = "numerisch", Muss = true, Eigenschaften_Numerisch = new Eingabehilfe_SY.Eigenschaften_Numerisch { NKStellen = 2, Einheit = "m", mit_Maximum = true, Maximum = 5 } },
						new Eingabehilfe_SY.Sachdatenfeld { Name = "Art", Typ = "text", Eigenschaften_Text = new Eingabehilfe_SY.Eigenschaften_Text() },
						new Eingabehilfe_SY.Sachdatenfeld { Name = "Zustand", Typ = "liste", Eigenschaften_Liste = new Eingabehilfe_SY.Eigenschaften_Liste { Auswahlliste = new List<string> { "gut", "schlecht" }, Defaultwert = "gut" } },
					}
				});
				schritt.Werte.SY = "8800";
				return true;
			});

			Task<Berechnungsschritt> abfrage = s.AufUi(() => NorbeTiaLT.Klassen.Funktionen.SySachdatenAbfragenAsync(schritt));
			s.Bis("Sachdaten für Punkt 20");
			s.Tippe("tap {icon_haken}");
			Assert.Contains("Das Feld \"Stamm\" muss ausgefüllt werden.", s.Bis("Stamm\" muss"));
			s.Tippe("answer OK");

			s.Tippe("text " + (s.Nr("Stamm") + 1) + " " + s.AufUi(() => 3.456.ToString()));
			s.Tippe("text " + (s.Nr("Art") + 1) + " Linde");
			s.Tippe("tap {[Knopf] gut}");
			s.Bis("schlecht");
			s.Tippe("answer schlecht");
			s.Tippe("tap {merken}");
			s.Tippe("tap {icon_haken}");
			var ergebnis = s.Warte(() => abfrage);

			string stamm = s.AufUi(() => 3.46.ToString());
			Assert.Equal(new[] { ("Stamm", stamm), ("Art", "Linde"), ("Zustand", "schlecht") }, ergebnis.Werte.lstSachdaten.Select(x => (x.Key, x.Value)));
			Assert.Equal($"Baum Linde {stamm}", ergebnis.Werte.BEM);

			// remembered ("merken"): the next new point of that symbol code starts with these answers
			var neuerSchritt = s.Warte(() => Projektmanager.Instanz.GetNächsterBerechnungsschrittAsync(Typdefinitionen_BS.Messung, "", "8800", "", "20"));
			abfrage = s.AufUi(() => NorbeTiaLT.Klassen.Funktionen.SySachdatenAbfragenAsync(neuerSchritt));
			Assert.Contains("[Knopf] schlecht", s.Bis("Linde"));
			s.Tippe("tap {icon_haken}");
			Assert.Equal(ergebnis.Werte.lstSachdaten, s.Warte(() => abfrage).Werte.lstSachdaten);
		}

		/// <summary>
		/// The point number chooser's "leeren" option opens frmUniversalEditor on the start numbers of the object types:
		/// a start number below 1 is refused, a valid one typed and saved becomes the setting.
		/// </summary>
		[Fact]
		public void Universaleditor_ändert_die_Startnummer()
		{
			using var s = AppStart.Starten();
			var schritt = ProjektMitPunkt(s, "30", 32500000m, 5710000m);
			var wahl = s.AufUi(() => Projektmanager.NächstePunktnummerWählen.StartAsync(schritt, false));
			s.Bis("== Punktnummer ==");
			s.Tippe("tap {leeren}");
			s.Bis("== Objektarten ==");
			int feld = s.Nr("AX_Grenzpunkt") + 1;

			s.Tippe($"text {feld} 0");
			s.Tippe("tap {icon_haken}");
			s.Tippe("answer OK");
			Assert.Contains("== Objektarten ==", s.Text());

			s.Tippe($"text {feld} 70000");
			s.Tippe("tap {icon_haken}");
			s.Bis("== Punktnummer ==");
			Assert.Equal(70000, s.AufUi(() => Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.Neupunktnummer_AX_Grenzpunkt));
			s.Tippe("back");
			s.Warte(() => wahl);
		}

		/// <summary>
		/// The point page's target height (frmEingabeSollhöhe): the height typed is shown on the page and saved with the
		/// point's step.
		/// </summary>
		[Fact]
		public void Sollhöhe_wird_eingegeben_und_gespeichert()
		{
			using var s = AppStart.Starten();
			var schritt = ProjektMitPunkt(s, "40", 32500000m, 5710000m);
			s.AufUi(() => Projektmanager.Instanz.AktuellerSchritt = schritt);
			var seite = s.AufUi(() => new FormularPunktBearbeitenEigenesFenster());
			Task<bool> dialog = s.AufUi(() => seite.ShowDialogAsync());
			s.Bis("Punktnummer");
			s.Tippe("tap {sonstige Eigenschaften}");
			s.Tippe("tap {Sollhöhe}");
			s.Bis("Höhe in Meter");
			s.Tippe("text {[Text]} " + s.AufUi(() => 101.25.ToString()));
			s.Tippe("tap {icon_haken}");
			s.Bis("Sollhöhe | " + s.AufUi(() => 101.25m.ToString()) + " m");
			s.Tippe("back");
			s.Tippe("back");
			Assert.False(s.Warte(() => dialog));
			s.Warte(async () => { await seite.SpeichernAsync(); return true; });

			var gespeichert = s.Warte(async () => (await Projektmanager.Instanz.AktivesProjekt.Berechnungsschritte.GetAll(Projektmanager.Instanz.AktiveBerechnung)).Single(x => x.Werte.P1 == "40"));
			Assert.Equal(101.25m, gespeichert.Werte.SH);
		}

		/// <summary>
		/// Slip: the target height page showed the height with one decimal and a missing one as 0,0, so leaving it
		/// without an edit rounded the point's target height (or set it to 0).
		/// </summary>
		[Fact]
		public void Sollhöhe_bleibt_beim_Verlassen_ohne_Eingabe()
		{
			using var s = AppStart.Starten();
			var schritt = ProjektMitPunkt(s, "41", 32500000m, 5710000m);
			s.AufUi(() => { schritt.Werte.SH = 101.234m; Projektmanager.Instanz.AktuellerSchritt = schritt; return true; });
			var seite = s.AufUi(() => new FormularPunktBearbeitenEigenesFenster());
			Task<bool> dialog = s.AufUi(() => seite.ShowDialogAsync());
			s.Bis("Punktnummer");
			s.Tippe("tap {sonstige Eigenschaften}");
			foreach (decimal? sh in new decimal?[] { 101.234m, null })
			{
				s.AufUi(() => seite.Schritt.Werte.SH = sh);
				s.Tippe("tap {Sollhöhe}");
				s.Bis("Höhe in Meter");
				s.Tippe("back");
				s.Bis("== sonstige Eigenschaften ==");
				Assert.Equal(sh, s.AufUi(() => seite.Schritt.Werte.SH));
			}
			s.Tippe("back");
			s.Tippe("back");
			Assert.False(s.Warte(() => dialog));
		}

		/// <summary>
		/// A GNSS profile for the EMLID RS3 over Wi-Fi: its APN, RTK and NMEA buttons find the receiver announced on
		/// the network (mDNS "_reach._tcp", here on 127.0.0.1) and open its web pages in the host's browser.
		/// </summary>
		[Fact]
		public void RS3_Wlan_öffnet_die_Webseiten_des_Empfängers()
		{
			using var s = AppStart.Starten();
			using var reach = ReachAnkündigen();

			var seite = s.AufUi(() => new NorbeTiaLT.Formular.Profil.frmProfilbearbeiten(new NorbeTia.Treiber.Zugangsprofile.GNSSProfil { Bezeichnung = "RS3 WLAN" }));
			Task<bool> dialog = s.AufUi(() => seite.ShowDialogAsync());
			s.Tippe("tap {Antennentreiber wählen}");
			s.Tippe("tap {" + NorbeTia.Treiber.GNSS.EMLID.EMLID_RS3_WIFI.AntennenTreiberBezeichnung + "}");
			s.AufUi(() => Textbildschirm.Aktuell.MeldungenHolen());

			string Geöffnet()
			{
				string zeile = null;
				Schirm.Bis(() => (zeile = s.AufUi(() => Textbildschirm.Aktuell.MeldungenHolen()).FirstOrDefault(m => m.StartsWith("Browser öffnet"))) != null);
				return zeile;
			}
			s.Tippe("tap {APN konfigurieren}");
			Assert.Equal("Browser öffnet: http://127.0.0.1/#/mobile-data", Geöffnet());
			s.Tippe("tap {RTK konfigurieren}");
			Assert.Equal("Browser öffnet: http://127.0.0.1/#/correction-input", Geöffnet());
			s.Tippe("tap {NMEA konfigurieren}");
			s.Bis("Port: 9001");
			s.Tippe("answer Einstellungen vornehmen");
			Assert.Equal("Browser öffnet: http://127.0.0.1/#/position-streaming-2", Geöffnet());
			s.Tippe("back");
			Assert.False(s.Warte(() => dialog));
		}

		/// <summary>
		/// A Reach receiver on the network as mDNS shows it: each query for "_reach._tcp.local" is answered with the
		/// instance, its host and the address 127.0.0.1 (every query, as a receiver does).
		/// </summary>
		static Makaretu.Dns.MulticastService ReachAnkündigen()
		{
			var mdns = new Makaretu.Dns.MulticastService { IgnoreDuplicateMessages = false };
			mdns.QueryReceived += (sender, e) =>
			{
				if (!e.Message.Questions.Any(q => q.Name.ToString().TrimEnd('.') == "_reach._tcp.local"))
					return;
				var antwort = e.Message.CreateResponse();
				antwort.Answers.Add(new Makaretu.Dns.PTRRecord { Name = "_reach._tcp.local", DomainName = "rs3-test._reach._tcp.local" });
				antwort.AdditionalRecords.Add(new Makaretu.Dns.SRVRecord { Name = "rs3-test._reach._tcp.local", Target = "rs3-test.local", Port = 80 });
				antwort.AdditionalRecords.Add(new Makaretu.Dns.ARecord { Name = "rs3-test.local", Address = System.Net.IPAddress.Loopback });
				mdns.SendAnswer(antwort, false);
			};
			mdns.Start();
			return mdns;
		}
	}
}
