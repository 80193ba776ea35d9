using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using GnssEmpfaenger;
using NorbeTia.Treiber.GNSS;
using NorbeTia.Treiber.GNSS.EMLID;
using NorbeTia.Treiber.GNSS.Leica;
using NorbeTia.Treiber.GNSS.Pronivo;
using NorbeTia.Treiber.NMEA;
using NorbeTia.Treiber.Zugangsprofile;
using Xunit;

namespace NorbeTiaLT.Tests.Treiber
{
    // One test per mended fault of the drivers (NTRIP buffer and mean rounding: see NtripTests, MessungTests).
    [Collection("Treiber")]
    public class TreiberFehlerTests
    {
        [Fact]
        public void RS3_BT_Strom_der_mit_GNETC_beginnt_liefert_Epochen()
        {
            var socket = new TestSocket();
            var antenne = new EMLID_RS3_BT(socket, APNProfil.Localhost, null);
            var epochen = new List<EpochenAbschluss>();
            antenne.GPSHandler.OnEpochComplete += (s, e) => epochen.Add(e.Value);
            var empfaenger = new Empfaenger();

            // Connected mid-epoch: the first line is the end of an epoch, before any GGA.
            socket.Senden(empfaenger.Epoche(DateTime.UtcNow, 0).Last());
            for (int n = 1; n <= 2; n++)
                foreach (var z in empfaenger.Epoche(DateTime.UtcNow, n))
                    socket.Senden(z);

            Assert.Equal(2, epochen.Count);
            Assert.Equal(Empfaenger.Satelliten.Length, epochen[1].Genauigkeiten.SatsInUse);
        }

        [Fact]
        public async Task S82V_sendet_seine_zwei_Hex_Befehle_als_Bytes()
        {
            var socket = new TestSocket();
            var antenne = new SouthS82V(socket, APNProfil.Localhost, new RTKProfil());
            Assert.True(await antenne.AntenneVerbindenAsync(new CancellationTokenSource()));

            Assert.Equal(new[] { "24-3B-C4-01-00-04-DE", "24-35-CA-01-00-02-D8" }, socket.Bytes.Select(b => BitConverter.ToString(b)));
        }

        [Theory]
        [InlineData("")]
        [InlineData("de-DE")]
        public void PNR21_liest_Batterie_und_Antennenoffset_unabhaengig_von_der_Kultur(string kultur)
        {
            var vorher = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo(kultur);
            try
            {
                var socket = new TestSocket();
                var antenne = new PNR21(socket, APNProfil.Localhost, new RTKProfil());
                socket.Senden("#GET,POWER.BATTERYLEVEL,0010,OK,53%,*79");
                socket.Senden("#GET,ANTENNA,0004,OK,V3.1,0.105,0.008,1017352734,NT38EF00010148,*5A");

                Assert.Equal(53, antenne.BatterieStatus);
                Assert.Equal(0.113 / 1000, antenne.ChipsatzOffset, 9);
            }
            finally
            {
                CultureInfo.CurrentCulture = vorher;
            }
        }

        [Fact]
        public void SouthG1_liest_Batterie_auch_ohne_Pruefsumme()
        {
            var socket = new TestSocket();
            var antenne = new SouthG1(socket, APNProfil.Localhost, new RTKProfil());
            socket.Senden("@SIC,,OK,DEVICE.POWER_FREE,OK,87");

            Assert.Equal(87, antenne.BatterieStatus);
        }

        [Fact]
        public async Task Leica_Batterieabfrage_laeuft_nach_dem_Verbinden()
        {
            // The receiver answers each $PLEIQ/$PLEIS command with $PLEIR and the position query with a POS line.
            var socket = new TestSocket();
            socket.Antwort = z => z.StartsWith("$PLEIQ,POS") ? new[] { "$PLEIR,POS,1*00" }
                : z.StartsWith("$PLEI") ? new[] { "$PLEIR," + z.Split(',')[1] + ",OK*00" } : Array.Empty<string>();
            var antenne = new LeicaGS14(socket, APNProfil.Localhost, new RTKProfil());
            Assert.True(await antenne.AntenneVerbindenAsync(new CancellationTokenSource()));

            var timer = (System.Timers.Timer)typeof(LeicaGS14).GetField("tmrBatterie", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(antenne);
            Assert.True(timer.Enabled);
            Assert.Contains(socket.Zeilen, z => z.StartsWith("$PLEIQ,BAT"));
            timer.Stop();

            // a command whose write throws (the connection dropped) leaves the receiver's lines still reaching the app
            socket.Antwort = z => throw new System.IO.IOException("getrennt");
            await Assert.ThrowsAsync<System.IO.IOException>(() => antenne.RTKTrennenAsync());
            int epochen = 0;
            antenne.GPSHandler.OnEpochComplete += (s, e) => epochen++;
            foreach (var z in new Empfaenger { Streuung = 0 }.Epoche(DateTime.UtcNow, 0).Append("$GNGSA"))
                socket.Senden(z);
            Assert.True(await Warten.BisAsync(() => epochen > 0, 5));
        }

        [Fact]
        public void Profil_mit_EMLID_RS3_BT_findet_seinen_Treiber()
        {
            var treiber = new GNSSProfil { Treiber = eGNSSTreiber.EMLID_RS3_BT }.GetTreiber();
            Assert.Equal("EMLID RS3 BT", treiber.Bezeichnung);
            Assert.Equal(eGNSSTreiber.EMLID_RS3_BT, GNSSProfil.GetGNSSTreiberValue("EMLID RS3 BT"));
        }
    }
}
