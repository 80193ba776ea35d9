/*
 * Pixel points, circles, and the conversion of a degree angle to a point on a circle in screen
 * coordinates, where y grows downward. The angle runs clockwise from the top, so X = centre.X +
 * r·sin and Y = centre.Y − r·cos. With centre (100,100), r 50 and 90°, the result is (150,100); 0°
 * gives (100,50).
 */
using System;
namespace IXRITRA.Formelsammlung
{
    public static class Geometrie
    {
        public class Kreis
        {
            public Kreis()
            {
            }

            public Kreis(Pxy Center, float Radius)
            {
                // The point is stored by reference, so later Verschub calls on it also move this
                // circle.
                Zentrum = Center;
                this.Radius = Radius;
            }

            public Kreis(int X, int Y, float Radius)
            {
                Zentrum = new Pxy(X, Y);
                this.Radius = Radius;
            }

            /// <summary>
            /// Kreismittelpunkt
            /// </summary>
            public Pxy Zentrum { get; set; }

            public float Radius { get; set; }

            /// <summary>
            /// The int angle widens to double for the static overload.
            /// </summary>
            public Pxy BerechnePunktAufKreis(int Winkel)
            {
                return Geometrie.BerechnePunktAufKreis(this, Winkel);
            }
        }

        /// <summary>
        /// Koordinate Pixel
        /// </summary>
        public class Pxy
        {
            public Pxy()
            {

            }

            public Pxy(int X, int Y)
            {
                this.X = X;
                this.Y = Y;
            }

            /// <summary>
            /// Mutates this point in place and returns it, allowing chained shifts.
            /// </summary>
            public Pxy VerschubX(int X)
            {
                this.X += X;
                return this;
            }

            public Pxy VerschubY(int Y)
            {
                this.Y += Y;
                return this;
            }

            public Pxy VerschubXY(int X, int Y)
            {
                this.X += X;
                this.Y += Y;
                return this;
            }

            public Kreis alsKreis(float Radius)
            {
                return new Kreis(this, Radius);
            }

            public int X { get; set; }

            public int Y { get; set; }
        }

        private const double GradBogenMaß = Math.PI / 180;
        private const double zweiPi = 2 * Math.PI;

        public static double GradNachBogenmaß(double Grad)
        {
            return Grad * GradBogenMaß;
        }

        /// <summary>
        /// This overload takes an int radius. The Kreis overload uses the circle's float radius.
        /// </summary>
        public static Pxy BerechnePunktAufKreis(Pxy Zentrum, int Radius, double Winkel)
        {
            Winkel = GradNachBogenmaß(Winkel);
            // The int casts truncate toward zero, so 149.9 becomes 149 and −0.5 becomes 0.
            return new Pxy { X = (int)(Zentrum.X + Radius * Math.Sin(Winkel)), Y = (int)(Zentrum.Y - Radius * Math.Cos(Winkel)) };
        }
        public static Pxy BerechnePunktAufKreis(Kreis k, double Winkel)
        {
            Winkel = GradNachBogenmaß(Winkel);
            return new Pxy { X = (int)(k.Zentrum.X + k.Radius * Math.Sin(Winkel)), Y = (int)(k.Zentrum.Y - k.Radius * Math.Cos(Winkel)) };
        }
    }
}
