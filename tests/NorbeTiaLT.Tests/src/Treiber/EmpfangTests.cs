using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using GnssEmpfaenger;
using NorbeTia.Treiber;
using NorbeTia.Treiber.GNSS;
using NorbeTia.Treiber.NMEA;
using Xunit;

namespace NorbeTiaLT.Tests.Treiber
{
    // NMEA stream -> epochs: the plain NMEA driver over the TCP socket against the receiver stand-in.
    [Collection("Treiber")]
    public class EmpfangTests
    {
        [Fact]
        public async Task BTNMEA_ueber_TCP_liefert_Epochen_mit_Position_Fix_und_Satelliten()
        {
            var empfaenger = new Empfaenger { TaktMs = 100, Streuung = 0 };
            int port = empfaenger.Start(0);
            var antenne = new BTNMEA(new TCP("127.0.0.1:" + port, null));
            var epochen = new List<EpochenAbschluss>();
            antenne.GPSHandler.OnEpochComplete += (s, e) => { lock (epochen) epochen.Add(e.Value); };
            try
            {
                Assert.True(await antenne.AntenneVerbindenAsync(new CancellationTokenSource()));
                Assert.True(await Warten.BisAsync(() => epochen.Count >= 3));
            }
            finally
            {
                await antenne.AntenneTrennenAsync();
                empfaenger.Stop();
            }

            var epoche = epochen[2];
            Assert.Equal(GGA.FixQualityEnum.RTK, epoche.FixQuality);
            Assert.Equal(empfaenger.Breite, epoche.UtmKoordinate.GeografischeKoordinate.Y, 7);
            Assert.Equal(empfaenger.Laenge, epoche.UtmKoordinate.GeografischeKoordinate.X, 7);
            Assert.Equal(empfaenger.Hoehe + empfaenger.Geoid, epoche.UtmKoordinate.Z, 3);
            Assert.Equal(Empfaenger.Satelliten.Length, epoche.Genauigkeiten.SatsInUse);
            Assert.Equal(0.0092, epoche.Genauigkeiten.KQ2D, 4);
        }

        [Fact]
        public async Task DummyGPS_spielt_seine_Aufzeichnung_ab()
        {
            var antenne = new DummyGPS { Takt = 0 };
            var epochen = new List<EpochenAbschluss>();
            antenne.GPSHandler.OnEpochComplete += (s, e) => { lock (epochen) epochen.Add(e.Value); };
            Assert.True(await antenne.AntenneVerbindenAsync(new CancellationTokenSource()));
            bool genug = await Warten.BisAsync(() => epochen.Count >= 10);
            await antenne.AntenneTrennenAsync();

            Assert.True(genug);
            Assert.Equal(GGA.FixQualityEnum.RTK, epochen[5].FixQuality);
            Assert.Equal(51.5123, epochen[5].UtmKoordinate.GeografischeKoordinate.Y, 6);
        }
    }
}
