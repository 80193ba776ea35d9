// Stands in for an NTRIP v1 caster (a correction service) on 127.0.0.1.
// Start: dotnet run --project stubs/NtripCaster -- --port 2101 --mountpoint NORB00 --benutzer nutzer --kennwort geheim
using System;
using System.Globalization;
using System.Threading;

namespace NtripCaster
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var c = new Caster();
            int port = 2101;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string wert = args[i + 1];
                switch (args[i])
                {
                    case "--port": port = int.Parse(wert); break;
                    case "--mountpoint": c.Mountpoint = wert; break;
                    case "--benutzer": c.Benutzer = wert; break;
                    case "--kennwort": c.Kennwort = wert; break;
                    case "--station": c.StationsId = int.Parse(wert); break;
                    case "--breite": c.Breite = Zahl(wert); break;
                    case "--laenge": c.Laenge = Zahl(wert); break;
                    case "--hoehe": c.Hoehe = Zahl(wert); break;
                    case "--antenne": c.Antennenhoehe = Zahl(wert); break;
                    case "--takt": c.TaktMs = int.Parse(wert); break;
                    case "--rahmen": c.RahmenJeVerbindung = int.Parse(wert); break;
                    default:
                        Console.Error.WriteLine("Optionen: --port N --mountpoint NAME --benutzer NAME --kennwort WORT [--station ID] [--breite GRAD --laenge GRAD --hoehe M] [--antenne M] [--takt MS] [--rahmen N]");
                        return 2;
                }
            }
            port = c.Start(port);
            Console.WriteLine($"NtripCaster auf 127.0.0.1:{port}, Mountpoint {c.Mountpoint}, Station {c.StationsId}");
            c.Meldung += (s, m) => Console.WriteLine(m);
            new ManualResetEvent(false).WaitOne();
            return 0;
        }

        static double Zahl(string s) => double.Parse(s, CultureInfo.InvariantCulture);
    }
}
