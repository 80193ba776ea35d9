/*
 * Drives a network-connected Emlid receiver. The search browses mDNS for "_reach._tcp" services,
 * pings each announced IPv4 address, and wraps each reachable one in an instance. Each instance
 * shares one TCP text socket and one HTTP client pointed at the device IP. Connecting first reads
 * the "configuration" JSON over HTTP, which sets the socket port from output 2 along with the IMU
 * and antenna-height state. It then opens the socket and starts a 30-second battery poll over the
 * same HTTP client. Received lines go to SetNMEAEmpfangenMitRegex, and disconnecting stops the
 * battery poll before the socket closes.
 */
using NorbeTia.Treiber.Zugangsprofile;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Text.Json;
using System.IO;
using System.Threading;
using NorbeTia.Treiber.GNSS.EMLID.RS3_WIFI;
using Tmds.MDns;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using IXRITRA.Logging;
using Serilog;
using System.Text.RegularExpressions;
using NorbeTia.Treiber.Socket;
using Microsoft.VisualStudio.Threading;

namespace NorbeTia.Treiber.GNSS.EMLID
{
    public class EMLID_RS3_WIFI : BasisGNSS
    {
        #region Eigenschaften

        private ILogger logger;
        public const string AntennenTreiberBezeichnung = "EMLID RS3 WIFI";
        /// <summary>
        /// Copied from tilt_compensation.enabled on every configuration read. It is forced back to
        /// false when output 2 is a TCP server whose GGA/GST are not compensated.
        /// </summary>
        private bool _hatImu = false;
        /// <summary>
        /// Null whenever polling is stopped. It is a one-shot 30 s timer that the Elapsed handler
        /// restarts after each battery query, so queries never overlap.
        /// </summary>
        private System.Timers.Timer timerBattery;

        public override string Bezeichnung => AntennenTreiberBezeichnung;

        public override eGNSSTreiber Treiber => eGNSSTreiber.EMLID_RS3_WIFI;

        public override bool UnterstütztGPS => true;

        public override eVerbindungsart Verbindungsart => eVerbindungsart.TCPIP;

        public override bool UnterstütztKorrekturDaten => true;

        public override bool UnterstütztExterneKorrekturDaten => false;

        public override bool UnterstütztBatterieStatus => true;

        public override bool UnterstütztNetzInformation => false;

        public override eModemArt ArtDesModems => eModemArt.ApnUeberAntenne;

        public override bool HatImu => _hatImu;

        public override bool Imu_Deaktivierbar => false;

        /// <summary>
        /// Matches lines starting with "$GNETC,". IstKorrektKonfiguriertAsync requires the ETC
        /// sentence to be enabled at rate 1.
        /// </summary>
        public override Regex RegexLetzterDatensatz { get; } = new Regex(@"^\$GNETC,");

        public iGsTextStreamSocket Socket { get; internal set; }

        /// <summary>
        /// Subtracted from the receiver's antenna_offset when the antenna height is taken from the
        /// device. For example, an offset of 2.000 gives AntennenHöhe 1.866.
        /// </summary>
        public override double ChipsatzOffset => 0.134;

        public EmlidAntenne GeräteInformationen { get; private set; }

        public override int ElevationMask { get => 15; set => value = 15; }

        private WebClient webClient = new WebClient();

        #endregion

        #region Konstruktor/Destruktor

        public EMLID_RS3_WIFI()
        {
            // Parameterloser Aufruf für die Treiberliste!!!
        }

        /// <summary>
        /// The socket is created with only the IP; its port is filled in later by
        /// AntenneKonfigurierenAsync, which must therefore run before OpenAsync.
        /// </summary>
        public EMLID_RS3_WIFI(EmlidAntenne antenne, string LogFile)
        {
            logger = IXRITRA.Logging.SerilogExtension.Logger.ForContext<EMLID_RS3_BT>();
            webClient.BaseAddress = $"http://{antenne.IP}";
            Socket = new TCP(antenne.IP, LogFile);
            Socket.TextEmpfangen += Socket_Autoreceive;
            GeräteInformationen = antenne;
        }

