using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NorbeTiaLT.KartenZeichnen;
using NorbeTiaLT.KartenZeichnen.Objekte;
using NorbeTiaLT.KartenZeichnen.Werkzeuge.Bogenschnitt;
using NorbeTiaLT.KartenZeichnen.Werkzeuge.Linienerfassung;
using NorbeTiaLT.KartenZeichnen.Werkzeuge.Punkteingabe;
using NorbeTiaLT.Klassen;
using NorbeTiaLT.Tests.Start;
using static NorbeTiaLT.Tests.Start.AppStart;
using static NorbeTiaLT.Tests.Karte.KartenseiteTests;
using Xunit;

namespace NorbeTiaLT.Tests.Karte
{
	/// <summary>The map's tools on an active project with the map page shown, through the tools' own classes.</summary>
	[Collection("Xamarin.Forms headless")]
	public class WerkzeugeTests
	{
		/// <summary>
		/// Arc intersection: two points 10 m apart, a distance from each; the target lies on both circles whose
		/// radii are distance + object Ø/2 + laser offset (signed), at the mean height of the two points.
		/// </summary>
		[Fact]
		public void Bogenschnitt_berechnet_das_Ziel_aus_zwei_Strecken()
		{
			using var sitzung = AppStart.Starten();
			ProjektMitPunkt(sitzung, "8001", 32500000m, 5710000m);
			KarteZeigen(sitzung);

			var b = sitzung.AufUi(() =>
			{
				var r = new BogenschnittBerechnung();
				r.Punkt1 = new NorbeTiaLT.Mathe.Punkt(5710000m, 32500000m) { Z = 100 };
				r.Punkt2 = new NorbeTiaLT.Mathe.Punkt(5710000m, 32500010m) { Z = 102 };
				r.ObjektDurchmesser = 0.2;
				r.Strecke1 = 7;
				r.Strecke2 = 7;
				return r;
			});

			double radius = 7 + 0.1 + Projektmanager.Instanz.Einstellung.Globalparameter.LaserDistanzer.Offset;
			var ziel = b.Ergebnis.ZielPunkt;
			Assert.False(b.Ergebnis.WarnungFehler, b.Ergebnis.Meldung);
			Assert.Equal(radius, Math.Sqrt(Math.Pow(ziel.X - 5710000, 2) + Math.Pow(ziel.Y - 32500000, 2)), 3);
			Assert.Equal(radius, Math.Sqrt(Math.Pow(ziel.X - 5710000, 2) + Math.Pow(ziel.Y - 32500010, 2)), 3);
			Assert.Equal(101, ziel.Z, 3);

			// slip: a measurement that gives no result (no antenna here) is no longer dereferenced
			Assert.False(sitzung.Ausführen(() => b.Punkt1MessenAsync()));
			Assert.Null(b.Messergebnis);
			Assert.Equal(5710000, b.Punkt1.X, 3);
		}

		/// <summary>
		/// Line sketch: the points tapped become segments, saved as a graphic object of the project and loaded back
		/// when the map is built; slip: a one-point sketch is saved with its point and loads again.
		/// </summary>
		[Fact]
		public void Linienskizze_wird_gespeichert_und_geladen()
		{
			using var sitzung = AppStart.Starten();
			ProjektMitPunkt(sitzung, "9001", 32500000m, 5710000m);
			KarteZeigen(sitzung);
			var (ganz, eins) = sitzung.Ausführen(async () =>
			{
				var pm = Projektmanager.Instanz;
				foreach (var (pnr, y, x) in new[] { ("9002", 32500030m, 5710000m), ("9003", 32500030m, 5710040m) })
				{
					var s = await pm.GetNächsterBerechnungsschrittAsync(NorbeTia.Datenbank.Projekt.Typdefinitionen_BS.Messung, "", "", "", "");
					s.Werte.P1 = pnr; s.Werte.Y = y; s.Werte.X = x; s.Werte.Z = 100m;
					await pm.UpsertBerechnungsschrittAsync(s, true);
				}
				var skizze = new GrafikBasisLinienSkizze { Bezeichnung = "Zaun" };
				foreach (var pnr in new[] { "9001", "9002", "9003" })
					skizze.AddLinienPunkt(await pm.AktivesProjekt.Punkte.GetAsync(pnr));
				await skizze.SpeichernAsync();
				var einzeln = new GrafikBasisLinienSkizze { Bezeichnung = "Baum" };
				einzeln.AddLinienPunkt(await pm.AktivesProjekt.Punkte.GetAsync("9001"));
				await einzeln.SpeichernAsync();

				await pm.GrafikAnzeige.GrafikAufbauenAsync();
				var skizzen = pm.GrafikAnzeige.GrafikObjekte.OfType<GrafikBasisLinienSkizze>().ToList();
				return (skizzen.Single(x => x.ID == skizze.ID), skizzen.Single(x => x.ID == einzeln.ID));
			});

			Assert.Equal("Zaun", ganz.Bezeichnung);
			Assert.Equal(2, ganz.Segemente.Count);
			Assert.Equal(70, ganz.GetUmfang(), 2);
			Assert.Equal("9003", ganz.Segemente[1].P2.PNR);
			var segment = Assert.Single(eins.Segemente);
			Assert.Equal("9001", segment.P1.PNR);
			Assert.Null(segment.P2);
		}

