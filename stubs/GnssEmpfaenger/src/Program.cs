// Stands in for a GNSS receiver (a Bluetooth/Wi-Fi rover): NMEA 0183 over TCP on 127.0.0.1, RTCM corrections in.
// Start: dotnet run --project stubs/GnssEmpfaenger -- --port 9001 --breite 51.5123 --laenge 7.4652 --hoehe 95.3
// A line BREITE LAENGE [HOEHE] on its console moves it (from the next epoch on, for every client).
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;

namespace GnssEmpfaenger
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var e = new Empfaenger();
            int port = 9001;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string wert = args[i + 1];
                switch (args[i])
                {
                    case "--port": port = int.Parse(wert); break;
                    case "--breite": e.Breite = Zahl(wert); break;
                    case "--laenge": e.Laenge = Zahl(wert); break;
                    case "--hoehe": e.Hoehe = Zahl(wert); break;
                    case "--geoid": e.Geoid = Zahl(wert); break;
                    case "--fix": e.Fix = int.Parse(wert); break;
                    case "--takt": e.TaktMs = int.Parse(wert); break;
                    case "--streuung": e.Streuung = Zahl(wert); break;
                    default:
                        Console.Error.WriteLine("Optionen: --port N --breite GRAD --laenge GRAD --hoehe M [--geoid M] [--fix 0-8] [--takt MS] [--streuung M]");
                        return 2;
                }
            }
            port = e.Start(port);
            Console.WriteLine($"GnssEmpfaenger auf 127.0.0.1:{port}, Position {e.Breite.ToString(CultureInfo.InvariantCulture)} {e.Laenge.ToString(CultureInfo.InvariantCulture)}, Fix {e.Fix}, Takt {e.TaktMs} ms");
            e.KorrekturEmpfangen += (s, a) => Console.WriteLine($"Korrekturdaten: {e.RtcmRahmen} RTCM3-Rahmen, {e.RtcmBytes} Bytes (Nachricht {a}), sonstige Bytes {e.SonstigeBytes}");
            string zeile;
            while (EingabeLesbar() && (zeile = Console.ReadLine()) != null)
            {
                var teile = zeile.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                double breite = 0, laenge = 0, hoehe = e.Hoehe;
                if (teile.Length < 2 || teile.Length > 3 || !Zahl(teile[0], out breite) || !Zahl(teile[1], out laenge) || (teile.Length == 3 && !Zahl(teile[2], out hoehe)))
                {
                    Console.Error.WriteLine("Eingabe: BREITE LAENGE [HOEHE]");
                    continue;
                }
                (e.Breite, e.Laenge, e.Hoehe) = (breite, laenge, hoehe);
                Console.WriteLine($"Position {breite.ToString(CultureInfo.InvariantCulture)} {laenge.ToString(CultureInfo.InvariantCulture)} {hoehe.ToString(CultureInfo.InvariantCulture)}");
            }
            new ManualResetEvent(false).WaitOne();
            return 0;
        }

        static double Zahl(string s) => double.Parse(s, CultureInfo.InvariantCulture);

        /// <summary>Not in the background of a terminal, where reading it would stop the receiver.</summary>
        static bool EingabeLesbar() => Console.IsInputRedirected || tcgetpgrp(0) == getpgrp();

        [DllImport("libc")] static extern int tcgetpgrp(int fd);
        [DllImport("libc")] static extern int getpgrp();

        static bool Zahl(string s, out double wert) => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out wert);
    }
}
