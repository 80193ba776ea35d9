#nullable enable

using System;
using System.IO.Compression;
using System.Threading.Tasks;
using IXRITRA.Funktionen.WebApi.PhpBlobStorage;


namespace IXRITRA.Funktionen.QrCodeAustausch
{
	/// <summary>
	/// Datenaustausch per QR Code über den PHP Blob Storage
	/// </summary>
	public class QrCodeAustauschPhpStorage<T> : PhpBlobStorage<T>
		where T : class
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
		/// speichert den Datentyp
		/// </summary>
		/// <value>The name of the daten typ.</value>
		public string DatenTyp { get; } = "";


		/// <summary>
		/// Initializes a new instance of the <see cref="QrCodeAustauschPhpStorage{T}"/> class.
		/// </summary>
		/// <param name="DatenTyp">Bezeichnung Datentyp</param>
		/// <param name="Id">Guid</param>
		public QrCodeAustauschPhpStorage(string DatenTyp, Guid Id) : base(Id.ToString())
		{
			// The Guid is passed to the storage as its string form, which becomes BlobId.
			this.RequestDatenTyp = DatenTyp ?? "";
			this.DatenTyp = DatenTyp;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="QrCodeAustauschPhpStorage{T}"/> class.
		/// </summary>
		/// <param name="DatenTyp">Datentyp zum generieren eines neuen Qrcodes</param>
		public QrCodeAustauschPhpStorage(string DatenTyp)
		{
			this.RequestDatenTyp = DatenTyp ?? "";
			this.DatenTyp = DatenTyp;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="QrCodeAustauschPhpStorage{T}"/> class.
		/// </summary>
		/// <param name="DatenTyp">der angeforderte Datentyp</param>
		/// <param name="QrCode">QR Code Daten</param>
		public QrCodeAustauschPhpStorage(string DatenTyp, string QrCode)
		{
			// This expects GsQrCode;<DatenTyp>;V2.0;GUID=<guid>, so V1.0 codes are rejected. Fewer
			// than four fields throw, and other mismatches leave DatenTyp and BlobId unset.
			this.RequestDatenTyp = DatenTyp ?? "";			// der vom Request angeforderte Datentyp
			var cs = QrCode.Split(";".ToCharArray());
			if ((cs[0] ?? "") == "GsQrCode")
			{
				// This is set before the type comparison, so a code for another type still records
				// that type, and the later upload reports FalscherDatentyp.
				QrCodeDatenTyp = cs[1] ?? "";

				if ((cs[1] ?? "") == (DatenTyp ?? ""))
				{
					if ((cs[2] ?? "") == "V2.0")
					{
						// Remove(0, 5) strips the "GUID=" prefix without verifying it.
						if (Guid.TryParse(cs[3].Remove(0, 5), out var uid))
						{
							this.DatenTyp = DatenTyp;
							// The id is stored in the same hyphenated string form the Guid
							// constructor passes to the base.
							BlobId = uid.ToString();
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
			// This must match what the QR-code constructor parses, including the V2.0 marker.
			var sb = $"GsQrCode;{DatenTyp};V2.0;GUID={BlobId}";
			return sb.ToString();
		}

		/// <summary>
		/// QR Code String ohne Bild + StreamJsonRPC
		/// </summary>
		/// <returns></returns>
		/// <exception cref="NotSupportedException">StreamJsonRpcZugangsdata ist LEER</exception>
		public string GetQrCodeData(string StreamJsonRpcZugangsdata)
		{
			// Extra access data is appended as a fifth field, which parsing ignores.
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
			// The image encodes the plain four-field text without access data.
			var b = new Uri($"{https}chart.googleapis.com/chart?chs={size}x{size}&cht=qr&chl=GsQrCode;{DatenTyp};V2.0;GUID={BlobId}&choe=UTF-8");

			return b;
		}


		/// <summary>
		/// sendet die Daten
		/// </summary>
		/// <param name="Data">Daten</param>
		/// <returns>Ergebnis</returns>
		public async Task<eSaveUploadResult> SaveUploadAsync(T Data)
		{
			// Instances not built from a QR code have an empty QrCodeDatenTyp and are refused
			// unless the requested type is also empty. The comparison ignores case. The data is
			// uploaded uncompressed.
			if ((RequestDatenTyp.ToLower() != QrCodeDatenTyp.ToLower())) return eSaveUploadResult.FalscherDatentyp;
			return (await UploadAsync(Data, CompressionLevel.NoCompression)) ? eSaveUploadResult.OK : eSaveUploadResult.Fehler;
		}
	}
}