        #endregion

        #region Sucheverfahren

        /// <summary>
        /// Collects reachable devices until the first one is added or 2.5 s pass, then stops
        /// browsing. The result usually holds one device, or more if several were added before the
        /// stop. An empty list means none were found or an exception occurred.
        /// </summary>
        public static async Task<List<EMLID_RS3_WIFI>> SucheGeräteAsync(RTKProfil rTKProfil, string LogFile)
        {
            Ping pingSender = new Ping();

            try
            {
                List<EMLID_RS3_WIFI> lst = new List<EMLID_RS3_WIFI>();
                // Serializes the ServiceAdded handler so that lst and ip are not changed by two
                // announcements at once.
                var locker = new object();
                TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();

                string ip;

                string serviceType = "_reach._tcp";

                ServiceBrowser serviceBrowser = new ServiceBrowser();
                serviceBrowser.ServiceAdded += (sender, e) =>
                {
                    lock (locker)
                    {
                        // Takes the first IPv4 address of the announcement; an announcement
                        // without one is skipped.
                        var ipv4 = e.Announcement.Addresses.Where(x => x.AddressFamily == AddressFamily.InterNetwork).FirstOrDefault();
                        if (ipv4 == null)
                            return;
                        ip = ipv4.ToString();

                        var antenne = new EmlidAntenne { Bezeichnung = e.Announcement.Hostname, IP = ip };
                        
                        // This ping is synchronous and runs inside the lock, so each announcement
                        // can hold the handler for up to 2 s. Hosts that do not answer are
                        // dropped.
                        PingReply reply = pingSender.Send(antenne.IP, 2000); // 2 Sekunden Timeout

                        if (reply.Status == IPStatus.Success)
                        {
                            var eMLID_RS3_WIFI = new EMLID_RS3_WIFI(antenne, LogFile);
                            if (rTKProfil != null)
                                eMLID_RS3_WIFI.RTKProfil = rTKProfil;

                            lst.Add(eMLID_RS3_WIFI);
                            // TrySetResult rather than SetResult, because a second device calling
                            // it again must not throw.
                            tcs.TrySetResult(true);
                        }
                    }
                };

                serviceBrowser.StartBrowse(serviceType, true);
                // Finishes as soon as the first device is added, and in any case after 2500 ms.
                await Task.WhenAny(Task.Delay(2500), tcs.Task);

                serviceBrowser.StopBrowse();

                if (lst.Any())
                    return lst;
            }
            catch (Exception ex)
            {
                SerilogExtension.Logger.ForContext<EMLID_RS3_WIFI>().Error(ex, "GetReachAntenneAsync 1");
            }
            return new List<EMLID_RS3_WIFI>();

        }

        #endregion

        #region Datenempfang

        private void Socket_Autoreceive(object sender, TextEmpfangenEventHandler e)
        {
            SetNMEAEmpfangenMitRegex(e.Line);
        }

        #endregion

        #region Konfiguration

