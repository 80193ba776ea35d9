/*
 * A mutable point or coordinate difference with Y, X and Z. get_Delta turns two points into a
 * difference whose Richtung and StreckeOert/StreckeKoo give bearing and length, and the Polar
 * constructor goes the other way. Lengths are scaled by the global Rechenparameter.Qstr, read at
 * call time, so results follow any recalculation of that factor.
 */
using System;

namespace NorbeTia.Formeln
{
    [Serializable]
    public class Ortho
    {
        private double _Z;
        private double _X;
        private double _Y;

        public double Z
        {
            get { return _Z; }
            set { _Z = value; }
        }

        public double X
        {
            get { return _X; }
            set { _X = value; }
        }

        public double Y
        {
            get { return _Y; }
            set { _Y = value; }
        }

        #region Konstruktoren

        [System.Diagnostics.DebuggerStepThrough]
        public Ortho()
        {
        }

        /// <summary>
        /// Copies the three coordinates; the argument must not be null.
        /// </summary>
        public Ortho(Ortho Ortho)
        {
            Y = Ortho.Y;
            X = Ortho.X;
            Z = Ortho.Z;
        }

        /// <summary>
        /// Builds a coordinate difference from a polar measurement. The horizontal length is
        /// |Strecke|, or |Strecke·sin Zenit| when Zenit is non-zero, and it is multiplied by Qstr
        /// unless Oertlich is true. Strecke 10, Richtung π/2, Zenit 0 and Oertlich true give Y =
        /// 10, X ≈ 0, Z = 0.
        /// </summary>
        public Ortho(Polar Polar, bool Oertlich)
        {
            double s;


            if (Polar.Zenit == 0)
            {
                s = Math.Abs(Polar.Strecke);
            }
            else
            {
                s = Math.Abs(Polar.Strecke * Math.Sin(Polar.Zenit));
            }

            if (!Oertlich)                                      // Strecke wird in Koordinatendifferenz gemessen

                s = s * Rechenparameter.Qstr;



            Y = s * Math.Sin(Polar.Richtung);

            X = s * Math.Cos(Polar.Richtung);

            // A zero Zenit counts as a purely horizontal measurement, so Z stays 0 instead of
            // taking Deltah, which would equal Strecke.
            Z = Polar.Zenit == 0 ? 0 : Polar.Deltah;
        }
        #endregion

        // Routine erstellt eine Kopie der Instanz,
        public Ortho Klonen()
        {
            Ortho pkt = new Ortho();
            pkt.Y = Y;
            pkt.X = X;
            pkt.Z = Z;
            return pkt;
        }

        #region Indizierte Eigenschaften

        // ReadOnly Eigenschaftsindizierung
        [System.Runtime.CompilerServices.IndexerName("Mittel")]
        public Ortho this[Ortho Punkt]
        {
            get
            {
                // Nehme einen Punkt und gebe den R/h/H Mittelpunkt zurück
                Ortho Mittelpunkt = new Ortho();
                Ortho Punkt2 = Punkt;
                Mittelpunkt.Y = (Y + Punkt2.Y) / 2;
                Mittelpunkt.X = (X + Punkt2.X) / 2;
                Mittelpunkt.Z = (Z + Punkt2.Z) / 2;
                Punkt2 = null;
                return Mittelpunkt;
            }
        }

        // Nehme einen Punkt und gebe die Koordinatendifferenz zu diesem zurück
        public Ortho get_Delta(Ortho Punkt)
        {
            // The difference points from this instance to Punkt (Punkt minus this); Z is included
            // although length and bearing ignore it.
            Ortho Delta = new Ortho();
            Ortho Punkt2 = Punkt;
            Delta.Y = Punkt2.Y - Y;
            Delta.X = Punkt2.X - X;
            Delta.Z = Punkt2.Z - Z;
            Punkt2 = null;
            return Delta;
        }
        #endregion
        public double StreckeOert
        {
            get
            {
                double StreckeOert;
                double Strecke = 0;
                // Length of the Y/X part only, divided by Qstr; Y = 3 and X = 4 with Qstr 1 give
                // 5.
                if (Y != 0 && X != 0)
                {
                    Strecke = -1;
                    Strecke = Math.Sqrt(Y * Y + X * X);
                }
                else if (Y == 0 && X == 0)
                {
                    Strecke = 0;

                }
                else if (Y == 0)
                {
                    Strecke = Math.Abs(X);
                }
                else if (X == 0)
                {
                    Strecke = Math.Abs(Y);
                }
                StreckeOert = Strecke / Rechenparameter.Qstr;
                return StreckeOert;
            }
        }
        public Ortho(double Y, double X, double Z)
        {
            this.Y = Y;
            this.X = X;
            this.Z = Z;
        }
        public double StreckeKoo
        {
            get
            {
                // Multiplies StreckeOert by Qstr again, giving the plain coordinate length.
                return StreckeOert * Rechenparameter.Qstr;
            }
        }
        public double Richtung
        {
            get
            {
                double Richtung;
                // Bearing is measured from the X axis towards Y. X = 0 yields π/2 or 3π/2, a
                // negative X adds π, and the result is normalised to [0, 2π). Y = -1, X = -1 gives
                // π/4 + π = 5π/4.
                if (X == 0)
                {
                    Richtung = Math.PI / 2;
                    if (Y < 0)
                    {
                        Richtung += Math.PI;
                    }
                }
                else
                {
                    Richtung = Math.Atan(Y / X);
                }
                if (X < 0)
                {
                    Richtung += Math.PI;
                }
                return Helfer.WinkelOk(Richtung);
            }
        }

        #region Brauche ich wirklich nur für Blender
        public void RundenAbsteckung()
        {
            // Rounds Y and X in place with Math.Round's default to-even rule; Z is left as is.
            Y = Math.Round((double)Y, Rechenparameter.NKStellenKooFlächen);
            X = Math.Round((double)X, Rechenparameter.NKStellenKooFlächen);
        }
        #endregion

    }
}
