/*
 * Moves a rover position measured at the antenna down to the pole tip using tilt angle and tilt
 * direction on the WGS84 ellipsoid. The pole vector becomes a local east/north/up offset, which is
 * rotated into ECEF, added to the antenna ECEF position and converted back to latitude, longitude
 * and height. A second method combines RTK and tilt accuracy. Angles are in degrees and lengths in
 * metres.
 */
using System;

namespace NorbeTia.Treiber.GNSS.EMLID
{

    public static class Emlid_TiltConverter
    {
        // WGS84
        private const double SemiMajorAxis = 6378137.0; // a
        private const double Flattening = 1 / 298.257223563; // f
        private const double EccentricitySquared = 0.0066943799901413165; // e^2

        /// <summary>
        /// A negative tilt returns the input unchanged. With tilt 0, pole 2.0 and offset 0.134, dU
        /// is -2.134 and height drops by that amount. With tilt 30° and direction 90°, dE is -1.067
        /// and dU is -1.848.
        /// </summary>
        public static (double lat, double lon, double height) GetCompensatedPosition(
            double roverLat, double roverLon, double roverHeight,
            double tiltValueDeg, double tiltDirDeg, double poleHeight, double bottomToArpOffset)
        {
            if (tiltValueDeg < 0)
            {
                return (roverLat, roverLon, roverHeight);
            }

            double deltaHeight = poleHeight + bottomToArpOffset;
            double tiltValueRad = ToRad(tiltValueDeg);
            double tiltDirRad = ToRad(tiltDirDeg);

            double dE = -1 * deltaHeight * Math.Sin(tiltValueRad) * Math.Sin(tiltDirRad);
            double dN = -1 * deltaHeight * Math.Sin(tiltValueRad) * Math.Cos(tiltDirRad);
            double dU = -1 * deltaHeight * Math.Cos(tiltValueRad);

            return ConvertLocalENUToLLH(dE, dN, dU, roverLat, roverLon, roverHeight);
        }

        /// <summary>
        /// Scales the tilt coefficients by pole length and adds them linearly to the RTK error. For
        /// example, E=N=0.01 gives 0.01414, E_coef 0.005 at length 2 gives 0.01, and the horizontal
        /// total is 0.02414.
        /// </summary>
        public static (double horizontalM, double verticalM) GetTotalAccuracy(BTSmart.Accuracy rtkAcc, BTSmart.tilt_info_error tiltErr, double poleHeight, double bottomToArpOffset)
        {
            double deltaHeight = poleHeight + bottomToArpOffset;

            double tiltEh = tiltErr.E_coef * deltaHeight;
            double tiltNh = tiltErr.N_coef * deltaHeight;
            double tiltDh = tiltErr.D_coef * deltaHeight;

            double horzRtk = Math.Sqrt(Math.Pow(rtkAcc.E, 2) + Math.Pow(rtkAcc.N, 2));
            double vertRtk = rtkAcc.U;

            double horzTotal = horzRtk + Math.Sqrt(Math.Pow(tiltNh, 2) + Math.Pow(tiltEh, 2));
            double vertTotal = vertRtk + tiltDh;

            return (horzTotal, vertTotal);
        }

        // ----- Hauptfunktionen -----

        private static (double lat, double lon, double h) ConvertLocalENUToLLH(
            double dE, double dN, double dU, double zeroLat, double zeroLon, double zeroH)
        {
            double lon = ToRad(zeroLon);
            double lat = ToRad(zeroLat);

            // Rotates the ENU offset into ECEF. Despite the names, dE_ is the X component, dN__
            // the Y component and dU_ the Z component.
            double dN_ = Math.Cos(lat) * dU - Math.Sin(lat) * dN;
            double dE_ = Math.Cos(lon) * dN_ - Math.Sin(lon) * dE;
            double dN__ = Math.Sin(lon) * dN_ + Math.Cos(lon) * dE;
            double dU_ = Math.Sin(lat) * dU + Math.Cos(lat) * dN;

            // Takes degrees and converts them itself, which is why zeroLat and zeroLon are passed
            // unconverted.
            var (x0, y0, z0) = LlhToEcef(zeroLat, zeroLon, zeroH);
            double xn = dE_ + x0;
            double yn = dN__ + y0;
            double zn = dU_ + z0;

            return EcefToLlh(xn, yn, zn);
        }

        private static (double x, double y, double z) LlhToEcef(double lat, double lon, double h)
        {
            double latRad = ToRad(lat);
            double lonRad = ToRad(lon);

            double N = SemiMajorAxis / Math.Sqrt(1 - EccentricitySquared * Math.Pow(Math.Sin(latRad), 2));

            double x = (N + h) * Math.Cos(latRad) * Math.Cos(lonRad);
            double y = (N + h) * Math.Cos(latRad) * Math.Sin(lonRad);
            double z = (N * (1 - EccentricitySquared) + h) * Math.Sin(latRad);

            return (x, y, z);
        }

        /// <summary>
        /// Iterates latitude from a geocentric start until it changes by at most 1e-12 rad or 10
        /// passes are done. The last N gives the height, and longitude comes from Atan2, in (-180°,
        /// 180°].
        /// </summary>
        private static (double lat, double lon, double h) EcefToLlh(double x, double y, double z)
        {
            double p = Math.Sqrt(x * x + y * y);
            double theta = Math.Atan2(z, p * (1 - EccentricitySquared));
            double latPrev, N = 0;
            double lat = theta;
            int iter = 0;

            do
            {
                latPrev = lat;
                N = SemiMajorAxis / Math.Sqrt(1 - EccentricitySquared * Math.Pow(Math.Sin(lat), 2));
                lat = Math.Atan2(z + EccentricitySquared * N * Math.Sin(lat), p);
                iter++;
            } while (Math.Abs(lat - latPrev) > 1e-12 && iter < 10);

            double h = p / Math.Cos(lat) - N;
            return (ToDeg(lat), ToDeg(Math.Atan2(y, x)), h);
        }

        private static double ToRad(double deg) => deg * (Math.PI / 180.0);
        private static double ToDeg(double rad) => rad * (180.0 / Math.PI);
    }
}
