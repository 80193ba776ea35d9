// Start of the WebApi stand-in (see WebApiServer.cs): dotnet run --project stubs/WebApi -- [--port 5080] [--ordner PATH]
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;

namespace WebApi
{
	public static class Program
	{
		public static async Task Main(string[] args)
		{
			string Wert(string name, string standard)
			{
				int i = Array.IndexOf(args, name);
				return i >= 0 && i + 1 < args.Length ? args[i + 1] : standard;
			}

			string daten = Environment.GetEnvironmentVariable("NORBETIA_DATA");
			if (string.IsNullOrEmpty(daten)) daten = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "NorbeTiaLT");
			string ordner = Wert("--ordner", Path.Combine(daten, "WebApi"));
			int port = int.Parse(Wert("--port", "5080"));

			var app = await WebApiServer.StartAsync(ordner, port);
			Console.WriteLine($"WebApi on {app.Urls.First()}, folder {ordner} (blobs, mails, downloads)");
			await app.WaitForShutdownAsync();
		}
	}
}
