using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NorbeTia.Datenbank.Projekt;
using NorbeTiaLT.Formular.Foto;
using NorbeTiaLT.Klassen;
using NorbeTiaLT.Tests.Start;
using SkiaSharp;
using Xamarin.Forms;
using Xunit;

namespace NorbeTiaLT.Tests.Daten
{
	// The photo gallery of a step: "aufnehmen" takes pictures through the camera (MediaPicker stand-in: a
	// picture file named on the text screen) until none is given; each is stored as a Blob of the step,
	// shown, shared and deleted.
	[Collection("Xamarin.Forms headless")]
	public class FotoTests
	{
		static string Bild(SKColor farbe)
		{
			string pfad = Path.Combine(Path.GetTempPath(), "nt-foto-" + Guid.NewGuid().ToString("N") + ".jpg");
			using var bmp = new SKBitmap(64, 48);
			using (var c = new SKCanvas(bmp)) c.Clear(farbe);
			using var data = bmp.Encode(SKEncodedImageFormat.Jpeg, 80);
			File.WriteAllBytes(pfad, data.ToArray());
			return pfad;
		}

		[Fact]
		public void Galerie_des_Schritts_nimmt_auf_teilt_und_loescht()
		{
			using var sitzung = AppStart.Starten();
			Berechnungsschritt schritt = GalerieÖffnen(sitzung, "4711");
			// an empty gallery starts the camera at once
			Assert.Contains("Foto aufnehmen", sitzung.Bildschirm());
			sitzung.Eingabe("answer " + Bild(SKColors.Orange));
			sitzung.Eingabe("answer " + Bild(SKColors.Blue));
			Assert.Contains("Foto aufnehmen", sitzung.Bildschirm());
			sitzung.Eingabe("answer");

			var fotos = sitzung.Ausführen(() => Projektmanager.Instanz.AktivesProjekt.Blobs.Get(schritt));
			Assert.Equal(2, fotos.Count);
			Assert.All(fotos, b => Assert.Equal(Blob.eType.Foto, b.TYP));
			Assert.Equal(2, sitzung.AufUi(() => ((CarouselPage)Shell.Current.CurrentPage).Children.Count));
			// each photo once (the first start's camera session loaded them twice)
			Assert.Contains("== Foto - 1 / 2 ==", sitzung.Bildschirm());

			// the second photo shown (swiped on a device) and shared
			sitzung.Eingabe("tap " + AppStart.Nummer(sitzung.Bildschirm(), "[Seite] 2"));
			Assert.Contains("== Foto - 2 / 2 ==", sitzung.Bildschirm());
			sitzung.Eingabe("tap 2");
			string geteilt = sitzung.Bildschirm().Split('\n').First(z => z.StartsWith("> Teilen: 4711: ")).Substring(16).Trim();
			Assert.Equal(sitzung.AufUi(() => ((Blob)((CarouselPage)Shell.Current.CurrentPage).Children[1].BindingContext).Data), File.ReadAllBytes(geteilt));

			sitzung.Eingabe("tap 3");
			sitzung.Eingabe("answer 1");
			Assert.Single(sitzung.Ausführen(() => Projektmanager.Instanz.AktivesProjekt.Blobs.Get(schritt)));
		}

		/// <summary>A new project with one measured step PNR, its photo gallery opened.</summary>
		private static Berechnungsschritt GalerieÖffnen(AndroidHost.Sitzung sitzung, string pnr)
		{
			string name = "foto" + Guid.NewGuid().ToString("N").Substring(0, 6);
			return sitzung.Ausführen(async () =>
			{
				Projekt p = await Projektmanager.Instanz.ErstelleNeuesProjektAsync(name);
				await Projektmanager.Instanz.SetAktivesProjektAsync(p);
				var s = new Berechnungsschritt { BERECHNUNG_ID = Projektmanager.Instanz.AktiveBerechnung.ID, TYP = Typdefinitionen_BS.Messung };
				s.Werte.P1 = pnr;
				await p.Berechnungsschritte.InsertAsync(s);
				await Shell.Current.Navigation.PushAsync(new FormularGalerie(s), false);
				return s;
			});
		}

		/// <summary>The camera cancelled at once leaves the gallery empty ("Foto - 0 / 0"); "senden" has nothing to share and keeps it open.</summary>
		[Fact]
		public void Leere_Galerie_sendet_nichts()
		{
			using var sitzung = AppStart.Starten();
			GalerieÖffnen(sitzung, "4712");
			sitzung.Eingabe("answer");
			Assert.Contains("== Foto - 0 / 0 ==", sitzung.Bildschirm());

			sitzung.Eingabe("tap " + AppStart.Nummer(sitzung.Bildschirm(), "senden"));
			string schirm = sitzung.Bildschirm();
			Assert.DoesNotContain("Ausnahme", schirm);
			Assert.Contains("== Foto - 0 / 0 ==", schirm);
		}
	}
}
