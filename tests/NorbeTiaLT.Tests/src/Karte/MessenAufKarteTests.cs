using System;
using System.Linq;
using GnssEmpfaenger;
using NorbeTia.Datenbank.Projekt;
using NorbeTia.Treiber.NMEA;
using NorbeTiaLT.KartenZeichnen;
using NorbeTiaLT.Klassen;
using NorbeTiaLT.Tests.Screens;
using NtripCaster;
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
			var empfaenger = new Empfaenger();
			var caster = new Caster();
			int port = empfaenger.Start(0);
			int casterPort = caster.Start(0);
			using var s = Schirm.ProjektÖffnen("karte-messen-" + Guid.NewGuid().ToString("N"));
			try
			{
				s.Verbinden(port, casterPort, "RS3 Messtest");
				string pnr = s.AufUi(() => FormularKarte.Current.NächsterBerechnungsschritt.Werte.P1);
				s.Tippe("tap {[Knopf] messen}");
				s.Bis("Punkt speichern");
				s.Tippe("tap {Punkt speichern}");

				Berechnungsschritt schritt = null;
				Schirm.Bis(() => (schritt = s.Warte(async () => (await Projektmanager.Instanz.AktivesProjekt.Berechnungsschritte.GetAllAsync())
					.FirstOrDefault(x => x.Werte.P1 == pnr && x.Werte.GNSS_ANZEP != null))) != null);
				var utm = new Coordinate(empfaenger.Laenge, empfaenger.Breite).ToUTM();
				// the epochs run on a 5 mm circle around the position; the mean is rounded to mm
				Assert.InRange(Math.Abs((double)schritt.Werte.Y - utm.Y), 0, 0.002);
				Assert.InRange(Math.Abs((double)schritt.Werte.X - utm.X), 0, 0.002);
				Assert.InRange((double)schritt.Werte.Y, 32_300_000, 32_500_000);
				Assert.Equal(empfaenger.Laenge, (double)schritt.Werte.GNSS_X, 6);
				Assert.Equal(empfaenger.Breite, (double)schritt.Werte.GNSS_Y, 6);
				Assert.Equal(s.AufUi(() => Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.GetAnzahlEpchenZumMessen()), schritt.Werte.GNSS_ANZEP);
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