        /// <summary>
        /// Downloads and deserializes the receiver configuration, then applies the port, IMU flag
        /// and antenna height from it. Any failure, including a missing nested JSON object that
        /// causes a null access, is logged and yields null.
        /// </summary>
        private async Task<Configuration> AntenneKonfigurierenAsync()
        {
            try
            {
                byte[] response = await webClient.DownloadDataTaskAsync("configuration");

                using (var ms = new MemoryStream(response))
                {
                    // Deserialisiere direkt aus dem Stream
                    Configuration config = await JsonSerializer.DeserializeAsync<Configuration>(ms);

                    string json = Encoding.UTF8.GetString(ms.ToArray());

                    _hatImu = config.positioning_settings.tilt_compensation.enabled;

                    // The exact lowercase "tcpsvr" is compared here. For any other output type the
                    // port and the antenna height keep their previous values.
                    if (config.position_output.output2.io_type == "tcpsvr")
                    {
                        ((TCP)Socket).Port = config.position_output.output2.settings.tcpsvr.port;
                        if (_hatImu)
                        {
                            if (config.position_output.output2.nmea_settings.tcpsvr.is_gga_gst_compensated == false)
                            {
                                _hatImu = false; // Zertifizierung nicht möglich, daher für immer false
                            }
                            else
                            {
                                AntennenHöheVonAntenneDefiniert = true;
                                // Only reached with IMU enabled and compensated GGA/GST. The
                                // device antenna_offset minus ChipsatzOffset becomes the antenna
                                // height.
                                AntennenHöhe = config.base_mode.base_coordinates.antenna_offset - ChipsatzOffset;
                            }
                        }
                        else
                        {
                            AntennenHöheVonAntenneDefiniert = false;
                            AntennenHöhe = 0;
                        }
                    }

                    return config;
                }
            }
            catch (Exception ex)
            {
                SerilogExtension.Logger.ForContext<EMLID_RS3_WIFI>().Error(ex, "AntenneKonfigurierenAsync");
            }

            return null;
        }

        /// <summary>
        /// Rereads the configuration, which also reapplies port and height, then checks it in a
        /// fixed order. The first failed check sets KonfigurationsMeldung and returns false. When
        /// the configuration could not be read, the method returns true and sets no message.
        /// </summary>
        public override async Task<bool> IstKorrektKonfiguriertAsync()
        {
            var config = await AntenneKonfigurierenAsync();
            if (config != null)
            {
                if (config.position_output.output2.io_type.ToLower() == "tcpsvr")
                {
                    if (config.position_output.output2.settings.tcpsvr.format.ToUpper() == "NMEA")
                    {
                        var nmea = config.position_output.output2.nmea_settings.tcpsvr;
                        if (nmea.main_talker_id.ToUpper() == "GN")
                        {
                            // All five sentences (ETC, GGA, GSA, GST, EBP) must be enabled with
                            // update_rate exactly 1. A rate of 0.5 fails the check.
                            if (nmea.etc.enabled && nmea.etc.update_rate == 1 && nmea.gga.enabled && nmea.gga.update_rate == 1 &&
                                nmea.gsa.enabled && nmea.gsa.update_rate == 1 && nmea.gst.enabled && nmea.gst.update_rate == 1 && 
                                nmea.ebp.enabled && nmea.ebp.update_rate == 1)
                            {
                                if (nmea.is_gga_gst_compensated == false)
                                {
                                    KonfigurationsMeldung = "IMU ist aktiviert aber die GGA Kompensierung ist deaktiviert.";
                                    return false;
                                }

                                return true;

                            }
                            KonfigurationsMeldung = "NMEA Nachrichten sind nicht auf 1Hz eingestellt.";
                            return false;
                        }
                        KonfigurationsMeldung = "NMEA Talker ID auf GN einstellen.";
                        return false;
                    }
                    KonfigurationsMeldung = "Ausgabe-Format ist nicht auf NMEA eingestellt.";
                    return false;
                }
                KonfigurationsMeldung = "NMEA Einstellung ist nicht als TCPServer konfiguriert";
                return false;
            }
            return true;
        }

        #endregion

        #region Antennenfunktionen

        /// <summary>
        /// Stops battery polling before clearing AntenneVerbunden and closing the socket. It
        /// returns false when there is no socket or no connection.
        /// </summary>
        public async override Task<bool> AntenneTrennenAsync()
        {
            logger.Information($"AntenneTrennenAsync");
            if (Socket != null)
            {
                if (AntenneVerbunden == true)
                {

                    BatterStatusStop();
                    AntenneVerbunden = false;

                    await Socket.CloseAsync();
                    return true;
                }
            }

            logger.Debug("Antenne nicht verbunden, daher kann Antenne nicht getrennt werden");
            return false;
        }

