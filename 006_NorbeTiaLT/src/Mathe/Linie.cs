using System;

namespace NorbeTiaLT.Mathe
{
    /// <summary>
    /// Strecke von P1 nach P2 in der Lage (X Nord, Y Ost).
    /// </summary>
    public class Linie
    {
        public Linie(Punkt P1, Punkt P2)
        {
            this.P1 = P1;
            this.P2 = P2;
        }

        public Punkt P1 { get; }
        public Punkt P2 { get; }

        private double DX => P2.X - P1.X;
        private double DY => P2.Y - P1.Y;

        /// <summary>
        /// Horizontalstrecke P1-P2
        /// </summary>
        public double Stecke => Math.Sqrt(DX * DX + DY * DY);

        /// <summary>
        /// Richtungswinkel von P1 nach P2, von Nord (X) über Ost (Y) im Uhrzeigersinn, 0°..360°
        /// </summary>
        public Winkel Richtungswinkel
        {
            get
            {
                double r = Math.Atan2(DY, DX);
                if (r < 0) r += 2 * Math.PI;
                return new Winkel(eWinkelArt.Bogenmaß, r);
            }
        }

        /// <summary>
        /// Fußpunkt des Lotes von p auf die (unbegrenzte) Gerade P1-P2
        /// </summary>
        public Punkt Lotfußpunkt(Punkt p)
        {
            double s = Stecke;
            if (s == 0) return new Punkt(P1);
            double t = ((p.X - P1.X) * DX + (p.Y - P1.Y) * DY) / (s * s);
            return new Punkt { X = P1.X + t * DX, Y = P1.Y + t * DY, Z = P1.Z + t * (P2.Z - P1.Z) };
        }

        /// <summary>
        /// Punkt im Abstand dist von P1 in Richtung P2
        /// </summary>
        public Punkt BerechnePunkt(double dist)
        {
            double s = Stecke;
            if (s == 0) return new Punkt(P1);
            return new Punkt { X = P1.X + DX * dist / s, Y = P1.Y + DY * dist / s, Z = P1.Z };
        }

        public Linie PunkteTauschen()
        {
            return new Linie(P2, P1);
        }

        /// <summary>
        /// Abstand von p zur Strecke P1-P2 (außerhalb der Strecke zum nächsten Endpunkt)
        /// </summary>
        public double GetDistanceTo(Punkt p)
        {
            double s = Stecke;
            double t = s == 0 ? 0 : ((p.X - P1.X) * DX + (p.Y - P1.Y) * DY) / (s * s);
            t = Math.Max(0, Math.Min(1, t));
            double x = P1.X + t * DX - p.X;
            double y = P1.Y + t * DY - p.Y;
            return Math.Sqrt(x * x + y * y);
        }
    }
}
