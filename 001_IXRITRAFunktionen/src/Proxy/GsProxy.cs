using System;
using System.Net.Http;
using System.Text.Json;
using IXRITRA.Logging;
using Serilog;

namespace IXRITRA.Funktionen.Proxy
{
	/// <summary>
	/// Proxyeinstellungen
	/// </summary>
	public class GsProxy
	{

		/// <summary>
		/// HttpClientHandler mit Proxyeinstellung
		/// </summary>
		/// <value>The HTTP client handler.</value>
		public static HttpClientHandler HttpClientHandler
		{
			// Every read builds a new handler, which the caller owns and must dispose.
			get
			{
				var ch = new HttpClientHandler();
				if (WebProxy != null) // normale Firmeneinstellungen mit Proxykonfiguration die direkte Verbindung ins Internet wird blockiert
				{
					ch.Proxy = WebProxy;
					ch.UseProxy = true;
				}
				else
				{
					// Without a configured proxy, Android, detected by the ANDROID_ROOT variable,
					// turns proxy use off. Elsewhere the handler keeps its default system proxy.
					string? androidRoot = Environment.GetEnvironmentVariable("ANDROID_ROOT");
					bool hasAndroidRoot = !string.IsNullOrEmpty(androidRoot);
					if (hasAndroidRoot) ch.UseProxy = false;
				}

				return ch;
			}
		}

		/// <summary>
		/// Gets the web proxy.
		/// </summary>
		/// <value>The web proxy.</value>
		public static System.Net.WebProxy? WebProxy { get; private set; } = null;

		/// <summary>
		/// Sets the proxy.
		/// </summary>
		/// <param name="webProxy">The web proxy.</param>
		public static void SetProxy(System.Net.WebProxy webProxy)
		{
			var logger = Log.Logger.ForContext<GsProxy>();
			logger.TraceStart("SetProxy");
			// This only affects handlers created after the call, while existing handlers keep
			// their settings.
			WebProxy = webProxy;
		}
	}
}
