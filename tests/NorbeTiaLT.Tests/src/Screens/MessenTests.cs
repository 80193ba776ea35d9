using System;
using System.Linq;
using System.Threading.Tasks;
using NorbeTia.Datenbank.Projekt;
using NorbeTiaLT.Formular.Messen;
using NorbeTiaLT.Klassen;
using Xunit;

namespace NorbeTiaLT.Tests.Screens
{
	[Collection("Xamarin.Forms headless")]
	public class MessenTests
	{
		// The receiver stand-in's position (51.5123 N, 7.4652 E) in UTM zone 32, as the skyplot shows it.
		const double Rechts = 32393496.860, Hoch = 5707913.766;
		static readonly System.Globalization.CultureInfo Deutsch = new System.Globalization.CultureInfo("de-DE");

		[Fact]
		public void Punkt_messen_bearbeiten_und_speichern()
		{
			Schirm.MitEmpfänger("scr-messen", "Messen", (s, empfaenger) =>
			{
				s.AufUi(() => Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.Messung_automatisch_beenden_Epochen = 4);
				Schirm.SymbolcodeAufBeidenReitern(s);

				// the point page as the map's point popup opens it; its measuring (frmGPSMessung, 4 epochs)
				var seite = s.AufUi(() => new FormularPunktBearbeitenEigenesFenster());
				Task<bool> dialog = s.AufUi(() => seite.ShowDialogAsync());
				s.Bis("Punktnummer");
				Task messung = s.AufUi(() => seite.MessungStartenAsync());
				s.Bis("Messung läuft");
				Schirm.Bis(() => messung.IsCompleted);
				Assert.Contains("FIX 4 EP", s.Bis("FIX 4 EP"));

				var (punkt, lage, höhe) = Gespeichert(s, "1");
				Assert.Equal(Rechts, (double)lage.Y, 0.01);
				Assert.Equal(Hoch, (double)lage.X, 0.01);
				Schritt(s, seite, out decimal gnssZ);
				Assert.Equal(gnssZ - (decimal)Höhenoffset(s) - 2.0m, höhe.Z, 3);

				// the Info toolbar item shows the measured step (frmPunktinformation): position and epochs
				string info = s.Tippe("tap {[Menü] Info}");
				string Wert(string name) => info.Split('\n').SkipWhile(z => !z.EndsWith(": " + name)).Skip(1).First().Split(':').Last().Trim();
				Assert.Equal(Rechts, double.Parse(Wert("Y"), Deutsch), 0.01);
				Assert.Equal(Hoch, double.Parse(Wert("X"), Deutsch), 0.01);
				Assert.Equal("4", Wert("Epochen"));
				s.Tippe("back");
				s.Bis("Punktnummer");

				// edited: number (typed), point code, antenna height; saved as the popup does after the page
				s.Tippe("tap " + (s.Nr("Punktnummer") + 2));
				s.Bis("Wählen Sie die nächste Punktnummer");
				s.Tippe("tap {manuell}");
				s.Tippe("answer 4711");
				s.Bis("4711");
				s.Tippe("tap " + (s.Nr("keine Bemerkung") + 1));
				s.Bis("Grenzpunkt");
				s.Tippe("tap {Grenzpunkt}");
				s.Tippe("tap {sonstige Eigenschaften}");
				s.Tippe("tap {Antennenhöhe}");
				s.Tippe("text 2 1,5");
				s.Tippe("tap {icon_haken_hell}");
				Assert.Contains("Antennenhöhe | 1,5 m", s.Bis("sonstige Eigenschaften"));
				s.Tippe("back");
				s.Tippe("back");
				Assert.False(s.Warte(() => dialog));
				s.Warte(async () => { await seite.SpeichernAsync(); return true; });

				Assert.Null(Gespeichert(s, "1").Item1);
				(punkt, lage, höhe) = Gespeichert(s, "4711");
				Assert.Equal(Rechts, (double)lage.Y, 0.01);
				Assert.Equal(gnssZ - (decimal)Höhenoffset(s) - 1.5m, höhe.Z, 3);
				var werte = Schritt(s, seite, out _);
				Assert.Equal((1.5m, "4711", "1000"), (werte.GNSS_AH.Value, werte.P1, werte.SY));
				Assert.Equal("1000", punkt.SY);

				// without the receiver the UI thread comes to rest: the measuring page's level bubble stopped redrawing
				// when the page closed (slip: its 60 Hz timer ran on for good, in every later session of the process)
				s.Warte(async () => { await App.Instance.GNSSAntenne.AntenneTrennenAsync(); return true; });
				var uhr = System.Diagnostics.Stopwatch.StartNew();
				s.AufRuheWarten();
				Assert.True(uhr.Elapsed.TotalSeconds < 10, "UI-Thread kommt nicht zur Ruhe");
			});
		}

		static double Höhenoffset(AndroidHost.Sitzung s) => s.AufUi(() => Projektmanager.Instanz.Einstellung.Globalparameter.GNSS.Höhenoffset);

		static BerechnungsschrittWerte Schritt(AndroidHost.Sitzung s, FormularPunktBearbeitenEigenesFenster seite, out decimal gnssZ)
		{
			var werte = s.AufUi(() => seite.Schritt.Werte);
			gnssZ = Convert.ToDecimal(werte.GNSS_Z);
			return werte;
		}

		/// <summary>The point of this number as stored in the project: point, its NEU position and height.</summary>
		internal static (Punkt, Lage, Hoehe) Gespeichert(AndroidHost.Sitzung s, string pnr) => s.Warte(async () =>
		{
			var p = Projektmanager.Instanz.AktivesProjekt;
			Punkt punkt = await p.Punkte.GetAsync(pnr);
			if (punkt == null) return (null, null, null);
			return (punkt, (await p.Lagen.Get(punkt)).Single(l => l.ALT == 0), (await p.Hoehen.GetAsync(punkt)).Single(h => h.ALT == 0));
		});
	}
}
