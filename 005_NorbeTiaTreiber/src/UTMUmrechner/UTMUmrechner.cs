using ProjNet.CoordinateSystems;
using ProjNet.CoordinateSystems.Transformations;
using System;

namespace NorbeTia.Treiber.UTMUmrechner
{
    /// <summary>
    /// Umrechnung zwischen geografischen Koordinaten (ETRS89/WGS84) und UTM. UTM-Koordinaten
    /// folgen der Schreibweise der App: X ist der Hochwert, Y der Rechtswert mit vorangestellter
    /// Zone (Streifenkennung), z.B. Y = 32314052.54 für Zone 32, Rechtswert 314052.54.
    /// </summary>
    public static class UTMUmrechner
    {
        private static readonly CoordinateTransformationFactory Fabrik = new CoordinateTransformationFactory();

        /// <summary>
        /// Geografisch (Länge L, Breite B in Grad) nach UTM in der Zone, in der die Länge liegt.
        /// </summary>
        public static void Transform_Geografisch_To_UTM(double B, double L, ref double X, ref double Y)
        {
            int zone = Math.Min(60, (int)Math.Floor((L + 180.0) / 6.0) + 1);
            var utm = ProjectedCoordinateSystem.WGS84_UTM(zone, B >= 0);
            var (rechts, hoch) = Fabrik.CreateFromCoordinateSystems(GeographicCoordinateSystem.WGS84, utm).MathTransform.Transform(L, B);
            X = hoch;
            Y = zone * 1000000.0 + rechts;
        }

        /// <summary>
        /// UTM (Hochwert X, Rechtswert Y mit Zone davor, Nordhalbkugel) nach Breite B und Länge L in Grad.
        /// </summary>
        public static void Transform_UTM_To_Geografisch(double X, double Y, ref double B, ref double L)
        {
            int zone = (int)(Y / 1000000.0);
            var utm = ProjectedCoordinateSystem.WGS84_UTM(zone, true);
            var (länge, breite) = Fabrik.CreateFromCoordinateSystems(utm, GeographicCoordinateSystem.WGS84).MathTransform.Transform(Y - zone * 1000000.0, X);
            B = breite;
            L = länge;
        }
    }
}
