using System.Linq;
using NorbeTia.Datenbank.Projekt;
using NorbeTiaLT.Formular.BerechnungsschritteMitteln;
using NorbeTiaLT.KartenZeichnen;
using NorbeTiaLT.Klassen;
using Xunit;

namespace NorbeTiaLT.Tests.Screens
{
	[Collection("Xamarin.Forms headless")]
	public class MittelnTests
	{
		/// <summary>
		/// A point measured on the map, then measured again ("ern. messen") twice, each about 1.1 m further north:
		/// saving a further measurement opens the averaging page with all of them ticked; the first is unticked by
		/// typed input, and the page shows and stores the mean of the other two (slip: no measurement was ticked,
		/// the page showed 0,000 and stored nothing averaged).
		/// </summary>
		[Fact]
		public void Drei_Messungen_eines_Punktes_eine_abgewählt_werden_gemittelt()
		{
			Schirm.MitEmpfänger("scr-mitteln", "Mitteln", (s, empfaenger) =>
			{
				s.AufUi(() => Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.Messung_automatisch_beenden_Epochen = 4);

				s.Tippe("tap {] messen}");
				s.Bis("Punkt speichern");
				s.Tippe("tap {Punkt speichern}");
				var erste = s.Warte(async () => (await Projektmanager.Instanz.AktivesProjekt.Berechnungsschritte.GetAllByPNR(Projektmanager.Instanz.AktiveBerechnung, "1")).Single());

				string schirm = null;
				for (int i = 0; i < 2; i++)
				{
					if (schirm != null)
						s.Tippe("tap {Punkt speichern}");
					// the point chosen again on the map (as its point list does), measured again from elsewhere
					empfaenger.Breite += 0.00001;
					s.AufUi(() => { FormularKarte.Current.BerechnungsschrittAnzeigen(erste); return true; });
					s.Tippe("tap {ern. messen}");
					s.Bis("Punkt verwerfen");
					s.Tippe("tap {Punkt speichern}");
					schirm = s.Bis("Punkt mitteln ==");
				}
				Assert.DoesNotContain("[Haken] aus", schirm);
				schirm = s.Tippe("tap {[Haken] an}");

				var schritte = s.AufUi(() => FormularPunkteMitteln.Current._Mittelung.lstItems.Select(i => i.Schritt.Werte).ToList());
				Assert.Equal(3, schritte.Count);
				decimal y = (schritte[1].Y.Value + schritte[2].Y.Value) / 2, x = (schritte[1].X.Value + schritte[2].X.Value) / 2;
				Assert.InRange(schritte[2].X.Value - schritte[1].X.Value, 1.0m, 1.2m);
				// the mean on the page (and each measurement's residual, half the spread)
				foreach (string wert in s.AufUi(() => new[] { y.ToString("N3"), x.ToString("N3"), ((schritte[2].X.Value - schritte[1].X.Value) / 2).ToString("N3") }))
					Assert.Contains(wert, schirm);

				s.Tippe("tap {Punkt speichern}");
				Schirm.Bis(() => MessenTests.Gespeichert(s, "1").Item2?.X == x);
				var (_, lage, _) = MessenTests.Gespeichert(s, "1");
				Assert.Equal(y, lage.Y);
			});
		}
			/// <summary>
		/// The height is the mean of the measurements that have one, whichever comes first (slip: a first measurement
		/// without height left the mean height at its former value, one without height after the first threw).
		/// </summary>
		[Fact]
		public void Mittlere_Höhe_aus_den_Messungen_mit_Höhe()
		{
			using var s = Start.AppStart.Starten();
			Berechnungsschritt Schritt(decimal y, decimal? z)
			{
				var schritt = new Berechnungsschritt();
				schritt.Werte.P1 = "5";
				(schritt.Werte.Y, schritt.Werte.X, schritt.Werte.Z) = (y, 5700000m, z);
				return schritt;
			}
			foreach (var folge in new[] { new[] { Schritt(32500000m, null), Schritt(32500002m, 101.5m) }, new[] { Schritt(32500000m, 101.5m), Schritt(32500002m, null) } })
			{
				var mittelung = s.AufUi(() => new FormularPunkteMitteln(folge.ToList(), null, null)._Mittelung);
				Assert.Equal((32500001m, 101.5m), (mittelung.MittelY, mittelung.MittelZ));
			}
		}
	}
}
