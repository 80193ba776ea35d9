using NorbeTia.Treiber.NMEA;
using NorbeTia.Treiber.Socket;
using NorbeTia.Treiber.Zugangsprofile;
using IXRITRA.Funktionen.MVVM;
using IXRITRA.Logging;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using static NorbeTia.Treiber.Zugangsprofile.RTKProfil;

namespace NorbeTia.Treiber.GNSS
{
    /// <summary>
    /// Basisklasse für alle GNSS-Antennen. Es muss ein NMEA-Interface vorhanden sein. Optional kann eine eigene Verbindung für Netzwerk/korrekturdaten hergestellt werden
    /// </summary>
    public abstract class BasisGNSS : gsBindableBase
    {
        /// <summary>
        /// One logger per driver instance, tagged with BasisGNSS as context, so log lines from all
        /// derived drivers share one source name.
        /// </summary>
        private Serilog.ILogger logger = SerilogExtension.Logger.ForContext<BasisGNSS>();

        /// <summary>
        /// Die Bezeichnung des Antennentreibers
        /// </summary>
        /// <example>South RTK v1</example>
        public abstract string Bezeichnung { get; }

        /// <summary>
        /// Der vorhandene Treiber als Enum
        /// </summary>
        public abstract eGNSSTreiber Treiber { get; }


        /// <summary>
        /// Versionsnummer der Firmware
        /// </summary>
        public virtual string FirmwareString { get; set; } = "";

        /// <summary>
        /// Versionsnummer des Firmware-APIs
        /// </summary>
        public virtual string ApiVersionString { get; set; } = "";

        /// <summary>
        /// gibt den Offset z.B. zwischen L1 und L2/L5 des verwendeten Chipsatzes wieder. Der Unterschied entsteht durch unterschiedliche
        /// Phasencharakteristik der Antennen
        /// </summary>
        public abstract double ChipsatzOffset { get; }

        /// <summary>
        /// Hat die Antenne überhaupt eine GPS-Funktion
        /// </summary>
        public abstract bool UnterstütztGPS { get; }

        /// <summary>
        /// MinimalSNR in dBHz. Default-Einstellung ist 35.
        /// </summary>
        public virtual float SNR_Mask { get; set; } = 35;

        /// <summary>
        /// Hat die Antenne überhaupt eine RTK-Funktion
        /// </summary>
        public abstract bool UnterstütztKorrekturDaten { get; }

        /// <summary>
        /// Hat die Antenne eine Battery-Status-Anzeige
        /// </summary>
        public abstract bool UnterstütztBatterieStatus { get; }

        /// <summary>
        /// Hat die Antenne die Informationen über den Netzstatus der Verbindung
        /// </summary>
        public abstract bool UnterstütztNetzInformation { get; }

        /// <summary>
        /// Unterstützt der Treiber/Antenne das direkte Senden von RTCM-Korrekturdaten
        /// </summary>
        public abstract bool UnterstütztExterneKorrekturDaten { get; }

        /// <summary>
        /// Beschreibt, in wie fern im Treiber Modem-Einstellungen vorgenommen werden können oder nicht
        /// </summary>
        public abstract eModemArt ArtDesModems { get; }

        /// <summary>
        /// Zuletzt empfangener GGA-Datensatz
        /// </summary>
        private string lastGGA;

        #region Methoden


        /// <summary>
        /// Verbindet die Antenne nach Übergabe der Profile (RTKProfile,NTRIPProfil)
        /// </summary>
        /// <returns></returns>
        public abstract Task<bool> AntenneVerbindenAsync(CancellationTokenSource cts);

        /// <summary>
        /// Antenne trennen
        /// </summary>
        /// <returns></returns>
        public abstract Task<bool> AntenneTrennenAsync();

        /// <summary>
        /// Antennendetails auslesen
        /// </summary>
        /// <returns></returns>
        public abstract Task<bool> AntennenInformationenAuslesenAsync();

