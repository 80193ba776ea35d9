using NorbeTia.Formeln;
using System;

namespace NorbeTiaLT.Mathe
{
    /// <summary>
    /// Punkt der Kartenrechnung: X = Hochwert (Nord), Y = Rechtswert (Ost, mit Streifenkennung), Z = Höhe.
    /// </summary>
    public class Punkt
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public Punkt()
        {
        }

        public Punkt(decimal X, decimal Y)
        {
            this.X = (double)X;
            this.Y = (double)Y;
        }

        public Punkt(Punkt p)
        {
            X = p.X;
            Y = p.Y;
            Z = p.Z;
        }

        public Punkt(Ortho o)
        {
            X = o.X;
            Y = o.Y;
            Z = o.Z;
        }

        /// <summary>
        /// Ein neu angelegter Punkt (0/0) gilt als nicht definiert.
        /// </summary>
        public bool IstDefiniert()
        {
            return X != 0 || Y != 0;
        }

        public Ortho GetOrtho()
        {
            return new Ortho(Y, X, Z);
        }

        public Linie StreckeZu(Punkt p)
        {
            return new Linie(this, p);
        }
    }
}
