/*
 * Derives position accuracy from GST error estimates or from a position record with precision
 * values. ParseGST stores latitude, longitude and altitude errors and combines them into 2D and 3D
 * accuracies; ParseLeicaPleirPosDatensatz writes only the two accuracies. Both swallow every
 * exception, so a bad sentence leaves earlier values in place until Clear zeroes them.
 */
using System;

namespace NorbeTia.Treiber.NMEA {
    public class GST {

        #region constructor

        public GST() {
        }

        #endregion

        #region methods

        public void ParseGST(string NMEAsentence) {
            try {
                // example $GPGST,082209.50,4.442,2.836,2.994,47.9761,3.918,4.155,14.135*78
                if (NMEAsentence.IndexOf('*') > 0) {
                    NMEAsentence = NMEAsentence.Substring(0, NMEAsentence.IndexOf('*'));
                }
                string[] NMEAarr = NMEAsentence.Split(',');
                double tmp;
                // Fields are read without a length check; a short sentence throws at the first
                // missing index and the values after it stay unchanged.
                if (GPSHandler.dblTryParse(NMEAarr[6], out tmp)) {
                    _LatitudeError = tmp;
                }
                if (GPSHandler.dblTryParse(NMEAarr[7], out tmp)) {
                    _LongitudeError = tmp;
                }
                if (GPSHandler.dblTryParse(NMEAarr[8], out tmp)) {
                    _AltitudeError = tmp;
                }

                // The squares use the stored properties, so a field that failed to parse
                // contributes its previous value. With the sample sentence, 3.918 and 4.155 give
                // sqrt(15.351 + 17.264) ≈ 5.711.
                double TotalLatErrorSquared = LatitudeError * LatitudeError;
                double TotalLongErrorSquared = LongitudeError * LongitudeError;

                //Pythagoras der beiden
                double Hypotenuse = Math.Sqrt(TotalLatErrorSquared + TotalLongErrorSquared);
                _Accuracy2d = Hypotenuse;

                // tmp was last written by the altitude parse, so Accuracy3d is recomputed only for
                // a positive altitude field. With 14.135 it becomes sqrt(32.615 + 199.798) ≈
                // 15.245.
                if (tmp > 0) {
                    double TotalAltitudeErrorSquared = AltitudeError * AltitudeError;
                    _Accuracy3d = Math.Sqrt(TotalLatErrorSquared + TotalLongErrorSquared + TotalAltitudeErrorSquared);
                }
            }
            catch {
            }
        }

        public void ParseLeicaPleirPosDatensatz(string NMEAsentence) {
            try {
                if (NMEAsentence.IndexOf('*') > 0) {
                    NMEAsentence = NMEAsentence.Substring(0, NMEAsentence.IndexOf('*'));
                }
                string[] NMEAarr = NMEAsentence.Split(',');
                // Uses fields 12, 13, 16 and 18, or 13, 14, 17 and 19 when field 10 is "10"; in
                // that case a sentence of exactly 19 fields throws at field 19 and both accuracies
                // keep their previous values.
                if (NMEAarr.Length > 18) {
                    int offset = 12;
                    //$GNGGA liefert im Gegensatz zu $GPGGA noch eine Spalte mehr!
                    if (NMEAarr[10] == "10") {
                        offset++;
                    }
                    double tmpN;
                    GPSHandler.dblTryParse(NMEAarr[offset], out tmpN);
                    double tmpE;
                    GPSHandler.dblTryParse(NMEAarr[offset + 1], out tmpE);
                    double tmpU;
                    GPSHandler.dblTryParse(NMEAarr[offset + 4], out tmpU);
                    double tmpH;
                    GPSHandler.dblTryParse(NMEAarr[offset + 6], out tmpH);

                    // The first value scales the square root of the sum of the others: with 2,
                    // 0.25, 0.75 and 3 the 2D value is 2·sqrt(1) = 2 and the 3D value 2·sqrt(4) =
                    // 4. The error properties are not touched.
                    _Accuracy2d = tmpN * Math.Sqrt(tmpE + tmpU);
                    _Accuracy3d = tmpN * Math.Sqrt(tmpE + tmpU + tmpH);
                }
            }
            catch {
            }
        }

        #endregion

        #region properties

        public double LatitudeError
        {
            get => _LatitudeError;
        }

        public double LongitudeError
        {
            get => _LongitudeError;
        }

        public double AltitudeError
        {
            get => _AltitudeError;
        }

        public double Accuracy2d
        {
            get => _Accuracy2d;
        }

        public double Accuracy3d
        {
            get => _Accuracy3d;
        }

        public void Clear() {
            _LatitudeError = 0;
            _LongitudeError = 0;
            _AltitudeError = 0;
            _Accuracy2d = 0;
            _Accuracy3d = 0;
        }

        #endregion

        private double _LatitudeError;
        private double _LongitudeError;
        private double _AltitudeError;
        private double _Accuracy2d;
        private double _Accuracy3d;
    }
}
