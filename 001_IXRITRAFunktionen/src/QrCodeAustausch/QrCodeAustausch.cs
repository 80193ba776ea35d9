using System;
using System.Threading.Tasks;
using IXRITRA.Funktionen.WebApi.BlobStorage;

namespace IXRITRA.Funktionen.QrCodeAustausch
{

	/// <summary>
	/// Download Data via QR Code
	/// </summary>
	/// <typeparam name="T">Download Datentyp</typeparam>
	public class QrCodeAustausch<T> : CacheStorage<T> where T : class
	{

		/// <summary>
		/// speichert den Request Datentyp
		/// </summary>
		/// <returns>der Typ der Anforderung</returns>
		private string RequestDatenTyp { get; } = "";

		/// <summary>
		/// speichert den Typ der anzufordernden Daten
		/// </summary>
		/// <returns>der Datentyp, der angefordert wird</returns>
		private string QrCodeDatenTyp { get; } = "";

		/// <summary>
		/// Gets the name of the daten typ.
		/// </summary>
		/// <value>The name of the daten typ.</value>
		public string DatenTyp { get; } = "";


		/// <summary>
		/// Initializes a new instance of the <see cref="QrCodeAustausch{T}"/> class.
		/// </summary>
		/// <param name="DatenTyp">Bezeichnung Datentyp</param>
		/// <param name="Id">Guid</param>
		public QrCodeAustausch(string DatenTyp, Guid Id) : base(Id)
		{
			this.RequestDatenTyp = DatenTyp ?? "";
			this.DatenTyp = DatenTyp;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="QrCodeAustausch{T}"/> class.
		/// </summary>
		/// <param name="DatenTyp">Datentyp zum generieren eines neuen Qrcodes</param>
		public QrCodeAustausch(string DatenTyp)
		{
			this.RequestDatenTyp = DatenTyp ?? "";
			this.DatenTyp = DatenTyp;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="QrCodeAustausch{T}"/> class.
		/// </summary>
		/// <param name="DatenTyp">der angeforderte Datentyp</param>
		/// <param name="QrCode">QR Code Daten</param>
		public QrCodeAustausch(string DatenTyp, string QrCode)
		{
			// The QR text must read GsQrCode;<DatenTyp>;V1.0;GUID=<guid>. With fewer than four
			// fields the indexing throws. On any other mismatch DatenTyp stays empty and Id keeps
			// its default.
			this.RequestDatenTyp = DatenTyp ?? "";
			var cs = QrCode.Split(";".ToCharArray());
			if ((cs[0] ?? "") == "GsQrCode")
			{
				// This is taken before the type check, so SaveUploadAsync can still report
				// FalscherDatentyp when the code names another type.
				QrCodeDatenTyp = cs[1] ?? "";
				if ((cs[1] ?? "") == (DatenTyp ?? ""))
				{
					if ((cs[2] ?? "") == "V1.0")
					{
						// Remove(0, 5) drops the five-character "GUID=" prefix, which is not
						// itself checked.
						if (Guid.TryParse(cs[3].Remove(0, 5), out var uid))
						{
							this.DatenTyp = DatenTyp;
							Id = uid;
						}
					}
				}
			}
		}

		/// <summary>
		/// QR Code String ohne Bild
		/// </summary>
		/// <returns></returns>
		public string GetQrCodeData()
		{
			// This must stay in the exact format the QR-code constructor parses. The Guid prints
			// in hyphenated form, which Guid.TryParse reads back.
			var sb = $"GsQrCode;{DatenTyp};V1.0;GUID={Id}";
			return sb.ToString();
		}

		/// <summary>
		/// QR Code String ohne Bild + StreamJsonRPC
		/// </summary>
		/// <returns></returns>
		/// <exception cref="NotSupportedException">StreamJsonRpcZugangsdata ist LEER</exception>
		public string GetQrCodeData(string StreamJsonRpcZugangsdata)
		{
			// The access data becomes a fifth field, which the constructor ignores because it
			// reads only the first four.
			if (string.IsNullOrWhiteSpace(StreamJsonRpcZugangsdata)) throw new NotSupportedException("StreamJsonRpcZugangsdata ist LEER");

			return GetQrCodeData() + ";" + StreamJsonRpcZugangsdata;
		}

		/// <summary>
		/// Url zur Anzeige des Bildes
		/// </summary>
		/// <returns></returns>
		public Uri GetQrCodeImageURL(int size = 300)
		{
			var https = "https://";
			// This encodes the same text as GetQrCodeData(), without extra data, as a size×size
			// image; size 300 gives chs=300x300.
			var b = new Uri($"{https}chart.googleapis.com/chart?chs={size}x{size}&cht=qr&chl=GsQrCode;{DatenTyp};V1.0;GUID={Id}&choe=UTF-8");

			return b;
		}


		/// <summary>
		/// sendet die Daten
		/// </summary>
		/// <param name="Data">Daten</param>
		/// <returns>Ergebnis</returns>
		public async Task<eSaveUploadResult> SaveUploadAsync(T Data)
		{
			// Only the QR-code constructor fills QrCodeDatenTyp. With the other constructors it
			// stays empty, so the upload is refused unless the requested type is empty too. The
			// comparison ignores case.
			if ((RequestDatenTyp.ToLower() != QrCodeDatenTyp.ToLower())) return eSaveUploadResult.FalscherDatentyp;

			return (await UploadAsync(Data)) ? eSaveUploadResult.Erfolgreich : eSaveUploadResult.UploadFehler;
		}
	}
}
