using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IXRITRA.Funktionen.QrCodeAustausch;
using IXRITRA.XF.Klassen.QrCode;
using NorbeTiaLT.Formular.FormularAllgemein;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using ZXing.Mobile;
using Xunit;

namespace NorbeTiaLT.Tests.Daten
{
	// The settings export's QR code exchange (FormularEinstellungen, tag "GMLTE"): the bytes go up to the web
	// API stand-in, FormularQrCodeAnzeige shows the exchange's code, the other device scans that picture
	// (QrCodeScanner over the ZXing.Net.Mobile stand-in) and downloads the same bytes.
	[Collection("WebApi")]
	public class QrCodeAnzeigeTests
	{
		static QrCodeAnzeigeTests()
		{
			Xamarin.Forms.Forms.Init(null, null);
		}

		[Fact]
		public async Task Gezeigter_QrCode_wird_gescannt_und_liefert_die_hochgeladenen_Einstellungen()
		{
			byte[] einstellungen = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
			using var sender = new QrCodeAustausch<byte[]>("GMLTE");
			await sender.UploadAsync(einstellungen);

			var seite = new FormularQrCodeAnzeige("Scannen Sie diesen Qr-Code", sender.GetQrCodeData());
			SKCanvasView canvas = ((StackLayout)seite.Content).Children.OfType<SKCanvasView>().Single();
			string bild = Path.Combine(Path.GetTempPath(), "nt-qr-" + Guid.NewGuid().ToString("N") + ".png");
			canvas.SaveAsPng(bild);

			var vorher = MobileBarcodeScanner.BildDateiAbfragen;
			MobileBarcodeScanner.BildDateiAbfragen = _ => Task.FromResult(bild);
			try
			{
				ZXing.Result gescannt = await QrCodeScanner.Scan("Einstellungen importieren");
				Assert.NotNull(gescannt);
				string[] teile = gescannt.Text.Split(';');
				Assert.Equal(new[] { "GsQrCode", "GMLTE" }, teile.Take(2));

				using var leser = new QrCodeAustausch<byte[]>("GMLTE", gescannt.Text);
				Assert.True(await leser.ExistsAsync());
				Assert.Equal(einstellungen, await leser.DownloadAsync());
			}
			finally
			{
				MobileBarcodeScanner.BildDateiAbfragen = vorher;
				File.Delete(bild);
			}
		}
	}
}
