using System;

namespace NorbeTia.Treiber.NMEA
{
    /// <summary>
    /// Position, fix quality and heights of the last GGA sentence.
    /// </summary>
    public class GGA
    {
        /// <summary>
        /// The values of the GGA fix field (0 to 8).
        /// </summary>
        public enum FixQualityEnum
        {
            Invalid = 0,
            GpsFix = 1,
            DGpsFix = 2,
            GpsFixPPS = 3,
            RTK = 4,
            FRTK = 5,
            Estimated = 6,
            ManualInput = 7,
            Simulation = 8,
        }

        public GGA()
        {
        }

        public FixQualityEnum FixQuality { get; set; } = FixQualityEnum.Invalid;
        public DateTime TimeOfFix { get; private set; }
        public string RawData { get; private set; }
        public Coordinate Position { get; private set; } = new Coordinate();
        public double Altitude { get; private set; }
        public double HeightOfGeoid { get; private set; }
        public string DGPSStationID { get; private set; } = "";

        /// <summary>
        /// Example $GPGGA,123519.00,4807.038,N,01131.000,E,4,08,0.9,545.4,M,46.9,M,1.0,0001*xx.
        /// Fields 2-5 position, 6 fix, 9 altitude, 11 geoid separation, 14 station. The time of
        /// day is put on today's UTC date and fractions are dropped, as in GPRMC. A sentence too
        /// short to hold a position gives no fix; fields after the fix keep their last values.
        /// </summary>
        public void ParseGGA(string NMEAsentence)
        {
            RawData = NMEAsentence;
            FixQuality = FixQualityEnum.Invalid;
            try
            {
                if (NMEAsentence.IndexOf('*') > 0)
                {
                    NMEAsentence = NMEAsentence.Substring(0, NMEAsentence.IndexOf('*'));
                }
                string[] NMEAarr = NMEAsentence.Split(',');

                if (NMEAarr[1].Length >= 6)
                {
                    var t = new TimeSpan(GPSHandler.intTryParse(NMEAarr[1].Substring(0, 2)), GPSHandler.intTryParse(NMEAarr[1].Substring(2, 2)), GPSHandler.intTryParse(NMEAarr[1].Substring(4, 2)));
                    TimeOfFix = DateTime.UtcNow.Date.Add(t);
                }

                Position = new Coordinate(GPSHandler.GPSToDecimalDegrees(NMEAarr[4], NMEAarr[5]), GPSHandler.GPSToDecimalDegrees(NMEAarr[2], NMEAarr[3]));
                FixQuality = (FixQualityEnum)GPSHandler.intTryParse(NMEAarr[6]);

                GPSHandler.dblTryParse(NMEAarr[9], out double hoehe);
                Altitude = hoehe;
                GPSHandler.dblTryParse(NMEAarr[11], out double geoid);
                HeightOfGeoid = geoid;
                DGPSStationID = NMEAarr[14];
            }
            catch
            {
            }
        }
    }
}
