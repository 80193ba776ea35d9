using System;

namespace NorbeTiaLT
{
    /// <summary>
    /// The plane vector CompilerErweiterung.KurveZeichnen works with (the WPF System.Windows.Vector it was written
    /// for is not on this platform): components and the signed angle between two vectors in degrees.
    /// </summary>
    internal struct Vector
    {
        public double X, Y;

        public Vector(double x, double y)
        {
            X = x;
            Y = y;
        }

        public static double AngleBetween(Vector a, Vector b)
        {
            return Math.Atan2(a.X * b.Y - a.Y * b.X, a.X * b.X + a.Y * b.Y) * 180 / Math.PI;
        }
    }
}
