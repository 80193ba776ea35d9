using System.Net.Http;
using IXRITRA.Funktionen.Proxy;

namespace IXRITRA.Funktionen
{
	/// <summary>
	/// HttpClient mit den Proxyeinstellungen von <see cref="GsProxy"/>
	/// </summary>
	public class GsHttpClient : HttpClient
	{
		public GsHttpClient() : base(GsProxy.HttpClientHandler, true)
		{
		}
	}
}