        public async override Task<bool> AntenneVerbindenAsync(CancellationTokenSource cts)
        {
            Progress("Verbinde zur Antenne");

            logger.Information($"AntenneVerbindenAsync");

            if (Socket != null)
            {

                Progress("Netzwerk-Verbindung herstellen");

                // Must come before OpenAsync because it sets the socket port. Its result is
                // ignored, so a failed read still lets the open be attempted on the old port.
                _ = await AntenneKonfigurierenAsync();

                logger.Information($"Socket.OpenAsync");
                if (await Socket.OpenAsync() == true)
                {
                    // The first battery query is awaited, so BatterieStatus is set before
                    // AntenneVerbunden becomes true.
                    await BatterStatusStartAsync();

                    logger.Information("Socket verbunden");
                    AntenneVerbunden = true;
                    logger.Information("Antenne verbunden");
                    return true;
                }
                logger.Information("Antenne NICHT verbunden");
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
            logger.Information($"RTKTrennenAsync");
            Progress("Trenne NTRIP Daten");

            if (NTRIPClient != null)
            {
                NTRIPClient.StopNTRIP();
                NTRIPClient = null;
            }
            KorrekturDatenVerbunden = false;
            
            return true;
        }
        /// <summary>
        /// Only sets the flag; no NTRIP client is started by this class.
        /// </summary>
        public override async Task<bool> RTKVerbindenAsync()
        {
            KorrekturDatenVerbunden = true;
            return await Task.FromResult(true);
        }

        public async override Task<bool> AntennenInformationenAuslesenAsync()
        {
            logger.Information($"AntennenInformationenAuslesen");
            return await Task.FromResult(true);
        }

        /// <summary>
        /// With UnterstütztExterneKorrekturDaten false in this class, the write is skipped.
        /// </summary>
        public override async Task SendRTCMDataAsync(byte[] rtcmData)
        {
            if (UnterstütztExterneKorrekturDaten == true && Socket != null)
            {
                await Socket.Write(rtcmData);
            }
        }
        #endregion

        #region Batterieüberwachung

        /// <summary>
        /// The 30000 ms timer has AutoReset false and is restarted by its handler after each query.
        /// A repeated call creates no second timer but still runs one immediate query.
        /// </summary>
        private async Task BatterStatusStartAsync()
        {
            if (timerBattery == null)
            {
                timerBattery = new System.Timers.Timer(30000);
                timerBattery.AutoReset = false;
                timerBattery.Elapsed += TimerBattery_Elapsed;
                timerBattery.Start();
            }
            await BatteryStatusAbfragenAsync();

        }

        /// <summary>
        /// Setting the field to null makes the handler's timerBattery?.Start() a no-op if a query
        /// finishes after the stop.
        /// </summary>
        private void BatterStatusStop()
        {
            if (timerBattery != null)
            {
                timerBattery.Stop();
                timerBattery.Elapsed -= TimerBattery_Elapsed;
                timerBattery = null;
            }
        }

        /// <summary>
        /// Runs as async void. BatteryStatusAbfragenAsync catches its own exceptions, so nothing
        /// escapes to the timer thread.
        /// </summary>
        private async void TimerBattery_Elapsed(object sender, ElapsedEventArgs e)
        {
            await BatteryStatusAbfragenAsync();

            timerBattery?.Start();
        }

        private async Task BatteryStatusAbfragenAsync()
        {
            try
            {
                byte[] response = await webClient.DownloadDataTaskAsync("battery");

                using (var ms = new MemoryStream(response))
                {
                    // Deserialisiere direkt aus dem Stream
                    var Battery = await JsonSerializer.DeserializeAsync<RS3_Battery>(ms);

                    // Convert.ToInt32 rounds halves to even, so 87.5 gives 88 and 86.5 gives 86.
                    BatterieStatus = Convert.ToInt32(Battery.state_of_charge);
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "TimerBattery_Elapsed");
            }
        }



        #endregion

    }
}
