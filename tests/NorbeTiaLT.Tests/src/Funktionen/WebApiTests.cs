using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IXRITRA.Funktionen.QrCodeAustausch;
using IXRITRA.Funktionen.WebApi;
using IXRITRA.Funktionen.WebApi.Lizenz;
using IXRITRA.Funktionen.WebApi.Lizenz.Austausch;
using IXRITRA.Funktionen.WebApi.Lizenz.Datenbank;
using IXRITRA.Funktionen.WebApi.MailClient;
using IXRITRA.Logging.Sinks;
using Microsoft.AspNetCore.Builder;
using Serilog;
using Serilog.Formatting.Display;
using Xunit;

namespace NorbeTiaLT.Tests.Funktionen
{
	// The stand-in of the web API (stubs/WebApi) on a free 127.0.0.1 port, with a temp folder; the client's
	// address setting points at it.
	public sealed class WebApiServerFixture : IAsyncLifetime
	{
		public string Ordner { get; } = Path.Combine(Path.GetTempPath(), "nt-webapi-" + Guid.NewGuid().ToString("N"));
		private WebApplication app;

		public async Task InitializeAsync()
		{
			app = await WebApi.WebApiServer.StartAsync(Ordner, 0);
			WebApiClient.Adresse = app.Urls.First();
		}

		public async Task DisposeAsync()
		{
			await app.StopAsync();
			Directory.Delete(Ordner, true);
		}
	}

	[CollectionDefinition("WebApi")]
	public class WebApiCollection : ICollectionFixture<WebApiServerFixture> { }

	[Collection("WebApi")]
	public class WebApiTests
	{
		private readonly WebApiServerFixture server;

		public WebApiTests(WebApiServerFixture server) => this.server = server;

		[Fact]
		public async Task QrCodeAustausch_Upload_Exists_Download_Delete()
		{
			byte[] daten = { 80, 75, 3, 4, 1, 2, 3 };
			// export side (FormularEinstellungen: "GMLTE")
			using var sender = new QrCodeAustausch<byte[]>("GMLTE");
			Assert.True(await sender.PingAsync());
			Assert.True(await sender.UploadAsync(daten));

			// import side reads the scanned QR text
			using var leser = new QrCodeAustausch<byte[]>("GMLTE", sender.GetQrCodeData());
			Assert.Equal(sender.Id, leser.Id);
			Assert.True(await leser.ExistsAsync());
			Assert.Equal(daten, await leser.DownloadAsync());

			Assert.True(await sender.DeleteAsync());
			Assert.False(await leser.ExistsAsync());
		}

		[Fact]
		public async Task SaveUpload_prueft_den_Datentyp_des_QrCodes()
		{
			string qr = new QrCodeAustausch<Tuple<string, byte[]>>("GMLTO").GetQrCodeData();
			using var falsch = new QrCodeAustausch<Tuple<string, byte[]>>("GMLTDA", qr);
			Assert.Equal(eSaveUploadResult.AccessCodeInvalid, await falsch.SaveUploadAsync(Tuple.Create("a.txt", new byte[] { 1 })));

			using var richtig = new QrCodeAustausch<Tuple<string, byte[]>>("GMLTO", qr);
			Assert.Equal(eSaveUploadResult.OK, await richtig.SaveUploadAsync(Tuple.Create("a.txt", new byte[] { 1 })));
			var zurück = await richtig.DownloadAsync();
			Assert.Equal("a.txt", zurück.Item1);
			await richtig.DeleteAsync();
		}

		[Fact]
		public async Task Mail_mit_Anhang_kommt_an()
		{
			string anhang = Path.Combine(server.Ordner, "Diagnosedaten-" + Guid.NewGuid().ToString("N") + ".zip");
			File.WriteAllBytes(anhang, new byte[] { 1, 2, 3 });
			var nachricht = new MailMessage
			{
				Empfänger = new MailAddress("diagnose@support.example", "GMLT Diagnosedaten"),
				Sender = new MailAddress("noreply@mailhost.example"),
				Betreff = "GMLT - Test " + Path.GetFileName(anhang),
				Body = "Systeminformationen"
			};
			nachricht.Attachments.Add(new Attachment(anhang));

			Assert.Equal(MailClient.eMailResponseStatus.MailSent, await MailClient.SendMailAsync(nachricht));

			string mail = Directory.GetFiles(Path.Combine(server.Ordner, "mails"), "mail.txt", SearchOption.AllDirectories)
				.Single(f => File.ReadAllText(f).Contains(nachricht.Betreff));
			Assert.Contains("An: GMLT Diagnosedaten <diagnose@support.example>", File.ReadAllText(mail));
			Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(mail), Path.GetFileName(anhang))));
		}

		[Fact]
		public async Task EmailSink_sendet_Fehler_als_Mail()
		{
			string kennung = Guid.NewGuid().ToString("N");
			var sink = new GsEmailSink(new MailAddress("support@company.example"), new MessageTemplateTextFormatter("{Message} {Exception}"));
			using (var log = new LoggerConfiguration().WriteTo.Sink(sink, Serilog.Events.LogEventLevel.Error).CreateLogger())
			{
				log.Information("nur Info " + kennung);
				log.Error(new InvalidOperationException("Fehler " + kennung), "Messung");
			}

			string ordner = Path.Combine(server.Ordner, "mails");
			string[] treffer = new string[0];
			for (int i = 0; i < 200 && treffer.Length == 0; i++)
			{
				await Task.Delay(50);
				treffer = Directory.GetFiles(ordner, "mail.txt", SearchOption.AllDirectories).Where(f => File.ReadAllText(f).Contains(kennung)).ToArray();
			}
			string text = File.ReadAllText(Assert.Single(treffer));
			Assert.Contains("Fehler " + kennung, text);
			Assert.DoesNotContain("nur Info", text);
		}

		[Fact]
		public async Task Lizenzaktivierung_und_Demo_werden_abgelehnt()
		{
			using var client = new LizenzClient();
			Assert.Null(await client.AktivierenAsync(new LizenzAktivierungV1 { LizenzSchlüssel = "ABCD-EFGH-IJKL-MNOP", ComputerName = "Test", Fingerprint = "1" }));

			var demo = await client.GetDemoAsync(new NeuerDemoKundeAnfrage { email = "a@b.example", name = "Büro", Fingerprint = "1", ProgrammId = Seriennummer.eProgrammId.NorbeTiaLite });
			Assert.False(demo.Erfolg);
			Assert.False(string.IsNullOrEmpty(demo.Beschreibung));
		}
	}
}
