using System;
using System.Linq;
using GnssEmpfaenger;
using NorbeTia.Datenbank.Projekt;
using NorbeTia.Treiber.NMEA;
using NorbeTiaLT.KartenZeichnen;
using NorbeTiaLT.Klassen;
using NorbeTiaLT.Tests.Screens;
using Xunit;

namespace NorbeTiaLT.Tests.Karte
{
	[Collection("Xamarin.Forms headless")]
	public class BogenschnittAufKarteTests
	{
		/// <summary>
		/// "Bogenschnitt" from the tool menu: P1 measured, distance 5, the receiver moved 6 m north, P2 measured, distance 5;
		/// "Punkt speichern" shows the target in the point popup, whose "Punkt speichern" stores it where both circles cut
		/// (the point right of P1→P2).
		/// </summary>
		[Fact]
		public void Bogenschnitt_speichert_den_Schnittpunkt()
		{
			Schirm.MitEmpfänger("karte-bogen-" + Guid.NewGuid().ToString("N"), "RS3 Bogen", (s, empfaenger) =>
			{
				var (pnr, p1, p2) = ZweiPunkteMessen(s, empfaenger, "Bogenschnitt");
				s.Bis("82 Gon");
				s.Tippe("tap {Punkt speichern}");
				s.Bis("BEM: IM 5.000 5.000");
				s.Tippe("tap {Punkt speichern}");
				Prüfen(s, pnr, Schnittpunkt(p1, p2, 5 + Offset(s)));
			});
		}

		/// <summary>
		/// "Bogenschnitt zur Baumerfassung": the same two points and distances with a trunk Ø of 0.1 m; "Punkt speichern"
		/// stores the trunk's centre (radii grown by half the Ø).
		/// </summary>
		[Fact]
		public void Baumerfassung_speichert_die_Stammmitte()
		{
			Schirm.MitEmpfänger("karte-baum-" + Guid.NewGuid().ToString("N"), "RS3 Baum", (s, empfaenger) =>
			{
				var (pnr, p1, p2) = ZweiPunkteMessen(s, empfaenger, "Bogenschnitt zur Baumerfassung");
				s.Tippe("tap " + (s.Nr("Ø Stamm") + 2));
				s.Tippe("answer 0,1 Meter");
				s.Bis("81 Gon");
				s.Tippe("tap {Punkt speichern}");
				Prüfen(s, pnr, Schnittpunkt(p1, p2, 5 + 0.05 + Offset(s)));
				s.Tippe("tap {Fenster schließen}");
				s.Bis("== Karte ==");
			});
		}

		/// <summary>"Bogenschnitt zur Baumerfassung": the trunk Ø chooser cancelled (`back`) leaves the form open.</summary>
		[Fact]
		public void Baumerfassung_Stammdurchmesser_abgebrochen()
		{
			Schirm.MitEmpfänger("karte-baum-" + Guid.NewGuid().ToString("N"), "RS3 Baum Abbruch", (s, empfaenger) =>
			{
				MessenAufKarteTests.Werkzeug(s, "Bogenschnitt zur Baumerfassung");
				s.Bis("Ø Stamm");
				s.Tippe("tap " + (s.Nr("Ø Stamm") + 2));
				s.Tippe("back");
				string schirm = s.Bildschirm();
				Assert.DoesNotContain("Ausnahme", schirm);
				Assert.Contains("== Bogenschnitt zur Baumerfassung ==", schirm);
			});
		}

		/// <summary>
		/// The tool opened from the tool menu, P1 measured and its distance 5 typed, the receiver moved 6 m north, P2 measured
		/// and distance 5; the point number the target gets and the two positions (UTM).
		/// </summary>
		private static (string, Coordinate, Coordinate) ZweiPunkteMessen(AndroidHost.Sitzung s, Empfaenger empfaenger, string werkzeug)
		{
			string pnr = s.AufUi(() => FormularKarte.Current.NächsterBerechnungsschritt.Werte.P1);
			MessenAufKarteTests.Werkzeug(s, werkzeug);
			string titel = "== " + werkzeug + " ==";
			var p1 = new Coordinate(empfaenger.Laenge, empfaenger.Breite).ToUTM();
			s.Tippe("tap {[Knopf] messen}");
			s.Bis(titel, 40);
			s.Tippe("text " + (s.Nr("Strecke 1") + 1) + " 5");
			empfaenger.Breite += 0.000054;
			var p2 = new Coordinate(empfaenger.Laenge, empfaenger.Breite).ToUTM();
			s.Tippe("tap " + (s.Nr("Strecke 1") + 3));
			s.Bis(titel, 40);
			s.Tippe("text " + (s.Nr("Strecke 2") + 1) + " 5");
			return (pnr, p1, p2);
		}

		private static double Offset(AndroidHost.Sitzung s) => s.AufUi(() => Projektmanager.Instanz.Einstellung.Globalparameter.LaserDistanzer.Offset);

		/// <summary>The cut of the circles of radius r around P1 and P2 right of P1→P2 (Y east, X north).</summary>
		private static (double Y, double X) Schnittpunkt(Coordinate p1, Coordinate p2, double r)
		{
			double dy = p2.Y - p1.Y, dx = p2.X - p1.X, d = Math.Sqrt(dy * dy + dx * dx);
			double h = Math.Sqrt(r * r - d * d / 4);
			return (p1.Y + dy / 2 + h * dx / d, p1.X + dx / 2 - h * dy / d);
		}

		/// <summary>The step of the point number stored, at the place expected (the measured points are means rounded to mm).</summary>
		private static void Prüfen(AndroidHost.Sitzung s, string pnr, (double Y, double X) ziel)
		{
			Berechnungsschritt schritt = null;
			Schirm.Bis(() => (schritt = s.Warte(async () => (await Projektmanager.Instanz.AktivesProjekt.Berechnungsschritte.GetAllAsync())
				.FirstOrDefault(x => x.Werte.P1 == pnr && x.Werte.GNSS_ANZEP != null))) != null);
			Assert.InRange(Math.Abs((double)schritt.Werte.Y - ziel.Y), 0, 0.005);
			Assert.InRange(Math.Abs((double)schritt.Werte.X - ziel.X), 0, 0.005);
		}
	}
}
