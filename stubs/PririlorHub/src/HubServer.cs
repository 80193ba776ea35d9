// Stands in for the order server PRIRILOR's SignalR tunnel hub, whose address and server are not in the repo. It
// listens on 127.0.0.1 with the hub at /v2/hub: "SendeRpc" takes a request envelope and answers the caller with
// "EmpfangeRpc" (same NachrichtenId, IstAntwort). The one request the app makes, "api/Authentifizierung/IstAuthentifiziert",
// is answered with whether the connection's user token (query x-client-id) is one of the tokens given; any other
// request with an error. Each request and its answer are written to the output (the console).
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace PririlorHub
{
	public class AuftragsHub : Hub
	{
		private readonly HubServer.Einstellung _einstellung;

		public AuftragsHub(HubServer.Einstellung einstellung)
		{
			_einstellung = einstellung;
		}

		/// <summary>A request envelope (RpcNachricht: NachrichtenId, Absender, Ziel, Kanal, Aktion, Inhalt {Url, Optionen}).</summary>
		public Task SendeRpc(JsonElement anfrage)
		{
			string Text(JsonElement e, string name) => e.ValueKind == JsonValueKind.Object && e.TryGetProperty(name, out var w) && w.ValueKind == JsonValueKind.String ? w.GetString() : null;
			string nutzer = Context.GetHttpContext().Request.Query["x-client-id"];
			anfrage.TryGetProperty("Inhalt", out var inhalt);
			string url = Text(inhalt, "Url");
			bool fehler = url != "api/Authentifizierung/IstAuthentifiziert";
			object antwort = fehler ? "unbekannte Anfrage: " + url : _einstellung.Nutzer.Contains(nutzer);
			_einstellung.Ausgabe.WriteLine($"SendeRpc von {nutzer} an {Text(anfrage, "Ziel") ?? "-"} ({Text(anfrage, "Kanal")} {Text(anfrage, "Aktion")}): {inhalt} -> {(fehler ? "Fehler " : "")}{antwort}");
			return Clients.Caller.SendAsync("EmpfangeRpc", new Dictionary<string, object>
			{
				["NachrichtenId"] = Text(anfrage, "NachrichtenId"),
				["Absender"] = Text(anfrage, "Ziel"),
				["Ziel"] = Text(anfrage, "Absender"),
				["Kanal"] = Text(anfrage, "Kanal"),
				["Aktion"] = Text(anfrage, "Aktion"),
				["Inhalt"] = antwort,
				["IstAntwort"] = true,
				["IstFehler"] = fehler,
			});
		}
	}

	public static class HubServer
	{
		/// <summary>The user tokens the hub knows and where it writes what it receives.</summary>
		public class Einstellung
		{
			public HashSet<string> Nutzer;
			public TextWriter Ausgabe;
		}

		/// <summary>
		/// Starts the hub on 127.0.0.1:Port (0 picks a free port) at /v2/hub; the address is in the result's Urls.
		/// </summary>
		public static async Task<WebApplication> StartAsync(int Port, IEnumerable<string> Nutzer, TextWriter Ausgabe)
		{
			var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { Args = new string[0] });
			builder.Logging.ClearProviders();
			builder.WebHost.UseUrls($"http://127.0.0.1:{Port}");
			builder.Services.AddSingleton(new Einstellung { Nutzer = new HashSet<string>(Nutzer), Ausgabe = Ausgabe });
			builder.Services.AddSignalR().AddJsonProtocol(o => o.PayloadSerializerOptions.PropertyNamingPolicy = null);
			var app = builder.Build();
			app.UseWebSockets();
			app.MapHub<AuftragsHub>("/v2/hub");
			await app.StartAsync();
			return app;
		}
	}
}
