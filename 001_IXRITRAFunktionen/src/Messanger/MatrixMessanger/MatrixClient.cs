/*
 * Sends text messages and optional file attachments to Matrix rooms over the client-server HTTP
 * API, and every request carries a bearer token read from the environment. A room is given either
 * by its id or by an eRaume value, which GetRaumId maps to one of the fixed room ids. Each send
 * builds a new HTTP client and PUTs the text event. Only if the server returns an event id does it
 * upload each attachment and PUT a file event that points at the returned content URI. Every PUT
 * gets a new transaction id from a shared static counter, so two sends in the same millisecond
 * still differ.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using IXRITRA.Funktionen.Messanger.MatrixMessanger.Event;
using IXRITRA.Logging;
using Newtonsoft.Json;
using Serilog;

namespace IXRITRA.Funktionen.Messanger.MatrixMessanger
{
	public class MatrixClient
	{

		// The bot's access token comes from the setting MATRIX_ACCESS_TOKEN and is not kept in the source.
		static string tokenIxritraBot = Environment.GetEnvironmentVariable("MATRIX_ACCESS_TOKEN");
		static string raumIdNorbeTiaLT = "!RAUM_ID_1:matrix.org";
		static string raumIdGTG = "!RAUM_ID_2:matrix.org";
		static string raumIdGEOWERT = "!RAUM_ID_3:matrix.org";
		static string raumIdPRIRILOR = "!RAUM_ID_4:matrix.org";
		static string raumIdPELNOMEX = "!RAUM_ID_5:matrix.org";
		static string raumIdNorbeTia2 = "!RAUM_ID_6:matrix.org";

		/// <summary>
		/// Starts at -1 so the first id that CreateTransactionId builds ends in .0, and all calls
		/// in the process share it.
		/// </summary>
		private static int transactionIdIndex = -1;

		public enum eRaume
		{
			GTG,
			NorbeTiaLT,
			GeowertRa,
			PRIRILOR,
			PELNOMEX,
			NorbeTia2
		}

		/// <summary>
		/// Only event_id is read from the PUT reply, and the deserializer ignores any other fields
		/// in the JSON.
		/// </summary>
		private struct PutResponse
		{
			public string event_id;
		}

		/// <summary>
		/// The content_uri from the media upload reply, which is the URI the later file event links
		/// to.
		/// </summary>
		private struct UploadResponse
		{
			public string content_uri;
		}

		/// <summary>
		/// Builds ids such as m1700000000000.3 from the milliseconds since the Unix epoch plus the
		/// counter, here time 1700000000000 ms and counter 3.
		/// </summary>
		private static string CreateTransactionId()
		{
			var mxTime = DateTimeOffset.Now.ToUnixTimeMilliseconds();
			transactionIdIndex++;
			return $"m{mxTime}.{transactionIdIndex}";
		}


		/// <summary>
		/// A new client is made for each send, and the base address lets the request paths below
		/// stay relative.
		/// </summary>
		private static System.Net.Http.HttpClient ErstelleHttpClient()
		{
			var httpClient = new GsHttpClient();
			httpClient.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", tokenIxritraBot);
			httpClient.BaseAddress = new Uri("https://matrix-client.matrix.org/");

			return httpClient;
		}

		private static string GetAnfrageUri(string raumId)
		{
			// The transaction id is part of the path, so each call produces a distinct PUT target.
			return $"_matrix/client/r0/rooms/{raumId}/send/m.room.message/{CreateTransactionId()}";
		}

		private static string GetRaumId(eRaume raum)
		{
			// An eRaume value outside the listed cases leaves raumId null.
			string raumId = null;
			switch (raum)
			{
				case eRaume.GTG:
					raumId = raumIdGTG;
					break;

				case eRaume.NorbeTiaLT:
					raumId = raumIdNorbeTiaLT;
					break;

				case eRaume.GeowertRa:
					raumId = raumIdGEOWERT;
					break;

				case eRaume.PRIRILOR:
					raumId = raumIdPRIRILOR;
					break;
				case eRaume.PELNOMEX:
					raumId = raumIdPELNOMEX;
					break;
				case eRaume.NorbeTia2:
					raumId = raumIdNorbeTia2;
					break;

			}

			return raumId;
		}

		/// <summary>
		/// <para>Sendet message an den Raum</para>
		/// </summary>
		/// <param name="raumId">Raum id wie z.B. !RAUM_ID:matrix.org</param>
		/// <param name="nachricht">Nachricht</param>
		/// <param name="dateianhange">entweder null wenn keine Anhänge gesendet werden sollen, oder die lokalen Dateinamen</param>
		public static async Task<bool> SendeNachrichtAnAsync(string raumId, string nachricht, IEnumerable<string> dateianhange = null)
		{
			var logger = Log.Logger.ForContext<MatrixClient>();
			logger.TraceStart("SendeNachrichtAnAsync");
			string event_id = null;

			// Any exception, including a failed upload, ends the whole send and makes the result
			// false.
			try
			{
				var httpClient = ErstelleHttpClient();

				// Nachricht schicken
				var msg = new MessageEvent(nachricht);
				HttpContent inhalt;
				// Serializes into memory and reads the bytes back as UTF-8 to get the JSON string
				// for StringContent.
				using (MemoryStream stream = new MemoryStream())
				{
					await System.Text.Json.JsonSerializer.SerializeAsync(stream, msg);
					stream.Position = 0;
					var json = System.Text.Encoding.UTF8.GetString(stream.ToArray());
					inhalt = new StringContent(json, System.Text.Encoding.Default, "application/json");
				}

				var antwort = await httpClient.PutAsync(GetAnfrageUri(raumId), inhalt);
				var result = await antwort.Content.ReadAsStringAsync();
				// There is no status check here, so an error reply without event_id leaves
				// event_id null and skips the attachments.
				event_id = JsonConvert.DeserializeObject<PutResponse>(result).event_id;

				// Dateianhänge senden
				if (!string.IsNullOrWhiteSpace(event_id))
				{
					if (dateianhange != null)
					{
						// Attachments go out one after another, each as its own event after the
						// text message.
						foreach (var datei in dateianhange)
						{
							// 1. Upload File
							var mxcUrl = await UploadFileAsync(httpClient, datei);

							// Send Message with Link
							using (MemoryStream stream = new MemoryStream())
							{
								await System.Text.Json.JsonSerializer.SerializeAsync(stream, new FileMessageEvent(Path.GetFileName(datei), mxcUrl));
								stream.Position = 0;
								var json = System.Text.Encoding.UTF8.GetString(stream.ToArray());
								inhalt = new StringContent(json, System.Text.Encoding.Default, "application/json");
							}

							antwort = await httpClient.PutAsync(GetAnfrageUri(raumId), inhalt);
							result = await antwort.Content.ReadAsStringAsync();
							// event_id is overwritten for each attachment, so the final result
							// reflects only the last PUT.
							event_id = JsonConvert.DeserializeObject<PutResponse>(result).event_id;
						}
					}
				}
			}
			catch (Exception ex)
			{
				event_id = null;
				logger.Error(ex);
			}

			logger.TraceStop("SendeNachrichtAnAsync");
			// True only when the last PUT produced a non-empty event id.
			return string.IsNullOrEmpty(event_id) ? false : true;
		}

		/// <summary>
		/// <para>Sendet message an den Raum</para>
		/// </summary>
		/// <param name="raum">Raum wie z.B. eRaume.GTG</param>
		/// <param name="nachricht">Nachricht</param>
		/// <param name="dateianhange">entweder null wenn keine Anhänge gesendet werden sollen, oder die lokalen Dateinamen</param>
		public async static Task<bool> SendeNachrichtAnAsync(eRaume raum, string nachricht, IEnumerable<string> dateianhange = null)
		{
			// Maps the enum to its room id and passes the rest through unchanged.
			var raumId = GetRaumId(raum);
			return await SendeNachrichtAnAsync(raumId, nachricht, dateianhange);
		}

		private async static Task<string> UploadFileAsync(System.Net.Http.HttpClient httpClient, string filename)
		{
			// The extension is required because it becomes the media subtype, so .pdf gives
			// application/pdf.
			var extension = Path.GetExtension(filename);
			if (string.IsNullOrEmpty(extension))
			{
				throw new Exception($"Es werden nur Uploads mit Datei Extensionen unterstützt: {filename}");
			}

			// The whole path passed in is URL-encoded into the filename parameter.
			var encodedFilename = System.Web.HttpUtility.UrlEncode(filename);
			var url = $"_matrix/media/r0/upload?filename={encodedFilename}";
			var b = File.ReadAllBytes(filename);
			var content = new ByteArrayContent(b);
			content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue($"application/{extension.Remove(0, 1)}");
			content.Headers.ContentLength = b.Length;
			var response = await httpClient.PostAsync(url, content);

			//Important: we need to throw an exception if the upload failed for some reason
			response.EnsureSuccessStatusCode();

			var json = await response.Content.ReadAsStringAsync();
			return JsonConvert.DeserializeObject<UploadResponse>(json).content_uri;
		}
	}
}
