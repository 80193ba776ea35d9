using NorbeTia.Treiber.Socket;
using System;
using System.Threading.Tasks;

namespace NorbeTia.Treiber.GNSS
{

    /// <summary>
    /// Enthält den Treiber für das interne GPS des Telefons
    /// </summary>
    public class InternGNSS : BasisGNSS
    {

        /// <summary>
        /// gibt den Bezeichnung des GPS-Treibers wieder, der im Framework genutzt wird
        /// </summary>
        public const string AntennenTreiberBezeichnung = "Telefon GPS";

        public override string Bezeichnung => AntennenTreiberBezeichnung;

        public override eGNSSTreiber Treiber => eGNSSTreiber.Intern;

        public override bool UnterstütztGPS => true;

        public override bool UnterstütztKorrekturDaten => false;

        public override bool UnterstütztBatterieStatus => false;

        public override bool UnterstütztNetzInformation => false;

        public override bool UnterstütztExterneKorrekturDaten => false;

        public override double ChipsatzOffset
        {
            get
            {
                return 0;
            }
        }

        public override NorbeTia.Treiber.GNSS.eVerbindungsart Verbindungsart => eVerbindungsart.GeräteGPS;

        public override eModemArt ArtDesModems => eModemArt.keinInternesModem;



        /// <summary>
        /// Konstruktor ohne Schnittstelle
        /// </summary>
        public InternGNSS()
        {
        }

        /// <summary>
        /// Konstruktor mit anzubindender Schnittstelle an das Gerät
        /// </summary>
        /// <param name="gerät"></param>
        public InternGNSS(iInternGNSS gerät)
        {
            // The device instance is required here. The parameterless constructor leaves gerät
            // null, and connecting or disconnecting then fails.
            this.gerät = gerät;
            // Subscribed once for the lifetime of the driver. Connect and disconnect only start
            // and stop the device output.
            this.gerät.TextEmpfangen += Socket_TextEmpfangen;
        }


        /// <summary>
        /// Löst die Verbindung mit der Antenne auf
        /// </summary>
        /// <returns></returns>
        public override Task<bool> AntenneTrennenAsync()
        {
            // The device output is stopped before the flag is cleared.
            gerät.StopNMEA();

            AntenneVerbunden = false;

            return Task.FromResult<bool>(true);
        }

        /// <summary>
        /// Startet die NMEA-Ausgabe des Gerätes
        /// </summary>
        /// <param name="cts"></param>
        /// <returns></returns>
        public override async Task<bool> AntenneVerbindenAsync(System.Threading.CancellationTokenSource cts)
        {

            gerät.StartNMEA();

            AntenneVerbunden = true;

            return true;
        }


        /// <summary>
        /// Trennt RTK-Modus
        /// </summary>
        /// <returns></returns>
        public override Task<bool> RTKTrennenAsync()
        {
            // The phone receiver has no RTK mode, so both RTK calls report false.
            return Task.FromResult<bool>(false);


        }

        /// <summary>
        /// Verbindet im RTK-Modus
        /// </summary>
        /// <returns></returns>
        public override Task<bool> RTKVerbindenAsync()
        {
            return Task.FromResult<bool>(false);
        }

        /// <summary>
        /// Gibt nichts zurück
        /// </summary>
        /// <returns></returns>
        public override Task<bool> AntennenInformationenAuslesenAsync()
        {
            return Task.FromResult<bool>(false);
        }

        /// <summary>
        /// Methode leer
        /// </summary>
        /// <param name="rtcmData"></param>
        public override Task SendRTCMDataAsync(byte[] rtcmData)
        {
            return Task.CompletedTask;
        }

        private void Socket_TextEmpfangen(object sender, TextEmpfangenEventHandler e)
        {

            // Only NMEA sentences, which start with "$", are forwarded. Other device text is
            // dropped.
            if (e.Line.StartsWith("$"))
                SetNMEAEmpfangen(e.Line);
        }

        iInternGNSS gerät;
    }
}
