// Start of the order hub stand-in (see HubServer.cs): dotnet run --project stubs/PririlorHub -- [--port 5000] --nutzer TOKEN[,TOKEN...]
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;

namespace PririlorHub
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

			int port = int.Parse(Wert("--port", "5000"));
			string[] nutzer = Wert("--nutzer", "").Split(',', StringSplitOptions.RemoveEmptyEntries);

			var app = await HubServer.StartAsync(port, nutzer, Console.Out);
			Console.WriteLine($"PririlorHub on {app.Urls.First()}/v2/hub/, user tokens: {string.Join(", ", nutzer)}");
			await app.WaitForShutdownAsync();
		}
	}
}
