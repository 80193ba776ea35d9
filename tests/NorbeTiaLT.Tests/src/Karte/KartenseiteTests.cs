using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NorbeTia.Datenbank.Projekt;
using NorbeTiaLT.KartenZeichnen;
using NorbeTiaLT.KartenZeichnen.WMS;
using NorbeTiaLT.Klassen;
using NorbeTiaLT.Tests.Start;
using static NorbeTiaLT.Tests.Start.AppStart;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace NorbeTiaLT.Tests.Karte
{
	/// <summary>The map page on an active project, as the antenna page opens it (route "karte").</summary>
	[Collection("Xamarin.Forms headless")]
	public class KartenseiteTests
	{
		/// <summary>Active project with one stored point at Y (easting) / X (northing); returns its step.</summary>
		internal static Berechnungsschritt ProjektMitPunkt(AndroidHost.Sitzung sitzung, string pnr, decimal y, decimal x)
		{
			return sitzung.Ausführen(async () =>
			{
				var prj = await Projektmanager.Instanz.ErstelleNeuesProjektAsync("Karte-" + Guid.NewGuid().ToString("N"));
				await Projektmanager.Instanz.SetAktivesProjektAsync(prj);
				var schritt = await Projektmanager.Instanz.GetNächsterBerechnungsschrittAsync(Typdefinitionen_BS.Messung, "", "", "", "");
				schritt.Werte.P1 = pnr;
				schritt.Werte.Y = y;
				schritt.Werte.X = x;
				schritt.Werte.Z = 100m;
				await Projektmanager.Instanz.UpsertBerechnungsschrittAsync(schritt, true);
				return schritt;
			});
		}

		internal static void KarteZeigen(AndroidHost.Sitzung sitzung)
		{
			sitzung.Ausführen(async () => { await Shell.Current.GoToAsync("karte"); return true; });
			// the page zooms to the last object a moment after it appears
			Assert.True(SpinWait.SpinUntil(() => !sitzung.AufUi(() => GsTouchCanvasView.Current.Matrix.IsIdentity), 10000));
			sitzung.AufRuheWarten();
		}

		/// <summary>The canvas as the text screen's `shot` saves it.</summary>
		internal static SKBitmap Bild(AndroidHost.Sitzung sitzung)
		{
			string datei = Path.Combine(Path.GetTempPath(), "karte-" + Guid.NewGuid().ToString("N") + ".png");
			sitzung.AufUi(() => { GsTouchCanvasView.Current.SaveAsPng(datei); return true; });
			var bild = SKBitmap.Decode(datei);
			return bild;
		}

		internal static SKPoint Pixel(AndroidHost.Sitzung sitzung, decimal y, decimal x)
		{
			return sitzung.AufUi(() => GsTouchCanvasView.Current.Matrix.MapPoint(GrafikAnzeige.GetGrafikKoordinate(x, y)));
		}

		// empty map: cleared (transparent; the view's white background shows through) or white
		internal static bool Leer(SKColor c) => c.Alpha == 0 || (c.Red > 240 && c.Green > 240 && c.Blue > 240);

		[Fact]
		public void Karte_zeichnet_die_Punkte_des_Projekts_mit_und_ohne_Hintergrundkarte()
		{
			using var sitzung = AppStart.Starten();
			ProjektMitPunkt(sitzung, "7001", 32500010.5m, 5710010.25m);
			KarteZeigen(sitzung);

			string schirm = sitzung.Bildschirm();
			Assert.Contains("== Karte ==", schirm);
			// the measuring panel below the map
			Assert.Contains("[Knopf] messen", schirm);

			var p = Pixel(sitzung, 32500010.5m, 5710010.25m);
			using (var bild = Bild(sitzung))
			{
				Assert.InRange(p.X, 2, bild.Width - 3);
				Assert.InRange(p.Y, 2, bild.Height - 3);
				Assert.False(Leer(bild.GetPixel((int)p.X, (int)p.Y)));
				Assert.True(Leer(bild.GetPixel(2, bild.Height / 2)));
			}

			// background map from the WMS of the setting, chosen with the page's button, then none again
			using var server = new WmsServer.WmsServer(0);
			WmsDienst.Server = server.Adresse;
			Hintergrund(sitzung, "BRD basemap.de Web Raster");
			// the map is drawn when the picture has come (the page redraws then)
			Assert.True(BisBild(sitzung, bild => !Leer(bild.GetPixel(2, bild.Height / 2))));
			Assert.Single(server.GetMapAnfragen);

			Hintergrund(sitzung, "Keine");
			Assert.True(BisBild(sitzung, bild => Leer(bild.GetPixel(2, bild.Height / 2)) && !Leer(bild.GetPixel((int)p.X, (int)p.Y))));
		}

		/// <summary>
		/// The text screen's `shot` on the map page writes a PNG of the map showing the project's point and the GPS
		/// marker (blue centre) where the antenna's last epoch puts it.
		/// </summary>
		[Fact]
		public void Shot_zeigt_Punkt_und_Positionsmarke()
		{
			using var sitzung = AppStart.Starten();
			ProjektMitPunkt(sitzung, "7101", 32500000m, 5710000m);
			var antenne = WerkzeugeTests.Antenne(sitzung);
			KarteZeigen(sitzung);
			// 6 m east of the point
			antenne.GPSHandler.FireEpochenAbschluss(WerkzeugeTests.Epoche(5710000, 32500006));
			sitzung.AufRuheWarten();

			Assert.Null(sitzung.Eingabe("shot"));
			string datei = sitzung.Bildschirm().Split('\n').Select(z => z.Trim()).Where(z => z.StartsWith("> Bild gespeichert: ")).Last().Substring(20);
			Assert.Contains("FormularKarte", datei);
			using var bild = SKBitmap.Decode(datei);
			var punkt = Pixel(sitzung, 32500000m, 5710000m);
			var marke = Pixel(sitzung, 32500006m, 5710000m);
			Assert.InRange(marke.X, 2, bild.Width - 3);
			Assert.False(Leer(bild.GetPixel((int)punkt.X, (int)punkt.Y)));
			var mitte = bild.GetPixel((int)marke.X, (int)marke.Y);
			Assert.True(mitte.Blue > mitte.Red + 40 && mitte.Blue > mitte.Green + 40, mitte.ToString());
			// halfway between them: empty map
			Assert.True(Leer(bild.GetPixel((int)(punkt.X + marke.X) / 2, (int)(punkt.Y + marke.Y) / 2 + 30)));
		}

		/// <summary>Chooses the background map with the page's button.</summary>
		static void Hintergrund(AndroidHost.Sitzung sitzung, string dienst)
		{
			sitzung.Eingabe("tap " + Nummer(sitzung.Bildschirm(), "Hintergrund"));
			Assert.True(SpinWait.SpinUntil(() => sitzung.Bildschirm().Contains("Hintergrundkarte"), 10000));
			sitzung.Eingabe("answer " + dienst);
		}

		/// <summary>Waits until the canvas' picture fulfils the condition (the page draws asynchronously).</summary>
		internal static bool BisBild(AndroidHost.Sitzung sitzung, Func<SKBitmap, bool> bedingung)
		{
			return SpinWait.SpinUntil(() =>
			{
				Thread.Sleep(100);
				using var bild = Bild(sitzung);
				return bedingung(bild);
			}, 15000);
		}
	}
}
