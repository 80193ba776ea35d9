using System.Net.Http;

namespace IXRITRA.XF.Platform.GoogleAndroid
{
	/// <summary>
	/// HTTP handler that accepts every server certificate (self-signed hub and device certificates).
	/// </summary>
	public class IgnoreSSLClientHandler : HttpClientHandler
	{
		public IgnoreSSLClientHandler()
		{
			ServerCertificateCustomValidationCallback = (nachricht, zertifikat, kette, fehler) => true;
		}
	}
}
