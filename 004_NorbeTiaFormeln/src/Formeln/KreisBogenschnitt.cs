using System;

namespace NorbeTia.Formeln.Formeln
{
    /// <summary>
    /// Bogenschnitt: schneidet den Kreis um MP1 (Radius R1) mit dem Kreis um MP2 (Radius R2). Der
    /// Schnittpunkt Werte liegt rechts der Richtung MP1→MP2 (MP1, MP2, Werte im Uhrzeigersinn).
    /// Init prüft die Eingabe und setzt Status, Rechnen berechnet Werte und SchnittWinkel.
    /// </summary>
    public sealed class KreisBogenschnitt
    {
        public enum InitCodes : byte
        {
            Ok = 0,
            UnregelE = 1,                   // Schnitt gerechnet, aber der Lotfußpunkt von Werte liegt außerhalb MP1–MP2 (stumpfer Winkel bei MP1 oder MP2)
            P1P2Ident = 2,                  // MP1 und MP2 sind identisch
            RinnenNORadSummeZuKlein = 3,    // Kein Schnitt: ein Kreis liegt im anderen oder die Radiensumme ist kleiner als MP1–MP2
            RaderSchneidetP1 = 4,           // Die Kreise berühren sich: nur ein Schnittpunkt
            RaderSchneidetP2 = 5            // Schleifender Schnitt: Schnittwinkel unter PI/20 (wie im KreisGeradenschnitt)
        }

        // Übergabevariablen
        public Ortho MP1;           // Mittelpunkt des Kreises 1
        public Ortho MP2;           // Mittelpunkt des Kreises 2
        public double R1;           // Radius des Kreises 1 in m
        public double R2;           // Radius des Kreises 2 in m
        // Rückgabevariablen
        public InitCodes Status;
        public double SchnittWinkel;    // Winkel zwischen den Kreisen im Schnittpunkt im Bogenmaß, 0 bis PI
        public Ortho Werte;             // Schnittpunkt

        private double r1, r2, s;       // Radien und Strecke MP1–MP2 in Koordinateneinheiten

        #region Konstruktoren

        public KreisBogenschnitt()
        {
        }
        #endregion

        public void Init()
        {
            Werte = new Ortho();
            SchnittWinkel = 0;
            Status = InitCodes.Ok;
            // Radien in Koordinateneinheiten umrechnen
            r1 = R1 * Rechenparameter.Qstr;
            r2 = R2 * Rechenparameter.Qstr;
            s = MP1.get_Delta(MP2).StreckeKoo;

            // Toleranz 0.01 wie beim Berührpunkt im KreisGeradenschnitt
            if (s == 0)
                Status = InitCodes.P1P2Ident;
            else if (s > r1 + r2 + 0.01 || s < Math.Abs(r1 - r2) - 0.01)
                Status = InitCodes.RinnenNORadSummeZuKlein;
            else if (s >= r1 + r2 - 0.01 || s <= Math.Abs(r1 - r2) + 0.01)
                Status = InitCodes.RaderSchneidetP1;
        }

        // Routine zum Rechnen
        public void Rechnen()
        {
            if (Status == InitCodes.P1P2Ident || Status == InitCodes.RinnenNORadSummeZuKlein)
                return;

            double t = MP1.get_Delta(MP2).Richtung;                 // Richtung MP1→MP2
            double a = (r1 * r1 - r2 * r2 + s * s) / (2 * s);         // Lotfußpunkt von Werte auf MP1→MP2, ab MP1
            double h = Math.Sqrt(Math.Max(r1 * r1 - a * a, 0));      // Abstand von Werte zur Geraden MP1→MP2 (0 beim Berühren)

            // Von MP1 aus a längs und h rechtwinklig nach rechts abstecken
            Werte.Y = MP1.Y + a * Math.Sin(t) + h * Math.Cos(t);
            Werte.X = MP1.X + a * Math.Cos(t) - h * Math.Sin(t);

            // Schnittwinkel = Winkel im Schnittpunkt zwischen den Richtungen zu MP1 und MP2
            SchnittWinkel = Helfer.WinkelOk(Werte.get_Delta(MP2).Richtung - Werte.get_Delta(MP1).Richtung);
            if (SchnittWinkel > Math.PI)
                SchnittWinkel = Helfer.ZweiPI - SchnittWinkel;

            if (Status == InitCodes.RaderSchneidetP1)
                return;
            if (Math.Sin(SchnittWinkel) < Math.Sin(Helfer.PIHalbe / 10))
                Status = InitCodes.RaderSchneidetP2;
            else if (a < 0 || a > s)
                Status = InitCodes.UnregelE;
        }
    }
}
