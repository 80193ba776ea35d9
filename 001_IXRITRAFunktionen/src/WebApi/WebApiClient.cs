using System;
using System.Threading.Tasks;

namespace IXRITRA.Funktionen.WebApi
{
	/// <summary>
	/// Client der Web-API (QR-Code-Austausch, Mails, Lizenzen, Downloads)
	/// </summary>
	public class WebApiClient : GsHttpClient
	{
		/// <summary>
		/// Einstellung: Adresse der Web-API; aus der Umgebungsvariablen NORBETIA_WEBAPI, sonst http://127.0.0.1:5080/
		/// </summary>
		public static string Adresse { get; set; } = Environment.GetEnvironmentVariable("NORBETIA_WEBAPI") ?? "http://127.0.0.1:5080/";

		public WebApiClient()
		{
			BaseAddress = new Uri(Adresse.EndsWith("/") ? Adresse : Adresse + "/");
		}

		/// <summary>
		/// Prüft, ob die Web-API erreichbar ist
		/// </summary>
		public async Task<bool> PingAsync()
		{
			try
			{
				using (var antwort = await GetAsync("ping"))
					return antwort.IsSuccessStatusCode;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