        /// <summary>
        /// RTK Verbindung herstellen
        /// </summary>
        /// <returns></returns>
        public abstract Task<bool> RTKVerbindenAsync();

        /// <summary>
        /// RTK Verbindung trennen
        /// </summary>
        /// <returns></returns>
        public abstract Task<bool> RTKTrennenAsync();

        /// <summary>
        /// RTCM Korrektur per eigenem NTRIP/RTK Protokol senden
        /// </summary>
        /// <param name="rtcmData"></param>
        /// <returns></returns>
        public abstract Task SendRTCMDataAsync(byte[] rtcmData);

        #endregion

        #region Events + Methoden

        /// <summary>
        /// Event bei Meldung
        /// </summary>
        public event EventHandler<AntennenInfoMeldung> ProgressInfo;

        /// <summary>
        /// Meldung zur GUI-Anzeige, etc
        /// </summary>
        /// <param name="progress"></param>
        public void Progress(string progress)
        {
            // Messages are logged before the event is raised, so they reach the log even when no
            // GUI handler is attached.
            logger.Information(progress);
            ProgressInfo?.Invoke(this, new AntennenInfoMeldung(progress));
        }


        /// <summary>
        /// EventHandler für BenutzerErrorMeldung
        /// </summary>
        public event EventHandler<AntennenErrorMeldung> BenutzerErrorMeldungEvent;

        /// <summary>
        /// Wenn ein benutzer-relevanter Fehler auftritt
        /// </summary>
        /// <param name="titel"></param>
        /// <param name="Meldung"></param>
        /// <param name="ausnahme"></param>
        public void BenutzerErrorMeldung(string titel, string Meldung, Exception ausnahme)
        {
            // Only the exception goes to the log; title and message reach the user only through
            // the event.
            this.logger.Error(ausnahme);
            // The exception may be null; handlers receive it as given in AntennenErrorMeldung.
            this.BenutzerErrorMeldungEvent?.Invoke(this, new AntennenErrorMeldung(titel, Meldung, ausnahme));
        }

        #endregion Events + Methoden


        /// <summary>
        /// Bei unterstützten Geräten kann die Seriennummer vom Gerät ausgelesen werden. Diese ist wichtig für neue Abolizenzen, die an die Seriennummer gebunden sind
        /// </summary>
        public virtual string Seriennummer { get; set; }


        /// <summary>
        /// Skymask
        /// </summary>
        public virtual int ElevationMask { get; set; }



        /// <summary>
        /// wenn auf der Antenne selbst eine Höhe definiert wurde gilt diese und gibt die GP-Referenzpunkte dann auch
        /// in der definierten Höhe aus. 
        /// </summary>
        public bool AntennenHöheVonAntenneDefiniert { get; set; } = false;

        /// <summary>
        /// Gibt an, ob die Antenne im Skyplot- oder Ausrichtmodus ist
        /// SkyplotModus gibt zurück, welcher Modus momentan von der Antenne ausgewählt wurde.
        /// </summary>

        public virtual eSkyplotModus SkyplotModus => eSkyplotModus.Einfach;


        /// <summary>
        /// falls die Antenne ohne Seriennummervergabe sofort an das Gerät angebunden werden kann, gibt dieses die Information preis. 
        /// </summary>
        public virtual bool UnterstütztAutomatischeSeriennummer { get; } = false;

   

        /// <summary>
        /// Hat die Antenne einen IMU
        /// </summary>
        public virtual bool HatImu { get; } = false;

        /// <summary>
        /// Gibt an, ob der IMU verwendet wird
        /// </summary>
        public virtual bool ImuVerwenden { get; set; } = false;

        /// <summary>
        /// Gibt an, ob der IMU deaktiviert werden kann
        /// </summary>
        public virtual bool Imu_Deaktivierbar { get; } = true;

