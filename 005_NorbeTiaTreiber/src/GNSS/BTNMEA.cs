using NorbeTia.Treiber.Socket;
using System;
using System.Threading.Tasks;

namespace NorbeTia.Treiber.GNSS
{
    /// <summary>
    /// Enthält den Treiber für allgemeine Bluetooth-Geräte, die reine NMEA-Daten ausgeben
    /// </summary>
    public class BTNMEA : BasisGNSS
    {
        /// <summary>
        /// gibt den Bezeichnung des GPS-Treibers wieder, der im Framework genutzt wird
        /// </summary>
        public const string AntennenTreiberBezeichnung = "NMEA über Bluetooth";
        public override eGNSSTreiber Treiber => eGNSSTreiber.BTNMEA;

        public override string Bezeichnung => AntennenTreiberBezeichnung;

        public override bool UnterstütztGPS => true;

        public override bool UnterstütztKorrekturDaten => true;

        public override bool UnterstütztBatterieStatus => false;

        public override bool UnterstütztNetzInformation => false;

        public override double ChipsatzOffset { get { return 0; } }


        ///<inheritdoc/>
        public override Task SendRTCMDataAsync(byte[] rtcmData)
        {
            return Task.CompletedTask;
        }

        public override bool UnterstütztExterneKorrekturDaten => false;

        public override eModemArt ArtDesModems => eModemArt.keinInternesModem;

        /// <summary>
        /// Die Antenne kann auch eine BT_Antenne sein, die nur NMEA aufzeichnet.
        /// </summary>
        public iGsTextStreamSocket Socket { get; internal set; }

        /// <summary>
        /// Konstruktor ohne Socket-Übergabe
        /// </summary>
        public BTNMEA()
        {

        }

        /// <summary>
        /// Der Konstruktor erwartet das Socket-Objekt
        /// </summary>
        /// <param name="Socket"></param>
        public BTNMEA(iGsTextStreamSocket Socket)
        {
            // The socket must be non-null in this constructor, because the handler is attached
            // immediately.
            this.Socket = Socket;
            Socket.TextEmpfangen += Socket_TextEmpfangen;
        }

        /// <summary>
        /// Eventhandler, der die empfangenen NMEA weiterreicht
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Socket_TextEmpfangen(object sender, TextEmpfangenEventHandler e)
        {
            // Every received line is forwarded unfiltered, because this receiver is expected to
            // send only NMEA.
            SetNMEAEmpfangen(e.Line);
        }

        public override string ToString()
        {
            return Bezeichnung;
        }

        /// <summary>
        /// Löst die Verbindung mit der Antenne auf
        /// </summary>
        /// <returns></returns>
        public override async Task<bool> AntenneTrennenAsync()
        {

            // Returns false when there is no socket or when the antenna is already disconnected,
            // so repeated calls do not close the socket twice.
            if ((Socket != null) && AntenneVerbunden)
            {
                // The flag is cleared before the socket closes, so the GUI shows the disconnect
                // even if closing takes time.
                AntenneVerbunden = false;
                await Socket.CloseAsync();
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Öffnet die Verbindung zur Antenne über den Socket
        /// </summary>
        /// <param name="cts"></param>
        /// <returns></returns>
        public override async Task<bool> AntenneVerbindenAsync(System.Threading.CancellationTokenSource cts)
        {

            // Without a socket, or if opening fails, the connected flag stays unchanged.
            if (Socket != null)
            {
                if (await Socket.OpenAsync())
                {
                    AntenneVerbunden = true;

                    return true;
                }
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Trennt RTK-Modus
        /// </summary>
        /// <returns></returns>
        public override Task<bool> RTKTrennenAsync()
        {
            // The receiver gets corrections from outside, so RTK calls succeed without doing
            // anything.
            return Task.FromResult<bool>(true);

        }

        /// <summary>
        /// Verbindet im RTK-Modus
        /// </summary>
        /// <returns></returns>
        public override Task<bool> RTKVerbindenAsync()
        {
            return Task.FromResult<bool>(true);
        }

        /// <summary>
        /// Gibt nichts zurück
        /// </summary>
        /// <returns></returns>
        public override Task<bool> AntennenInformationenAuslesenAsync()
        {
            return Task.FromResult<bool>(true);
        }
    }
}
