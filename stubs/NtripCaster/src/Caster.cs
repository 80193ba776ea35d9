// Stands in for an NTRIP v1 caster: "GET /" gives the source table; "GET /<mountpoint>" with the right Basic
// login gives "ICY 200 OK" and then RTCM3 frames 1005/1006 (CRC-24Q) of the configured reference station, one per
// Takt; GGA lines from the rover are read and counted. A wrong login gets "401 Unauthorized".
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace NtripCaster
{
    public class Caster
    {
        public string Mountpoint { get; set; } = "NORB00";
        public string Benutzer { get; set; } = "nutzer";
        public string Kennwort { get; set; } = "geheim";
        public int StationsId { get; set; } = 1234;
        public double Breite { get; set; } = 51.5100;
        public double Laenge { get; set; } = 7.4600;
        /// <summary>Ellipsoidische Höhe der Station, Meter.</summary>
        public double Hoehe { get; set; } = 140.0;
        public double Antennenhoehe { get; set; } = 0.0;
        public int TaktMs { get; set; } = 1000;
        /// <summary>Rahmen je Verbindung, 0 = ohne Ende.</summary>
        public int RahmenJeVerbindung { get; set; }

        public long GesendeteBytes => Interlocked.Read(ref gesendeteBytes);
        public long GesendeteRahmen => Interlocked.Read(ref gesendeteRahmen);
        public int EmpfangeneGga => empfangeneGga;
        public event EventHandler<string> Meldung;

        long gesendeteBytes, gesendeteRahmen;
        int empfangeneGga;
        TcpListener listener;
        readonly CancellationTokenSource ende = new CancellationTokenSource();

        public int Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            _ = AnnehmenAsync();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void Stop()
        {
            ende.Cancel();
            listener.Stop();
        }

        async Task AnnehmenAsync()
        {
            while (!ende.IsCancellationRequested)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); }
                catch { return; }
                _ = BedienenAsync(client);
            }
        }

        async Task BedienenAsync(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var stream = client.GetStream();
                    string kopf = await KopfLesenAsync(stream);
                    string[] zeilen = kopf.Split("\r\n");
                    string pfad = zeilen[0].Split(' ').Length > 1 ? zeilen[0].Split(' ')[1].TrimStart('/') : "";
                    if (pfad != Mountpoint)
                    {
                        await SchreibenAsync(stream, Quellentabelle());
                        return;
                    }
                    string erwartet = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(Benutzer + ":" + Kennwort));
                    if (Array.Find(zeilen, z => z.StartsWith("Authorization:", StringComparison.OrdinalIgnoreCase))?.Substring(14).Trim() != erwartet)
                    {
                        Meldung?.Invoke(this, "Anmeldung abgewiesen");
                        await SchreibenAsync(stream, "HTTP/1.0 401 Unauthorized\r\nWWW-Authenticate: Basic realm=\"/" + Mountpoint + "\"\r\n\r\n");
                        return;
                    }
                    await SchreibenAsync(stream, "ICY 200 OK\r\n\r\n");
                    Meldung?.Invoke(this, "Rover verbunden");
                    var verbindung = CancellationTokenSource.CreateLinkedTokenSource(ende.Token);
                    _ = GgaLesenAsync(stream, verbindung);
                    for (int n = 0; (RahmenJeVerbindung == 0 || n < RahmenJeVerbindung) && !verbindung.IsCancellationRequested; n++)
                    {
                        await Task.Delay(TaktMs, verbindung.Token);
                        byte[] rahmen = Rtcm.Rahmen(n % 2 == 0 ? Rtcm.Nachricht1005(StationsId, Breite, Laenge, Hoehe) : Rtcm.Nachricht1006(StationsId, Breite, Laenge, Hoehe, Antennenhoehe));
                        await stream.WriteAsync(rahmen, 0, rahmen.Length, verbindung.Token);
                        Interlocked.Add(ref gesendeteBytes, rahmen.Length);
                        Interlocked.Increment(ref gesendeteRahmen);
                    }
                    await Task.Delay(Timeout.Infinite, verbindung.Token);
                }
                catch { }
            }
        }

        async Task GgaLesenAsync(NetworkStream stream, CancellationTokenSource verbindung)
        {
            var text = new StringBuilder();
            var block = new byte[1024];
            try
            {
                int n;
                while ((n = await stream.ReadAsync(block, 0, block.Length, verbindung.Token)) > 0)
                {
                    text.Append(Encoding.ASCII.GetString(block, 0, n));
                    string s = text.ToString();
                    int ende;
                    while ((ende = s.IndexOf('\n')) >= 0)
                    {
                        string zeile = s.Substring(0, ende).Trim();
                        s = s.Substring(ende + 1);
                        if (zeile.Length > 6 && zeile.Substring(3, 3) == "GGA")
                        {
                            Interlocked.Increment(ref empfangeneGga);
                            Meldung?.Invoke(this, "GGA vom Rover: " + zeile);
                        }
                    }
                    text.Clear().Append(s);
                }
            }
            catch { }
            verbindung.Cancel();
        }

        string Quellentabelle()
        {
            string str = string.Create(System.Globalization.CultureInfo.InvariantCulture, $"STR;{Mountpoint};NorbeTia Teststation;RTCM 3.2;1005(2),1006(2);0;GPS+GLO;NorbeTia;DEU;{Breite:F2};{Laenge:F2};1;0;NtripCaster;none;B;N;500;\r\n");
            string inhalt = str + "ENDSOURCETABLE\r\n";
            return "SOURCETABLE 200 OK\r\nServer: NtripCaster (Stand-in)/1.0\r\nContent-Type: text/plain\r\nContent-Length: " + inhalt.Length + "\r\n\r\n" + inhalt;
        }

        static async Task<string> KopfLesenAsync(NetworkStream stream)
        {
            var sb = new StringBuilder();
            var b = new byte[1];
            while (!sb.ToString().EndsWith("\r\n\r\n") && await stream.ReadAsync(b, 0, 1) == 1)
                sb.Append((char)b[0]);
            return sb.ToString();
        }

        static Task SchreibenAsync(NetworkStream stream, string text)
        {
            byte[] b = Encoding.ASCII.GetBytes(text);
            return stream.WriteAsync(b, 0, b.Length);
        }
    }
}