        /// <summary>
        /// Übernimmt den Wert für den IMU
        /// </summary>
        /// <param name="value"></param>
        public virtual Task<bool> SetImuVerwendenAsync(bool value)
        {
            // The base implementation only stores the flag and reports success. Drivers whose
            // receiver must be told about the IMU override this method.
            this.ImuVerwenden = value;
            return Task.FromResult<bool>(true);

        }

        /// <summary>
        /// Gibt die Verbindungsart des Antennentreibers zurück
        /// </summary>
        public virtual eVerbindungsart Verbindungsart { get; }

        /// <summary>
        /// Bereitstellung der GPSDaten
        /// </summary>
        public GPSHandler GPSHandler
        {
            get
            {
                // The handler is created on first access and seeded with the chipset offset and
                // current rod height. Later changes to ChipsatzOffset are not copied into an
                // existing handler.
                if (_GPSHandler == null)
                {
                    _GPSHandler = new GPSHandler();
                    _GPSHandler.ChipsatzOffset = this.ChipsatzOffset;
                    // AntennenHöhe reads back through this same property, and _GPSHandler is
                    // already assigned at this point, so the call returns the new handler's
                    // default rod height rather than recursing.
                    _GPSHandler.Stabhöhe = this.AntennenHöhe;
                    
                }
                return _GPSHandler;
            }
        }
        private GPSHandler _GPSHandler;

        /// <summary>
        /// Antennenprofil auslesen. Alle job-spezifischen Zugangsprofile müssen von der Applikation an dieser Stelle vorher gesetzt werden.
        /// </summary>
        public APNProfil APNProfil { get; internal set; }

        /// <summary>
        /// RTKProfil auslesen
        /// </summary>
        public RTKProfil RTKProfil { get; internal set; }

        /// <summary>
        /// NewtorkClient wird aufgebaut, wenn RTKStart. Beim Stoppen auch wieder automatish gelöst, NICHT Applikation ist zuständig
        /// </summary>
        public NTRIP.NTRIPClient NTRIPClient { get; internal set; }



        /// <summary>
        /// Ist alles auf dem RTK-Empfänger endgültig konfiguriert. Falls nicht muss AntenneVerbindenAsync per Zugangsprofile aufgerufen werden. Der Treiber wird dann
        /// der Antenne alle nötigen Befehle übermitteln damit die  Antenne konfiguriert ist
        /// </summary>
        /// <returns></returns>
        public virtual Task<bool> IstKorrektKonfiguriertAsync()
        {
            // The default assumes no receiver-side configuration is needed. Drivers that can check
            // their settings override this method.
            return Task.FromResult<bool>(true);
        }



        /// <summary>
        /// Anzeige auf der GUI des Zustandes
        /// </summary>
        public string TextAntennenStatus
        {
            get { return _TextAntennenStatus; }
            internal set { SetProperty(ref _TextAntennenStatus, value); }
        }
        private string _TextAntennenStatus;

        /// <summary>
        /// Anzeige auf der GUI des Zustandes
        /// </summary>
        public string KonfigurationsMeldung { get; internal set; } = "";

        /// <summary>
        /// Anzeige auf der GUI, dass eine korrekte Verbindung zur Antenne besteht
        /// </summary>
        public bool AntenneVerbunden
        {
            get { return _AntenneVerbunden; }
            internal set { SetProperty(ref _AntenneVerbunden, value); }
        }
        private bool _AntenneVerbunden;

        /// <summary>
        /// Annzeige auf der GUI, dass korrekte RTKDaten und gültige NMEAGGA vorliegen
        /// </summary>
        public bool KorrekturDatenVerbunden
        {
            get { return _KorrekturDatenVerbunden; }
            internal set { SetProperty(ref _KorrekturDatenVerbunden, value); }
        }
        private bool _KorrekturDatenVerbunden;

        /// <summary>
        /// Batterieniveau bei unterstützten Antennen in Prozent
        /// </summary>
        public int? BatterieStatus
        {
            get { return _BatterieStatus; }
            internal set { SetProperty(ref _BatterieStatus, value); }
        }
        /// <summary>
        /// Starts at 0 rather than null, so the GUI shows zero until a driver reports a battery
        /// level.
        /// </summary>
        private int? _BatterieStatus=0;