		/// <summary>
		/// Manual point entry: number, Y, X, Z typed into the tool's page and saved; slip: the earlier position of the
		/// same number becomes outdated, the new one stays current.
		/// </summary>
		[Fact]
		public void Punkteingabe_speichert_den_Punkt_und_setzt_nur_den_alten_veraltet()
		{
			using var sitzung = AppStart.Starten();
			// an earlier point of that number without a step (entered or imported before; a measured step of the
			// same number would lead to the averaging page instead)
			var schritt = ProjektMitPunkt(sitzung, "6001", 32500000m, 5710000m);
			sitzung.Ausführen(async () => { await Projektmanager.Instanz.AktivesProjekt.Berechnungsschritte.DeleteAsync(schritt); return true; });
			KarteZeigen(sitzung);
			sitzung.AufUi(() => FormularKarte.Current.NächsterBerechnungsschritt.Werte.P1 = "6001");
			sitzung.Ausführen(() => WerkzeugPunkteingabe.Current.StartAsync());

			string schirm = sitzung.Bildschirm();
			Assert.Contains("== Neuer Punkt ==", schirm);
			var editoren = schirm.Split('\n').Where(z => z.Contains("[Text]")).Select(z => int.Parse(z.Substring(0, z.IndexOf(':')).Trim())).ToList();
			Assert.Equal(3, editoren.Count);
			sitzung.Eingabe($"text {editoren[0]} 32500020");
			sitzung.Eingabe($"text {editoren[1]} 5710030");
			sitzung.Eingabe($"text {editoren[2]} 101");
			sitzung.Eingabe("tap " + Nummer(schirm, "icon_haken"));

			var lagen = sitzung.Ausführen(async () => (await Projektmanager.Instanz.AktivesProjekt.Punkte.GetAsync("6001")).Lagen);
			var neu = Assert.Single(lagen, l => l.ALT == 0);
			Assert.Equal(32500020m, neu.Y);
			Assert.Equal(5710030m, neu.X);
			var alt = Assert.Single(lagen, l => l.ALT == 1);
			Assert.Equal(32500000m, alt.Y);
		}
			/// <summary>
		/// The tool menu of the measuring panel (its tape measure button): the point lists and the project photos open
		/// their pages, the measurement overview switches the map's point display and shows its factor.
		/// </summary>
		[Fact]
		public void Werkzeugmenü_öffnet_Listen_Fotos_und_Messungsübersicht()
		{
			using var sitzung = AppStart.Starten();
			ProjektMitPunkt(sitzung, "5001", 32500000m, 5710000m);
			KarteZeigen(sitzung);

			string Wählen(string werkzeug)
			{
				string karte = sitzung.Bildschirm();
				// the tape measure button is the one after "messen" (an icon without text)
				sitzung.Eingabe("tap " + (Nummer(karte, "[Knopf] messen") + 1));
				// the menu (GsActionSheet) lists the tools as buttons
				sitzung.Eingabe("tap " + Nummer(sitzung.Bildschirm(), "[Knopf] " + werkzeug));
				return sitzung.Bildschirm();
			}

			Assert.Contains("== NEU-Punkte ==", Wählen("Liste Neupunkte"));
			sitzung.Eingabe("back");
			Assert.Contains("== Absteckung ==", Wählen("Liste Altpunkte / Absteckung"));
			sitzung.Eingabe("back");
			// the photo gallery starts with the camera (the text screen asks for a picture file); cancelled
			Assert.Contains("Foto aufnehmen", Wählen("Projekt-Fotos"));
			for (int i = 0; i < 3 && !sitzung.Bildschirm().Contains("== Karte =="); i++)
				sitzung.Eingabe("back");

			string übersicht = Wählen("Messungsübersicht");
			Assert.Contains("Skalierungsfaktor", übersicht);
			Assert.Equal(PunktAnzeigeOptionen.ePunktAnzeigeArt.Messungsübersicht, sitzung.AufUi(() => Projektmanager.Instanz.GrafikAnzeige.PunktAnzeigeOptionen.PunktAnzeigeArt));
			// back to the measuring panel: standard display again
			sitzung.AufUi(() => { FormularKarte.Current.WerkzeugZeigen(typeof(NorbeTiaLT.KartenZeichnen.Werkzeuge.PunktMessen.KartenWerkzeugNächsterBerechnungsschrittMessung)); return true; });
			Assert.Equal(PunktAnzeigeOptionen.ePunktAnzeigeArt.Standard, sitzung.AufUi(() => Projektmanager.Instanz.GrafikAnzeige.PunktAnzeigeOptionen.PunktAnzeigeArt));
		}

