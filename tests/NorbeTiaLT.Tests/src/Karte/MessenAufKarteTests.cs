using System;
using System.Linq;
using NorbeTia.Datenbank.Projekt;
using NorbeTia.Treiber.NMEA;
using NorbeTiaLT.KartenZeichnen;
using NorbeTiaLT.KartenZeichnen.Werkzeuge.Linienerfassung;
using NorbeTiaLT.Klassen;
using NorbeTiaLT.Tests.Screens;
using SkiaSharp;
using Xunit;

namespace NorbeTiaLT.Tests.Karte
{
	[Collection("Xamarin.Forms headless")]
	public class MessenAufKarteTests
	{
		/// <summary>
		/// The map's measuring panel with the receiver stand-in, connected the app's way (Bluetooth profile, RTK from the
		/// caster): "messen" runs the epoch measurement, the point popup shows the result, "Punkt speichern" stores it as
		/// a calculation step holding the receiver's position (UTM as the app projects the GGA position, and geographic).
		/// </summary>
		[Fact]
		public void Messpanel_speichert_den_Punkt_mit_der_Position_des_Empfängers()
		{
			Schirm.MitEmpfänger("karte-messen-" + Guid.NewGuid().ToString("N"), "RS3 Messtest", (s, empfaenger) =>
			{
				string pnr = s.AufUi(() => FormularKarte.Current.NächsterBerechnungsschritt.Werte.P1);
				var schritt = Messen(s, pnr);
				var utm = new Coordinate(empfaenger.Laenge, empfaenger.Breite).ToUTM();
				// the epochs run on a 5 mm circle around the position; the mean is rounded to mm
				Assert.InRange(Math.Abs((double)schritt.Werte.Y - utm.Y), 0, 0.002);
				Assert.InRange(Math.Abs((double)schritt.Werte.X - utm.X), 0, 0.002);
				Assert.InRange((double)schritt.Werte.Y, 32_300_000, 32_500_000);
				Assert.Equal(empfaenger.Laenge, (double)schritt.Werte.GNSS_X, 6);
				Assert.Equal(empfaenger.Breite, (double)schritt.Werte.GNSS_Y, 6);
				Assert.Equal(s.AufUi(() => Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.GetAnzahlEpchenZumMessen()), schritt.Werte.GNSS_ANZEP);
			});
		}

		/// <summary>
		/// In an empty project "Punkt verwerfen" in the point popup of a point just measured closes the popup (no graphic
		/// object left to zoom to) and stores no step.
		/// </summary>
		[Fact]
		public void Punkt_verwerfen_schließt_das_Popup()
		{
			Schirm.MitEmpfänger("karte-messen-" + Guid.NewGuid().ToString("N"), "RS3 Verwerfen", (s, empfaenger) =>
			{
				s.Tippe("tap {[Knopf] messen}");
				s.Bis("Punkt verwerfen");
				s.Tippe("tap {Punkt verwerfen}");
				Schirm.Bis(() => !s.Text().Contains("Punkt verwerfen"));
				Assert.DoesNotContain(s.Warte(async () => await Projektmanager.Instanz.AktivesProjekt.Berechnungsschritte.GetAllAsync()), x => x.Werte.GNSS_ANZEP != null);
			});
		}

		/// <summary>
		/// The live point stake-out of an old point chosen in the tool menu's "Liste Altpunkte / Absteckung": its "messen"
		/// measures, and the point popup (it sits in the hidden measuring panel) is on the text screen over the stake-out;
		/// "Punkt speichern" stores the measurement of that point.
		/// </summary>
		[Fact]
		public void Absteckung_misst_den_abgesteckten_Punkt()
		{
			Schirm.MitEmpfänger("karte-messen-" + Guid.NewGuid().ToString("N"), "RS3 Absteckung", (s, empfaenger) =>
			{
				s.Warte(async () =>
				{
					var pm = Projektmanager.Instanz;
					var schritt = await pm.GetNächsterBerechnungsschrittAsync(Typdefinitionen_BS.Messung, "", "", "", "");
					schritt.Werte.P1 = "500"; schritt.Werte.Y = 32393500m; schritt.Werte.X = 5707910m; schritt.Werte.Z = 100m;
					await pm.UpsertBerechnungsschrittAsync(schritt, true);
					// an old point: stored without a step of this calculation
					await pm.AktivesProjekt.Berechnungsschritte.DeleteAsync(schritt);
					return true;
				});
				Werkzeug(s, "Liste Altpunkte / Absteckung");
				s.Bis("Tippbar] 500");
				s.Tippe("tap {Tippbar] 500}");
				s.Bis("[Knopf] Hintergrund");
				Assert.Equal("Absteckung", s.AufUi(() => FormularKarte.Current.Title));

				Messen(s, "500");
			});
		}

		/// <summary>
		/// "Linien und Flächen" from the tool menu: two points measured with its "messen" are stored and joined in the
		/// sketch; "fertigstellen" opens the sketch's popup, which saves it, and the map draws it (`shot`).
		/// </summary>
		[Fact]
		public void Linienerfassung_misst_zwei_Punkte_und_speichert_die_Skizze()
		{
			Schirm.MitEmpfänger("karte-messen-" + Guid.NewGuid().ToString("N"), "RS3 Linie", (s, empfaenger) =>
			{
				var (p1, p2) = LinieMessen(s, empfaenger);
				s.Tippe("tap {Linie speichern}");
				GrafikBasisLinienSkizze skizze = null;
				Schirm.Bis(() => (skizze = s.AufUi(() => Projektmanager.Instanz.GrafikAnzeige.GrafikObjekte.OfType<GrafikBasisLinienSkizze>().FirstOrDefault(x => x.ID != 0))) != null);
				var segment = Assert.Single(skizze.Segemente);
				Assert.Equal((p1.Werte.P1, p2.Werte.P1), (segment.P1.PNR, segment.P2.PNR));

				using var bild = Bild(s);
				Assert.False(KartenseiteTests.Leer(Mitte(s, bild, p1, p2)));
			});
		}

