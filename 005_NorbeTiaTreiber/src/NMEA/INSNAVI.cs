using System;

namespace NorbeTia.Treiber.NMEA {
    /// <summary>
    /// Holds the last tilt-compensated position, altitude, tilt, heading and state from an INS
    /// sentence.
    /// </summary>
    public class INSNAVI {

        #region constructor

        public INSNAVI() {
        }

        #endregion

        /// <summary>
        /// Fields are read in order, and any failure aborts the rest. Earlier properties keep their
        /// new values, later ones their old.
        /// </summary>
        public void ParseINSNAVI(string NMEAsentence) {
            try {
                if (NMEAsentence.IndexOf('*') > 0) {
                    NMEAsentence = NMEAsentence.Substring(0, NMEAsentence.IndexOf('*'));
                }
                string[] NMEAarr = NMEAsentence.Split(',');

                // time

                if (NMEAarr[1].Length >= 6) {
                    // Only hhmmss is used, and fractional seconds are ignored.
                    TimeSpan time = new TimeSpan(GPSHandler.intTryParse(NMEAarr[1].Substring(0, 2)), GPSHandler.intTryParse(NMEAarr[1].Substring(2, 2)), GPSHandler.intTryParse(NMEAarr[1].Substring(4, 2)));
                    DateTime date = DateTime.UtcNow;
                    // The fix time is placed on the current UTC date. A time of 23:59:59 read just
                    // after midnight UTC therefore lands on the new day.
                    date = date.Add(-date.TimeOfDay);
                    TimeOfFix = date.Add(time);
                }

                // Field 3 is the first Coordinate argument and field 2 the second.
                Position = new Coordinate(
                    double.Parse(NMEAarr[3], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture),
                    double.Parse(NMEAarr[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture)
                );

                Altitude = double.Parse(NMEAarr[4], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);


                TiltValue = double.Parse(NMEAarr[8], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                Heading = double.Parse(NMEAarr[10], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
                // Needs at least 20 fields. The number may combine several flags.
                State = (InsNaviStateEnum)int.Parse(NMEAarr[19]);

            }
            catch {
            }
        }

        public bool CompensationIsRead() {
            // Only the Ready bit counts. Example: 6 (Ready | Inaccurate) gives true.
            return (State & InsNaviStateEnum.Ready) == InsNaviStateEnum.Ready;
        }

        /// <summary>
        /// Setzt das Objekt zurück
        /// </summary>
        public void Clear() {
            // Altitude, Heading and TiltValue keep their last values.
            State = InsNaviStateEnum.Off;
            Position = new Coordinate();
            TimeOfFix = DateTime.MinValue;
        }
        /// <summary>
        /// Gibt zurück wann letztmals fehlerfreie Daten vorlagen
        /// </summary>
        public DateTime TimeOfFix { get; private set; }
        /// <summary>
        /// Gibt die letztbekannte INS-Position zurück
        /// </summary>
        public Coordinate Position { get; private set; }
        /// <summary>
        /// Gibt die letztbekannte INS-Höhe zurück
        /// </summary>
        public double Altitude { get; private set; }
        /// <summary>
        /// Kompasswert
        /// </summary>
        public double Heading { get; private set; }
        /// <summary>
        /// Neigungswert
        /// </summary>
        public double TiltValue { get; private set; }

        public InsNaviStateEnum State { get; private set; }

        #region enums
        /// <summary>
        /// Each member is one bit, so combined states are tested by masking.
        /// </summary>
        [Flags()]
        public enum InsNaviStateEnum : uint {
            Off = 0,//   Kompasswinkel wird von ANMS als Rohdaten durchgeleitet
            Finit = 1, //low/off tiltcompensation sensitvity
            Ready = 2, //  zwischen 2 bis13 bestimmt im ANMSsensor die Sensitivität und kann individuell gesetzt werden ( Anwendung im RTK/INSfusion)
            Inaccurate = 4,
            TiltReject = 8,
            GnssReject = 16,
            FReset = 32,
            FixRlsStage1 = 64,
            FixRlsStage2 = 128,
            FixRlsStage3 = 256,
            FixRlsStage4 = 512,
            FixRlsOK = 1024, // 16 bis 17 abhängig vom Level wie schnell bei Kursänderung Tilteinfluss (Neigungswinkel) Kompass geringer gewichtet wird
            Direction1 = 8192,
            Direction2 = 16384, //18 bis 19
            GnssLost = 65536 //20
        }
        #endregion
    }
}