		/// <summary>Slip: a line without a "Linienstärke" property is drawn 0.25 wide (it was a hairline).</summary>
		[Fact]
		public void Linie_ohne_Linienstärke_hat_die_Vorgabe()
		{
			using var sitzung = AppStart.Starten();
			var linie = sitzung.AufUi(() => new NorbeTiaLT.KartenZeichnen.Objekte.GrafikLinie(new NorbeTia.Datenbank.Projekt.GrafikObjekt
			{
				GEOMETRIE = 2,
				lstKoordinaten = { new NorbeTia.Datenbank.Projekt.Grafikkoordinate { X = 5710000m, Y = 32500000m }, new NorbeTia.Datenbank.Projekt.Grafikkoordinate { X = 5710010m, Y = 32500000m } }
			}));
			Assert.Equal(0.25f, linie.Linienstärke);
		}
			/// <summary>
		/// Live point stake-out: each epoch of the antenna gives the offsets across and along (Y, X) and the distance to
		/// the chosen point; the map's position marker follows the epochs.
		/// </summary>
		[Fact]
		public void Punktabsteckung_zeigt_Ablage_und_Positionsmarke_folgt_den_Epochen()
		{
			using var sitzung = AppStart.Starten();
			ProjektMitPunkt(sitzung, "4001", 32500000m, 5710000m);
			var antenne = Antenne(sitzung);
			KarteZeigen(sitzung);
			sitzung.Ausführen(async () =>
			{
				FormularKarte.Current.PunktAbstecken(await Projektmanager.Instanz.AktivesProjekt.Punkte.GetAsync("4001"));
				await Task.Delay(300);
				return true;
			});

			// 3 m west and 4 m south of the point
			antenne.GPSHandler.FireEpochenAbschluss(Epoche(5709996, 32499997));
			sitzung.AufRuheWarten();

			string schirm = sitzung.Bildschirm();
			// ΔQ, ΔL and the distance, in the app's culture
			foreach (var wert in new[] { 3.0, 4.0, 5.0 })
				Assert.Contains(sitzung.AufUi(() => wert.ToString("0.000")), schirm);
			Assert.Equal(GrafikAnzeige.GetGrafikKoordinate(5709996m, 32499997m), sitzung.AufUi(() => Projektmanager.Instanz.GrafikAnzeige.AktuellePosition.Schwerpunkt));
		}
			/// <summary>
		/// An antenna as the antenna page hands it over (not connected: the test hands the epochs in); the drivers'
		/// shared GPSHandler.Current is given back at once (the driver tests use it).
		/// </summary>
		internal static NorbeTia.Treiber.GNSS.BTNMEA Antenne(AndroidHost.Sitzung sitzung)
		{
			var vorher = NorbeTia.Treiber.NMEA.GPSHandler.Current;
			return sitzung.AufUi(() =>
			{
				var a = new NorbeTia.Treiber.GNSS.BTNMEA(new NorbeTia.Treiber.TCP("127.0.0.1:1", null));
				Interlocked.CompareExchange(ref NorbeTia.Treiber.NMEA.GPSHandler.Current, vorher, a.GPSHandler);
				App.Instance.GNSSAntenne = a;
				return a;
			});
		}

		internal static NorbeTia.Treiber.NMEA.EpochenAbschluss Epoche(double x, double y) =>
			new NorbeTia.Treiber.NMEA.EpochenAbschluss { UtmKoordinate = new NorbeTia.Treiber.NMEA.EpochenAbschluss.EpochenUtmKoordinate3D(x, y, 100) };