        /// <summary>
        /// NetzInformation in Prozent umgerechnet für die Antennen, die die jeweilige Netzbelegung anzeigen können.
        /// </summary>
        public string Netzinformation
        {
            get { return _Netzinformation; }
            internal set { SetProperty(ref _Netzinformation, value); }
        }
        private string _Netzinformation = "";


        /// <summary>
        /// Override in abgeleiteter Klasse, ansonsten wird die Stabhöhe des GPSHandler genommen
        /// </summary>
        public virtual double AntennenHöhe 
        { 
            get 
            { 
                // The rod height is stored only in the GPSHandler. Reading or setting it creates
                // the handler if it does not exist yet.
                return GPSHandler.Stabhöhe; 
            } 
            internal set 
            { 
                GPSHandler.Stabhöhe = value; 
            } 
        }

        /// <summary>
        /// Antennenhöhe setzen
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public virtual Task<bool> SetAntennenHöheAsync(double value)
        {
            // The base implementation only changes the local value. Drivers whose receiver stores
            // its own height override this method to send it.
            this.AntennenHöhe = value;
            return Task.FromResult<bool>(true);

        }



        /// <summary>
        /// MessageStrings reinfallen hier rein
        /// </summary>
        /// <param name="Line"></param>
        internal void SetNMEAEmpfangen(string Line)
        {
            // Lines are passed through one by one. Any grouping of a full epoch is done inside
            // GPSHandler.
            GPSHandler.AddNmea(Line);
        }


        /// <summary>
        /// Sammelt die Zeilen bis zum letzten Datensatz und reicht sie zusammen mit dem letzten GGA weiter
        /// </summary>
        /// <param name="Line"></param>
        internal void SetNMEAEmpfangenMitRegex(string Line)
        {
            // GGA lines are held back rather than forwarded at once, so each batch ends with the
            // most recent position. A newer GGA overwrites an older one that has not been flushed
            // yet.
            if (RegexGga.IsMatch(Line))
            {
                lastGGA = Line;
                return;
            }

            // The end-of-epoch line flushes the batch in a fixed order: buffered lines, then the
            // end line (only when the IMU is used), then the last GGA.
            if (RegexLetzterDatensatz.IsMatch(Line))
            {
                if (ImuVerwenden)
                    lstLines.Add(Line);
                // Before the first GGA (connecting mid-epoch) there is no GGA to add.
                if (lastGGA != null)
                    lstLines.Add(lastGGA);
                foreach (var l in lstLines)
                {
                    GPSHandler.AddNmeaDirekt(l);
                }
                // The buffer is cleared after every flush so that lines never carry over into the
                // next epoch. lastGGA is kept and is reused if the next epoch has no GGA.
                lstLines.Clear();
                return;
            }

            lstLines.Add(Line);

        }
        /// <summary>
        /// Matches GPS-only ($GPGGA) and multi-constellation ($GNGGA) position sentences at the
        /// start of the line. Derived drivers can replace both patterns.
        /// </summary>
        public virtual Regex RegexGga { get; } = new Regex(@"^\$G[PN]GGA,");
        public virtual Regex RegexLetzterDatensatz { get; } = new Regex(@"");

        /// <summary>
        /// Buffers lines between two end-of-epoch lines. It is accessed without locking, so lines
        /// must arrive from a single thread.
        /// </summary>
        private List<string> lstLines = new List<string>();



