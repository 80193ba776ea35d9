using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using IXRITRA.Funktionen.WebApi.Lizenz.Austausch;
using Newtonsoft.Json;
using Standard.Licensing;

namespace IXRITRA.Funktionen.WebApi.Lizenz
{
	/// <summary>
	/// Lizenzaktivierung und Demo-Anfrage über die Web-API (lizenz/aktivieren, lizenz/demo)
	/// </summary>
	public class LizenzClient : IDisposable
	{
		private readonly WebApiClient client = new WebApiClient();

		/// <summary>
		/// Aktiviert den Lizenzschlüssel; gibt die Lizenzdatei zurück oder null, wenn der Server ablehnt
		/// </summary>
		public async Task<License> AktivierenAsync(LizenzAktivierungV1 Anfrage)
		{
			using (var antwort = await client.PostAsync("lizenz/aktivieren", Json(Anfrage)))
			{
				if (!antwort.IsSuccessStatusCode) return null;
				return License.Load(await antwort.Content.ReadAsStringAsync());
			}
		}

		/// <summary>
		/// Fordert einen Demo-Schlüssel an
		/// </summary>
		public async Task<NeuerDemoKundeResult> GetDemoAsync(NeuerDemoKundeAnfrage Anfrage)
		{
			using (var antwort = await client.PostAsync("lizenz/demo", Json(Anfrage)))
			{
				string text = await antwort.Content.ReadAsStringAsync();
				if (!antwort.IsSuccessStatusCode) return new NeuerDemoKundeResult { Erfolg = false, Beschreibung = text };
				return JsonConvert.DeserializeObject<NeuerDemoKundeResult>(text);
			}
		}

		private static StringContent Json(object o) => new StringContent(JsonConvert.SerializeObject(o), Encoding.UTF8, "application/json");

		public void Dispose()
		{
			client.Dispose();
		}
	}

	/// <summary>
	/// Konstanten der Lizenzprüfung
	/// </summary>
	public static class Konstanten
	{
		/// <summary>
		/// Öffentlicher Schlüssel, gegen den die Signatur der Lizenzdatei geprüft wird. Der Schlüssel des
		/// Herstellers ist nicht im Repository; leer besteht keine Signatur die Prüfung.
		/// </summary>
		public const string ÖffentlicherLizenzSchlüssel = "";
	}
}