		/// <summary>
		/// Live line stake-out of a sketch's first segment: each epoch gives the distances from the foot point to the
		/// line's start and end and the distance to the foot point.
		/// </summary>
		[Fact]
		public void Linienabsteckung_zeigt_Abstände_zum_Lotfußpunkt()
		{
			using var sitzung = AppStart.Starten();
			ProjektMitPunkt(sitzung, "9101", 32500000m, 5710000m);
			var antenne = Antenne(sitzung);
			KarteZeigen(sitzung);
			sitzung.Ausführen(async () =>
			{
				var pm = Projektmanager.Instanz;
				var s = await pm.GetNächsterBerechnungsschrittAsync(NorbeTia.Datenbank.Projekt.Typdefinitionen_BS.Messung, "", "", "", "");
				s.Werte.P1 = "9102"; s.Werte.Y = 32500020m; s.Werte.X = 5710000m; s.Werte.Z = 100m;
				await pm.UpsertBerechnungsschrittAsync(s, true);
				var skizze = new GrafikBasisLinienSkizze { Bezeichnung = "Bordstein" };
				skizze.AddLinienPunkt(await pm.AktivesProjekt.Punkte.GetAsync("9101"));
				skizze.AddLinienPunkt(await pm.AktivesProjekt.Punkte.GetAsync("9102"));
				FormularKarte.Current.LinieAbstecken(skizze);
				await Task.Delay(300);
				return true;
			});

			// 5 m along the line, 3 m beside it
			antenne.GPSHandler.FireEpochenAbschluss(Epoche(5710003, 32500005));
			sitzung.AufRuheWarten();

			string schirm = sitzung.Bildschirm();
			foreach (var wert in new[] { 5.0, 15.0, 3.0 })
				Assert.Contains(sitzung.AufUi(() => wert.ToString("0.000")), schirm);
		}

		/// <summary>
		/// Tree capture: the arc intersection to the trunk's centre (trunk Ø), and the tree's attributes for the
		/// remark template and the attribute fields.
		/// </summary>
		[Fact]
		public void Baumerfassung_berechnet_Stammmitte_und_Sachdaten()
		{
			using var sitzung = AppStart.Starten();
			var b = sitzung.AufUi(() =>
			{
				var r = new NorbeTiaLT.KartenZeichnen.Werkzeuge.Baumerfassung.BaumerfassungBerechnung();
				r.Punkt1 = new NorbeTiaLT.Mathe.Punkt(5710000m, 32500000m);
				r.Punkt2 = new NorbeTiaLT.Mathe.Punkt(5710000m, 32500010m);
				r.ObjektDurchmesser = 0.4;
				r.Strecke1 = 6.9;
				r.Strecke2 = 6.9;
				r.KroneDurchmesser = 6;
				r.Baumhöhe = 12.5;
				r.Baumart = "Linde";
				return r;
			});

			double radius = 6.9 + 0.2 + Projektmanager.Instanz.Einstellung.Globalparameter.LaserDistanzer.Offset;
			var ziel = b.Ergebnis.ZielPunkt;
			Assert.False(b.Ergebnis.WarnungFehler, b.Ergebnis.Meldung);
			Assert.Equal(radius, Math.Sqrt(Math.Pow(ziel.X - 5710000, 2) + Math.Pow(ziel.Y - 32500000, 2)), 3);
			Assert.Equal(32500005, ziel.Y, 3);
			Assert.Equal("Linde Ø0,40 Krone 6,00 H 12,50", b.SachdatenFeldBemerkung("@Baumart Ø@Stamm Krone @Krone H @Höhe"));
			Assert.Contains(new System.Collections.Generic.KeyValuePair<string, string>("Traufe", ""), b.ErstelleSachdatenFelder());
		}
			/// <summary>
		/// Slip: a point symbol rendered as icon (lists, buttons) fills a square bitmap, centred on its shorter axis (a
		/// wide symbol got a bitmap twice as high with the symbol in its upper half).
		/// </summary>
		[Fact]
		public void Symbolbild_ist_quadratisch_und_zentriert()
		{
			using var sitzung = AppStart.Starten();
			// a symbol twice as wide as high
			using var bild = Symbolbild(sitzung,
				"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"40\" height=\"20\" viewBox=\"0 0 40 20\"><rect x=\"0\" y=\"0\" width=\"40\" height=\"20\" fill=\"#ff0000\"/></svg>");

			Assert.Equal(bild.Width, bild.Height);
			int oben = bild.Height, unten = -1, links = bild.Width, rechts = -1;
			for (int x = 0; x < bild.Width; x++)
				for (int y = 0; y < bild.Height; y++)
					if (bild.GetPixel(x, y).Alpha > 0)
					{
						oben = Math.Min(oben, y); unten = Math.Max(unten, y); links = Math.Min(links, x); rechts = Math.Max(rechts, x);
					}
			Assert.True(unten >= 0);
			Assert.InRange(oben - (bild.Height - 1 - unten), -2, 2);
			Assert.InRange(links - (bild.Width - 1 - rechts), -2, 2);
		}