		/// <summary>
		/// The sketch popup's "abstecken": the line stake-out page ("Achs-Absteckung") shows the distances above the map,
		/// and the map keeps its room and draws the line (`shot`).
		/// </summary>
		[Fact]
		public void Linienabsteckung_zeigt_die_Karte_mit_der_Linie()
		{
			Schirm.MitEmpfänger("karte-messen-" + Guid.NewGuid().ToString("N"), "RS3 Achse", (s, empfaenger) =>
			{
				var (p1, p2) = LinieMessen(s, empfaenger);
				s.Tippe("tap {abstecken}");
				s.Bis("LOT");
				Assert.Equal("Achs-Absteckung", s.AufUi(() => FormularKarte.Current.Title));

				using var bild = Bild(s);
				Assert.InRange(bild.Height, 200, 10000);
				Assert.False(KartenseiteTests.Leer(Mitte(s, bild, p1, p2)));
			});
		}

		/// <summary>
		/// The map opened again from the antenna page ("Karte anzeigen und messen") after a point was stored offers the
		/// same next point number, which nobody measured yet.
		/// </summary>
		[Fact]
		public void Karte_erneut_geöffnet_bietet_dieselbe_Punktnummer()
		{
			Schirm.MitEmpfänger("karte-messen-" + Guid.NewGuid().ToString("N"), "RS3 Nummer", (s, empfaenger) =>
			{
				Messen(s, s.AufUi(() => FormularKarte.Current.NächsterBerechnungsschritt.Werte.P1));
				string pnr = s.AufUi(() => FormularKarte.Current.NächsterBerechnungsschritt.Werte.P1);
				s.Tippe("back");
				s.Tippe("tap {Karte anzeigen und messen}");
				s.Bis("[Knopf] messen");
				Assert.Equal(pnr, s.AufUi(() => FormularKarte.Current.NächsterBerechnungsschritt.Werte.P1));
			});
		}

		/// <summary>"Linien und Flächen": two points about 11 m apart measured, "fertigstellen" opens the sketch's popup.</summary>
		static (Berechnungsschritt, Berechnungsschritt) LinieMessen(AndroidHost.Sitzung s, GnssEmpfaenger.Empfaenger empfaenger)
		{
			Werkzeug(s, "Linien und Flächen");
			s.Bis("fertigstellen");
			var p1 = Messen(s, s.AufUi(() => GrafikBasisWerkzeugLinienErfassung.Current.NächsterBerechnungsschritt.Werte.P1));
			empfaenger.Breite += 0.0001;
			var p2 = Messen(s, s.AufUi(() => GrafikBasisWerkzeugLinienErfassung.Current.NächsterBerechnungsschritt.Werte.P1));
			s.Tippe("tap {fertigstellen}");
			s.Bis("Linien-Eigenschaft");
			return (p1, p2);
		}

		/// <summary>`shot`: the map's picture.</summary>
		static SKBitmap Bild(AndroidHost.Sitzung s)
		{
			s.Tippe("shot");
			return SKBitmap.Decode(s.Bildschirm().Split('\n').Select(z => z.Trim()).Where(z => z.StartsWith("> Bild gespeichert: ")).Last().Substring(20));
		}

		/// <summary>The picture's pixel halfway between two points.</summary>
		static SKColor Mitte(AndroidHost.Sitzung s, SKBitmap bild, Berechnungsschritt p1, Berechnungsschritt p2)
		{
			var a = KartenseiteTests.Pixel(s, p1.Werte.Y.Value, p1.Werte.X.Value);
			var b = KartenseiteTests.Pixel(s, p2.Werte.Y.Value, p2.Werte.X.Value);
			return bild.GetPixel((int)(a.X + b.X) / 2, (int)(a.Y + b.Y) / 2);
		}

		/// <summary>The tool menu (the tape measure button after the measuring panel's "messen"): the tool chosen.</summary>
		internal static void Werkzeug(AndroidHost.Sitzung s, string werkzeug)
		{
			s.Tippe("tap " + (s.Nr("[Knopf] messen") + 1));
			s.Tippe("tap {[Knopf] " + werkzeug + "}");
		}

		/// <summary>"messen" of the tool on show, "Punkt speichern" in the point popup; the stored step of the point.</summary>
		internal static Berechnungsschritt Messen(AndroidHost.Sitzung s, string pnr)
		{
			s.Tippe("tap {[Knopf] messen}");
			s.Bis("Punkt speichern");
			s.Tippe("tap {Punkt speichern}");
			Berechnungsschritt schritt = null;
			Schirm.Bis(() => (schritt = s.Warte(async () => (await Projektmanager.Instanz.AktivesProjekt.Berechnungsschritte.GetAllAsync())
				.FirstOrDefault(x => x.Werte.P1 == pnr && x.Werte.GNSS_ANZEP != null))) != null);
			return schritt;
		}
	}
}
