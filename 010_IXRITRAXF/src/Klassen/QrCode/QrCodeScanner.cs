/*
 * Scans a single QR code with the ZXing mobile scanner, showing the caller's top text and an empty
 * bottom text; each scan builds a fresh scanner and a fresh set of options.
 */
using System.Threading.Tasks;
using System.Collections.Generic;

using ZXing;
using ZXing.Mobile;

namespace IXRITRA.XF.Klassen.QrCode
{
	public class QrCodeScanner
	{
		static MobileBarcodeScanner GetMobileBarcodeScanner(string TopText, string BottomText)
		{
			var MobileBarcodeScanner = new MobileBarcodeScanner();
			// The torch is switched on, and switched on again if the scanner does not report it
			// on, before the scan view opens.
			MobileBarcodeScanner.Torch(true);
			MobileBarcodeScanner.FlashButtonText = "Blitz";

			if (!MobileBarcodeScanner.IsTorchOn)
				MobileBarcodeScanner.Torch(true);

			MobileBarcodeScanner.TopText = TopText;
			MobileBarcodeScanner.BottomText = BottomText;
			return MobileBarcodeScanner;
		}
		static MobileBarcodeScanningOptions GetMobileBarcodeScanningOptions()
		{
			MobileBarcodeScanningOptions ScanningOptions = new MobileBarcodeScanningOptions();
			// Limiting the formats to QR_CODE makes the scanner ignore other barcode types.
			ScanningOptions.PossibleFormats = new List<BarcodeFormat>() { BarcodeFormat.QR_CODE };
			return ScanningOptions;
		}

		public static async Task<Result> Scan(string TopText)
		{
			MobileBarcodeScanner scanner = GetMobileBarcodeScanner(TopText, "");
			return await scanner.Scan(GetMobileBarcodeScanningOptions());
		}

	}
}
