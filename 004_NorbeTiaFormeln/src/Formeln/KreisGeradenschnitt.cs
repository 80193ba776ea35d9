using System;
using NorbeTia.Formeln;

namespace NorbeTia.Formeln.Formeln
{
    /// <summary>
    /// Intersects a circle (centre PM, Radius) with a line through PA and PE, optionally shifted
    /// parallel; results land in PS1, PS2, Tau and Status.
    /// </summary>
    public sealed class KreisGeradenschnitt
    {
        /// <summary>
        /// RadiusKleinerNull and AnfEndpktGleich stop the calculation before anything is computed.
        /// </summary>
        public enum StatusCodes : byte
        {
            OK = 0,
            NurEinSchnittpkt = 1,                 // Beide Schnittpunkte liegen so dicht beieinander, dass sie nicht getrennt berechnet werden können.
            SchleifenderSchnitt = 2,
            BerechnungTrotzfehler = 3,
            KeinSchnittpunkt = 4,                 // Kreis und Gerade schneiden sich nicht
            RadiusKleinerNull = 5,                // Die Variable Radius wurde <=0 übergeben
            AnfEndpktGleich = 6                   // Anfangs- bzw. Endpunkt der Geraden ist gleich
        }

        // Übergabevariablen
        public Ortho PA;          // Anfangspunkt der Geraden
        public Ortho PE;          // Endpunkt der Geraden
        public Ortho PM;          // Mittelpunkt des Kreises
        public double Par;        // Parallelversatz der Geraden von PA zu PE in m
        public double Radius;     // Radius des Kreises in m

        public double Tau;        // Schnittwinkel zwischen Kreis und Gerade im Bogenmaß
        // Rückgabevariablen
        public StatusCodes Status;        // Rückmeldung der Berechnung

        public double a1;                 // Abstand der Gerade von PA
        public double R1;
        public Ortho PP;                  // Hiflspunkt, welcher den Ursprung des SfA bildet.
        public Ortho PS1, PS2;            // Die zwei möglichen Schnittpunkte zwischen Strecke und Bogen
        public bool IstBerührpunkt;       // Wenn PS1 und PS2 identisch sind, dann wird das hierdurch angezeigt

        #region Konstruktoren

        public KreisGeradenschnitt()
        {
        }
        #endregion

