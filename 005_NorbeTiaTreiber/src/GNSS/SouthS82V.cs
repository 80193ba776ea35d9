/*
 * Drives a receiver with "SOUTH,..." text commands and raw byte commands over a text-stream
 * socket. Every write is followed by a fixed 500 ms pause, and no reply is checked. Incoming "$"
 * lines go to SetNMEAEmpfangen, and "*south,csq,*" replies store one field in lastSicCmd and raise
 * a property change. Connecting opens the socket, closes output, writes and saves the
 * configuration, and requests CSQ before the antenna is marked connected. RTK is switched only
 * with SOUTH,OPEN and SOUTH,CLOSE.
 */
using NorbeTia.Treiber.NTRIP;
using NorbeTia.Treiber.Socket;
using NorbeTia.Treiber.Zugangsprofile;
using PropertyChanged;
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace NorbeTia.Treiber.GNSS
{
    public class SouthS82V : BasisGNSS
    {
        public const string AntennenTreiberBezeichnung = "SOUTH S82-V";

        public override eGNSSTreiber Treiber => eGNSSTreiber.SOUTHS82V;

        //Antenne Geräte Info
        [DoNotNotify]
        public override string Bezeichnung => AntennenTreiberBezeichnung;

        [DoNotNotify]
        public override bool UnterstütztGPS => true;

        [DoNotNotify]
        public override bool UnterstütztKorrekturDaten => true;

        [DoNotNotify]
        public override bool UnterstütztBatterieStatus => true;

        [DoNotNotify]
        public override bool UnterstütztNetzInformation => true;

        [DoNotNotify]
        public override bool UnterstütztExterneKorrekturDaten => true;

        [DoNotNotify]
        public override eModemArt ArtDesModems => eModemArt.ApnFreiEinstellbar;

        /// <summary>
        /// A fixed offset; it is not read from the device.
        /// </summary>
        public override double ChipsatzOffset => 0.1095;

        public iGsTextStreamSocket Socket { get; internal set; }

        public SouthS82V()
        {
        }

        public SouthS82V(iGsTextStreamSocket Socket, APNProfil APNProfil, RTKProfil RTKProfil)
        {
            this.Socket = Socket;
            this.Socket.TextEmpfangen += Socket_TextEmpfangen;
            this.APNProfil = APNProfil;
            this.RTKProfil = RTKProfil;
        }

        /// <summary>
        /// Set from each "*south,csq,*" reply; the change notification carries this field's name.
        /// </summary>
        string lastSicCmd;

        private void Socket_TextEmpfangen(object sender, TextEmpfangenEventHandler e)
        {
            if (e.Line.StartsWith("$"))
            {
                SetNMEAEmpfangen(e.Line);
            }
            else if (e.Line.StartsWith("*south,csq,*"))
            {
                // Tokens 0 to 2 are "*south", "csq" and "*", so token[3] is the first field after
                // the prefix.
                var token = e.Line.Split(',');
                lastSicCmd = token[3];
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(lastSicCmd)));
            }
        }

        private async Task STOPNMEAAsync()
        {
            // RTKTrennenAsync sends the same command, so a disconnect sends SOUTH,CLOSE twice.
            await WriteLineAsync("SOUTH,CLOSE");
        }

        public override string ToString()
        {
            return Bezeichnung;
        }

        public override async Task<bool> AntenneTrennenAsync()
        {
            if (Socket != null && AntenneVerbunden)
            {
                await STOPNMEAAsync();
                await RTKTrennenAsync();
                AntenneVerbunden = false;
                await Socket.CloseAsync();
                return true;
            }
            return false;
        }

        private async Task AntenneKonfigurierenAsync()
        {
            // Correction input is closed before anything is rewritten.
            await RTKTrennenAsync();
            await WriteHexAsync("0x24 0x3B 0xC4 0x01 0x00 0x04 0xDE");
            await WriteHexAsync("0x24 0x35 0xCA 0x01 0x00 0x02 0xD8");
            await WriteLineAsync("SOUTH,MODEGPRS");
            await WriteLineAsync("SOUTH,MODENTRIP");
            // Network settings are written only for a non-local profile. SAVECONFIG is sent in
            // both cases.
            if (APNProfil != null && !APNProfil.IstLocal) // Bluetooth braucht kein APN
            {
                await WriteLineAsync("SOUTH,IPSET," + RTKProfil.IPAdresse.Trim() + "," + RTKProfil.Port.ToString() + "," + RTKProfil.Mountpoint + ",");
                // User and password are joined with ":", and the mountpoint is repeated after
                // them.
                await WriteLineAsync("SOUTH,USER," + RTKProfil.Benutzername + ":" + RTKProfil.Kennwort.ToString() + "," + RTKProfil.Mountpoint + ",");
                await WriteLineAsync("SOUTH,APN," + APNProfil.APN + "," + APNProfil.Benutzername + "," + APNProfil.Kennwort + ",");
                await WriteLineAsync("SOUTH,USEDNS,OFF");
            }
            await WriteLineAsync("SOUTH,SAVECONFIG");
        }

        private async Task WriteHexAsync(string hex)
        {
            // The commands are written as "0x24 0x3B ..."; the converter takes bare hex digits.
            var c = StringToByteArrayFastest(hex.Replace("0x", "").Replace(" ", ""));
            await Socket.Write(c);
            // Each raw command gets the same 500 ms pause as a text line.
            await Task.Delay(500);
        }

        /// <summary>
        /// Pacing adds up. Configuring sends 6 writes (local) or 10 (network), and connecting adds
        /// SOUTH,CLOSE and SOUTH,CSQ, so a connect takes about 4 s or 6 s.
        /// </summary>
        private async Task WriteLineAsync(string line)
        {
            await Socket.WriteLineAsync(line);
            await Task.Delay(500);
        }

        public override async Task<bool> AntenneVerbindenAsync(CancellationTokenSource cts)
        {
            if (Socket != null)
            {
                if (await Socket.OpenAsync())
                {
                    await STOPNMEAAsync();
                    await AntenneKonfigurierenAsync();
                    await AntennenInformationenAuslesenAsync();
                    // Set only after configuration and the CSQ request have been sent.
                    AntenneVerbunden = true; ;
                    return true;
                }
                return false;
            }
            return false;
        }

        public override async Task<bool> RTKTrennenAsync()
        {
            await WriteLineAsync("SOUTH,CLOSE");
            return true;
        }

        public override async Task<bool> RTKVerbindenAsync()
        {
            // Only reopens correction input; KorrekturDatenVerbunden is not changed here.
            await WriteLineAsync("SOUTH,OPEN");
            return true;
        }

        public override async Task<bool> AntennenInformationenAuslesenAsync()
        {
            await WriteLineAsync("SOUTH,CSQ");
            return true;
        }

        public override async Task SendRTCMDataAsync(byte[] rtcmData)
        {
            // This flag is a constant true, so the raw RTCM bytes are always written.
            if (UnterstütztExterneKorrekturDaten)
            {
                await Socket.Write(rtcmData);
            }
        }
    }
}
