// Stands in for the maker's web API, whose address and protocol are not in the repo. It listens on 127.0.0.1 and
// keeps blobs by id in a folder (QR code exchange), writes the mails it is sent into a folder, serves a folder of
// downloads, and refuses every licence activation and demo request.
// Routes: GET /ping; HEAD, GET, PUT, DELETE /blob/{guid}; POST /mail (JSON); GET /downloads/{path};
// POST /lizenz/aktivieren (403); POST /lizenz/demo (Erfolg false).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace WebApi
{
	public static class WebApiServer
	{
		/// <summary>
		/// Starts the server on 127.0.0.1:Port (0 picks a free port); the address is in the result's Urls.
		/// </summary>
		public static async Task<WebApplication> StartAsync(string Ordner, int Port)
		{
			var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { Args = new string[0] });
			builder.Logging.ClearProviders();
			builder.WebHost.UseUrls($"http://127.0.0.1:{Port}");
			var app = builder.Build();

			string blobs = Path.Combine(Ordner, "blobs");
			string mails = Path.Combine(Ordner, "mails");
			string downloads = Path.Combine(Ordner, "downloads");
			foreach (string o in new[] { blobs, mails, downloads }) Directory.CreateDirectory(o);

			string BlobPfad(string id) => Guid.TryParse(id, out Guid g) ? Path.Combine(blobs, g.ToString("N")) : null;

			app.MapGet("/ping", () => "pong");

			app.MapMethods("/blob/{id}", new[] { "HEAD" }, (string id) =>
				BlobPfad(id) is string p && File.Exists(p) ? Results.Ok() : Results.NotFound());
			app.MapGet("/blob/{id}", (string id) =>
				BlobPfad(id) is string p && File.Exists(p) ? Results.Bytes(File.ReadAllBytes(p), "application/octet-stream") : Results.NotFound());
			app.MapPut("/blob/{id}", async (string id, HttpRequest request) =>
			{
				string p = BlobPfad(id);
				if (p == null) return Results.BadRequest();
				using (var datei = File.Create(p)) await request.Body.CopyToAsync(datei);
				return Results.Ok();
			});
			app.MapDelete("/blob/{id}", (string id) =>
			{
				string p = BlobPfad(id);
				if (p == null || !File.Exists(p)) return Results.NotFound();
				File.Delete(p);
				return Results.Ok();
			});

			app.MapPost("/mail", async (HttpRequest request) =>
			{
				using var json = await JsonDocument.ParseAsync(request.Body);
				var m = json.RootElement;
				string Text(string name) => m.TryGetProperty(name, out var e) && e.ValueKind == JsonValueKind.String ? e.GetString() : "";

				string name = DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-fff") + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);
				string ordner = Path.Combine(mails, name);
				Directory.CreateDirectory(ordner);
				var sb = new StringBuilder();
				sb.AppendLine($"Von: {Text("SenderName")} <{Text("Sender")}>");
				sb.AppendLine($"An: {Text("EmpfängerName")} <{Text("Empfänger")}>");
				sb.AppendLine($"Betreff: {Text("Betreff")}");
				if (m.TryGetProperty("Anhänge", out var anhänge) && anhänge.ValueKind == JsonValueKind.Array)
				{
					foreach (var a in anhänge.EnumerateArray())
					{
						string datei = Path.GetFileName(a.GetProperty("Name").GetString());
						File.WriteAllBytes(Path.Combine(ordner, datei), a.GetProperty("Daten").GetBytesFromBase64());
						sb.AppendLine($"Anhang: {datei}");
					}
				}
				sb.AppendLine();
				sb.Append(Text("Body"));
				File.WriteAllText(Path.Combine(ordner, "mail.txt"), sb.ToString());
				return Results.Ok();
			});

			// The update check asks for <package>/info.json; without one the server has no newer version.
			app.MapGet("/downloads/{**name}", (string name) =>
			{
				string p = Path.GetFullPath(Path.Combine(downloads, name));
				if (p.StartsWith(Path.GetFullPath(downloads)) && File.Exists(p)) return Results.Bytes(File.ReadAllBytes(p), "application/octet-stream");
				return Path.GetFileName(name) == "info.json" ? Results.Json(new Dictionary<string, object> { ["versionCode"] = 0, ["versionName"] = "" }) : Results.NotFound();
			});

			app.MapPost("/lizenz/aktivieren", () => Results.Text("Lizenzaktivierung abgelehnt: dieser Server stellt keine Lizenzen aus.", statusCode: 403));
			app.MapPost("/lizenz/demo", () => Results.Json(new Dictionary<string, object>
			{
				["Erfolg"] = false,
				["SN"] = "",
				["Beschreibung"] = "Demo-Anfrage abgelehnt: dieser Server stellt keine Lizenzen aus."
			}));

			await app.StartAsync();
			return app;
		}
	}
}
