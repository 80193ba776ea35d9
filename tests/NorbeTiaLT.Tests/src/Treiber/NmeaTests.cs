using System;
using System.Collections.Generic;
using GnssEmpfaenger;
using NorbeTia.Treiber.NMEA;
using Xunit;

namespace NorbeTiaLT.Tests.Treiber
{
    // The NMEA parser (GPSHandler.AddNmea) fed with the receiver stand-in's sentences.
    [Collection("Treiber")]
    public class NmeaTests
    {
        static List<EpochenAbschluss> Einlesen(IEnumerable<string> zeilen)
        {
            var handler = new GPSHandler();
            var epochen = new List<EpochenAbschluss>();
            handler.OnEpochComplete += (s, e) => epochen.Add(e.Value);
            foreach (var z in zeilen)
                handler.AddNmea(z + "\r\n");
            return epochen;
        }

        static List<string> Epochen(int anzahl, Func<int, string, string> ändern)
        {
            var empfaenger = new Empfaenger { Streuung = 0 };
            var zeilen = new List<string>();
            for (int n = 0; n < anzahl; n++)
                foreach (var z in empfaenger.Epoche(DateTime.UtcNow.AddSeconds(n), n))
                    zeilen.Add(ändern(n, z));
            zeilen.Add("$GNGSA");   // the last sentence of a chunk is only taken once the next "$" came
            return zeilen;
        }

        [Fact]
        public void GGA_mit_falscher_Pruefsumme_gibt_keine_Epoche()
        {
            // The second epoch's GGA has its checksum changed; its other sentences go with the third GGA.
            var epochen = Einlesen(Epochen(3, (n, z) => n == 1 && z.StartsWith("$GNGGA") ? z.Substring(0, z.Length - 2) + "00" : z));
            Assert.Equal(2, epochen.Count);
            Assert.All(epochen, e => Assert.Equal(GGA.FixQualityEnum.RTK, e.FixQuality));
        }

        [Fact]
        public void Kurze_Saetze_halten_den_Strom_nicht_an()
        {
            // A cut-off "$GP" (shorter than a sentence name) and a GGA cut after its time.
            var zeilen = Epochen(3, (n, z) => z);
            zeilen.Insert(3, "$GP");
            var kurz = "GNGGA,120000.00";
            zeilen.Insert(zeilen.FindIndex(z => z.StartsWith("$GNGGA")) + 1, "$" + kurz + "*" + Empfaenger.Pruefsumme(kurz));

            var epochen = Einlesen(zeilen);
            Assert.Equal(4, epochen.Count);
            Assert.False(epochen[1].HasGPSFix);
            Assert.Equal(GGA.FixQualityEnum.RTK, epochen[3].FixQuality);
        }
    }
}
