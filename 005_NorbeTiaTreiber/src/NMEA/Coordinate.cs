namespace NorbeTia.Treiber.NMEA
{
    /// <summary>
    /// 2D-Position. Geografisch ist X die Länge und Y die Breite in Grad; nach ToUTM ist X der
    /// Hochwert und Y der Rechtswert mit Zone davor (siehe UTMUmrechner).
    /// </summary>
    public class Coordinate
    {
        public double X { get; set; }
        public double Y { get; set; }

        /// <summary>
        /// true, wenn X/Y bereits UTM-Werte sind.
        /// </summary>
        public bool UTM { get; set; }

        public Coordinate()
        {
        }

        public Coordinate(double x, double y)
        {
            X = x;
            Y = y;
        }

        /// <summary>
        /// Liefert die geografische Position als UTM-Koordinate.
        /// </summary>
        public Coordinate ToUTM()
        {
            double hoch = 0, rechts = 0;
            UTMUmrechner.UTMUmrechner.Transform_Geografisch_To_UTM(Y, X, ref hoch, ref rechts);
            return new Coordinate(hoch, rechts) { UTM = true };
        }
    }
}
