using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace IXRITRA.Funktionen.Extensions
{
	public static class HttpClientDownload
	{
		/// <summary>
		/// Downloads url into destination and reports the progress in percent (0 to 100); without a
		/// known length only 100 is reported at the end.
		/// </summary>
		public static async Task DownloadDataAsync(this HttpClient client, string url, Stream destination, IProgress<float> progress, CancellationToken cancellationToken)
		{
			using (HttpResponseMessage response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
			{
				response.EnsureSuccessStatusCode();
				long? länge = response.Content.Headers.ContentLength;
				using (Stream quelle = await response.Content.ReadAsStreamAsync(cancellationToken))
				{
					byte[] puffer = new byte[81920];
					long gelesen = 0;
					int n;
					while ((n = await quelle.ReadAsync(puffer, 0, puffer.Length, cancellationToken)) > 0)
					{
						await destination.WriteAsync(puffer, 0, n, cancellationToken);
						gelesen += n;
						if (länge.HasValue && länge.Value > 0)
							progress?.Report(100f * gelesen / länge.Value);
					}
				}
				progress?.Report(100f);
			}
		}
	}
}
