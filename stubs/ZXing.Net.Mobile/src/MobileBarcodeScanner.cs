// Stands in for ZXing.Net.Mobile's ZXing.Mobile.MobileBarcodeScanner and MobileBarcodeScanningOptions (010
// QrCodeScanner). The camera is the device's, so Scan asks for the path of a picture file and decodes it with
// ZXing.Net 0.16.11 (the picture is read with SkiaSharp). How the path is asked: the hook BildDateiAbfragen, which
// the host may set (it gets the scanner's top text); by default a Xamarin.Forms prompt on the main page. No path,
// a missing file or no code found gives null, as a cancelled scan does.
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ZXing.Mobile
{
	public class MobileBarcodeScanningOptions
	{
		public List<BarcodeFormat> PossibleFormats { get; set; } = new List<BarcodeFormat>();
	}

	public class MobileBarcodeScanner
	{
		/// <summary>
		/// Asks the user for the picture file to scan (argument: the scanner's top text); returns the path or null.
		/// </summary>
		public static Func<string, Task<string>> BildDateiAbfragen { get; set; } = text =>
			Application.Current.MainPage.DisplayPromptAsync(text ?? "QR-Code", "Pfad der Bilddatei mit dem Code");

		public string TopText { get; set; }
		public string BottomText { get; set; }
		public string FlashButtonText { get; set; }
		public bool IsTorchOn { get; private set; }

		public void Torch(bool on)
		{
			IsTorchOn = on;
		}

		public async Task<Result> Scan(MobileBarcodeScanningOptions options)
		{
			string pfad = await BildDateiAbfragen(TopText);
			if (string.IsNullOrWhiteSpace(pfad) || !File.Exists(pfad.Trim()))
				return null;
			return Decode(pfad.Trim(), options);
		}

		private static Result Decode(string pfad, MobileBarcodeScanningOptions options)
		{
			using (SKBitmap original = SKBitmap.Decode(pfad))
			{
				if (original == null)
					return null;
				using (SKBitmap bitmap = original.Copy(SKColorType.Bgra8888))
				{
					BarcodeReaderGeneric reader = new BarcodeReaderGeneric();
					reader.Options.TryHarder = true;
					if (options?.PossibleFormats != null && options.PossibleFormats.Count > 0)
						reader.Options.PossibleFormats = options.PossibleFormats;
					RGBLuminanceSource source = new RGBLuminanceSource(bitmap.Bytes, bitmap.Width, bitmap.Height, RGBLuminanceSource.BitmapFormat.BGRA32);
					Result result = reader.Decode(source);
					// a picture of just the code (a saved screen) whose finder patterns the search misses (some codes):
					// read as a pure code
					if (result == null)
					{
						reader.Options.PureBarcode = true;
						result = reader.Decode(source);
					}
					return result;
				}
			}
		}
	}
}
