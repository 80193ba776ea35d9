using System;

namespace NorbeTia.Formeln.Formeln
{
    /// <summary>
    /// Schnitt zweier Geraden PA1→PE1 und PA2→PE2. Init berechnet die Steigungen (ΔY/ΔX), Rechnen
    /// den Schnittwinkel und die Schnittgüte. Den Schnittpunkt rechnet der Aufrufer aus den Steigungen
    /// (siehe TangentenSchnitt).
    /// </summary>
    public sealed class Geradenschnitt
    {
        // Eingabevariablen
        public Ortho PA1, PE1;  // Anfangs- und Endpunkt der Geraden 1
        public Ortho PA2, PE2;  // Anfangs- und Endpunkt der Geraden 2
        // Ausgabevariablen
        public double Steigung1_m;      // Steigung der Geraden 1 (ΔY/ΔX)
        public double Steigung2_n;      // Steigung der Geraden 2 (ΔY/ΔX)
        public double SchnittWinkel;    // Winkel zwischen den Richtungen PA1→PE1 und PA2→PE2 im Bogenmaß, 0 bis PI
        public double SchnittGüte;      // Sinus des Schnittwinkels: 1 bei rechtwinkligem, 0 bei parallelem Schnitt

        #region Konstruktoren

        public Geradenschnitt()
        {
        }
        #endregion

        public void Init()
        {
            Steigung1_m = Steigung(PA1, PE1);
            Steigung2_n = Steigung(PA2, PE2);
        }

        // Routine zum Rechnen
        public void Rechnen()
        {
            double Richtung1 = PA1.get_Delta(PE1).Richtung;
            double Richtung2 = PA2.get_Delta(PE2).Richtung;
            SchnittWinkel = Helfer.WinkelOk(Richtung2 - Richtung1);
            if (SchnittWinkel > Math.PI)
                SchnittWinkel = Helfer.ZweiPI - SchnittWinkel;
            SchnittGüte = Math.Sin(SchnittWinkel);
        }

        // Steigung ΔY/ΔX; eine Gerade parallel zur Y-Achse bekommt wie im KreisGeradenschnitt die Steigung 1e6
        static double Steigung(Ortho PA, Ortho PE)
        {
            if (PE.X - PA.X == 0)
                return 1e6;
            return (PE.Y - PA.Y) / (PE.X - PA.X);
        }
    }
}
