/*
 * Drives a GNSS receiver over a text-stream socket by sending comma-separated command lines and
 * waiting until a reply containing "#<verb>," arrives. It also parses incoming lines into a
 * battery level, a chipset height offset and batches of NMEA sentences that are handed to
 * GPSHandler. Connecting opens the socket, stops all output, starts a battery poll timer and then
 * enables GGA, GST, GSV, GSA and INS.NAVI output. RTK setup sends corrections either over the
 * device's own network link with NTRIP settings, or, for a local APN profile, over Bluetooth
 * through an NTRIPClient. While a command waits for its reply, the normal line handler is
 * detached.
 */
using NorbeTia.Treiber.NTRIP;
using NorbeTia.Treiber.Socket;
using NorbeTia.Treiber.Zugangsprofile;
using IXRITRA.Logging;
using PropertyChanged;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace NorbeTia.Treiber.GNSS.Pronivo
{
    public class PNR21 : BasisGNSS
    {
        /// <summary>
        /// Set only by the three-argument constructor.
        /// </summary>
        private ILogger logger;

        public const string AntennenTreiberBezeichnung = "proNIVO PNR21";

        public override eGNSSTreiber Treiber => eGNSSTreiber.PNR21;

        //Antenne Geräte Info
        [DoNotNotify]
        public override string Bezeichnung => AntennenTreiberBezeichnung;

        [DoNotNotify]
        public override bool UnterstütztGPS => true;

        [DoNotNotify]
        public override bool UnterstütztKorrekturDaten => true;

        [DoNotNotify]
        public override bool UnterstütztExterneKorrekturDaten => true;

        [DoNotNotify]
        public override bool UnterstütztBatterieStatus => true;

        [DoNotNotify]
        public override bool UnterstütztNetzInformation => true;

        [DoNotNotify]
        public override eModemArt ArtDesModems => eModemArt.ApnFreiEinstellbar;

        public iGsTextStreamSocket Socket { get; internal set; }

        private double _Höhenoffset;
        /// <summary>
        /// Stays 0 until a "#GET,ANTENNA" reply is parsed in CheckNMEA. It is added to AntennenHöhe
        /// each time INS.ANTHEIGHT is sent.
        /// </summary>
        public override double ChipsatzOffset => _Höhenoffset;

        [DoNotNotify]
        public override bool HatImu => true;

        //$INS.NAVI
        Regex _regexInsNavi { get; } = new Regex(@"^\$INS\.NAVI,", RegexOptions.Compiled);
        /// <summary>
        /// Sentences collected since the last GGA; element 0 is normally the GGA that opened the
        /// batch.
        /// </summary>
        List<string> _lstNmeaLines = new List<string>();

        public PNR21()
        {
            ImuVerwenden = true;
        }

        public PNR21(iGsTextStreamSocket Socket, APNProfil APNProfil, RTKProfil RTKProfil)
        {
            logger = SerilogExtension.Logger.ForContext<PNR21>();
            this.Socket = Socket;
            this.Socket.TextEmpfangen += Socket_Autoreceive;
            this.APNProfil = APNProfil;
            this.RTKProfil = RTKProfil;
            ImuVerwenden = true;
        }

        /// <summary>
        /// Enabling resends the antenna height before the base class stores the flag. Disabling
        /// sends nothing extra.
        /// </summary>
        public override async Task<bool> SetImuVerwendenAsync(bool value)
        {
            if (value)
                await SetAntennenHöheAsync(AntennenHöhe);

            return await base.SetImuVerwendenAsync(value);
        }

        System.Timers.Timer tmrBatterie;

        private async Task StartBatteryAsync()
        {
            // Stopping first keeps a repeated start from leaving an earlier timer running
            // alongside the new one.
            StopBattery();
            // 60000 ms gives one battery query per minute, or one every 30 s while a debugger is
            // attached.
            tmrBatterie = new System.Timers.Timer(60000);
            if (System.Diagnostics.Debugger.IsAttached)
            {
                tmrBatterie.Interval = 30000;
            }
            
            tmrBatterie.Elapsed += tmrStatusDaten;
            tmrBatterie.Start();
            // The immediate query means the battery level does not have to wait for the first
            // timer tick.
            await InterneStatusDatenAbfragenAsync();
        }



        /// <summary>
        /// Elapsed is a synchronous event, so the async query is started through
        /// Helfer.JoinableTaskFactory.RunAsync.
        /// </summary>
        private void tmrStatusDaten(object sender, ElapsedEventArgs e)
        {
            Helfer.JoinableTaskFactory.RunAsync(async () =>
            {
                await InterneStatusDatenAbfragenAsync();
            });
        }

        private void StopBattery()
        {
            if (tmrBatterie != null)
            {
                tmrBatterie.Stop();
                tmrBatterie.Dispose();
                tmrBatterie = null;
            }
        }

        private void Socket_Autoreceive(object sender, TextEmpfangenEventHandler e)
        {
            CheckNMEA(e.Line);
        }

        /// <summary>
        /// Dispatches on the line prefix. "$R:" status lines are ignored, battery and antenna
        /// replies update state, other "$" lines are batched, and anything else is logged and
        /// printed. Any exception is logged and the line is dropped.
        /// </summary>
        private void CheckNMEA(string Line)
        {
            try
            {
                string LineBackup = Line;

                if (Line.StartsWith("$R:"))
                {
                    // $R:<STATUS>,<REFEXT>,<REFMODE>,<DATALINK>
                    return;
                }
                else if (Line.StartsWith("#GET,POWER.BATTERYLEVEL,") && Line.Contains("*"))
                {
                    // #GET,POWER.BATTERYLEVEL,0010,OK,53%,*79<CR><LF>
                    logger.Information("BatteryStatus");
                    string[] token = Line.Split(',');

                    // Example: "#GET,POWER.BATTERYLEVEL,0010,OK,53%,*79" splits into 6 tokens.
                    // token[4] "53%" becomes "53", so BatterieStatus is 53. Any other token count
                    // leaves the level unchanged.
                    if (token.Length == 6 && token[4].Contains("%"))
                    {
                        string t = token[4].Substring(0, token[4].IndexOf("%")).Replace("%", "").Trim();
                        int i = 0;

                        if (int.TryParse(t, out i))
                        {
                            BatterieStatus = i;
                        }
                    }

                    return;
                }
                else if (Line.StartsWith("#GET,ANTENNA") && Line.Contains("*"))
                {
                    // * #GET,ANTENNA,0004,OK,V3.1,0.105,0.008,1017352734,NT38EF00010148,
                    string[] aToken = Line.Split(',');

                    // The sample line splits into exactly 10 tokens because its trailing comma
                    // adds an empty one. Tokens 5 and 6, "0.105" and "0.008", give (0.105 + 0.008)
                    // / 1000 = 0.000113. The invariant culture parses "." as the decimal point
                    // whatever the locale is; a non-numeric token throws into the catch.
                    if (aToken.Length == 10)
                    {
                        double d1 = Convert.ToDouble(aToken[5], System.Globalization.CultureInfo.InvariantCulture);
                        double d2 = Convert.ToDouble(aToken[6], System.Globalization.CultureInfo.InvariantCulture);
                        _Höhenoffset = (d1 + d2) / 1000;
                    }

                    return;
                }
                else if (Line.StartsWith("$"))
                {
                    var insNavi = _regexInsNavi.IsMatch(Line);
                    // $INS.NAVI, nur anzeigen wenn ImuVerwenden
                    if (!insNavi || (insNavi && ImuVerwenden))
                    {
                        // bei neuem GPGGA alle anderen vom vorherigen sammeln
                        if (Line.Substring(3, 3) == "GGA" && _lstNmeaLines.Any())
                        {
                            // GPGGA als letzte Zeile angehängt 
                            _lstNmeaLines.Add(_lstNmeaLines[0]);
                            // GGPGA beim Senden wiederhlen fehlt an erster Stelle der Zeilen
                            _lstNmeaLines.RemoveAt(0);
                            foreach (var s in _lstNmeaLines)
                            {
                                GPSHandler.AddNmeaDirekt(s);
                            }
                            _lstNmeaLines.Clear();
                        }
                        _lstNmeaLines.Add(Line);
                    }
                }
                else
                {
                    logger.Information("Unbekannte NMEA Zeile {0}", LineBackup);
                    // verschlüsselte Logs bzw unbekannte Zeile wahrscheinlich verschlüsselt.
                    Console.WriteLine(LineBackup);
                }
            }
            catch (Exception ex)
            {
                // Logs the exception with an empty message template.
                logger.Error(ex, "");
            }
        }

        /// <summary>
        /// Write to Device, wait until Device answer okay or wrong, then click
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        private async Task<bool> WriteLineAsyncWaitForReturnAsync(string cmd, int TimeOut = 5)
        {
            logger.Information("WriteLineAsyncWaitForReturn");
            // Only the first comma field is used. "GET,ANTENNA" gives WaitFor "#GET,", so the
            // match is on the verb, not on the full command.
            var WaitFor = "#" + cmd.Split(',')[0] + ",";

            logger.Debug("cmd={0}, TimeOut={1}, WaitFor={2}", cmd.Split(',')[0], TimeOut, WaitFor);

            if (Socket == null)
            {
                logger.Information("Socket IS NULL. Befehl kann nicht zur Antenne gesendet werden");
                return false;
            }

            bool Rückgabe = false;
            // While the command waits, received lines go only to the waiting handler. It passes
            // matching replies to CheckNMEA and drops everything else, NMEA included.
            Socket.TextEmpfangen -= Socket_Autoreceive;

            EventHandler<TextEmpfangenEventHandler> Socket_WaitForReturnHandler = async (object sender, TextEmpfangenEventHandler e) =>
            {
                logger.Debug("Socket_WaitForReturnHandler: " + e.Line);

                if (e.Line.Contains(WaitFor))
                {
                    Rückgabe = true;
                    logger.Information("Antwort OK");
                    CheckNMEA(e.Line);
                }
                else if (e.Line.Contains("$R?"))
                {
                    logger.Information("Befehl nicht verstanden");
                }
            };

            Socket.TextEmpfangen += Socket_WaitForReturnHandler;

            await Task.Run(async () =>
            {
                logger.Information("WriteLineAsync");
                await Socket.WriteLineAsync(cmd);

                DateTime dt = DateTime.Now;
                logger.Information("Warte auf Antwort");
                // Checks every 50 ms for up to TimeOut seconds. With the default of 5, an
                // unanswered command costs about 5 s and returns false.
                while (!Rückgabe && DateTime.Now.Subtract(dt).TotalSeconds < TimeOut)
                {
                    logger.Information("Warte auf Antwort");
                    await Task.Delay(50);
                }
            });

            Socket.TextEmpfangen -= Socket_WaitForReturnHandler;
            // Reattaches the normal handler only after the waiting handler is removed, so no line
            // is handled twice.
            Socket.TextEmpfangen += Socket_Autoreceive;
            if (Rückgabe)
            {
                // After a matched reply, pauses 100 ms before the caller can send the next
                // command.
                await Task.Delay(100);
            }
            // False means the socket was null or no reply arrived in time. The callers in this
            // class do not use the result.
            return Rückgabe;
        }

        private async Task StartNMEAAsync()
        {
            logger.Information("StartNMEA");
            Progress("NMEA starten...");
            // Each of the five LOG commands can wait up to 5 s for its reply.
            await WriteLineAsyncWaitForReturnAsync("LOG,GGA,ONTIME,1");
            await WriteLineAsyncWaitForReturnAsync("LOG,GST,ONTIME,1");
            await WriteLineAsyncWaitForReturnAsync("LOG,GSV,ONTIME,1");
            await WriteLineAsyncWaitForReturnAsync("LOG,GSA,ONTIME,1");

            await WriteLineAsyncWaitForReturnAsync("LOG,INS.NAVI,ONTIME,1");
        }

        private async Task STOPNMEAAsync()
        {
            logger.Information("STOPNMEA");
            Progress("stoppe NMEA stoppen");
            // Stops all outputs; it runs before connecting, before reconfiguring and on
            // disconnect.
            await WriteLineAsyncWaitForReturnAsync("UNLOG,ALL");
        }

        public override async Task<bool> SetAntennenHöheAsync(double value)
        {
            // The base call stores the value first, so AntennenHöhe below already holds it.
            // Nothing is sent while the antenna is not connected, and the method returns true
            // either way.
            await base.SetAntennenHöheAsync(value);
            if (AntenneVerbunden)
                await WriteLineAsyncWaitForReturnAsync("SET,INS.ANTHEIGHT," + (AntennenHöhe + ChipsatzOffset).ToString().Replace(",", "."));
            return true;
        }

        private async Task AntenneKonfigurierenAsync()
        {
            logger.Information("AntenneKonfigurieren");
            Progress("konfiguriere Antenne");

            // Runs first because its reply, handled via CheckNMEA, sets ChipsatzOffset before
            // INS.ANTHEIGHT is sent below.
            await WriteLineAsyncWaitForReturnAsync("GET,ANTENNA");
            await WriteLineAsyncWaitForReturnAsync("SET,DATALINK,NONE");
            await WriteLineAsyncWaitForReturnAsync("SET,MODE,ROVER");
            await WriteLineAsyncWaitForReturnAsync("SET,CUTOFF," + ElevationMask.ToString());
            await WriteLineAsyncWaitForReturnAsync("SET,INS.ANTHEIGHT," + (AntennenHöhe + ChipsatzOffset).ToString().Replace(",", "."));
            if (!APNProfil.IstLocal) // Bluetooth braucht kein APN
            {
                if (RTKProfil != null)
                {
                    // Fields are joined with commas in this order: host, port, mountpoint, user,
                    // password, lowercased APN, APN user, APN password.
                    await WriteLineAsyncWaitForReturnAsync("SET,NETWORK,NTRIP," + RTKProfil.IPAdresse.Trim() + "," + RTKProfil.Port.ToString() + "," + RTKProfil.Mountpoint + "," + RTKProfil.Benutzername + "," + RTKProfil.Kennwort + "," + APNProfil.APN.ToLower() + "," + APNProfil.Benutzername + "," + APNProfil.Kennwort);
                }
                else
                {
                    Progress("RTK Profil undefiniert (NULL)");
                }
                // Sent even when RTKProfil is null.
                await WriteLineAsyncWaitForReturnAsync("SET,DATALINK,NETWORK");
            }
            else
            {
                await WriteLineAsyncWaitForReturnAsync("SET,DATALINK,BLUETOOTH");
                // Any earlier client is stopped before it is replaced. The new client receives
                // this instance as its BasisGNSS.
                if (NTRIPClient != null)
                {
                    NTRIPClient.StopNTRIP();
                }
                var endPoint = await RTKProfil.GetIPEndPointAsync();
                NTRIPClient = new NTRIPClient(endPoint, RTKProfil.Benutzername, RTKProfil.Kennwort, (BasisGNSS)this);
                NTRIPClient.StartNTRIP(RTKProfil.Mountpoint);
            }
        }

        public override async Task<bool> AntenneTrennenAsync()
        {
            logger.Information("AntenneTrennenAsync");
            // RTKTrennenAsync runs before the socket closes because it still sends a command. It
            // also stops the battery timer.
            if (Socket != null && AntenneVerbunden)
            {
                await STOPNMEAAsync();
                await RTKTrennenAsync();
                AntenneVerbunden = false;
                await Socket.CloseAsync();
                return true;
            }
            logger.Debug("Antenne nicht verbunden, daher kann Antenne nicht getrennt werden");
            return false;
        }

        /// <summary>
        /// Output is stopped before the battery and NMEA setup, so the replies those steps wait for
        /// are not buried in sentences. AntenneVerbunden is set only after all steps have finished.
        /// </summary>
        public override async Task<bool> AntenneVerbindenAsync(CancellationTokenSource cts)
        {
            logger.Information("AntenneVerbindenAsync");
            Progress("Verbinde zur Antenne");
            if (Socket != null)
            {
                Progress("Bluetooth-Verbindung herstellen");
                logger.Information("Socket.OpenAsync");
                if (await Socket.OpenAsync())
                {
                    logger.Information("Socket verbunden");
                    await STOPNMEAAsync();
                    await StartBatteryAsync();
                    await StartNMEAAsync();
                    AntenneVerbunden = true;
                    logger.Information("Antenne verbunden");
                    return true;
                }
                else
                {
                    logger.Information("Antenne NICHT verbunden");
                }
                return false;
            }
            else
            {
                logger.Debug("SOCKET = NULL");
            }
            return false;
        }

        public override async Task<bool> RTKTrennenAsync()
        {
            logger.Information("RTKTrennenAsync");
            Progress("Trenne NTRIP Daten");
            // The battery timer stops here as well, so polling stays off until the next
            // AntenneVerbindenAsync.
            StopBattery();
            if (NTRIPClient != null)
            {
                NTRIPClient.StopNTRIP();
                NTRIPClient = null;
            }
            await WriteLineAsyncWaitForReturnAsync("SET,DATALINK,NONE");
            KorrekturDatenVerbunden = false;
            return true;
        }

        /// <summary>
        /// Output is paused while the receiver is reconfigured and restarted afterwards.
        /// INS.ANTHEIGHT is sent again at the end. The method returns true whatever the replies
        /// were.
        /// </summary>
        public override async Task<bool> RTKVerbindenAsync()
        {
            await STOPNMEAAsync();
            await AntenneKonfigurierenAsync();
            await StartNMEAAsync();
            await SetAntennenHöheAsync(AntennenHöhe);
            KorrekturDatenVerbunden = true;
            return true;
        }

        private async Task InterneStatusDatenAbfragenAsync()
        {
            logger.Information("InterneStatusDatenAbfragen");
            // Sends without waiting; the reply is parsed later through Socket_Autoreceive and
            // CheckNMEA.
            await Socket.WriteLineAsync("GET,POWER.BATTERYLEVEL");
        }

        public override async Task<bool> AntennenInformationenAuslesenAsync()
        {
            logger.Information("AntennenInformationenAuslesen");
            await InterneStatusDatenAbfragenAsync();
            return true;
        }

        public override async Task SendRTCMDataAsync(byte[] rtcmData)
        {
            // This flag is a constant true here, so the raw RTCM bytes are always written to the
            // socket.
            if (UnterstütztExterneKorrekturDaten)
            {
                await Socket.Write(rtcmData);
            }
        }
    }
}
