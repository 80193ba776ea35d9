// Stands in for a GNSS receiver: per TCP client one NMEA 0183 epoch per Takt (GSA, GSV, GST, RMC, GGA and $GNETC,
// which the EMLID RS3 drivers wait for), real checksums and the current UTC time; bytes coming in are read as
// RTCM3 (0xD3 frames with CRC-24Q) and counted.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GnssEmpfaenger
{
    public class Empfaenger
    {
        public double Breite { get; set; } = 51.5123;
        public double Laenge { get; set; } = 7.4652;
        /// <summary>Höhe über dem Geoid (GGA-Feld 9), Meter.</summary>
        public double Hoehe { get; set; } = 95.3;
        public double Geoid { get; set; } = 47.4;
        /// <summary>GGA-Fixqualität: 4 = RTK fixed.</summary>
        public int Fix { get; set; } = 4;
        public int TaktMs { get; set; } = 1000;
        /// <summary>Die Position läuft je Epoche auf einem Kreis dieses Radius (Meter) um, vier Epochen mitteln genau auf sie.</summary>
        public double Streuung { get; set; } = 0.005;

        /// <summary>Satelliten (System-ID, PRN, Elevation, Azimut, SNR); alle in der Lösung.</summary>
        public static readonly (int System, int Prn, int Elev, int Azi, int Snr)[] Satelliten =
        {
            (1, 5, 45, 120, 45), (1, 13, 60, 210, 48), (1, 15, 30, 300, 42), (1, 20, 15, 45, 38), (1, 24, 50, 80, 46),
            (2, 70, 35, 160, 41), (2, 71, 65, 250, 44), (2, 80, 20, 10, 36),
        };

        public long RtcmBytes => Interlocked.Read(ref rtcmBytes);
        public long RtcmRahmen => Interlocked.Read(ref rtcmRahmen);
        public long SonstigeBytes => Interlocked.Read(ref sonstigeBytes);
        public int LetzteNachricht { get; private set; }
        public int LetzteStationsId { get; private set; }
        /// <summary>Nach jedem gültigen RTCM3-Rahmen, mit der Nachrichtennummer.</summary>
        public event EventHandler<int> KorrekturEmpfangen;

        long rtcmBytes, rtcmRahmen, sonstigeBytes;
        TcpListener listener;
        readonly CancellationTokenSource ende = new CancellationTokenSource();
        readonly List<TcpClient> clients = new List<TcpClient>();

        /// <summary>Lauscht auf 127.0.0.1:port (0 = freier Port) und gibt den Port zurück.</summary>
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
            lock (clients)
                foreach (var c in clients) c.Close();
        }

        async Task AnnehmenAsync()
        {
            while (!ende.IsCancellationRequested)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); }
                catch { return; }
                lock (clients) clients.Add(client);
                _ = SendenAsync(client);
                _ = LesenAsync(client);
            }
        }

        async Task SendenAsync(TcpClient client)
        {
            var stream = client.GetStream();
            try
            {
                for (int n = 0; !ende.IsCancellationRequested; n++)
                {
                    byte[] daten = Encoding.ASCII.GetBytes(string.Concat(Epoche(DateTime.UtcNow, n).ConvertAll(z => z + "\r\n")));
                    await stream.WriteAsync(daten, 0, daten.Length, ende.Token);
                    await Task.Delay(TaktMs, ende.Token);
                }
            }
            catch { client.Close(); }
        }

        async Task LesenAsync(TcpClient client)
        {
            var puffer = new List<byte>();
            var block = new byte[4096];
            try
            {
                var stream = client.GetStream();
                int n;
                while ((n = await stream.ReadAsync(block, 0, block.Length, ende.Token)) > 0)
                {
                    for (int i = 0; i < n; i++) puffer.Add(block[i]);
                    RahmenSuchen(puffer);
                }
            }
            catch { }
        }

        /// <summary>Nimmt vollständige RTCM3-Rahmen aus dem Puffer; Bytes außerhalb gültiger Rahmen zählen als sonstige.</summary>
        void RahmenSuchen(List<byte> p)
        {
            while (p.Count > 0)
            {
                if (p[0] != 0xD3) { p.RemoveAt(0); Interlocked.Increment(ref sonstigeBytes); continue; }
                if (p.Count < 3) return;
                int laenge = ((p[1] & 0x03) << 8) | p[2];
                if (p.Count < laenge + 6) return;
                byte[] rahmen = p.GetRange(0, laenge + 6).ToArray();
                if (Crc24q(rahmen, laenge + 3) != (uint)((rahmen[laenge + 3] << 16) | (rahmen[laenge + 4] << 8) | rahmen[laenge + 5]))
                {
                    p.RemoveAt(0); Interlocked.Increment(ref sonstigeBytes); continue;
                }
                p.RemoveRange(0, laenge + 6);
                LetzteNachricht = (int)Bits(rahmen, 24, 12);
                if (LetzteNachricht == 1005 || LetzteNachricht == 1006)
                    LetzteStationsId = (int)Bits(rahmen, 36, 12);
                Interlocked.Add(ref rtcmBytes, rahmen.Length);
                Interlocked.Increment(ref rtcmRahmen);
                KorrekturEmpfangen?.Invoke(this, LetzteNachricht);
            }
        }

        static uint Bits(byte[] b, int pos, int len)
        {
            uint v = 0;
            for (int i = pos; i < pos + len; i++) v = (v << 1) | (uint)((b[i / 8] >> (7 - i % 8)) & 1);
            return v;
        }

        public static uint Crc24q(byte[] b, int len)
        {
            uint crc = 0;
            for (int i = 0; i < len; i++)
            {
                crc ^= (uint)b[i] << 16;
                for (int j = 0; j < 8; j++)
                {
                    crc <<= 1;
                    if ((crc & 0x1000000) != 0) crc ^= 0x1864CFB;
                }
            }
            return crc & 0xFFFFFF;
        }

        /// <summary>Die Sätze einer Epoche; die Position läuft auf dem Streuungskreis (Epoche n).</summary>
        public List<string> Epoche(DateTime utc, int n)
        {
            double winkel = Math.PI / 2 * (n % 4);
            double breite = Breite + Streuung * Math.Cos(winkel) / 111320.0;
            double laenge = Laenge + Streuung * Math.Sin(winkel) / (111320.0 * Math.Cos(Breite * Math.PI / 180));
            string zeit = utc.ToString("HHmmss.ff", CultureInfo.InvariantCulture);
            var l = new List<string>();
            foreach (int sys in new[] { 1, 2 })
            {
                var prns = Array.ConvertAll(Array.FindAll(Satelliten, s => s.System == sys), s => s.Prn.ToString("00"));
                var felder = new string[12];
                Array.Copy(prns, felder, prns.Length);
                l.Add($"GNGSA,A,3,{string.Join(",", felder)},1.6,0.9,1.3,{sys}");
            }
            foreach (var (sys, talker) in new[] { (1, "GP"), (2, "GL") })
            {
                var sats = Array.FindAll(Satelliten, s => s.System == sys);
                int anzahl = (sats.Length + 3) / 4;
                for (int m = 0; m < anzahl; m++)
                {
                    var sb = new StringBuilder($"{talker}GSV,{anzahl},{m + 1},{sats.Length:00}");
                    for (int k = m * 4; k < Math.Min(sats.Length, m * 4 + 4); k++)
                        sb.Append($",{sats[k].Prn:00},{sats[k].Elev:00},{sats[k].Azi:000},{sats[k].Snr:00}");
                    l.Add(sb.ToString());
                }
            }
            l.Add($"GNGST,{zeit},0.010,0.008,0.006,45.0,0.007,0.006,0.012");
            l.Add($"GNRMC,{zeit},A,{Grad(breite, 2, "N", "S")},{Grad(laenge, 3, "E", "W")},0.02,0.0,{utc:ddMMyy},,,R");
            l.Add(string.Create(CultureInfo.InvariantCulture, $"GNGGA,{zeit},{Grad(breite, 2, "N", "S")},{Grad(laenge, 3, "E", "W")},{Fix},{Satelliten.Length:00},0.9,{Hoehe:0.000},M,{Geoid:0.000},M,1.0,0001"));
            l.Add($"GNETC,{zeit},-1,-1,0.00,0.00,0.00,0.0000,0.0000,0.0000");
            return l.ConvertAll(s => "$" + s + "*" + Pruefsumme(s));
        }

        /// <summary>NMEA-Prüfsumme: XOR aller Zeichen zwischen "$" und "*", zwei Hex-Ziffern.</summary>
        public static string Pruefsumme(string satz)
        {
            byte x = 0;
            foreach (char c in satz) x ^= (byte)c;
            return x.ToString("X2");
        }

        static string Grad(double wert, int stellen, string pos, string neg)
        {
            double a = Math.Abs(wert);
            int grad = (int)a;
            double minuten = (a - grad) * 60;
            return grad.ToString(new string('0', stellen), CultureInfo.InvariantCulture) + minuten.ToString("00.0000000", CultureInfo.InvariantCulture) + "," + (wert < 0 ? neg : pos);
        }
    }
}
