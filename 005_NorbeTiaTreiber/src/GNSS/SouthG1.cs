/*
 * Drives a South Galaxy G1 receiver over one text socket that carries both outgoing "#sic"
 * commands and incoming NMEA and "@SIC" replies. AntenneVerbindenAsync opens the socket, switches
 * NMEA output off, writes the rover, datalink, correction-format and satellite settings, switches
 * NMEA back on and starts a timer that regularly asks for battery level and cellular signal.
 * Socket_TextEmpfangen forwards lines starting with "$" to the GPSHandler and turns "@SIC" replies
 * into BatterieStatus, Netzinformation and KorrekturDatenVerbunden. Corrections come either from
 * the antenna's own NTRIP connection over cellular or from an NTRIPClient created by this driver.
 */
using NorbeTia.Treiber.Socket;
using NorbeTia.Treiber.Zugangsprofile;
using System;
using System.Threading.Tasks;
using System.Timers;

namespace NorbeTia.Treiber.GNSS
{
    /// <summary>
    /// Enthält den Treiber für das South Galaxy G1-GNSS
    /// </summary>
    public class SouthG1 : BasisGNSS
    {

        /// <summary>
        /// gibt den Bezeichnung des GPS-Treibers wieder, der im Framework genutzt wird
        /// </summary>
        public const string AntennenTreiberBezeichnung = "SOUTH GALAXY G1";

        /// <summary>
        /// Created in StartBatteryAsync and disposed in StopBattery; null whenever no polling is
        /// running.
        /// </summary>
        private System.Timers.Timer tmrBatterie;

        private string lastSicCmd;

        public override eGNSSTreiber Treiber => eGNSSTreiber.SOUTHG1;

        public override string Bezeichnung => AntennenTreiberBezeichnung;

        public override bool UnterstütztGPS => true;

        public override bool UnterstütztKorrekturDaten => true;

        public override bool UnterstütztBatterieStatus => true;

        public override bool UnterstütztNetzInformation => true;

        public override bool UnterstütztExterneKorrekturDaten => true;

        /// <summary>
        /// Copied into the GPSHandler when it is first accessed; a later change would not reach an
        /// existing handler.
        /// </summary>
        public override double ChipsatzOffset => 0.1095;

        /// <summary>
        /// Set only by the three-argument constructor. With the parameterless constructor it stays
        /// null, so AntenneVerbindenAsync and AntenneTrennenAsync return false, and the methods
        /// that write to it without a check would fail.
        /// </summary>
        public iGsTextStreamSocket Socket { get; internal set; }

        public override eModemArt ArtDesModems => eModemArt.ApnFreiEinstellbar;