        /// <summary>
        /// Umrechnung der leistung auf eine Anzeige 0 bis 1 bzw 100%
        /// </summary>
        /// <param name="RSSI_dBM"></param>
        /// <param name="Min"></param>
        /// <param name="Max"></param>
        /// <returns></returns>
        protected virtual float SignalstärkeAusRSSI(int RSSI_dBM, int Min = 25, int Max = 117)
        {
            // Maps the RSSI range Min..Max linearly and inversely to 1..0. With the defaults, 25
            // gives 1, 117 gives 0, and 71 gives 1 - 46/92 = 0.5.
            int iAbstandNullpunkt = RSSI_dBM - Min;
            float retVal = Convert.ToSingle(1 - (double)iAbstandNullpunkt / (Max - Min));

            // Values outside Min..Max are clamped to the range 0 to 1.
            if (retVal > 1)
                retVal = 1;
            else if (retVal < 0)
                retVal = 0;
            return retVal;
        }

        /// <summary>
        /// Konvertiert einen hex String in byte[]
        /// </summary>
        /// <param name="hex"></param>
        /// <returns></returns>
        protected virtual byte[] StringToByteArrayFastest(string hex)
        {
            // Every byte needs two hex digits, so an odd length is rejected before any conversion.
            if (hex.Length % 2 == 1)
                throw new Exception("The binary key cannot have an odd number of digits");

            // Example: "1F0A" gives 2 bytes, 0x1F = 31 and 0x0A = 10.
            byte[] arr = new byte[hex.Length >> 1];

            for (int i = 0; i < hex.Length >> 1; ++i)
            {
                // The high nibble comes from the even-position digit and the low nibble from the
                // following digit.
                arr[i] = (byte)((GetHexVal(hex[i << 1]) << 4) + (GetHexVal(hex[(i << 1) + 1])));
            }

            return arr;
        }

        /// <summary>
        /// HexVal-Extraktion
        /// </summary>
        /// <param name="hex"></param>
        /// <returns></returns>
        protected virtual int GetHexVal(char hex)
        {
            int val = (int)hex;
            // Character codes below 58 are digits (minus 48). Codes below 97 are treated as A-F
            // (minus 55), and all others as a-f (minus 87). For example, 'B' (66) gives 11 and 'b'
            // (98) gives 11. Characters outside these ranges are not checked.
            return val - (val < 58 ? 48 : (val < 97 ? 55 : 87));
        }


    }

    #region EventHandler

    /// <summary>
    /// EventHandler für Konsole,GUI,etc, Meldungen
    /// </summary>
    public class NMEA_EmpfangenEventHandler : EventArgs
    {
        /// <summary>
        /// EventHandler für Konsole,GUI,etc, Meldungen
        /// </summary>
        public NMEA_EmpfangenEventHandler(string NMEA)
        {
            this.NMEA = NMEA;
        }

        /// <summary>
        /// NMEA-Datensatz
        /// </summary>
        public string NMEA { get; }
    }


    /// <summary>
    /// EventHandler für Konsole,GUI,etc, Meldungen
    /// </summary>
    public class AntennenInfoMeldung : EventArgs
    {
        /// <summary>
        /// EventHandler für Konsole,GUI,etc, Meldungen
        /// </summary>
        public AntennenInfoMeldung(string meldung)
        {
            this.Meldung = meldung;
        }

        /// <summary>
        /// Meldung zum Status der Antenne
        /// </summary>
        public string Meldung { get; }
    }

    /// <summary>
    /// EventHandler für Konsole,GUI,etc, Meldungen
    /// </summary>
    public class AntennenErrorMeldung : EventArgs
    {
        /// <summary>
        /// Benutzer-relevante Errormeldung, wenn beispielsweise RTK nicht verbunden werden konnte
        /// </summary>
        public AntennenErrorMeldung(string titel, string meldung, Exception ausnahme)
        {
            this.Titel = titel;
            this.Meldung = meldung;
            this.Ausnahme = ausnahme;
        }

        /// <summary>
        /// kurze Bezeichnung des Error
        /// </summary>
        public string Titel { get; }

        /// <summary>
        /// vollständige Benutzer-Meldung, wenn beispielsweise RTK nicht verbunden werden konnte
        /// </summary>
        public string Meldung { get; }

        /// <summary>
        /// Exception zwecks Logging
        /// </summary>
        public Exception Ausnahme { get; }
    }

    #endregion EventHandler

}
