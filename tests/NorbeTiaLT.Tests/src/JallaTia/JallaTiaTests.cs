using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using JallaTia.Data.Datenhaltung.GTG_Freieparameter;
using JallaTia.Data.Datenhaltung.JsonDB;
using JallaTia.Data.Datenrücktransport;
using JallaTia.Data.Datenrücktransport.SignalrClient;
using JallaTia.Data.Fremdprogramm;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Xunit;

namespace NorbeTiaLT.Tests.JallaTia
{
	public class JallaTiaTests
	{
		[Fact]
		public void Fremdprogramm_Command_aus_JSON_Bytes()
		{
			// As MainActivity.OnResume reads the intent extra.
			string json = "{\"PririlorBaseAdress\":\"http://127.0.0.1:1/v2/hub/\",\"UserToken\":\"u1\",\"ServerToken\":\"s1\",\"Auftrag\":{\"AuftragsnummerIntern\":\"AB1234\",\"Auftragsnummer\":\"1234\"}}";
			byte[] b = Encoding.UTF8.GetBytes(json);

			var cmd = JsonDatenSpeicherung.FromByte<GTG_Fremdprogramm_Command>(ref b);

			Assert.Equal("u1", cmd.UserToken);
			Assert.Equal("s1", cmd.ServerToken);
			Assert.Equal("AB1234", cmd.Auftrag.AuftragsnummerIntern);
			// Stored on the project as JSON and read back the same way (ExtensionProjekt).
			byte[] b2 = Encoding.UTF8.GetBytes(cmd.AsJson());
			Assert.Equal("1234", JsonDatenSpeicherung.FromByte<GTG_Fremdprogramm_Command>(ref b2).Auftrag.Auftragsnummer);
		}

		[Fact]
		public void eSchalter_Werte_sind_eindeutig()
		{
			var werte = Enum.GetValues(typeof(eSchalter)).Cast<int>().ToList();
			Assert.Equal(werte.Count, werte.Distinct().Count());
			Assert.Equal(Enum.GetNames(typeof(eSchalter)).Length, werte.Count);
		}

		public class TestHub : Hub
		{
			public static RpcNachricht Empfangen;

			public async Task SendeRpc(RpcNachricht nachricht)
			{
				Empfangen = nachricht;
				string client = Context.GetHttpContext().Request.Query["x-client-id"];
				await Clients.Caller.SendAsync("EmpfangeRpc", new RpcNachricht(nachricht.Ziel, nachricht.Absender)
				{
					NachrichtenId = nachricht.NachrichtenId,
					IstAntwort = true,
					Inhalt = client == "benutzer-1",
				});
			}
		}

		/// <summary>A hub on 127.0.0.1 (free port) at /v2/hub, as the order server's; its address.</summary>
		internal static async Task<(WebApplication, string)> HubStartenAsync<THub>() where THub : Hub
		{
			var builder = WebApplication.CreateSlimBuilder();
			builder.WebHost.UseUrls("http://127.0.0.1:0");
			builder.Logging.ClearProviders();
			builder.Services.AddSignalR().AddJsonProtocol(o => o.PayloadSerializerOptions.PropertyNamingPolicy = null);
			var app = builder.Build();
			app.UseWebSockets();
			app.MapHub<THub>("/v2/hub");
			await app.StartAsync();
			return (app, app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First());
		}

		[Fact]
		public async Task PRIRILOR_Verbindung_erreicht_lokalen_Hub()
		{
			var (app, adresse) = await HubStartenAsync<TestHub>();
			await using var _ = app;

			// As ExtensionProjekt.ExportNachPririlorAsync connects: the command's own hub address.
			using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(20)))
			using (var rs = new PRIRILOR_Connect(adresse + "/v2/hub/?servertoken=server-1", new HttpClientHandler()))
			{
				rs.SetUserToken("benutzer-1");
				Assert.True(await rs.IstAuthentifiziertAsync(cts));
			}

			Assert.Equal("WebApiKanalSignalR", TestHub.Empfangen.Kanal);
			Assert.Equal("benutzer-1", TestHub.Empfangen.Absender);
			Assert.Equal("server-1", TestHub.Empfangen.Ziel);
			await app.StopAsync();
		}
	}
}