        /// <summary>
        /// Public Konstruktor wird für das Plugin benötigt
        /// </summary>
        public SouthG1()
        {

        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="Socket"></param>
        public SouthG1(iGsTextStreamSocket Socket, APNProfil APNProfil, RTKProfil RTKProfil)
        {
            // The handler is attached before any command is sent, so the replies to the
            // configuration commands are already processed.
            this.Socket = Socket;
            this.Socket.TextEmpfangen += Socket_TextEmpfangen;
            this.APNProfil = APNProfil;
            this.RTKProfil = RTKProfil;

        }

        /// <summary>
        /// Startet die zyklische Abfrage der Statusdaten
        /// </summary>
        /// <returns></returns>
        async Task StartBatteryAsync()
        {

            // Stopping first means repeated connects never leave an older timer running next to
            // the new one.
            StopBattery();

            tmrBatterie = new System.Timers.Timer();
            // Polls every 60 s, or every 10 s while a debugger is attached.
            tmrBatterie.Interval = 60000;
            if (System.Diagnostics.Debugger.IsAttached)
            {
                tmrBatterie.Interval = 10000;
            }
            tmrBatterie.Elapsed += tmrStatusDaten;
            tmrBatterie.Start();
            // Queries once immediately so battery and signal values appear without waiting for the
            // first interval.
            await InterneStatusDatenAbfragenAsync();


        }

        /// <summary>
        /// Ausgelöst vom Timer
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tmrStatusDaten(object sender, ElapsedEventArgs e)
        {
            // Elapsed fires on a thread-pool thread. The query is started through the
            // JoinableTaskFactory and not awaited, so the timer callback returns at once.
            _ = IXRITRA.Funktionen.Extentions.Helfer.JoinableTaskFactory.RunAsync(async () =>
               {
                   await InterneStatusDatenAbfragenAsync();
               });

        }


        /// <summary>
        /// Stoppt die zyklische Abfrage der Statusdaten
        /// </summary>
        /// <returns></returns>
        void StopBattery()
        {
            if (tmrBatterie is object)
            {
                tmrBatterie.Stop();
                tmrBatterie.Dispose();
                tmrBatterie = null;
            }
        }

        /// <summary>
        /// Prüft die ein- und ausgehenden Nachrichten der Antenne
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Socket_TextEmpfangen(object sender, NorbeTia.Treiber.Socket.TextEmpfangenEventHandler e)
        {

            // NMEA sentences return early; only lines starting with "@SIC" go on to the reply
            // parsing below.
            if (e.Line.StartsWith("$"))
            {
                SetNMEAEmpfangen(e.Line);
                return;
            }

            if (e.Line.StartsWith("@SIC"))// Befehlsantworten empfangen und verarbeiten
            {
                // Fields are split on commas; field 3 names the command, and the checks below
                // expect field 4 to hold the status and field 5 the value.
                string[] s = e.Line.Split(',');
                lastSicCmd = s[3];
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("lastSicCmd"));

                switch (s[3])
                {
                    case "DEVICE.POWER_FREE":
                        {
                            // Only a reply with exactly six fields whose fifth field is "OK"
                            // counts. The text after "*" is dropped before parsing, so a value of
                            // 87.6 becomes a BatterieStatus of 88 after rounding.
                            if ((s.Length == 6) && (s[4] == "OK"))
                            {
                                double d = 0;
                                if (double.TryParse(s[5].Split('*')[0], out d))
                                {
                                    BatterieStatus = (int)Math.Round(d, 0);
                                    break;
                                }
                            }
                            break;
                        }
                    case "NETWORK.CELLULAR_NET.CSQ":
                        {
                            if ((s.Length == 6) && (s[4] == "OK"))
                            {
                                double d = 0;
                                if (double.TryParse(s[5].Split('*')[0], out d))
                                {
                                    // Signal values from 0 to 31 are scaled to a fraction: 20
                                    // gives 60 and then 0.6, shown as 60 %. A value of 99 or more
                                    // shows 0 %, and anything else, for example 50 or a negative
                                    // value, becomes -1 and is shown as -100 %.
                                    if (d >= 0 && d <= 31)
                                    {

                                        d = 3.0 * d;//0 bis 93

                                        d = d / 100;
                                    }
                                    else if (d >= 99)
                                        d = 0;
                                    else
                                        d = -1;// alle ungültigen Werte ausblenden

                                    // "P0" formats the fraction as a whole percentage in the
                                    // current culture.
                                    Netzinformation = d.ToString("P0");
                                    break;
                                }
                            }
                            break;
                        }
                    case "TRANSPORTATION.NTRIP.START_CONNECT":
                        {
                            // Any value in the fifth field other than "OK" before the "*" leaves
                            // KorrekturDatenVerbunden unchanged.
                            if ((s[4].Split('*')[0] == "OK"))
                            {
                                KorrekturDatenVerbunden = true;
                            }
                            break;
                        }
                    case "TRANSPORTATION.NTRIP.STOP_CONNECT":
                        {
                            if ((s[4].Split('*')[0] == "OK"))
                            {
                                KorrekturDatenVerbunden = false;
                            }
                            break;
                        }
                }// end switch
            }
        }// method end


        /// <summary>
        /// Stoppt die Ausgabe von NMEA, damit die Antenneneinstellung korrekt geschrieben werden kann
        /// </summary>
        /// <returns></returns>
        async Task STOPNMEAAsync()
        {
            // Turns off both the NMEA output and the proprietary PSIC output, so the configuration
            // replies are not mixed with position data.
            await Socket.WriteLineAsync("#sic,,set,gnss.nmea.all,off");
            await Socket.WriteLineAsync("#sic,,set,gnss.psic.all,off");
        }

        /// <summary>
        /// Startet die Ausgabe von NMEA nach der Konfiguration
        /// </summary>
        /// <returns></returns>
        async Task StartNMEAAsync()
        {
            //ohne den Kommandomodus1.2 gibt es kein Battery-Feedback
            await Socket.WriteLineAsync("#sic,,set,gnss.psic.sicaat,onchanged");
            await Socket.WriteLineAsync("#sic,,set,device.sic_version,sic_1.2");//aktiviert den Statusbefehl

            // GGA, GST, GSA and GSV are each requested at the rate 1. The protocol then switches
            // back to sic_2.0 once the output is set up.
            await Socket.WriteLineAsync("#sic,,log,gga,ontime,1");
            await Socket.WriteLineAsync("#sic,,log,gst,ontime,1");//total-differnzen
            await Socket.WriteLineAsync("#sic,,log,gsa,ontime,1");//satinfos
            await Socket.WriteLineAsync("#sic,,log,gsv,ontime,1");//satinfo

            await Socket.WriteLineAsync("#sic,,set,device.sic_version,sic_2.0");
        }


