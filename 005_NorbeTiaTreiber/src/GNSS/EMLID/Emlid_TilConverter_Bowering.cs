using System;

namespace NorbeTia.Treiber.GNSS.EMLID
{
    /// <summary>
    /// Moves a position measured at the tilted antenna to the pole tip by way of ECEF on the WGS84
    /// ellipsoid, converting back with Bowring's closed-form method.
    /// </summary>
    public static class Emlid_TilConverter_Bowering
    {
        private const double a = 6378137.0;             // große Halbachse
        private const double f = 1 / 298.257223563;     // Abplattung
        private const double b = a * (1 - f);           // kleine Halbachse = 6356752.314245179
        /// <summary>
        /// Equals 2f - f² for the flattening above.
        /// </summary>
        private const double e2 = 0.00669437999014133;  // e²
        private const double ep2 = (a * a - b * b) / (b * b); // ep² = 0.006739496742276434

        /// <summary>
        /// Kompensiert die Position von der Antenne auf die Stangenspitze.
        /// Alle Winkel in Grad, Höhe in Metern.
        /// </summary>
        public static (double latDeg, double lonDeg, double height) Compensate(
            double latDeg, double lonDeg, double height, double poleHeight, double tiltDeg, double tiltDirectionDeg)
        {
            // ARP-Höhe in Metern: Pole-Höhe + vertikaler ARP-Offset
            double amh = poleHeight + 0.145;

            // Umrechnungen in Radiant
            double lat = DegToRad(latDeg);
            double lon = DegToRad(lonDeg);
            double rsi = DegToRad(tiltDeg);
            double rco = DegToRad(tiltDirectionDeg);

            // kartesische Stangen-Offsets
            double x = -amh * Math.Sin(rsi) * Math.Sin(rco);
            double y = -amh * Math.Sin(rsi) * Math.Cos(rco);
            double z = -amh * Math.Cos(rsi);

            // LLH -> ECEF
            var (xa, ya, za) = LLHToECEF(lat, lon, height);

            // Lokaler ENU->ECEF-Versatz
            double sinLat = Math.Sin(lat), cosLat = Math.Cos(lat);
            double sinLon = Math.Sin(lon), cosLon = Math.Cos(lon);

            // Rotates the ENU offset into ECEF with the standard matrix for the given latitude and
            // longitude.
            double dX = -sinLon * x - sinLat * cosLon * y + cosLat * cosLon * z;
            double dY = cosLon * x - sinLat * sinLon * y + cosLat * sinLon * z;
            double dZ = cosLat * y + sinLat * z;

            // kompensierte ECEF
            double xac = xa + dX;
            double yac = ya + dY;
            double zac = za + dZ;

            // zurück in LLH
            return ECEFToLLH(xac, yac, zac);
        }

        //------------------------------------------------------
        // Ab hier: Abstrahierte Geodätische Algorithmen (φ,λ in Radiant)
        //------------------------------------------------------

        /// <summary>
        /// Geodätischen Breitengrad, Längengrad (in Rad) und ellipsoidische Höhe
        /// in ECEF-Koordinaten (X, Y, Z) umrechnen.
        /// </summary>
        private static (double x, double y, double z) LLHToECEF(double latRad, double lonRad, double h)
        {
            double sinLat = Math.Sin(latRad);
            double cosLat = Math.Cos(latRad);
            double sinLon = Math.Sin(lonRad);
            double cosLon = Math.Cos(lonRad);

            double N = a / Math.Sqrt(1 - e2 * sinLat * sinLat); // ART radius of curvature

            double x = (N + h) * cosLat * cosLon;
            double y = (N + h) * cosLat * sinLon;
            double z = (N * (1 - e2) + h) * sinLat;
            return (x, y, z);
        }

        /// <summary>
        /// ECEF (X, Y, Z) in geodätische Koordinaten (φ, λ, h) umrechnen (Bowring-Verfahren).
        /// </summary>
        private static (double latDeg, double lonDeg, double heightM) ECEFToLLH(double x, double y, double z)
        {
            double p = Math.Sqrt(x * x + y * y);
            // Bowring's parametric start angle; a single step is enough for points near the
            // Earth's surface.
            double theta = Math.Atan2(z * a, p * b);
            double sinT = Math.Sin(theta), cosT = Math.Cos(theta);
            double latRad = Math.Atan2(
                z + ep2 * b * sinT * sinT * sinT,
                p - e2 * a * cosT * cosT * cosT
            );
            double lonRad = Math.Atan2(y, x);
            double sinLat = Math.Sin(latRad);

            // rho: Abstand von der Achse
            double rho = a / Math.Sqrt(1 - e2 * sinLat * sinLat);

            // Höhe h über Ellipsoid
            double h = (p / Math.Cos(latRad)) - rho;
            return (RadToDeg(latRad), RadToDeg(lonRad), h);
        }

        private static double DegToRad(double deg) => deg * Math.PI / 180.0;
        private static double RadToDeg(double rad) => rad * 180.0 / Math.PI;
    }
}
