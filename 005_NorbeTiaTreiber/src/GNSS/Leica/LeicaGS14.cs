/*
 * Drives a GNSS antenna over a line-based text socket using NMEA-style sentences. Commands get an
 * XOR checksum appended and are sent through WriteLineAsyncWaitForReturnAsync, which swaps the
 * socket's line handler for one that waits for the matching reply and stores it in LetzteAntwort.
 * At all other times Socket_Autoreceive routes incoming lines into CheckNMEAAsync, which forwards
 * position and standard NMEA lines to SetNMEAEmpfangen. Connecting opens the socket, turns outputs
 * off, waits up to 60 seconds for a first position line, then starts a periodic battery query and
 * re-enables the output streams; disconnecting turns outputs and the correction link off before
 * closing.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using NorbeTia.Treiber;
using NorbeTia.Treiber.Socket;
using NorbeTia.Treiber.Zugangsprofile;
using Microsoft.VisualStudio.Threading;
using Serilog;

namespace NorbeTia.Treiber.GNSS.Leica;

public class LeicaGS14 : BasisGNSS
{
    /// <summary>
    /// Members are OR-ed into the bit mask sent with the CFG command; GPS is zero and adds no bit.
    /// </summary>
    private enum eSattellitenSysteme : int
    {
        GPS = 0,
        GLONASS = 1,
        GALILEO = 4,
        BEIDOU = 16
    }

    /// <summary>
    /// Set to true by CheckNMEAAsync on the first $PLEIR,POS line and polled by
    /// PositionPrüfenAsync. Nothing here sets it back to false once true, so a later connect skips
    /// the position wait and every later POS line is forwarded.
    /// </summary>
    private bool Position_OK = false;
    /// <summary>
    /// Filled from field index 3 of a $PLEIR,DCT reply with '|' removed, and spliced into the DPM
    /// and NET commands; it stays null until such a reply arrives.
    /// </summary>
    private string Modembezeichnung { get; set; }
    public ILogger log;
    public const string AntennenTreiberBezeichnung = "Leica GS 14/16/18";
    public override string Bezeichnung
    {
        get { return AntennenTreiberBezeichnung; }
    }

    /// <summary>
    /// Second field of every output on/off command; the DCT, INF and BAT queries use a literal 0
    /// instead.
    /// </summary>
    private string NMEA_Ausgabeport = "0";

    public override eGNSSTreiber Treiber
    {
        get { return eGNSSTreiber.LeicaGS14; }
    }

    public NorbeTia.Treiber.Socket.iGsTextStreamSocket Socket;

    public LeicaGS14()
    {
        log = IXRITRA.Logging.SerilogExtension.Logger.ForContext<LeicaGS14>();
    }
    /// <summary>
    /// Subscribes Socket_Autoreceive at once, so lines arriving before any command already reach
    /// CheckNMEAAsync. The parameterless constructor leaves Socket null, which
    /// WriteLineAsyncWaitForReturnAsync and AntenneVerbindenAsync check for.
    /// </summary>
    public LeicaGS14(NorbeTia.Treiber.Socket.iGsTextStreamSocket Socket, APNProfil APNProfil, RTKProfil RTKProfil)
    {
        log = IXRITRA.Logging.SerilogExtension.Logger.ForContext<LeicaGS14>();
        this.Socket = Socket;
        this.Socket.TextEmpfangen += Socket_Autoreceive;
        this.APNProfil = APNProfil;
        this.RTKProfil = RTKProfil;
    }

    private System.Timers.Timer tmrBatterie = null;
    /// <summary>
    /// Replaces any running timer, then queries status every 60 seconds (30 with a debugger
    /// attached) and also once right away, so the first value doesn't wait a full interval.
    /// </summary>
    private async Task StartBatteryAsync()
    {
        StopBattery();

        tmrBatterie = new System.Timers.Timer(60 * 1000);
        if (System.Diagnostics.Debugger.IsAttached)
            tmrBatterie.Interval = 30 * 1000; // Intervall auf 30 Sekunden setzen

        tmrBatterie.Elapsed += tmrStatusDaten;
        tmrBatterie.Start();
        await InterneStatusDatenAbfragenAsync();
    }

    /// <summary>
    /// Elapsed runs on a thread-pool thread; the query is started through the shared
    /// JoinableTaskFactory and not awaited here.
    /// </summary>
    private void tmrStatusDaten(object sender, ElapsedEventArgs e)
    {
        Helfer.JoinableTaskFactory.RunAsync(async () =>
        {
            await InterneStatusDatenAbfragenAsync();
        });
    }

    /// <summary>
    /// Stopping, disposing and nulling lets StartBatteryAsync call this unconditionally and makes
    /// repeated calls harmless.
    /// </summary>
    private void StopBattery()
    {
        if (tmrBatterie != null)
        {
            tmrBatterie.Stop();
            tmrBatterie.Dispose();
            tmrBatterie = null;
        }
    }

    /// <summary>
    /// Each line is parsed in a task that isn't awaited, so handling of consecutive lines can
    /// overlap, for example while the first POS line's 2.5 second delay is pending.
    /// </summary>
    public void Socket_Autoreceive(object sender, TextEmpfangenEventHandler e)
    {
        Helfer.JoinableTaskFactory.RunAsync(async () =>
        {
            await this.CheckNMEAAsync(e.Line);
        });
    }

    /// <summary>
    /// Drops "$R:" acknowledgements, lets $PLEIR replies update the modem name or position state,
    /// passes any other '$' line to SetNMEAEmpfangen and logs everything else. Exceptions, such as
    /// from a DCT line with fewer than four fields, are caught and logged, since the callers don't
    /// await this.
    /// </summary>
    private async Task CheckNMEAAsync(string Line)
    {
        try
        {
            string Zeile = Line;

            if (Line.StartsWith("$R:"))
            {
                return;
            }
            else if (Line.StartsWith("$PLEIR"))
            {
                // The '*' check means only a complete sentence is split; Infos[3] is the fourth
                // comma field.
                if (Line.Contains("$PLEIR,DCT") && Line.Contains("*"))
                {
                    string[] Infos = Line.Split(',');
                    Modembezeichnung = Infos[3].Replace("|", string.Empty);
                    // If field 3 is the last field, its checksum suffix is still attached, so the
                    // value is thrown away instead of used as a name.
                    if (Modembezeichnung.Contains("*"))
                    {
                        Modembezeichnung = string.Empty;
                        return;
                    }
                }
                else if (Line.Contains("$PLEIR,POS"))
                {
                    // bei GS18 erster Return falsch
                    if (Position_OK == false)
                    {
                        // The first POS line only sets the flag and is held back 2.5 seconds
                        // without being forwarded; PositionPrüfenAsync, polling every 500 ms, sees
                        // the flag before that delay ends.
                        Position_OK = true;
                        await Task.Delay(2500);
                    }
                    else
                        SetNMEAEmpfangen(Line);
                }
                else if (Line.Contains("$PLEIR,CTL"))
                {
                }

            }
            else if (Line.StartsWith("$"))
            {
                SetNMEAEmpfangen(Line);
            }
            else
            {
                // Lines not starting with '$' are logged twice, as a warning and as plain
                // information.
                log.Warning("Unbekannte NMEA Zeile {0}", Zeile);
                log.Information(Zeile);
            }
        }
        catch (Exception ex)
        {
            log.Error(ex, "");
        }
    }

    /// <summary>
    /// Appends '*' and two uppercase hex digits holding the XOR of every character after the first
    /// '$' up to the '*': for "$AB", 0x41 ^ 0x42 = 0x03 gives "$AB*03". The input must not already
    /// contain '*', and Convert.ToByte throws for any character above 255.
    /// </summary>
    private static string GetNMEAMitChecksumme(string sentence)
    {
        sentence += "*";
        byte checksum = System.Convert.ToByte(sentence[sentence.IndexOf('$') + 1]);
        for (int i = sentence.IndexOf('$') + 2; i <= sentence.IndexOf('*') - 1; i++)
            checksum ^= System.Convert.ToByte(sentence[i]);
        return sentence + checksum.ToString("X2");
    }

    /// <summary>
    /// The full line that satisfied the last WriteLineAsyncWaitForReturnAsync call, or null after a
    /// timeout; AntenneKonfigurierenAsync reads it right after each INF query, so calls must be
    /// awaited one at a time.
    /// </summary>
    private string LetzteAntwort = null;

    /// <summary>
    /// Sends one command and waits up to TimeOut seconds (default 5) for a line containing WaitFor,
    /// returning true when one arrives. During the wait Socket_Autoreceive is detached, so other
    /// lines are only debug-logged, while the matching line is still passed to CheckNMEAAsync.
    /// </summary>
    private async Task<bool> WriteLineAsyncWaitForReturnAsync(string cmd, int TimeOut = 5, string WaitFor = "$R:")
    {
        LetzteAntwort = null;
        cmd = GetNMEAMitChecksumme(cmd);
        // The expected reply comes from the sentence name: "$PLEIQ,GGA,0,4*.." has first field
        // "$PLEIQ", ending in Q, so WaitFor becomes "$PLEIR"; "$PLEIS,..." also becomes "$PLEIR".
        // Other prefixes keep the WaitFor argument.
        if (cmd.StartsWith("$"))
        {
            string[] Parameter = cmd.Split(',');
            if (Parameter[0].EndsWith("Q") || Parameter[0].EndsWith("S"))
                WaitFor = Parameter[0].Substring(0, Parameter[0].Length - 1) + "R";
        }
        log.Information("WriteLineAsyncWaitForReturn");
        log.Debug("cmd={0}, TimeOut={1}, WaitFor={2}", cmd, TimeOut, WaitFor);
        if (this.Socket == null)
        {
            log.Warning("Socket IS NULL. Befehl kann nicht zur Antenne gesendet werden");
            return false;
        }
        bool Rückgabe = false;

        this.Socket.TextEmpfangen -= this.Socket_Autoreceive;
        EventHandler<TextEmpfangenEventHandler> Socket_WaitForReturnHandler = new EventHandler<TextEmpfangenEventHandler>((object sender, TextEmpfangenEventHandler e) =>
        {
            log.Debug("Socket_WaitForReturnHandler");
            log.Debug("Socket_WaitForReturnHandler: " + e.Line);
            // This is a substring test, so any line containing the prefix ends the wait, whichever
            // command it answers.
            if (e.Line.Contains(WaitFor))
            {
                LetzteAntwort = e.Line;
                Rückgabe = true;
                log.Debug("Antwort OK");
                Helfer.JoinableTaskFactory.RunAsync(async () =>
                {
                    await this.CheckNMEAAsync(e.Line);
                });
            }
            else if (e.Line.Contains("$R?"))
            {
                log.Warning("Befehl nicht verstanden");
            }
        });
        this.Socket.TextEmpfangen += Socket_WaitForReturnHandler;

        try
        {
            // Polls the flag every 50 ms; the timeout clock starts only after the write has
            // completed.
            await Task.Run(async () =>
            {
                log.Information("WriteLineAsync");
                await this.Socket.WriteLineAsync(cmd);
                DateTime dt = DateTime.Now;
                log.Information("Warte auf Antwort");
                while (Rückgabe == false && DateTime.Now.Subtract(dt).TotalSeconds < TimeOut)
                {
                    log.Debug("Warte auf Antwort");
                    await Task.Delay(50);
                }
            });
        }
        finally
        {
            // Socket_Autoreceive must be reattached here on every path after subscribing, also
            // when the write throws, otherwise position lines stop reaching the app.
            this.Socket.TextEmpfangen -= Socket_WaitForReturnHandler;
            this.Socket.TextEmpfangen += Socket_Autoreceive;
        }

        // After a reply, waits another 150 ms, so the caller's next command goes out no sooner
        // than that.
        if (Rückgabe)
            await Task.Delay(150);

        return Rückgabe;
    }

    /// <summary>
    /// Turns on GGA, GSV, GSA, GGQ and POS on the output port; reply results are ignored, so an
    /// unanswered command only costs its 5 second timeout.
    /// </summary>
    private async Task StartNMEAAsync()
    {
        log.Information("StartNMEA");

        await WriteLineAsyncWaitForReturnAsync("$PLEIQ,GGA," + NMEA_Ausgabeport + ",4");
        await WriteLineAsyncWaitForReturnAsync("$PLEIQ,GSV," + NMEA_Ausgabeport + ",4");
        await WriteLineAsyncWaitForReturnAsync("$PLEIQ,GSA," + NMEA_Ausgabeport + ",4");
        await WriteLineAsyncWaitForReturnAsync("$PLEIQ,GGQ," + NMEA_Ausgabeport + ",4");
        // Treiber here returns LeicaGS14, so the 10,465 variant runs only in a subclass whose
        // Treiber override returns a GS18 value.
        if (this.Treiber == eGNSSTreiber.LeicaGS18 || this.Treiber == eGNSSTreiber.LeicaGS18_Tilt) // GS18 / GS18I
            await WriteLineAsyncWaitForReturnAsync("$PLEIQ,POS," + NMEA_Ausgabeport + ",4,10,465");
        else
            await WriteLineAsyncWaitForReturnAsync("$PLEIQ,POS," + NMEA_Ausgabeport + ",4,7");
    }

    /// <summary>
    /// Sends 13 commands that set each listed output back to 0, both TPV and VEL variants included;
    /// if none is answered this takes 13 times the 5 second timeout.
    /// </summary>
    private async Task STOPNMEAAsync()
    {
        log.Information("STOPNMEA");

        await WriteLineAsyncWaitForReturnAsync("$PLEIQ,SVP," + NMEA_Ausgabeport + ",0");
        await WriteLineAsyncWaitForReturnAsync("$PLEIQ,GGA," + NMEA_Ausgabeport + ",0");
        await WriteLineAsyncWaitForReturnAsync("$PLEIQ,GSV," + NMEA_Ausgabeport + ",0");
        await WriteLineAsyncWaitForReturnAsync("$PLEIQ,GSA," + NMEA_Ausgabeport + ",0");
        await WriteLineAsyncWaitForReturnAsync("$PLEIQ,LLQ," + NMEA_Ausgabeport + ",0");
        await WriteLineAsyncWaitForReturnAsync("$PLEIQ,LLK," + NMEA_Ausgabeport + ",0");
        await WriteLineAsyncWaitForReturnAsync("$PLEIQ,GGQ," + NMEA_Ausgabeport + ",0");
        await WriteLineAsyncWaitForReturnAsync("$PLEIQ,RMC," + NMEA_Ausgabeport + ",0");
        await WriteLineAsyncWaitForReturnAsync("$PLEIQ,TPV," + NMEA_Ausgabeport + ",0,0"); // Time Position Velocity von der Referenzposition
        await WriteLineAsyncWaitForReturnAsync("$PLEIQ,TPV," + NMEA_Ausgabeport + ",0,1"); // Time Position Velocity von der Antenne
        await WriteLineAsyncWaitForReturnAsync("$PLEIQ,VEL," + NMEA_Ausgabeport + ",0,0"); // Geschwindigkeit von der Referenzposition
        await WriteLineAsyncWaitForReturnAsync("$PLEIQ,VEL," + NMEA_Ausgabeport + ",0,1"); //Geschwindigkeit von der Antenne
        await WriteLineAsyncWaitForReturnAsync("$PLEIQ,POS," + NMEA_Ausgabeport + ",0");
    }

    /// <summary>
    /// The DCT query comes first so its reply can fill Modembezeichnung before the DPM and NET
    /// commands use it. Modem, network and correction settings are sent only when the APN isn't
    /// "localhost".
    /// </summary>
    private async Task AntenneKonfigurierenAsync()
    {
        log.Information("AntenneKonfigurieren");
        await WriteLineAsyncWaitForReturnAsync("$PLEIQ,DCT,0,200,3");
        await WriteLineAsyncWaitForReturnAsync("$PLEIS,CUT," + ElevationMask.ToString());
        // The mask starts at GLONASS (1), so the value sent is 1, 5, 17 or 21, depending on which
        // INF queries report a leading "1".
        eSattellitenSysteme eSat = eSattellitenSysteme.GLONASS;
        await WriteLineAsyncWaitForReturnAsync("$PLEIQ,INF,0,200,0,19");
        if (!string.IsNullOrEmpty(LetzteAntwort))
        {
            string[] LetzteAntwortsteile = LetzteAntwort.Split(',');
            // A reply counts only with exactly seven comma fields whose seventh begins with "1";
            // after a timeout LetzteAntwort is null and the system stays out of the mask.
            if (LetzteAntwortsteile.Length == 7 && LetzteAntwortsteile[6].StartsWith("1"))
                eSat = eSat | eSattellitenSysteme.GALILEO;
        }
        await WriteLineAsyncWaitForReturnAsync("$PLEIQ,INF,0,200,0,22");
        if (!string.IsNullOrEmpty(LetzteAntwort))
        {
            string[] LetzteAntwortsteile = LetzteAntwort.Split(',');
            if (LetzteAntwortsteile.Length == 7 && LetzteAntwortsteile[6].StartsWith("1"))
                eSat = eSat | eSattellitenSysteme.BEIDOU;
        }
        log.Information("Satelliten-Systeme: BIT MASK " + ((int)eSat).ToString());
        await WriteLineAsyncWaitForReturnAsync("$PLEIS,CFG,64," + ((int)eSat).ToString());

        await WriteLineAsyncWaitForReturnAsync("$PLEIS,AHT,0,0,0"); // Höhe Antennenspitze
        await WriteLineAsyncWaitForReturnAsync("$PLEIS,AHT,0,0.00,0"); // Höhe Zieltafel;

        await WriteLineAsyncWaitForReturnAsync("$PLEIS,AHT,2,0,0"); // Versatz vom Antennenmittelpunkt nach links
        await WriteLineAsyncWaitForReturnAsync("$PLEIS,AHT,3,0,0"); // Versatz vom Antennenmittelpunkt nach hinten

        if (APNProfil.APN != "localhost")
        {
            await WriteLineAsyncWaitForReturnAsync("$PLEIS,RTK,2,0,3");
            if (this.Treiber == eGNSSTreiber.LeicaGS18 || this.Treiber == eGNSSTreiber.LeicaGS18_Tilt)
                await WriteLineAsyncWaitForReturnAsync("$PLEIS,DPM,112," + Modembezeichnung + ",3");
            else
                await WriteLineAsyncWaitForReturnAsync("$PLEIS,DPM,102," + Modembezeichnung + ",3");
            await WriteLineAsyncWaitForReturnAsync("$PLEIS,NET,101," + Modembezeichnung + ",1,0," + APNProfil.PIN + ",," + APNProfil.APN + ",0,0");
            await WriteLineAsyncWaitForReturnAsync("$PLEIS,NET,100,3,1,0," + APNProfil.Benutzername + "," + APNProfil.Kennwort);

            // Format, RTCM version and network type come from RTKProfil: an RTCM_V3 profile with
            // mountpoint "VRS_X" yields 13, 4 and 1.
            await WriteLineAsyncWaitForReturnAsync("$PLEIS,RTK,1,1,100," + GetKorrektursignal() + ",65535,,0,6," + GetRTCM_Version() + ",1,1," + GetRefNetworkTyp() + ",0,0");
            // Only IPAdresse is trimmed; mountpoint and credentials are sent as they are.
            await WriteLineAsyncWaitForReturnAsync("$PLEIS,PRT,100,2,0," + this.RTKProfil.IPAdresse.Trim() + "," + this.RTKProfil.Port.ToString() + ",0");
            await WriteLineAsyncWaitForReturnAsync("$PLEIS,NET,102,100,2,0," + this.RTKProfil.Mountpoint + "," + this.RTKProfil.Kennwort + "," + this.RTKProfil.Benutzername);
            await WriteLineAsyncWaitForReturnAsync("$PLEIS,CTL,128,1");
        }
    }

    /// <summary>
    /// Unknown signal values fall back to the RTCM_V3 codes; both CMR variants share version "0"
    /// but differ in GetKorrektursignal.
    /// </summary>
    private string GetRTCM_Version()
    {
        switch (this.RTKProfil.RTKSignal)
        {
            case RTKProfil.eRTKSignal.CMR:
                return "0";
            case RTKProfil.eRTKSignal.CMRplus:
                return "0";
            case RTKProfil.eRTKSignal.RTCM_V23:
                return "3";
            case RTKProfil.eRTKSignal.RTCM_V3:
                return "4";
            default:
                return "4";
        }
    }

    private string GetKorrektursignal()
    {
        switch (this.RTKProfil.RTKSignal)
        {
            case RTKProfil.eRTKSignal.CMR:
                return "9";
            case RTKProfil.eRTKSignal.CMRplus:
                return "12";
            case RTKProfil.eRTKSignal.RTCM_V23:
                return "11";
            case RTKProfil.eRTKSignal.RTCM_V3:
                return "13";
            default:
                return "13";
        }
    }

    /// <summary>
    /// Matches by prefix after upper-casing: "vrs_x" gives "1", "FKP..." "2", "MAC..." "6", and any
    /// other mountpoint also "1". A null Mountpoint throws here.
    /// </summary>
    private string GetRefNetworkTyp()
    {
        string strTyp = this.RTKProfil.Mountpoint.ToUpper();
        if (strTyp.StartsWith("VRS"))
            return "1";
        else if (strTyp.StartsWith("FKP"))
            return "2";
        else if (strTyp.StartsWith("MAC"))
            return "6";
        else
            return "1";
    }

    /// <summary>
    /// Acts only with a socket and AntenneVerbunden true; the stop and RTK commands go out before
    /// closing because they need the open socket.
    /// </summary>
    public override async Task<bool> AntenneTrennenAsync()
    {
        log.Information("AntenneTrennenAsync");

        if (this.Socket != null && AntenneVerbunden == true)
        {
            await this.STOPNMEAAsync();
            await this.RTKTrennenAsync();
            this.AntenneVerbunden = false;
            await this.Socket.CloseAsync();
            return true;
        }
        else
        {
            log.Debug("Antenne nicht verbunden, daher kann Antenne nicht getrennt werden");
            return false;
        }
    }

    /// <summary>
    /// Opens the socket, turns outputs off, waits for a first position, then starts battery polling
    /// and the output streams, and only then sets AntenneVerbunden.
    /// </summary>
    public override async Task<bool> AntenneVerbindenAsync(CancellationTokenSource cts)
    {
        log.Information("AntenneVerbindenAsync");
        if (this.Socket != null)
        {
            log.Information("Socket.OpenAsync");
            if (await this.Socket.OpenAsync())
            {
                log.Information("Socket verbunden");
                await this.STOPNMEAAsync();
                // A failed position check returns false with the socket left open and
                // AntenneVerbunden unchanged.
                if (await this.PositionPrüfenAsync())
                {
                    await this.StartBatteryAsync();
                    await this.StartNMEAAsync();
                    this.AntenneVerbunden = true;
                    log.Information("Antenne verbunden");
                    return true;
                }
                else
                {
                    log.Information("PositionPrüfenAsync = False");
                    return false;
                }
            }
            else
            {
                log.Information("Antenne NICHT verbunden");
                return false;
            }
        }
        else
        {
            log.Debug("SOCKET = NULL");
            return false;
        }
    }
    /// <summary>
    /// Writes the POS query directly, not through WriteLineAsyncWaitForReturnAsync, so
    /// Socket_Autoreceive stays attached and the reply reaches CheckNMEAAsync, which sets
    /// Position_OK. Polls every 500 ms and returns false after more than 60 seconds; if the flag is
    /// already true it returns true without sending.
    /// </summary>
    private async Task<bool> PositionPrüfenAsync()
    {
        if (Position_OK == false)
        {
            Position_OK = false;
            await this.Socket.WriteLineAsync(LeicaGS14.GetNMEAMitChecksumme("$PLEIQ,POS," + NMEA_Ausgabeport + ",200,0"));
            DateTime dt = DateTime.Now;
            while (Position_OK == false)
            {
                await Task.Delay(500);
                if (DateTime.Now.Subtract(dt).TotalSeconds > 60)
                    return false;
            }
            return Position_OK;
        }
        else
            return true;
    }

    /// <summary>
    /// Returns true and clears KorrekturDatenVerbunden whether or not the command was answered.
    /// </summary>
    public override async Task<bool> RTKTrennenAsync()
    {
        log.Information("RTKTrennenAsync");
        await WriteLineAsyncWaitForReturnAsync("$PLEIS,CTL,128,0");
        this.KorrekturDatenVerbunden = false;
        return true;
    }

    /// <summary>
    /// Re-enables the correction link, then restarts the output streams before marking corrections
    /// connected; returns true even without replies.
    /// </summary>
    public override async Task<bool> RTKVerbindenAsync()
    {
        await WriteLineAsyncWaitForReturnAsync("$PLEIS,CTL,128,1");
        await this.StartNMEAAsync();
        this.KorrekturDatenVerbunden = true;
        return true;
    }

    /// <summary>
    /// Sends without waiting; any reply arrives through whichever line handler is attached at that
    /// moment.
    /// </summary>
    private async Task InterneStatusDatenAbfragenAsync()
    {
        log.Information("InterneStatusDatenAbfragen");
        await this.Socket.WriteLineAsync(LeicaGS14.GetNMEAMitChecksumme("$PLEIQ,BAT,0,200"));
    }

    public override async Task<bool> AntennenInformationenAuslesenAsync()
    {
        log.Information("AntennenInformationenAuslesen");
        await this.InterneStatusDatenAbfragenAsync();
        return true;
    }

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
        get { return false; }
    }

    public override bool UnterstütztBatterieStatus
    {
        get { return true; }
    }

    public override bool UnterstütztNetzInformation
    {
        get { return true; }
    }

    public override double ChipsatzOffset
    {
        get { return 0.0; }
    }

    public override eModemArt ArtDesModems
    {
        get { return eModemArt.ApnFreiEinstellbar; }
    }

    /// <summary>
    /// In this class UnterstütztExterneKorrekturDaten returns false, so the call completes without
    /// writing the bytes.
    /// </summary>
    public override async Task SendRTCMDataAsync(byte[] rtcmData)
    {
        if (this.UnterstütztExterneKorrekturDaten)
        {
            await Socket.Write(rtcmData);
        }
    }
}