        public void Init()
        {
            Rechnen();
        }
        // Routine zum Rechnen
        public void Rechnen()
        {

            // Übernahme der Werte in die Hilfsvariablen
            double r = Radius;
            double a1 = Par;
            PS1 = new Ortho();
            PS2 = new Ortho();
            IstBerührpunkt = false;
            double RST;
            double RStr;
            double dt = 0;
            Ortho Pstr0 = new Ortho();
            Ortho PMsenkrecht = new Ortho();
            double Strecke_Mittelpunkt_Gerade;
            double Verhältnis_Strecke_Kreis;
            Ortho PSTemp;
            double Wurzeldingsda;
            // A caller-supplied PP replaces the computed foot point Pstr0 and redefines a1 via
            // PktAbstecken.
            bool PPVorgegeben = PP != null;

            // *** Einige Plausibilitäten überprüfen ***
            Status = StatusCodes.OK;
            if (r <= 0)
            {
                Status = StatusCodes.RadiusKleinerNull;
            }

            if (PA.Y == PE.Y && PA.X == PE.X)
            {
                Status = StatusCodes.AnfEndpktGleich;
            }
            // Alles prima, keine Fehler --> dann kann es losgehen
            if (Status == StatusCodes.OK)
            {
                // *** Die Steigungen einiger Geraden berechnen ***

                // Steigung berechnen
                if (PE.X - PA.X == 0)
                {
                    // Spezialwerte herstellen für Vertikalgleiche   !!! SPEZIALFALL !!!
                    Ortho l = PA.get_Delta(PE);
                    // Only the sign of l.Y reaches the result: it keeps the direction from PA to PE.
                    if (l.X == 0d)
                        l.X = 1e-10;
                    RST = l.Y / l.X;           // Gerade
                    // A vertical line is modelled as slope +-1e6 with a horizontal normal (RStr =
                    // 0), avoiding a division by zero.
                    RST = Math.Sign(l.Y) * 1e6;
                    RStr = 0;                  // Gerade durch PE, PA, und PMsenkrecht
                }
                else
                {
                    // Spezialwert herstellen für Horizontalgleiche  !!! SPEZIALFALL !!!
                    if (PE.Y - PA.Y == 0)
                    {
                        // A tiny non-zero slope keeps RStr = -1 / RST finite; with 1e-11 the
                        // normal slope is -1e11.
                        RST = 1e-11;
                    }
                    else
                    {
                        RST = (PE.Y - PA.Y) / (PE.X - PA.X); // Gerade
                    }
                    RStr = -1 / RST;                             // Gerade durch PE, PA, und PMsenkrecht
                }

                // *** Richtung der Geraden im 1. bis 4. Quadranten ***
                dt = System.Math.Atan(RST);      // Geradenrichtung von PA zu PE
                // Atan only returns -PI/2..PI/2; adding PI turns the direction towards negative X.
                if (PE.X - PA.X < 0)             // Wenn Geradenrichtung im 3. od. 4. Quadranten, 
                    dt = dt + Helfer.PIHalbe * 2;  // dann den gesamten Arkustanges entspr. korrigieren

                // Radius in Laenge umwandeln
                a1 *= Rechenparameter.Qstr;
                // Lengths are converted to coordinate units here; with Qstr = 0.9996 a 10 m radius
                // becomes 9.996.
                r *= Rechenparameter.Qstr;

                // Sollstreckenwinkel noch im 1. Quadranten
                if (a1 < 0)
                    dt = dt - Helfer.PIHalbe; // Minuswinkel
                else
                    dt = dt + Helfer.PIHalbe; // Pluswinkel

                // Without PP the line point Pstr0 lies |a1| from PA, perpendicular to the line, on
                // the side set by the sign of a1.
                if (!PPVorgegeben)
                {
                    // Pstr0 von PA aus über Sollstrecke à abstecken  (nicht unbedingt Schnittpunkt)
                    Pstr0.Y = PA.Y + System.Math.Abs(a1) * System.Math.Sin(dt);
                    Pstr0.X = PA.X + System.Math.Abs(a1) * System.Math.Cos(dt);
                }
                else
                {
                    // Pstr0 von PA aus über abgesteckte Strecke (PktAbstecken,) abstecken (nicht unbedingt Schnittpunkt)
                    a1 = PktAbstecken(PA, PE, PP);
                    Pstr0 = PP;
                }

                // Berechnung des Schnittes von Senkrechten durch den Kreismittelpunkt auf Gerade
                dt = System.Math.Atan(RST) + Math.PI;   // Richtung der Senkrechten berechnen 
                // Foot of the perpendicular from PM: the line through Pstr0 with slope RST meets
                // the line through PM with slope RStr.
                PMsenkrecht.X = (PM.Y - Pstr0.Y + RST * Pstr0.X - RStr * PM.X) / (RST - RStr); // Rechtswert der Senkrechten
                PMsenkrecht.Y = Pstr0.Y + RST * (PMsenkrecht.X - Pstr0.X);                   // Hochwert der Senkrechten

                // Both values are in coordinate units, so the ratio below carries no scale factor.
                Strecke_Mittelpunkt_Gerade = PMsenkrecht.get_Delta(PM).StreckeKoo;

                // Hiermit wird die Verhältnisgröße Strecke/Kreis berechnet
                Verhältnis_Strecke_Kreis = Strecke_Mittelpunkt_Gerade / r;

                // Ist dieser Wert größer als 1, dann gibt's keinen Schnittpunkt
                if (Verhältnis_Strecke_Kreis > 1d)
                {
                    // No output is computed here, and PS1 and PS2 keep the zeroed points created
                    // at the top.
                    Status = StatusCodes.KeinSchnittpunkt;
                    return;
                }

                // Half the chord length: with r = 5 and distance 3 this gives 4, so the
                // intersections lie 4 from the foot point.
                Wurzeldingsda = System.Math.Sqrt(r * r - Strecke_Mittelpunkt_Gerade * Strecke_Mittelpunkt_Gerade);
                if (Verhältnis_Strecke_Kreis == 1)
                {
                    Tau = 0d;
                }
                else
                {
                    // Equals PI/2 - asin(ratio), the angle between line and circle; for ratio 0.5
                    // Tau is PI/3.
                    Tau = System.Math.Atan(-Verhältnis_Strecke_Kreis / System.Math.Sqrt(-Verhältnis_Strecke_Kreis * Verhältnis_Strecke_Kreis + 1)) + 2 * System.Math.Atan(1);
                }
                Status = StatusCodes.OK;

                // Intersection angles below PI/20 (9°) count as grazing, and below PI/80 (2.25°)
                // as computed despite the error.
                if (System.Math.Sin(Tau) < System.Math.Sin(Helfer.PIHalbe / 10))
                {
                    Status = StatusCodes.SchleifenderSchnitt;
                    if (System.Math.Sin(Tau) < System.Math.Sin(Helfer.PIHalbe / 40))
                        Status = StatusCodes.BerechnungTrotzfehler;
                }

                PS1.Y = PMsenkrecht.Y + Wurzeldingsda * System.Math.Sin(dt);
                PS1.X = PMsenkrecht.X + Wurzeldingsda * System.Math.Cos(dt);

                // Exact equality only; near-tangent cases are caught later by the 0.01 tolerance.
                if (Verhältnis_Strecke_Kreis == 1)
                {
                    // PS1 and PS2 then share one object, so a later change to one also changes the
                    // other.
                    PS2 = PS1;
                    Status = StatusCodes.NurEinSchnittpkt;
                }
                else
                {
                    // Zweiten Schnittpunkt berechnnen
                    PS2.Y = PMsenkrecht.Y - Wurzeldingsda * System.Math.Sin(dt);
                    PS2.X = PMsenkrecht.X - Wurzeldingsda * System.Math.Cos(dt);
                    Ortho del0 = PA.get_Delta(PS1);
                    Ortho del1 = PA.get_Delta(PS2);
                    double Strecke0 = del0.StreckeKoo;
                    double Strecke1 = del1.StreckeKoo;
                    // After this block PS1 is always the intersection nearer to PA.
                    bool ändern = false;

                    // Ist Schnittpunkt2 näher an PA, dann ändern
                    if (Strecke1 < Strecke0)
                        ändern = true;

                    // Ändern!
                    if (ändern)
                    {
                        PSTemp = PS1;
                        PS1 = PS2;
                        PS2 = PSTemp;
                    }
                }
                // Toleranz einbauen
                double temp = System.Math.Abs(Strecke_Mittelpunkt_Gerade - r);
                // Within 0.01 coordinate units of tangency both points are merged into their
                // midpoint and flagged as a touching point.
                if (temp < 0.01)
                {
                    PS1.Y = (PS1.Y + PS2.Y) / 2;
                    PS1.X = (PS1.X + PS2.X) / 2;
                    PS2 = PS1;
                    IstBerührpunkt = true;
                }
            }
        }

