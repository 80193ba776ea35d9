/*
 * Driver for a GNSS receiver reached through a text stream socket, which it configures with text
 * commands and whose incoming lines it sorts into NMEA sentences, battery blocks and cellular
 * status blocks. Incoming lines normally go through Socket_Autoreceive to CheckNMEA. While a
 * command is in flight, WriteLineAsyncWaitForReturnAsync swaps that handler for one that waits for
 * the reply, then restores it. Connecting opens the socket, stops NMEA output, requests battery
 * and cellular status and restarts NMEA output. Connecting RTK stops output, rewrites the full
 * configuration and restarts output. Corrections come either from the receiver's own NTRIP client
 * over its cellular modem or, for a local APN profile, from an NTRIPClient run here.
 */
using NorbeTia.Treiber.NTRIP;
using NorbeTia.Treiber.Socket;
using NorbeTia.Treiber.Zugangsprofile;
using Serilog;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IXRITRA.Logging;
using System.Linq;

namespace NorbeTia.Treiber.GNSS.ALTUS
{
    public class ALTUSNR3 : BasisGNSS
    {
        #region Geräte festen Werte
        Serilog.ILogger logger;

        public const string AntennenTreiberBezeichnung = "ALTUS NR2/NR3";
        public override string Bezeichnung { get { return AntennenTreiberBezeichnung; } }

        public override eGNSSTreiber Treiber
        { get { return eGNSSTreiber.ALTUSNR3; } }

        public override string Seriennummer { get; set; }

        public override bool UnterstütztGPS
        {
            get { return true; }
        }


        public override bool UnterstütztKorrekturDaten
        {
            get { return true; }
        }

        public override bool UnterstütztExterneKorrekturDaten
        {
            get { return true; }
        }

        public override bool UnterstütztBatterieStatus
        {
            get { return true; }
        }
        public override bool UnterstütztNetzInformation
        {
            get { return true; }
        }

        public override eModemArt ArtDesModems
        { get { return eModemArt.ApnFreiEinstellbar; } }

        /// <summary>
        /// wird durch tiefer liegende Treiber nicht gebraucht 
        /// -> daher immer 0 
        /// </summary>
        public override double ChipsatzOffset
        {
            get { return 0; }
        }

        public iGsTextStreamSocket Socket { get; internal set; }

        #endregion

        /// <summary>
        /// Receiver port name, used both as the target of the NMEA and status commands and as the
        /// prefix stripped from incoming lines.
        /// </summary>
        string NMEA_Ausgabeport = "BT01";
        public ALTUSNR3() : base()
        { }

        /// <summary>
        /// Subscribes CheckNMEA to the socket at once, so received lines are parsed from
        /// construction on, except while a command is waiting for its reply.
        /// </summary>
        public ALTUSNR3(iGsTextStreamSocket Socket, APNProfil APNProfil, RTKProfil RTKProfil)
        {
            logger = SerilogExtension.Logger.ForContext<ALTUSNR3>();

            this.Socket = Socket;
            this.Socket.TextEmpfangen += Socket_Autoreceive;

            this.APNProfil = APNProfil;
            this.RTKProfil = RTKProfil;
        }


        private void Socket_Autoreceive(object sender, TextEmpfangenEventHandler e)
        {
            CheckNMEA(e.Line);
        }

