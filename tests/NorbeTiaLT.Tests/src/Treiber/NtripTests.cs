using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using GnssEmpfaenger;
using NorbeTia.Treiber;
using NorbeTia.Treiber.GNSS;
using NorbeTia.Treiber.GNSS.EMLID;
using NorbeTia.Treiber.NTRIP;
using NorbeTia.Treiber.Zugangsprofile;
using NtripCaster;
using Xunit;

namespace NorbeTiaLT.Tests.Treiber
{
    // RTK corrections: caster stand-in -> NTRIPClient -> EMLID RX driver -> receiver stand-in.
    [Collection("Treiber")]
    public class NtripTests
    {
        [Fact]
        public async Task EMLID_RX_leitet_die_RTCM_Bytes_des_Casters_genau_an_den_Empfaenger()
        {
            var empfaenger = new Empfaenger { TaktMs = 200 };
            var caster = new Caster { TaktMs = 50, RahmenJeVerbindung = 6, StationsId = 2345 };
            int empfaengerPort = empfaenger.Start(0);
            var rtk = new RTKProfil { IPAdresse = "127.0.0.1", Port = caster.Start(0), Mountpoint = caster.Mountpoint, Benutzername = caster.Benutzer, Kennwort = caster.Kennwort };
            var antenne = new EMLID_RX(new TCP("127.0.0.1:" + empfaengerPort, null), APNProfil.Localhost, rtk);
            try
            {
                Assert.True(await antenne.AntenneVerbindenAsync(new CancellationTokenSource()));
                Assert.True(await antenne.RTKVerbindenAsync());
                Assert.True(await Warten.BisAsync(() => empfaenger.RtcmRahmen == 6 && caster.EmpfangeneGga > 0));
                await Task.Delay(200);

                Assert.Equal(6, caster.GesendeteRahmen);
                Assert.Equal(caster.GesendeteBytes, empfaenger.RtcmBytes);
                Assert.Equal(0, empfaenger.SonstigeBytes);
                Assert.Equal(2345, empfaenger.LetzteStationsId);
                Assert.Equal(2345u, antenne.NTRIPClient.Refstationid);
                Assert.True(antenne.KorrekturDatenVerbunden);
            }
            finally
            {
                await antenne.RTKTrennenAsync();
                await antenne.AntenneTrennenAsync();
                caster.Stop();
                empfaenger.Stop();
            }
        }

        [Fact]
        public async Task SouthG1_Trennen_beendet_den_NTRIP_Client()
        {
            var caster = new Caster { TaktMs = 50 };
            var rtk = new RTKProfil { IPAdresse = "127.0.0.1", Port = caster.Start(0), Mountpoint = caster.Mountpoint, Benutzername = caster.Benutzer, Kennwort = caster.Kennwort };
            // the first correction chunk's write to the receiver fails; the stream goes on with the next ones
            var socket = new TestSocket { Schreibfehler = 1 };
            var antenne = new SouthG1(socket, APNProfil.Localhost, rtk);
            try
            {
                Assert.True(await antenne.AntenneVerbindenAsync(new CancellationTokenSource()));
                Assert.True(await Warten.BisAsync(() => { lock (socket.Bytes) return socket.Bytes.Count > 0; }));

                Assert.True(await antenne.AntenneTrennenAsync());
                await Task.Delay(300);
                int vorher;
                lock (socket.Bytes) vorher = socket.Bytes.Count;
                await Task.Delay(500);

                lock (socket.Bytes) Assert.Equal(vorher, socket.Bytes.Count);
                Assert.False(antenne.KorrekturDatenVerbunden);
            }
            finally
            {
                antenne.NTRIPClient?.StopNTRIP();
                caster.Stop();
            }
        }

        [Fact]
        public async Task Quellentabelle_nennt_den_Mountpoint_und_falsches_Kennwort_wird_abgewiesen()
        {
            var caster = new Caster();
            var ziel = new IPEndPoint(IPAddress.Loopback, caster.Start(0));
            try
            {
                var tabelle = await new NTRIPClient(ziel, "", "").GetSourceTableAsync();
                var strom = Assert.Single(tabelle.DataStreams);
                Assert.Equal(caster.Mountpoint, strom.MountPoint);
                Assert.Equal("RTCM 3.2", strom.Format);

                Assert.False(await new NTRIPClient(ziel, caster.Benutzer, "falsch").TestenAsync(caster.Mountpoint));
                Assert.True(await new NTRIPClient(ziel, caster.Benutzer, caster.Kennwort).TestenAsync(caster.Mountpoint));
            }
            finally
            {
                caster.Stop();
            }
        }
    }
}
