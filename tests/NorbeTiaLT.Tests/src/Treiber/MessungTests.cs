using System.Threading;
using System.Threading.Tasks;
using GnssEmpfaenger;
using NorbeTia.Treiber;
using NorbeTia.Treiber.GNSS;
using NorbeTia.Treiber.Messverfahren;
using Xunit;

namespace NorbeTiaLT.Tests.Treiber
{
    // Epoch measurement: the stand-in's position runs on a 5 mm circle, four epochs average back onto it.
    [Collection("Treiber")]
    public class MessungTests
    {
        /// <summary>Runs <paramref name="lauf"/> on a measurement of four epochs whose antenna is connected to the receiver stand-in.</summary>
        static async Task MitMessung(System.Func<GPSEpochenMessung, Task> lauf)
        {
            // 9°E is the central meridian of UTM zone 32: easting 500000, written with the zone as 32500000.
            var empfaenger = new Empfaenger { TaktMs = 100, Breite = 51.5123457, Laenge = 9.0 };
            int port = empfaenger.Start(0);
            var antenne = new BTNMEA(new TCP("127.0.0.1:" + port, null));
            var messung = new GPSEpochenMessung(antenne);
            messung.Einstellung.AnzahlEpochen = 4;
            try
            {
                Assert.True(await antenne.AntenneVerbindenAsync(new CancellationTokenSource()));
                await lauf(messung);
            }
            finally
            {
                await antenne.AntenneTrennenAsync();
                empfaenger.Stop();
            }
        }

        [Fact]
        public Task GPSEpochenMessung_mittelt_ueber_vier_Epochen_auf_die_Position() => MitMessung(async messung =>
        {
            var lauf = messung.StartenAsync();
            Assert.Same(lauf, await Task.WhenAny(lauf, Task.Delay(10000)));
            var ergebnis = await lauf;

            Assert.True(ergebnis.IstGültig);
            Assert.Equal(4, ergebnis.AnzahlEP);
            Assert.Equal(32500000.000, ergebnis.GemesseneKoordinate.Y, 3);
            Assert.InRange(ergebnis.GemesseneKoordinate.X, 5700000, 5720000);
            // The mean in degrees keeps its decimals (rounded to 3 places it was off by up to 50 m).
            Assert.Equal(51.5123457, ergebnis.GemesseneKoordinate.GeografischeKoordinate.Y, 7);
            Assert.Equal(9.0, ergebnis.GemesseneKoordinate.GeografischeKoordinate.X, 7);
            Assert.True(ergebnis.GrenzwertMaxDistanz < 0.006);

            // a second run cancelled during its countdown leaves the first run's result as it was
            messung.Einstellung.Messungsverzögerung = 2;
            var zweiter = messung.StartenAsync();
            messung.Abbruch("abgebrochen");
            Assert.Null(await zweiter);
            Assert.True(ergebnis.IstGültig);
            Assert.False(ergebnis.IstAbgebrochen);
        });

        [Fact]
        public Task Stopp_beendet_auch_die_laufende_Nachmessung() => MitMessung(async messung =>
        {
            // a limit far below the 5 mm circle: the re-measurement keeps dropping fixes and waits for new ones
            messung.Einstellung.NachmessungsDurchläufe = 100;
            messung.Einstellung.NachmessungGrenzwert = 0.0001;
            var lauf = messung.StartenAsync();
            Assert.True(SpinWait.SpinUntil(() => messung.Nachmessung, 10000));
            messung.Stopp();
            Assert.Same(lauf, await Task.WhenAny(lauf, Task.Delay(10000)));
            Assert.True(SpinWait.SpinUntil(() => !messung.Nachmessung, 5000));
        });
    }
}
