using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace IXRITRA.Funktionen.WebApi.BlobStorage
{
	/// <summary>
	/// Daten (als JSON) unter einer Guid im Zwischenspeicher der Web-API: blob/{Id}
	/// </summary>
	public class CacheStorage<T> : ICacheStorage<T>
	{
		public WebApiClient client { get; set; } = new WebApiClient();

		public Guid Id { get; set; }

		public ProgressDelegate? Progress { get; set; }

		/// <summary>
		/// Neuer Eintrag mit neuer Id
		/// </summary>
		public CacheStorage() : this(Guid.NewGuid())
		{
		}

		public CacheStorage(Guid Id)
		{
			this.Id = Id;
		}

		private string Pfad => "blob/" + Id.ToString("N");

		public Task<bool> PingAsync() => client.PingAsync();

		public async Task<bool> ExistsAsync()
		{
			using (var antwort = await client.SendAsync(new HttpRequestMessage(HttpMethod.Head, Pfad)))
				return antwort.IsSuccessStatusCode;
		}

		public async Task<T> DownloadAsync()
		{
			using (var antwort = await client.GetAsync(Pfad))
			{
				if (!antwort.IsSuccessStatusCode) return default(T);
				byte[] daten = await antwort.Content.ReadAsByteArrayAsync();
				Progress?.Invoke(daten.Length, daten.Length, daten.Length);
				return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(daten));
			}
		}

		public async Task<bool> UploadAsync(T Data)
		{
			byte[] daten = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(Data));
			Progress?.Invoke(0, 0, daten.Length);
			using (var antwort = await client.PutAsync(Pfad, new ByteArrayContent(daten)))
			{
				if (antwort.IsSuccessStatusCode) Progress?.Invoke(daten.Length, daten.Length, daten.Length);
				return antwort.IsSuccessStatusCode;
			}
		}

		public async Task<bool> DeleteAsync()
		{
			using (var antwort = await client.DeleteAsync(Pfad))
				return antwort.IsSuccessStatusCode;
		}

		public void Dispose()
		{
			client?.Dispose();
		}
	}
}
