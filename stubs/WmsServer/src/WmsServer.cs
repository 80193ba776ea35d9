// Stand-in for the WMS map servers the app's background maps come from (basemap.de, OSM demo, NRW,
// RLP): a small WMS 1.1.1 server on 127.0.0.1. GetCapabilities names MaxWidth/MaxHeight; GetMap
// answers with a PNG drawn for the asked box (paper colour, a coordinate grid with labels, the box
// in the corner), so that what the map shows depends on BBOX, WIDTH and HEIGHT. Any other request
// gets the capabilities document.
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace WmsServer
{
	public class WmsServer : IDisposable
	{
		public const int MaxGröße = 4096;

		private readonly TcpListener _listener;
		private readonly CancellationTokenSource _cts = new CancellationTokenSource();

		/// <summary>Every GetMap query answered, for checks (BBOX, WIDTH, HEIGHT, ...).</summary>
		public List<Dictionary<string, string>> GetMapAnfragen { get; } = new List<Dictionary<string, string>>();

		/// <summary>Every path asked for (GetMap and capabilities), for checks.</summary>
		public List<string> Pfade { get; } = new List<string>();

		public int Port { get; }

		public WmsServer(int port = 0)
		{
			_listener = new TcpListener(IPAddress.Loopback, port);
			_listener.Start();
			Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
			_ = Task.Run(AnnehmenAsync);
		}

		public string Adresse => $"http://127.0.0.1:{Port}";

		private async Task AnnehmenAsync()
		{
			while (!_cts.IsCancellationRequested)
			{
				TcpClient client;
				try { client = await _listener.AcceptTcpClientAsync(_cts.Token); }
				catch { return; }
				_ = Task.Run(() => BedienenAsync(client));
			}
		}

		private async Task BedienenAsync(TcpClient client)
		{
			using (client)
			{
				try
				{
					var stream = client.GetStream();
					var reader = new StreamReader(stream, Encoding.ASCII);
					string zeile = await reader.ReadLineAsync();
					if (zeile == null) return;
					while (!string.IsNullOrEmpty(await reader.ReadLineAsync())) { }
					var teile = zeile.Split(' ');
					var ziel = teile.Length > 1 ? teile[1] : "/";
					lock (Pfade) Pfade.Add(ziel);
					var query = Abfrage(ziel);
					query.TryGetValue("REQUEST", out var request);
					byte[] body;
					string typ;
					int status = 200;
					if (string.Equals(request, "GetMap", StringComparison.OrdinalIgnoreCase))
					{
						lock (GetMapAnfragen) GetMapAnfragen.Add(query);
						body = Zeichnen(query);
						typ = "image/png";
						if (body == null) { status = 400; body = Encoding.UTF8.GetBytes("bad GetMap"); typ = "text/plain"; }
					}
					else
					{
						// GetCapabilities, and any capabilities document asked for by its own path
						body = Encoding.UTF8.GetBytes(Capabilities());
						typ = "application/vnd.ogc.wms_xml";
					}
					var kopf = $"HTTP/1.1 {status} {(status == 200 ? "OK" : "Error")}\r\nContent-Type: {typ}\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n";
					var kb = Encoding.ASCII.GetBytes(kopf);
					await stream.WriteAsync(kb, 0, kb.Length);
					await stream.WriteAsync(body, 0, body.Length);
					await stream.FlushAsync();
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine("WmsServer: " + ex.Message);
				}
			}
		}

		/// <summary>Query parameters, keys upper case (WMS keys are case-insensitive).</summary>
		public static Dictionary<string, string> Abfrage(string ziel)
		{
			var d = new Dictionary<string, string>();
			int i = ziel.IndexOf('?');
			if (i < 0) return d;
			foreach (var p in ziel.Substring(i + 1).Split('&'))
			{
				if (p.Length == 0) continue;
				int g = p.IndexOf('=');
				var k = Uri.UnescapeDataString(g < 0 ? p : p.Substring(0, g)).ToUpperInvariant();
				var v = g < 0 ? "" : Uri.UnescapeDataString(p.Substring(g + 1).Replace('+', ' '));
				d[k] = v;
			}
			return d;
		}

		private static string Capabilities()
		{
			return "<?xml version=\"1.0\"?><WMT_MS_Capabilities version=\"1.1.1\"><Service><Name>OGC:WMS</Name><Title>NorbeTiaLT WMS stand-in</Title>"
				+ $"<MaxWidth>{MaxGröße}</MaxWidth><MaxHeight>{MaxGröße}</MaxHeight></Service>"
				+ "<Capability><Layer><Title>Raster</Title><SRS>EPSG:25832</SRS><SRS>EPSG:25833</SRS><Layer><Name>raster</Name><Title>Raster</Title></Layer></Layer></Capability></WMT_MS_Capabilities>";
		}

		/// <summary>
		/// Draws the box minx,miny,maxx,maxy (easting, northing) into WIDTH x HEIGHT pixels: a grid
		/// every 1, 2 or 5 x 10^n metres (about 4 to 10 lines), labelled with its coordinates.
		/// </summary>
		public static byte[] Zeichnen(Dictionary<string, string> q)
		{
			var inv = CultureInfo.InvariantCulture;
			if (!q.TryGetValue("BBOX", out var bbox) || !q.TryGetValue("WIDTH", out var ws) || !q.TryGetValue("HEIGHT", out var hs)) return null;
			var b = bbox.Split(',');
			if (b.Length != 4) return null;
			if (!double.TryParse(b[0], NumberStyles.Float, inv, out var minx) || !double.TryParse(b[1], NumberStyles.Float, inv, out var miny)
				|| !double.TryParse(b[2], NumberStyles.Float, inv, out var maxx) || !double.TryParse(b[3], NumberStyles.Float, inv, out var maxy)) return null;
			if (!double.TryParse(ws, NumberStyles.Float, inv, out var wd) || !double.TryParse(hs, NumberStyles.Float, inv, out var hd)) return null;
			int w = (int)wd, h = (int)hd;
			if (w <= 0 || h <= 0 || w > MaxGröße || h > MaxGröße || maxx <= minx || maxy <= miny) return null;

			using var bmp = new SKBitmap(w, h);
			using var canvas = new SKCanvas(bmp);
			canvas.Clear(new SKColor(0xF2, 0xEF, 0xE6));
			double sx = w / (maxx - minx), sy = h / (maxy - miny);
			double schritt = Schritt(Math.Max(maxx - minx, maxy - miny));
			using var stift = new SKPaint { Color = new SKColor(0x9A, 0xA8, 0xB8), StrokeWidth = 1, IsAntialias = true };
			using var schrift = new SKPaint { Color = new SKColor(0x50, 0x60, 0x70), TextSize = 12, IsAntialias = true };
			for (double x = Math.Ceiling(minx / schritt) * schritt; x <= maxx; x += schritt)
			{
				float px = (float)((x - minx) * sx);
				canvas.DrawLine(px, 0, px, h, stift);
				canvas.DrawText(x.ToString("0", inv), px + 2, h - 4, schrift);
			}
			for (double y = Math.Ceiling(miny / schritt) * schritt; y <= maxy; y += schritt)
			{
				float py = (float)((maxy - y) * sy);
				canvas.DrawLine(0, py, w, py, stift);
				canvas.DrawText(y.ToString("0", inv), 2, py - 2, schrift);
			}
			q.TryGetValue("LAYERS", out var layer);
			canvas.DrawText($"{layer} {bbox}", 4, 14, schrift);
			canvas.Flush();
			using var img = SKImage.FromBitmap(bmp);
			using var data = img.Encode(SKEncodedImageFormat.Png, 100);
			return data.ToArray();
		}

		private static double Schritt(double ausdehnung)
		{
			double roh = ausdehnung / 6;
			double p = Math.Pow(10, Math.Floor(Math.Log10(roh)));
			foreach (var f in new[] { 1, 2, 5, 10 }) if (f * p >= roh) return f * p;
			return 10 * p;
		}

		public void Dispose()
		{
			_cts.Cancel();
			_listener.Stop();
		}
	}

	public static class Program
	{
		/// <summary>dotnet run --project stubs/WmsServer -- [port]   (default 8090)</summary>
		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 8090;
			using var server = new WmsServer(port);
			Console.WriteLine($"WMS stand-in on {server.Adresse} (GetCapabilities, GetMap)");
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