        // Hilfsfunktion für Streckenabstecken
        static double PktAbstecken(Ortho PA, Ortho PE, Ortho Pabst)
        {
            // Signed perpendicular offset of Pabst from the line PA→PE in ground metres; positive
            // means Richtung lies 0..PI clockwise of the line direction.
            double PktAbstecken;

            double RStr0 = PA.get_Delta(PE).Richtung;       // Richtung Geradenrichtung
            Ortho del = PA.get_Delta(Pabst);
            double Richtung = del.Richtung;      // Richtung Relative Richtung Pabst zu PA
            double Strecke = del.StreckeOert;    // Strecke
            PktAbstecken = System.Math.Sin(Richtung - RStr0) * Strecke;
            return PktAbstecken;
        }

        // Liefert den Schnittpunkt, der PE am nächsten liegt
        public Ortho ermittle_nächsten_Schnittpunkt()
        {
            // Returns null if the calculation has not run yet or PE is unset.
            if (PE != null && PS1 != null && PS2 != null)
            {
                // The division by Qstr scales both distances alike, so it does not change which
                // point is chosen.
                double Distanz1 = System.Math.Sqrt(System.Math.Pow(PE.X - PS1.X, 2) + System.Math.Pow(PE.Y - PS1.Y, 2)) / Rechenparameter.Qstr;
                double Distanz2 = System.Math.Sqrt(System.Math.Pow(PE.X - PS2.X, 2) + System.Math.Pow(PE.Y - PS2.Y, 2)) / Rechenparameter.Qstr;

                if (Distanz1 < Distanz2)
                    return PS1;
                else
                    return PS2;
            }
            return null;
        }
    }
}