        /// <summary>
        /// Never throws: any failure while parsing a line is logged by the outer catch. Command
        /// replies beginning with "$R:" are ignored here; acknowledging them is the job of the
        /// handler in WriteLineAsyncWaitForReturnAsync.
        /// </summary>
        private void CheckNMEA(string Line)
        {
            try
            {
                string origLine = Line;

                // A line prefixed with the port name loses that name plus the one character after
                // it before it is classified.
                if (Line.StartsWith(NMEA_Ausgabeport))
                {

                    //"BT01$GPGST,176012,0.967,0.173,0.164,210.98,0.134,0.136,0.327*53"

                    Line = Line.Remove(0, NMEA_Ausgabeport.Length + 1);
                }

                if (Line.StartsWith("$R:"))
                {
                    return;
                }

                if (Line.Contains("BatteryStatus"))
                {
                    logger.Information("BatteryStatus");
                    logger.Debug("line: " + Line);

                    // The socket decodes UTF-8, so a byte above 127 (such as 255) arrives as
                    // U+FFFD; such a character counts as 255.
                    Byte[] data = Line.Select(c => c > 0xFF ? (byte)255 : (byte)c).ToArray();
                    // Blocks of 31 bytes or fewer are skipped and leave BatterieStatus unchanged.
                    if (data.Length > 31)
                    {
                        logger.Information("8 BIT Battery-Block");
                        double res1 = 0;
                        double res2 = 0;
                        // The two pack values are read only when byte 15 is 8; otherwise res1 and
                        // res2 stay 0 and BatterieStatus becomes 0. A byte of 255 in either slot,
                        // including a U+FFFD character, counts as 0.
                        if (data[15] == 8)
                        {
                            if (data[20] == 255) res1 = 0; else
                            {
                                res1 = data[20];
                                logger.Information("Status AKKU 1: {0}", (double)data[20]);
                            }
                            if (data[28] == 255) res2 = 0; else
                            {
                                res2 = data[28];
                                logger.Information("Status AKKU 2: {0}", (double)data[28]);
                            }
                        }

                        // Mean of both packs, rounded with Math.Round's default to-even rule: 80
                        // and 81 give 80.5, stored as 80; 80 with an empty second slot (255) gives
                        // 40.
                        BatterieStatus = (int?)(Math.Round(0.5 * (res1 + res2), 0));
                        logger.Information("BatterieStatus {0}", BatterieStatus);
                    }
                }
                else if (Line.Contains("CellularStatus"))
                {
                    logger.Information("CellularStatus");
                    // Cuts the line at the next "$" after the first character, so only the first
                    // block is checked; if there is none, IndexOf returns -1, Substring throws and
                    // the outer catch logs it.
                    Line = Line.Substring(0, Line.IndexOf("$", 1));
                    Byte[] data = Encoding.ASCII.GetBytes(Line);
                    if (IstSBF(data))
                    {
                        string netz = "unbekannt";
                        float signal = -1;
                        string carrier = "";

                        try
                        {
                            logger.Information("NETZ Qualität ermitteln");
                            logger.Information("NETZ-Code: {0}", (int)data[14]);
                            // Byte 14 selects the network generation: 1–2 give 2G, 3–6 give 3G, 7
                            // gives 4G, anything else "kein Netz".
                            switch (data[14])
                            {
                                case 1:
                                case 2: netz = "2G"; break;
                                case 3:
                                case 4:
                                case 5:
                                case 6: netz = "3G"; break;
                                case 7: netz = "4G"; break;
                                default: netz = "kein Netz"; break;
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex, "");
                            netz = "error";
                        }

                        logger.Information("NETZ: " + netz);
                        try
                        {
                            logger.Information("Signalstärke ermitteln");
                            logger.Information("Signalstärke-Code: {0}", (int)data[15]);
                            // Byte 15 is read as 0–255, and the Int16 cast and Math.Abs leave it
                            // unchanged. 127 and values outside 1–126 mean no reading (-1). Values
                            // 1–126 are logged as negative dBm and, for 2G/3G or 4G, passed to
                            // SignalstärkeAusRSSI with bounds 51/113 or 25/117.
                            signal = Math.Abs((Int16)data[15]);

                            if (signal == 127)
                            {
                                signal = -1;
                            }
                            else
                            {
                                if (signal > 0 && signal < 127)
                                {
                                    logger.Information("Signalstärke: {0} dBM", 0 - (int)signal);
                                    switch (netz)
                                    {
                                        case "2G":
                                        case "3G": signal = SignalstärkeAusRSSI((int)Math.Abs(signal), 51, 113); break;
                                        case "4G": signal = SignalstärkeAusRSSI((int)Math.Abs(signal), 25, 117); break;
                                    }
                                }
                                else
                                {
                                    signal = -1;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            logger.Error(ex, "");
                            signal = -1;
                        }


                        try
                        {
                            logger.Information("Netzbetreiber ermitteln");
                            // The carrier name is the 20 bytes from offset 16; a block shorter
                            // than 36 bytes makes GetString throw, which leaves the name empty.
                            carrier = Encoding.ASCII.GetString(data, 16, 20).Trim();
                        }
                        catch (Exception ex)
                        {

                            logger.Error(ex, "");
                            carrier = string.Empty;
                        }

                        // P0 prints signal as a whole percentage, so 0.75 shows as 75 % and the
                        // no-reading value -1 as -100 %; spacing depends on the current culture.
                        this.Netzinformation = carrier + " " + netz + " " + signal.ToString("P0");
                        logger.Information(this.Netzinformation);
                    }
                }
                else if (Line.StartsWith("$"))
                {
                    // Any other line starting with "$" goes to the base class as an NMEA sentence.
                    SetNMEAEmpfangen(Line);
                }
                else
                {
                    logger.Warning("Unbekannte NMEA Zeile {0}", origLine);
                    Console.WriteLine(origLine);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "");
            }
        }


        /// <summary>
        /// Accepts a block that starts with bytes 0x24 0x40 and whose 16-bit value at offsets 6–7,
        /// read by BitConverter in machine byte order, equals the block length. A block too short
        /// for these reads throws, and CheckNMEA's outer catch logs it.
        /// </summary>
        private bool IstSBF(Byte[] b)
        {
            if (b[0] == 0x24 && b[1] == 0x40)
            {
                if (BitConverter.ToInt16(b, 6) == b.Length)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sends one command and returns whether a line containing WaitFor arrived within TimeOut
        /// seconds. A "$R?" reply is only logged and waiting goes on, so a rejected command costs
        /// the full timeout. A null socket or a failed write yields false.
        /// </summary>
        private async Task<bool> WriteLineAsyncWaitForReturnAsync(string cmd, int TimeOut = 5, string WaitFor = "$R:")
        {
            logger.Information("WriteLineAsyncWaitForReturn");
            // Only the text before the first comma is logged, so parameters such as NTRIP and APN
            // credentials do not reach the log.
            logger.Debug("cmd={0}, TimeOut={1}, WaitFor={2}", cmd.Split(',')[0], TimeOut, WaitFor);

            if (this.Socket == null)
            {
                logger.Warning("Socket IS NULL. Befehl kann nicht zur Antenne gesendet werden");
                return false;
            }

            bool Rückgabe = false;

            //autoreceive loeschen
            Socket.TextEmpfangen -= Socket_Autoreceive;

            EventHandler<TextEmpfangenEventHandler> Socket_WaitForReturnHandler =
            new EventHandler<TextEmpfangenEventHandler>((_, e) =>
            {
                logger.Information("Socket_WaitForReturnHandler");
                logger.Debug("Socket_WaitForReturnHandler: " + e.Line);

                if (e.Line.Contains(WaitFor))
                {
                    Rückgabe = true;
                    logger.Information("Antwort OK");
                    CheckNMEA(e.Line);
                }
                else if (e.Line.Contains("$R?"))
                {
                    logger.Warning("Befehl nicht verstanden");
                }
            });

            Socket.TextEmpfangen += Socket_WaitForReturnHandler;

            await Task.Run(async () =>
            {
                logger.Information("WriteLineAsync");
                try
                {
                    await this.Socket.WriteLineAsync(cmd);

                    DateTime dt = DateTime.Now;
                    logger.Information("Warte auf Antwort");
                    // Polls the flag set by the handler every 50 ms; the timeout counts from the
                    // end of the write.
                    while (!Rückgabe && DateTime.Now.Subtract(dt).TotalSeconds < TimeOut)
                    {
                        logger.Information("Warte auf Antwort");
                        await Task.Delay(50);
                    }
                }
                catch (Exception ex)
                {
                    if(ExtensionException.istStandardSocketFehler(ex)) 
                        logger.Warning(ex.ToString());
                    else 
                        logger.Error(ex, ex.ToString()); 
                }
            });

            // Runs after a timeout or a write error too, because those are caught inside the task,
            // so line parsing through Socket_Autoreceive always resumes.
            Socket.TextEmpfangen -= Socket_WaitForReturnHandler;
            Socket.TextEmpfangen += Socket_Autoreceive;

            if (Rückgabe)
            {
                //eine kurze zeit auf weitere Daten warten
                await Task.Delay(100);
            }

            return Rückgabe;
        }

        /// <summary>
        /// Routes GGA, GSA, GST and GSV to the port once per second, then sets the port to auto
        /// input with SBF and NMEA output; neither reply result is checked.
        /// </summary>
        private async Task StartNMEAAsync()
        {
            logger.Information("StartNMEA");
            Progress("NMEA starten...");
            await WriteLineAsyncWaitForReturnAsync("setNMEAOutput, Stream1, " + NMEA_Ausgabeport + ", GGA+GSA+GST+GSV,sec1");
            await WriteLineAsyncWaitForReturnAsync("setDataInOut, " + NMEA_Ausgabeport + ", auto,+SBF+NMEA");
        }

        /// <summary>
        /// Called before connecting, reconfiguring and disconnecting; its reply result is ignored.
        /// </summary>
        private async Task STOPNMEAAsync()
        {
            logger.Information("STOPNMEA");
            Progress("NMEA stoppen");
            await WriteLineAsyncWaitForReturnAsync("setNMEAOutput,all," + NMEA_Ausgabeport + ",none,off");
        }

        /// <summary>
        /// Writes the full rover setup; only the satellite-tracking replies affect what is sent
        /// next. Cellular is switched on unless the APN is "localhost".
        /// </summary>
        private async Task AntenneKonfigurierenAsync()
        {
            logger.Information("AntenneKonfigurieren");
            Progress("konfiguriere Antenne");

            await WriteLineAsyncWaitForReturnAsync("setWiFiMode, off");
            if (APNProfil.APN != "localhost")
                await WriteLineAsyncWaitForReturnAsync("setCellularParameters, on, off");
            else
                await WriteLineAsyncWaitForReturnAsync("setCellularParameters, off, off");
            await WriteLineAsyncWaitForReturnAsync("setPVTMode, rover, StandAlone+DGPS+RTK");
            await WriteLineAsyncWaitForReturnAsync("setAntennaOffset, Main,0,0,0");
            await WriteLineAsyncWaitForReturnAsync("setElevationMask, PVT, " + ElevationMask.ToString());
            await WriteLineAsyncWaitForReturnAsync("setGeoidUndulation, manual, 0");

            // Tries constellation sets from largest to smallest and keeps the first one
            // acknowledged; each failed attempt waits up to 5 s, so falling through to GPS+GLONASS
            // can take 15 s first.
            if (!await WriteLineAsyncWaitForReturnAsync("setSatelliteTracking, GPS+GLONASS+GALILEO+BEIDOU"))
            {
                if (!await WriteLineAsyncWaitForReturnAsync("setSatelliteTracking, GPS+GLONASS+GALILEO"))
                {
                    if (!await WriteLineAsyncWaitForReturnAsync("setSatelliteTracking, GPS+GLONASS+BEIDOU"))
                    {
                        await WriteLineAsyncWaitForReturnAsync("setSatelliteTracking, GPS+GLONASS");
                    }
                }
            }

            await WriteLineAsyncWaitForReturnAsync("setSignalTracking, GPSL1CA+GPSL2PY+GPSL2C+GLOL1CA+GLOL2CA+GALL1BC+GALE5a+GALE5b+GEOL1+BDSB1+BDSB2+QZSL1CA+QZSL2C+IRNL5");
            await WriteLineAsyncWaitForReturnAsync("setNMEAVersion, v4x");
            // Clears every receiver-side NTRIP connection first, so at most the NTR1 set below
            // stays active.
            await WriteLineAsyncWaitForReturnAsync("setNTRIPSettings, all, off");

            // Non-local profile: the receiver's NTR1 client connects to the caster in RTKProfil,
            // and the cellular parameters get a 30 s reply timeout; an empty user name is sent as
            // two empty quoted strings.
            if (!APNProfil.IstLocal)
            {
                if (RTKProfil != null)
                {
                    await WriteLineAsyncWaitForReturnAsync("setNTRIPSettings, NTR1, Client, " + RTKProfil.IPAdresse.Trim() + ", " + RTKProfil.Port.ToString() + ", " + RTKProfil.Benutzername + ", " + RTKProfil.Kennwort + ", " + RTKProfil.Mountpoint + ", v2, auto");
                }
                else
                {
                    Progress("RTK Profil undefiniert (NULL)");
                }

                if (APNProfil.Benutzername == "")
                    await WriteLineAsyncWaitForReturnAsync("setCellularParameters, on, on, " + APNProfil.APN + ", \"\", \"\"", 30);
                else
                    await WriteLineAsyncWaitForReturnAsync("setCellularParameters, on, on," + APNProfil.APN + ", " + APNProfil.Benutzername + ", " + APNProfil.Kennwort, 30);
            }
            else
            {
                // Local profile: any earlier NTRIPClient is stopped, and a new one is created with
                // this driver and started on the profile's mountpoint.
                if (NTRIPClient != null)
                {
                    NTRIPClient.StopNTRIP();
                }
                var ep = await RTKProfil.GetIPEndPointAsync();
                NTRIPClient = new NTRIPClient(ep, RTKProfil.Benutzername, RTKProfil.Kennwort, this);
                NTRIPClient.StartNTRIP(RTKProfil.Mountpoint);
            }
        }

        /// <summary>
        /// Acts only with a socket and AntenneVerbunden set; stops NMEA, tears down corrections,
        /// clears the flag and closes the socket, in that order.
        /// </summary>
        public override async Task<bool> AntenneTrennenAsync()
        {
            logger.Information("AntenneTrennenAsync");
            if (this.Socket != null && this.AntenneVerbunden)
            {
                await STOPNMEAAsync();
                await RTKTrennenAsync();
                this.AntenneVerbunden = false;

                await Socket.CloseAsync();
                return true;
            }
            else
            {
                logger.Debug("Antenne nicht verbunden, daher kann Antenne nicht getrennt werden");
                return false;
            }
        }

        /// <summary>
        /// Returns false for a null socket or a failed open. AntenneVerbunden is set only after the
        /// stop, status request and restart steps, whose replies are not checked.
        /// </summary>
        public override async Task<bool> AntenneVerbindenAsync(CancellationTokenSource cts)
        {
            Progress("Verbinde zur Antenne");
            logger.Information("AntenneVerbindenAsync");
            if (this.Socket != null)
            {
                Progress("Bluetooth-Verbindung herstellen");
                logger.Information("Socket.OpenAsync");
                if (await Socket.OpenAsync())
                {
                    logger.Information("Socket verbunden");

                    await STOPNMEAAsync();

                    await InterneStatusDatenAbfragenAsync();

                    await StartNMEAAsync();

                    this.AntenneVerbunden = true;
                    logger.Information("Antenne verbunden");

                    return true;
                }
                else
                {
                    logger.Information("Antenne NICHT verbunden");
                    return false;
                }
            }
            else
            {
                logger.Debug("SOCKET = NULL");
                return false;
            }
        }

        /// <summary>
        /// Always returns true. A local NTRIPClient is stopped and dropped; otherwise the
        /// receiver's NTRIP, data call and cellular data are switched off. NMEA output stays
        /// stopped.
        /// </summary>
        public override async Task<bool> RTKTrennenAsync()
        {
            logger.Information("RTKTrennenAsync");
            Progress("Trenne NTRIP Daten");
            await STOPNMEAAsync();

            if (NTRIPClient != null)
            {
                NTRIPClient.StopNTRIP();
                NTRIPClient = null;
            }
            else
            {
                await WriteLineAsyncWaitForReturnAsync("setNTRIPSettings, all, off");
                await WriteLineAsyncWaitForReturnAsync("setCellularDataCall, off");
                await WriteLineAsyncWaitForReturnAsync("setCellularParameters, on, off", TimeOut: 10);
            }
            this.KorrekturDatenVerbunden = false;
            return true;
        }

        /// <summary>
        /// Returns true whether or not the receiver acknowledged the configuration commands.
        /// </summary>
        public override async Task<bool> RTKVerbindenAsync()
        {
            await STOPNMEAAsync();


            await AntenneKonfigurierenAsync();
            await StartNMEAAsync();

            return true;
        }

        /// <summary>
        /// No reply is awaited; the battery and cellular blocks arrive later through
        /// Socket_Autoreceive and update BatterieStatus and Netzinformation.
        /// </summary>
        private async Task InterneStatusDatenAbfragenAsync()
        {
            logger.Information("InterneStatusDatenAbfragen");
            await this.Socket.WriteLineAsync("esoc, " + NMEA_Ausgabeport + ", BatteryStatus");
            await this.Socket.WriteLineAsync("esoc, " + NMEA_Ausgabeport + ", CellularStatus");
        }

        public override async Task<bool> AntennenInformationenAuslesenAsync()
        {
            logger.Information("AntennenInformationenAuslesen");
            await InterneStatusDatenAbfragenAsync();
            return true;
        }

        /// <summary>
        /// UnterstütztExterneKorrekturDaten is constantly true here, so RTCM bytes always go
        /// straight to the socket.
        /// </summary>
        public override async Task SendRTCMDataAsync(Byte[] rtcmData)
        {
            if (this.UnterstütztExterneKorrekturDaten)
            {
                await this.Socket.Write(rtcmData);
            }
        }
    }
}