		/// <summary>The symbol from a settings file store, as the app keeps its symbols, rendered as a 48 px icon.</summary>
		static SkiaSharp.SKBitmap Symbolbild(AndroidHost.Sitzung sitzung, string svg)
		{
			using var db = new LiteDB.LiteDatabase(new System.IO.MemoryStream());
			var ablage = new IXRITRA.Funktionen.Kompatibilitaet.Datenbank.LiteDb.FileStorage.GsFileStorage(db.FileStorage);
			var datei = ablage.UploadAsync("/Symbole/9999.svg", System.Text.Encoding.UTF8.GetBytes(svg)).GetAwaiter().GetResult();
			var symbol = sitzung.Ausführen(() => GrafikSymbol.StartLoadAsync(datei));
			var quelle = (Xamarin.Forms.StreamImageSource)sitzung.AufUi(() => symbol.getAsImageSource(48));
			using var strom = quelle.Stream(CancellationToken.None).GetAwaiter().GetResult();
			return SkiaSharp.SKBitmap.Decode(strom);
		}

		/// <summary>
		/// Invisible parts are dropped, but an element of a class keeps it after another element of that class had its
		/// own style, and a group without fill keeps its children that have their own.
		/// </summary>
		[Fact]
		public void Symbol_behaelt_Klassenstil_und_Gruppe_mit_eigenem_Fuellen()
		{
			using var sitzung = AppStart.Starten();
			using var bild = Symbolbild(sitzung,
				"<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"30\" height=\"30\" viewBox=\"0 0 30 30\"><style>.a{fill:#ff0000}</style>" +
				"<rect class=\"a\" style=\"fill:none;stroke:none\" x=\"0\" y=\"0\" width=\"30\" height=\"10\"/>" +
				"<rect class=\"a\" x=\"0\" y=\"10\" width=\"30\" height=\"10\"/>" +
				"<g style=\"fill:none;stroke:none\"><rect style=\"fill:#00ff00\" x=\"0\" y=\"20\" width=\"30\" height=\"10\"/></g></svg>");
			// each band a third of the picture
			int n = bild.Width * bild.Height;
			int Zählen(Func<SkiaSharp.SKColor, bool> farbe) => Enumerable.Range(0, n).Count(i => farbe(bild.GetPixel(i % bild.Width, i / bild.Width)));
			Assert.InRange(Zählen(c => c.Red > 200 && c.Green < 50), n / 4, n / 2);
			Assert.InRange(Zählen(c => c.Green > 200 && c.Red < 50), n / 4, n / 2);
		}

		/// <summary>A symbol's style as usually written, with spaces after the semicolons and a unit on the width.</summary>
		[Fact]
		public void Symbolstil_mit_Leerzeichen_und_Einheit_wird_gelesen()
		{
			var stil = NorbeTiaLT.KartenZeichnen.Objekte.SVG.CSS.Parse("fill:none; stroke:none; stroke-width: 2px");
			Assert.True(stil.TryGetValue("stroke", out string strich));
			Assert.Equal("none", strich);
			Assert.True(stil.TryGetValue("stroke-width", out string breite));
			Assert.Equal("2", breite);
		}

		/// <summary>Sketch segments read one after the other from one document, as a list.</summary>
		[Fact]
		public void Skizzensegmente_einer_Liste_werden_je_fuer_sich_gelesen()
		{
			var opt = new System.Text.Json.JsonSerializerOptions();
			opt.Converters.Add(new SkizzenLinienSegmentJsonConverter());
			var segmente = System.Text.Json.JsonSerializer.Deserialize<System.Collections.Generic.List<SkizzenLinienSegment>>("[{\"P1ID\":1,\"P2ID\":2},{\"P1ID\":3}]", opt);
			Assert.Equal(new[] { 1, 3 }, segmente.Select(s => s.P1.ID));
			Assert.Null(segmente[1].P2);
		}
	}
}
