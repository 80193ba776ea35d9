using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using JallaTia.Data.Datenhaltung.GTG_Freieparameter;
using JallaTia.Data.Datenhaltung.JsonDB;
using JallaTia.Data.Datenrücktransport;
using JallaTia.Data.Fremdprogramm;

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

		[Fact]
		public async Task PRIRILOR_Verbindung_erreicht_den_Auftragshub()
		{
			var empfangen = new StringWriter();
			await using var hub = await PririlorHub.HubServer.StartAsync(0, new[] { "benutzer-1" }, TextWriter.Synchronized(empfangen));

			// As ExtensionProjekt.ExportNachPririlorAsync connects: the command's own hub address.
			using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(20)))
			using (var rs = new PRIRILOR_Connect(hub.Urls.First() + "/v2/hub/?servertoken=server-1", new HttpClientHandler()))
			{
				rs.SetUserToken("benutzer-1");
				Assert.True(await rs.IstAuthentifiziertAsync(cts));
			}
			Assert.Contains("SendeRpc von benutzer-1 an server-1 (WebApiKanalSignalR", empfangen.ToString());
		}
	}
}
