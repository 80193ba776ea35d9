/*
 * Drives an Emlid receiver through a text socket supplied by the caller. Incoming lines pass
 * through CheckNMEA, which forwards every non-GGA line and filters GGA lines before calling
 * SetNMEAEmpfangen. Correction data comes from an NTRIPClient built from RTKProfil and given this
 * instance. RTK connect replaces any running client, and disconnecting the antenna first ends
 * NTRIP, then closes the socket.
 */
using NorbeTia.Treiber;
using NorbeTia.Treiber.NTRIP;
using NorbeTia.Treiber.Socket;
using NorbeTia.Treiber.Zugangsprofile;

using IXRITRA.Logging;

using Serilog;

using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace NorbeTia.Treiber.GNSS.EMLID
{
    public class EMLID_RX : BasisGNSS
    {
        #region Eigenschaften

        private ILogger _log;

        public const string AntennenTreiberBezeichnung = "EMLID RX CLASSIC";

        public override string Bezeichnung => AntennenTreiberBezeichnung;
        public override eGNSSTreiber Treiber => eGNSSTreiber.EMLID_RX;
        public override bool UnterstütztGPS => true;
        public override bool UnterstütztKorrekturDaten => true;
        public override bool UnterstütztExterneKorrekturDaten => true;
        public override bool UnterstütztBatterieStatus => false;
        public override bool UnterstütztNetzInformation => false;

        public iGsTextStreamSocket Socket { get; internal set; }

        public override double ChipsatzOffset => 0.145;

        public override int ElevationMask { get => 15; set => value = 15; }

        public override eModemArt ArtDesModems => eModemArt.keinInternesModem;

        public override bool UnterstütztAutomatischeSeriennummer => true;

        /// <summary>
        /// Time field, without fractional seconds, of the last forwarded GGA sentence.
        /// </summary>
        private string ggaChecker = "";
        /// <summary>
        /// Collects the lines received since the last GGA was handled; only whether it is empty is
        /// checked.
        /// </summary>
        private string lstData = "";

        #endregion

        #region Konstruktor/Destruktor

        public EMLID_RX()
        {
            // Parameterloser Aufruf für die Treiberliste!!!
        }

        public EMLID_RX(iGsTextStreamSocket Socket, APNProfil APNProfil, RTKProfil RTKProfil)
        {
            _log = SerilogExtension.Logger.ForContext<EMLID_RX>();

            this.Socket = Socket;
            // Subscribes before any OpenAsync, so lines arriving right after the open are not
            // missed.
            this.Socket.TextEmpfangen += Socket_Autoreceive;

            this.APNProfil = APNProfil;
            this.RTKProfil = RTKProfil;
        }

        #endregion

        #region Datenempfang

        private void Socket_Autoreceive(object sender, TextEmpfangenEventHandler e)
        {
            CheckNMEA(e.Line);
        }

        /// <summary>
        /// A GGA line is forwarded only when another line arrived since the last GGA and its time
        /// differs from the previous forwarded GGA. For "$GNGGA,123519.00,..." the check uses
        /// "123519". Lines shorter than 16 characters throw inside the try and are only logged.
        /// </summary>
        private void CheckNMEA(string Line)
        {
            try
            {
                if (Line.StartsWith("$GNGGA"))
                {
                    // A GGA with no preceding line since the last one is dropped without clearing
                    // anything.
                    if (lstData.Any() == false)
                        return;

                    string Test = Line.Substring(7, 9).Split('.').First();
                    if (Test != ggaChecker)
                    {
                        ggaChecker = Test;

                        lstData += Line + "\n"; ;

                        SetNMEAEmpfangen( Line);

                        lstData = "";

                        return;
                    }
                    else
                    {
                        // A GGA repeating the last time is dropped, and the collected lines are
                        // discarded.
                        lstData = "";
                    }
                }
                else
                {
                    lstData += Line + "\n";
                    SetNMEAEmpfangen(Line);
                }
            }
            catch (Exception ex)
            {
                _log.Error(ex, "");
            }
        }

        #endregion

        #region Antennenkonfiguration



        /// <summary>
        /// Stops any running client before creating a new one from the profile's endpoint,
        /// credentials and mountpoint. Exceptions here are not caught and reach the caller of
        /// RTKVerbindenAsync.
        /// </summary>
        private async Task AntenneKonfigurierenAsync()
        {
            _log.Information("AntenneKonfigurieren");

            Progress($"konfiguriere Antenne");

            if (NTRIPClient != null)
                NTRIPClient.StopNTRIP();

            IPEndPoint IpEndpoint = await RTKProfil.GetIPEndPointAsync();

            NTRIPClient = new NTRIPClient(IpEndpoint, RTKProfil.Benutzername, RTKProfil.Kennwort, this);

            NTRIPClient.StartNTRIP(RTKProfil.Mountpoint);
        }

        #endregion

        #region Antennenfunktionen

        public async override Task<bool> AntenneTrennenAsync()
        {
            _log.Information($"AntenneTrennenAsync");

            if (Socket != null)
            {
                if (AntenneVerbunden == true)
                {
                    // NTRIP is stopped before the socket closes, so the client is not left running
                    // without a receiver.
                    await RTKTrennenAsync();
                    AntenneVerbunden = false;

                    await Socket.CloseAsync();
                    return true;
                }
            }

            _log.Debug("Antenne nicht verbunden, daher kann Antenne nicht getrennt werden");
            return false;
        }

        /// <summary>
        /// Returns true only when OpenAsync succeeds. Exceptions are logged, a "read failed, socket
        /// might closed or timeout" message as a warning and others as errors, and then the method
        /// returns false.
        /// </summary>
        public async override Task<bool> AntenneVerbindenAsync(CancellationTokenSource cts)
        {
            Progress("Verbinde zur Antenne");

            _log.Information($"AntenneVerbindenAsync");

            if (Socket != null)
            {
                try
                {
                    Progress("Bluetooth-Verbindung herstellen");
                   

                    _log.Information($"Socket.OpenAsync");
                    if (await Socket.OpenAsync() == true)
                    {
                        _log.Information("Socket verbunden");
                        AntenneVerbunden = true;
                        _log.Information("Antenne verbunden");
                        return true;
                    }
                    _log.Information("Antenne NICHT verbunden");
                    return false;
                }
                catch (Exception ex)
                {
                    if (ex.Message != null)
                    {
                        if (ex.Message.Contains("read failed, socket might closed or timeout"))
                            _log.Warning(ex.ToString());
                        else
                            _log.Error(ex.ToString());
                    }
                    else
                        _log.Error(ex.ToString());

                    return false;
                }
            }
            else
            {
                _log.Debug("SOCKET = NULL");
            }
            return false;
        }

        public override async Task<bool> RTKTrennenAsync()
        {
            _log.Information($"RTKTrennenAsync");
            Progress("Trenne NTRIP Daten");

            if (NTRIPClient != null)
            {
                NTRIPClient.StopNTRIP();
                NTRIPClient = null;
            }
            KorrekturDatenVerbunden = false;

            return await Task.FromResult(true);
        }
        public override async Task<bool> RTKVerbindenAsync()
        {
            await AntenneKonfigurierenAsync();

            // KorrekturDatenVerbunden is set by the NTRIP client once the caster answered
            // "ICY 200"; set here already, the answer itself went to the receiver as RTCM.

            return true;
        }

        public async override Task<bool> AntennenInformationenAuslesenAsync()
        {
            _log.Information($"AntennenInformationenAuslesen");


            return true;
        }

        /// <summary>
        /// Null data or a missing socket skips the write. Exceptions from the write are caught:
        /// null references and standard socket errors are logged as warnings, all others as errors,
        /// so none reach the caller.
        /// </summary>
        public override async Task SendRTCMDataAsync(byte[] rtcmData)
        {
            try
            {
                if (UnterstütztExterneKorrekturDaten == true)
                {
                    if (rtcmData != null && Socket != null)
                    {
                        await Socket.Write(rtcmData);
                    }
                }
            }
            catch (NullReferenceException nullex)
            {
                _log.Warning(nullex.ToString());
            }
            catch (Exception ex)
            {
                if (ex.istStandardSocketFehler())
                    _log.Warning(ex,ex.ToString());
                else
                    _log.Error(ex, ex.ToString());
            }
        }

        #endregion

    }
}
