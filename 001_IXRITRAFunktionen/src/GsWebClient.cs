using System.Net;

namespace IXRITRA.Funktionen
{
	/// <summary>
	/// WebClient mit den Proxyeinstellungen von <see cref="IXRITRA.Funktionen.Proxy.GsProxy"/> und UTF-8
	/// </summary>
	public class GsWebClient : WebClient
	{
		public GsWebClient()
		{
			Encoding = System.Text.Encoding.UTF8;
			if (IXRITRA.Funktionen.Proxy.GsProxy.WebProxy != null) base.Proxy = IXRITRA.Funktionen.Proxy.GsProxy.WebProxy;
		}
	}
}