        /// <summary>
        /// Fragt die Datenpunkte des GNSS-Chipsatzes ab
        /// </summary>
        /// <returns></returns>
        async Task InterneStatusDatenAbfragenAsync()
        {
            // Only sends the requests; the values arrive later as "@SIC" replies in
            // Socket_TextEmpfangen.
            await Socket.WriteLineAsync("#sic,,get,device.power_free");
            await Socket.WriteLineAsync("#sic,,get,network.cellular_net.csq");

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

            // Returns false without doing anything when there is no socket or no connection.
            if ((Socket != null) && (AntenneVerbunden))
            {
                // The polling timer is stopped first, so no status query is written while the
                // socket is being shut down.
                StopBattery();
                await STOPNMEAAsync();
                await RTKTrennenAsync();
                if (NTRIPClient != null) NTRIPClient.StopNTRIP();
                AntenneVerbunden = false;
                await Socket.CloseAsync();
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Übersetzt Diffserenzdaten in ein South-spezifisches Protokoll.
        /// </summary>
        /// <returns></returns>
        string Diff_Type_String_aus_Einstellungen()
        {
            // Both CMR variants map to "CMR". RTCM 3 and every other or new signal value fall back
            // to "RTCM30".
            switch (RTKProfil.RTKSignal)
            {
                case RTKProfil.eRTKSignal.CMR:
                case RTKProfil.eRTKSignal.CMRplus:
                    return "CMR";

                case RTKProfil.eRTKSignal.RTCM_V23:
                    return "RTCM23";
                case RTKProfil.eRTKSignal.RTCM_V3:
                    return "RTCM30";
                default:
                    return "RTCM30";
            }
        }

        /// <summary>
        /// Antennen-Konfiguration setzen
        /// </summary>
        /// <returns></returns>
        async Task AntenneKonfigurierenAsync()
        {
            // zuerst alle Möglichkeiten auf der Antenne auf nicht verbinden stellen

            await RTKTrennenAsync();


            await Socket.WriteLineAsync("#sic,,set,device.cur_sysmode,rover");//@SIC,,OK,DEVICE.CUR_SYSMODE,ROVER,ok
            // A null APNProfil counts as not local, so the cellular datalink is selected.
            if ((APNProfil != null) && (APNProfil.IstLocal))
            {

                await Socket.WriteLineAsync("#sic,,set,device.cur_datalink,BLUETOOTH");//@SIC,,OK,DEVICE.CUR_DATALINK,BLUETOOTH,ok						
            }
            else
            {
                await Socket.WriteLineAsync("#sic,,set,device.cur_datalink,CELLULAR_NET");//@SIC,,OK,DEVICE.CUR_DATALINK,CELLULAR_NET,ok
            }
            await Socket.WriteLineAsync("#sic,,set,gnss.base.difftype," + Diff_Type_String_aus_Einstellungen());//@SIC,,OK,GNSS.BASE.DIFFTYPE,CMR,ok
            await Socket.WriteLineAsync("#sic,,set,gnss.cutangle,10");//@SIC,,OK,GNSS.CUTANGLE,10,ok

            await Socket.WriteLineAsync("#sic,,set,gnss.satellite.enable.gps,all");//@SIC,,OK,GNSS.SATELLITE.ENABLE.GPS,ALL,ok
            await Socket.WriteLineAsync("#sic,,set,gnss.satellite.enable.glonass,all");//@SIC,,OK,GNSS.SATELLITE.ENABLE.GLONASS,ALL,ok
            await Socket.WriteLineAsync("#sic,,set,gnss.satellite.enable.galileo,all");//@SIC,,OK,GNSS.SATELLITE.ENABLE.GALILEO,ALL,ok
            await Socket.WriteLineAsync("#sic,,set,gnss.satellite.enable.bds,all");//@SIC,,OK,GNSS.SATELLITE.ENABLE.BDS,ALL,ok
            await Socket.WriteLineAsync("#sic,,set,gnss.satellite.disable.sbas,all");//@SIC,,OK,GNSS.SATELLITE.DISABLE.SBAS,ALL,ok
            await Socket.WriteLineAsync("#sic,,set,gnss.satellite.disable.qzss,all");//@SIC,,OK,GNSS.SATELLITE.DISABLE.QZSS,ALL,ok


            await Socket.WriteLineAsync("#sic,,set,gnss.satellite.track.gps,all");//@SIC,,OK,GNSS.SATELLITE.TRACK.GPS,ALL,ok
            await Socket.WriteLineAsync("#sic,,set,gnss.satellite.track.glonass,all");//@SIC,,OK,GNSS.SATELLITE.TRACK.GLONASS,ALL,ok
            await Socket.WriteLineAsync("#sic,,set,gnss.satellite.track.galileo,all");//@SIC,,OK,GNSS.SATELLITE.TRACK.GALILEO,ALL,ok
            await Socket.WriteLineAsync("#sic,,set,gnss.satellite.track.bds,all");//@SIC,,OK,GNSS.SATELLITE.TRACK.BDS,ALL,ok
            await Socket.WriteLineAsync("#sic,,set,gnss.satellite.untrack.sbas,all");//@SIC,,OK,GNSS.SATELLITE.UNTRACK.SBAS,ALL,ok
            await Socket.WriteLineAsync("#sic,,set,gnss.satellite.untrack.qzss,all");//@SIC,,OK,GNSS.SATELLITE.UNTRACK.QZSS,ALL,ok


            // Without an APNProfil no NTRIP parameters are sent and no NTRIPClient is created, so
            // corrections depend on what is already stored on the receiver.
            if (APNProfil != null)
            {
                if (!APNProfil.IstLocal)//RTK-Base-Station aktiviert die Antenne in den CELLULAR_NET-Modus
                {
                    // The antenna connects to the caster by itself. The caster host, port, user,
                    // password and mountpoint from RTKProfil are joined with "|" into one command,
                    // followed by the APN access data.
                    await Socket.WriteLineAsync("#sic,,set,transportation.ntrip.workpara,NTRIP|" + RTKProfil.IPAdresse.Trim() + "|" + RTKProfil.Port.ToString() + "|" + RTKProfil.Benutzername + "|" + RTKProfil.Kennwort + "|" + RTKProfil.Mountpoint);

                    await Socket.WriteLineAsync("#sic,,set,network.cellular_net.apn," + APNProfil.APN);

                    await Socket.WriteLineAsync("#sic,,set,network.cellular_net.apn_user," + APNProfil.Benutzername);
                    await Socket.WriteLineAsync("#sic,,set,network.cellular_net.apn_password," + APNProfil.Kennwort);

                }
                else
                {
                    // In the local case this driver opens the caster connection itself. Any
                    // previous client is stopped first, so two clients never run side by side
                    // after a reconnect.
                    if (NTRIPClient != null) NTRIPClient.StopNTRIP();


                    var ep = await RTKProfil.GetIPEndPointAsync();

                    // The client is given this driver, presumably so it can hand received data
                    // back, for example through SendRTCMDataAsync.
                    NTRIPClient = new NTRIP.NTRIPClient(ep, RTKProfil.Benutzername, RTKProfil.Kennwort, this);
                    NTRIPClient.StartNTRIP(RTKProfil.Mountpoint);

                }
            }

            // Sent in every case, at the end of the configuration.
            await Socket.WriteLineAsync("#sic,,set,network.cellular_net.connect_mode,manual");//@SIC,,OK,NETWORK.CELLULAR_NET.CONNECT_MODE,MANUAL,ok
        }

        /// <summary>
        /// Antenne verbinden
        /// </summary>
        /// <returns></returns>
        public override async Task<bool> AntenneVerbindenAsync(System.Threading.CancellationTokenSource cts)
        {
            if (Socket != null)
            {
                // The order is required: output off, configuration, output on, then status
                // polling. AntenneVerbunden becomes true only after all of these steps have been
                // written.
                if (await Socket.OpenAsync())
                {
                    await STOPNMEAAsync();
                    await AntenneKonfigurierenAsync();
                    await StartNMEAAsync();

                    await StartBatteryAsync();

                    AntenneVerbunden = true;
                    return true;
                }
                else
                    return false;
            }
            else
                return false;
        }

        public override async Task<bool> RTKTrennenAsync()
        {
            // The antenna confirms with a STOP_CONNECT reply, which clears KorrekturDatenVerbunden
            // in Socket_TextEmpfangen; the return value only reports that the command was written.
            await Socket.WriteLineAsync("#sic,,set,transportation.ntrip.stop_connect");
            return true;
        }

        public override async Task<bool> RTKVerbindenAsync()
        {
            // KorrekturDatenVerbunden becomes true only when the START_CONNECT reply arrives with
            // "OK", not when this method returns.
            await Socket.WriteLineAsync("#sic,,set,transportation.ntrip.start_connect");
            return true;
        }

        public override async Task<bool> AntennenInformationenAuslesenAsync()
        {
            // Requests the same battery and signal values as the timer; the results arrive
            // asynchronously.
            await InterneStatusDatenAbfragenAsync();

            return true;

        }

        /// <summary>
        /// Sendet die RTCM-Daten direkt an die Antenne
        /// </summary>
        /// <param name="rtcmData"></param>
        public override async Task SendRTCMDataAsync(byte[] rtcmData)
        {
            // UnterstütztExterneKorrekturDaten is true for this driver, so the raw RTCM bytes
            // always go onto the same socket as the text commands.
            if (UnterstütztExterneKorrekturDaten)
                await Socket.Write(rtcmData);

        }

    }
}
