/*
 * Simulates an antenna by replaying NMEA text from a resource embedded in the assembly, repeating
 * it for as long as AntenneVerbunden is true. AntenneVerbindenAsync sets the flag and starts
 * DatenlesenAsync on the thread pool without awaiting it. AntenneTrennenAsync only clears the
 * flag; the reader checks it before every character and every pass and stops by itself. The RTK,
 * information and RTCM methods return fixed results and send nothing.
 */
using NorbeTia.Treiber.Zugangsprofile;
using System;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;

namespace NorbeTia.Treiber.GNSS
{
    /// <summary>
    /// Dummy-Treiber, der NMEA-Daten aus einer eingebetteten Datei liest
    /// </summary>
    public class DummyGPS : BasisGNSS
    {
        /// <summary>
        /// gibt den Bezeichnung des GPS-Treibers wieder, der im Framework genutzt wird
        /// </summary>
        public const string AntennenTreiberBezeichnung = "Antennendummy (Datei)";

        public override eGNSSTreiber Treiber => eGNSSTreiber.GNSSDummy;

        public override string Bezeichnung { get; } = AntennenTreiberBezeichnung;

        public override bool UnterstütztNetzInformation { get; } = false;

        public override double ChipsatzOffset => 0.134;

        public override bool UnterstütztGPS => true;

        public override eModemArt ArtDesModems => eModemArt.keinInternesModem;

        public override bool UnterstütztKorrekturDaten => true;

        public override bool UnterstütztBatterieStatus => false;

        public override bool UnterstütztExterneKorrekturDaten => false;

        public override eVerbindungsart Verbindungsart => eVerbindungsart.Datei;

        /// <summary>
        /// Pause in milliseconds after each chunk handed to SetNMEAEmpfangen; zero or less replays
        /// the file without waiting.
        /// </summary>
        public int Takt = 1000;

        /// <summary>
        /// The profiles are only stored; none of the methods shown here read them.
        /// </summary>
        public DummyGPS(APNProfil APNProfil, RTKProfil RTKProfil)
        {
            this.APNProfil = APNProfil;
            this.RTKProfil = RTKProfil;
        }

        public DummyGPS()
        {
            APNProfil = null;
            RTKProfil = null;
        }

        /// <summary>
        /// Returns true whether or not a connection existed; clearing the flag is what ends the
        /// reading loop in DatenlesenAsync.
        /// </summary>
        public async override Task<bool> AntenneTrennenAsync()
        {

            if (AntenneVerbunden)
            {
                AntenneVerbunden = false;
                TextAntennenStatus = "Antenne getrennt";
            }
            return true;
        }

        public async override Task<bool> AntenneVerbindenAsync(System.Threading.CancellationTokenSource cts)
        {
            // The guard keeps a second call from starting a second reader while the first one is
            // still running.
            if (!AntenneVerbunden)
            {
                AntenneVerbunden = true;
                _ = Task.Run(() => DatenlesenAsync());
            }
            return true;
        }

        async Task DatenlesenAsync()
        {
            try
            { 
            // When the end of the resource is reached, the outer loop opens it again, so the
            // recording repeats until disconnect.
            while (AntenneVerbunden)
            {
                Assembly _assembly = Assembly.GetAssembly(typeof(DummyGPS));
                string resourceName = "NorbeTia.Treiber.nmea_pnr21_hof_26-03-31.txt";
                using (Stream stream = _assembly.GetManifestResourceStream(resourceName))
                {
                    using (StreamReader sr = new StreamReader(stream))
                    {
                        TextAntennenStatus = resourceName + " geladen";
                        string text = "";
                        while (!sr.EndOfStream)
                        {

                                if (AntenneVerbunden == false) break;
                                // Characters are collected one at a time, and the buffer is passed
                                // on as soon as it contains GGA. A chunk therefore runs from just
                                // after one GGA marker up to and including the next one: the rest
                                // of the previous GGA sentence, the other sentences, then the
                                // start of the next GGA sentence.
                                Int32 r = sr.Read();
                                text += (Char)r;
                                if (text.Contains("GGA"))
                                {
                                    SetNMEAEmpfangen(text);
                                    text = "";
                                    // With the default of 1000 this passes on about one chunk per
                                    // second.
                                    if (Takt > 0) await Task.Delay(Takt);
                                }
                        }
                    }
                }
            }

            }
            catch (System.Exception x)
            {
                // A missing resource gives a null stream, which StreamReader rejects. That
                // exception, like any other, ends the replay and is only written to the console,
                // while AntenneVerbunden stays true.
                Console.WriteLine(x.ToString());
            }
        }



        public async override Task<bool> RTKTrennenAsync()
        {
            return true;
        }

        public async override Task<bool> RTKVerbindenAsync()
        {
            // Always reports that no correction link was made.
            return false;
        }

        public override string ToString()
        {
            return Bezeichnung;
        }

        public override Task<bool> AntennenInformationenAuslesenAsync()
        {
            return Task.FromResult<bool>(false);
        }

        public override Task SendRTCMDataAsync(byte[] rtcmData)
        {
            return Task.CompletedTask;
        }
    }
}
