using System;

namespace NorbeTia.Formeln.Formeln
{
    /// <summary>
    /// Intersects two tangents and places arc start BA, end BE and centre BM for the given Radius
    /// (ground metres).
    /// </summary>
    public sealed class TangentenSchnitt
    {
        // Eingabevariablen
        public Ortho PA1, PE1;  // Anfangs- und Endpunkt der Tangente 1
        public Ortho PA2, PE2;  // Anfangs- und Endpunkt der Tangente 2
        public double Radius;
        // Ausgabevariablen
        public Ortho BA;
        public Ortho BE;
        public Ortho BM;
        public double SchnittWinkel;
        public double SchnittGüte;
        public double StrG1;
        public double StrG2;
        public double Tangentenlänge;

        #region Konstruktoren

        public TangentenSchnitt()
        {
            PA1 = new Ortho();
            PE1 = new Ortho();
            PA2 = new Ortho();
            PE2 = new Ortho();
            BA = new Ortho();
            BE = new Ortho();
            BM = new Ortho();
        }
        #endregion

        #region Berechnungen
        public void Rechnen()
        {
            // Routine zum Berechnen der Tangentenschnitte

            // Einige lokale Variablen
            Ortho PKT_Schnitt = new Ortho();           // Schnittpunkt beider Tangenten
            Ortho PAglatt = new Ortho();        // Hilfsgröße für PA.Glatt
            Ortho PEglatt = new Ortho();        // Hilfsgröße für PE.Glatt
            double tau;                         // Winkel im TangentenDreieck
            double alpha;                       // Deflektionswinkel des Tangentenschnittes
            Polar polar = new Polar();
            double Richtung1;
            double Richtung2;

            Geradenschnitt Schnitt = new Geradenschnitt();
            Schnitt.PA1 = PA1;
            Schnitt.PE1 = PE1;
            Schnitt.PA2 = PA2;
            Schnitt.PE2 = PE2;
            Schnitt.Init();
            Schnitt.Rechnen();
            SchnittWinkel = Schnitt.SchnittWinkel;
            SchnittGüte = Schnitt.SchnittGüte;
            // Radius in strekenidente Größe umrechnen

            double Radius_d = Radius * Rechenparameter.Qstr;

            //' Hilfspunkte PAglatt und PEglatt = Fixpunktstangenten ohne Winkelausgleich
            PAglatt = Schnitt.PA1;
            PEglatt = Schnitt.PA2;

            //' Schnittpunkt der beiden BogenTangenten
            PKT_Schnitt.X = (PEglatt.Y - PAglatt.Y + Schnitt. Steigung1_m * PAglatt.X - Schnitt.Steigung2_n * PEglatt.X) / (Schnitt.Steigung1_m - Schnitt.Steigung2_n);
            PKT_Schnitt.Y = PAglatt.Y + Schnitt. Steigung1_m * (PKT_Schnitt.X - PAglatt.X);


            // Winkel t=((180-alpha)/2) des Schnittdreiecks
            Ortho Del0 = PKT_Schnitt.get_Delta(Schnitt.PA1);
            Ortho Del1 = PKT_Schnitt.get_Delta(Schnitt.PA2);
            Richtung1 = Del0.Richtung;
            Richtung2 = Del1.Richtung;
            if (Richtung1 < Richtung2)
                alpha = Richtung2 - Richtung1;
            else
                alpha = Helfer.WinkelOk(Richtung2 - Richtung1);
            // For opposite tangent directions (alpha = PI) tau is 0 and the tangent length becomes
            // 0.
            tau = Helfer.WinkelOk(System.Math.PI - System.Math.Abs(alpha));

            // Schnittmaße der Tangenten berechnen
            double lt = System.Math.Abs(Radius_d * System.Math.Tan(tau / 2));
            Tangentenlänge = lt / Rechenparameter.Qstr;             // Tangentenlänge
            Ortho Delta = default(Ortho); 

            // BA abstecken
            polar.Richtung = Richtung1;                         // steht schon in Abzählrichtung
            polar.Strecke = lt;
            // Oertlich true keeps lt in coordinate units, since it was already scaled by Qstr.
            BA = new Ortho(polar, true);         // BA 
            // Delta is the same object as BA, so adding the intersection point moves BA itself to
            // absolute coordinates.
            Delta = BA;
            Delta.Y += PKT_Schnitt.Y;
            Delta.X += PKT_Schnitt.X;

            // BE abstecken
            polar.Richtung = Richtung2;                         // steht schon in Abzählrichtung
            polar.Strecke = lt;
            BE = new Ortho(polar, true);         // BE 
            Delta = BE;
            Delta.Y += PKT_Schnitt.Y;
            Delta.X += PKT_Schnitt.X;
            // BM abstecken, Linke oder rechte Abbeugung entscheidet
            if (PktAbstecken(PKT_Schnitt, Schnitt.PA1, BE) > 0)                     // Rechte Abbeugung
            {
                polar.Richtung = Richtung1 + Helfer.PIHalbe;  // Richtung1 + Winkel90Grad 
            }
            else                                                // Linke Abbeugung
            {
                polar.Richtung = Richtung1 - Helfer.PIHalbe;      // Richtung1 - Winkel90Grad 
            }
            polar.Strecke = Radius_d;
            BM = new Ortho(polar, true);         // BM
            // BM is shifted by BA; the centre is Radius_d perpendicular to the first tangent at
            // BA.
            Delta = BM;
            Delta.Y += BA.Y;
            Delta.X += BA.X;
        }
        #endregion

        #region Hilfsfunktionen

        static double PktAbstecken(Ortho PA, Ortho PE, Ortho Pabst)
        {
            double PktAbstecken;

            double RStr0 = PA.get_Delta(PE).Richtung;       // Richtung Geradenrichtung
            Ortho del = PA.get_Delta(Pabst);
            double Richtung = del.Richtung;      // Richtung Relative Richtung Pabst zu PA 
            double Strecke = del.StreckeOert;    // Strecke
            PktAbstecken = System.Math.Sin(Richtung - RStr0) * Strecke;
            return PktAbstecken;
        }
        #endregion
    }
}
