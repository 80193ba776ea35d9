/*
 * Computes evenly spaced points on a circular arc from BA to BE around the centre BM. It also
 * computes the area of a closed figure whose corners are joined by straight edges or circular
 * arcs. For the arc, Init checks the radius against both ends and derives the central angle,
 * rotation sense and angular step; Berechnen then places the points, so Init must run first. For
 * the area, FlächeRechnen filters and closes the corner ring, resolves three-point radius markers
 * and sums Gauss shoelace terms about the centroid from FlSchwerP. It then adds circular-segment
 * areas from FlbRad and can apply the reduction in FlbRed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NorbeTia.Formeln
{
    public class FormulaContainer
    {

    }
}

namespace NorbeTia.Formeln.Formeln
{
    /// <summary>
    /// The caller fills BA, BE, BM, Radius, Typ and the input that Typ selects (Bogenlänge,
    /// Pfeilhöhe or Zwischenpunktanzahl), then calls Init and then Berechnen.
    /// </summary>
    public sealed class ZwischenPunktberechnung
    {

        public enum Arten : byte
        {
            BA_BE_BM = 0,
            BA_BP_BE = 1,
            BA_BE_Radius_P1 = 2,
            BA_BE_Radius_P2 = 3,
            BA_BE = 4
        }
        /// <summary>
        /// Init sets RadiusTolleranzÜberschritten and stops when no radius was given and the two
        /// centre distances differ by more than 0.03. It sets RadiusTolleranzÜberschrittenRechnenJa
        /// when a given radius is more than 0.03 off from either end, and in that case it keeps
        /// calculating.
        /// </summary>
        public enum StatusCodes : byte
        {
            Normal = 0,
            RadiusTolleranzÜberschritten = 1,
            RadiusTolleranzÜberschrittenRechnenJa = 2
        }
        /// <summary>
        /// Selects what Init turns into the point count: a step length along the arc, a sagitta per
        /// step, or Zwischenpunktanzahl taken as given.
        /// </summary>
        public enum Typen : byte
        {
            Bogenlänge = 0,
            Pfeilhöhe = 1,
            AnzahlBogenpunkte = 2
        }
        public Ortho BA;
        public Ortho BE;
        public Ortho BM;
        /// <summary>
        /// Input radius; 0 makes Init use the mean of the distances BA–BM and BE–BM instead.
        /// </summary>
        public double Radius;
        /// <summary>
        /// NaN until Init stores the mean of the two centre distances here.
        /// </summary>
        public double RadiusGerechnet;
        public double RadiusDifferenz;
        public double RadiusGerechnetBA;
        public double RadiusgerechnetBE;
        /// <summary>
        /// Direction from BM to BA; Berechnen measures every point's angle from here.
        /// </summary>
        private double m_RiWiba;
        /// <summary>
        /// Angle between consecutive points, in the same angle unit as Richtung.
        /// </summary>
        private double m_Ridelta;
        /// <summary>
        /// Working radius; after Init it carries the Rechenparameter.Qstr factor.
        /// </summary>
        private double m_Radius;
        private bool m_LinksDrehung;
        public StatusCodes Status;
        public Arten Art;
        public Typen Typ;
        /// <summary>
        /// Berechnen sizes this to Zwischenpunktanzahl + 1 but fills only the first
        /// Zwischenpunktanzahl slots; the last slot keeps its default.
        /// </summary>
        public Ortho[] Zwischenpunkte;
        public int Zwischenpunktanzahl;
        public double Bogenlänge;
        public double Pfeilhöhe;
        /// <summary>
        /// Used only with Typ Bogenlänge, where a positive value smaller than the computed count
        /// replaces that count.
        /// </summary>
        public int ZwischenPunktAnzahlEingabe;
        /// <summary>
        /// When false, Init sets the rotation to non-left whichever side of the chord BM lies on.
        /// </summary>
        public bool Linksdrehung_zulassen;
        public ZwischenPunktberechnung()
        {
            RadiusGerechnet = double.NaN;
            m_LinksDrehung = false;
            Linksdrehung_zulassen = true;
        }
        /// <summary>
        /// Init overwrites this, so a value set before Init has no effect on Berechnen.
        /// </summary>
        public bool Linksdrehung { get { return m_LinksDrehung; } set { m_LinksDrehung = value; } }
        /// <summary>
        /// Point i sits at angle m_RiWiba + i·m_Ridelta, with the step negated for left rotation,
        /// at distance m_Radius from BM. For example, with a step of 0.1, point 2 lies 0.2 past the
        /// start direction. It depends on Init having set the start angle, step, radius and count.
        /// </summary>
        public void Berechnen()
        {
            int num;
            Zwischenpunkte = new Ortho[checked(Zwischenpunktanzahl + 1)];
            int num2;
            if (m_LinksDrehung)
            {
                num2 = -1;
            }
            else
            {
                num2 = 1;
            }
            int num3 = Zwischenpunktanzahl;
            for (num = 1; num <= num3; num = checked(num + 1))
            {
                Polar polar = new Polar();
                polar.Strecke = m_Radius;
                polar.Richtung = Helfer.WinkelOk(m_RiWiba + m_Ridelta * num * num2);
                // The polar value converts to an offset relative to the origin; adding BM's
                // coordinates moves the point onto the circle about BM.
                Ortho ortho = new Ortho(polar, true);
                ortho.Y = ortho.Y + BM.Y;
                ortho.X = ortho.X + BM.X;
                Zwischenpunkte[checked(num - 1)] = ortho;
            }
        }
        /// <summary>
        /// Returns the signed perpendicular distance of Pabst from the line PA→PE, computed as the
        /// distance PA–Pabst times the sine of the angle between the two directions. The sign tells
        /// which side of the line Pabst lies on.
        /// </summary>
        private static double PktAbstecken(Ortho PA, Ortho PE, Ortho Pabst)
        {
            double result;
            double rhitaPalt = PA.get_Delta(PE).Richtung;
            Ortho hEhitA = PA.get_Delta(Pabst);
            double richtung = hEhitA.Richtung;
            double result2 = hEhitA.StreckeKoo;
            result = Math.Sin(richtung - rhitaPalt) * result2;
            return result;
        }
        public void Init()
        {
            // Works on a copy so that the public Radius input stays as the caller gave it.
            m_Radius = Radius;
            RadiusGerechnetBA = BA.get_Delta(BM).StreckeOert;
            RadiusgerechnetBE = BE.get_Delta(BM).StreckeOert;
            RadiusGerechnet = (RadiusGerechnetBA + RadiusgerechnetBE) / 2.0;
            if (m_Radius == 0.0)
            {
                RadiusDifferenz = RadiusGerechnetBA - RadiusgerechnetBE;
                // Leaving early here keeps m_Ridelta and Zwischenpunktanzahl from any earlier
                // state, so Berechnen would not use a fresh step.
                if (Math.Abs(RadiusDifferenz) > 0.03)
                {
                    Status = StatusCodes.RadiusTolleranzÜberschritten;
                    return;
                }
                m_Radius = RadiusGerechnet;
            }
            else
            {
                // The BE end is compared only when the BA end is within tolerance, so
                // RadiusDifferenz holds the last difference that was checked.
                RadiusDifferenz = m_Radius - RadiusGerechnetBA;
                if (Math.Abs(RadiusDifferenz) > 0.03)
                {
                    Status = StatusCodes.RadiusTolleranzÜberschrittenRechnenJa;
                }
                else
                {
                    RadiusDifferenz = m_Radius - RadiusgerechnetBE;
                    if (Math.Abs(RadiusDifferenz) > 0.03)
                    {
                        Status = StatusCodes.RadiusTolleranzÜberschrittenRechnenJa;
                    }
                }
            }
            if (!(m_Radius < 0.0))
            {
                // When BA and BE coincide there is no chord, and nothing past this point is
                // computed.
                if (BA.Y != BE.Y || BA.X != BE.X)
                {
                    Ortho hmiba = BM.get_Delta(BA);
                    Ortho hAhe = BA.get_Delta(BE);
                    double num = PktAbstecken(BA, BE, BM);
                    // Half the chord divided by the centre's distance from the chord is the
                    // tangent of half the central angle. For example, a chord of 10 at distance 5
                    // gives 2·atan(1) = π/2. The result is always below π.
                    double num2 = Math.Atan(hAhe.StreckeKoo / 2.0 / Math.Abs(num)) * 2.0;
                    m_RiWiba = hmiba.Richtung;
                    m_LinksDrehung = false;
                    // The sign from PktAbstecken (which side of BA→BE the centre lies on) decides
                    // the rotation, unless left rotation is disallowed.
                    if (Linksdrehung_zulassen)
                    {
                        if (num > 0.0)
                        {
                            m_LinksDrehung = false;
                        }
                        else
                        {
                            m_LinksDrehung = true;
                        }
                    }
                    m_Radius *= Rechenparameter.Qstr;
                    double num3 = m_Radius * Math.Abs(num2);
                    switch (Typ)
                    {
                        case Typen.Bogenlänge:
                            {
                                double num4 = Math.Abs(Bogenlänge) * Rechenparameter.Qstr;
                                // A step longer than the whole arc, or a step of zero or less,
                                // ends Init before m_Ridelta is set.
                                if (num4 > num3 || num4 <= 0.0)
                                {
                                    return;
                                }
                                // This floor count is preliminary; the Bogenlänge branch below
                                // recomputes it from the step angle.
                                Zwischenpunktanzahl = Convert.ToInt32(Math.Floor(num3 / num4));
                                break;
                            }
                        case Typen.Pfeilhöhe:
                            {
                                if (Pfeilhöhe == 0.0)
                                {
                                    return;
                                }
                                double num4 = Pfeilhöhe;
                                num4 *= Rechenparameter.Qstr;
                                double num5 = m_Radius;
                                double num6 = num5 - num4;
                                // A chord with sagitta h spans the angle
                                // 2·atan(√(R²−(R−h)²)/(R−h)). For R=10 and h=2 that is 2·atan(6/8)
                                // ≈ 1.287, so the count is the floor of the central angle divided
                                // by 1.287.
                                Zwischenpunktanzahl = Convert.ToInt32(Math.Floor(num2 / (Math.Atan(Math.Sqrt(num5 * num5 - num6 * num6) / num6) * 2.0)));
                                break;
                            }
                        case Typen.AnzahlBogenpunkte:
                            break;
                        default:
                            return;
                    }
                    // For Bogenlänge the step angle follows exactly from the step length, and
                    // Convert.ToInt32 rounds the count (half to even). The other types split the
                    // central angle into count+1 equal steps, so 3 points give 4 steps.
                    if (Typ == Typen.Bogenlänge)
                    {
                        m_Ridelta = Math.Abs(Bogenlänge) * Rechenparameter.Qstr / m_Radius;
                        Zwischenpunktanzahl = Convert.ToInt32(num2 / m_Ridelta);
                    }
                    else
                    {
                        int num4 = checked(Zwischenpunktanzahl + 1);
                        m_Ridelta = num2 / num4;
                    }
                    if (Typ == Typen.Bogenlänge && ZwischenPunktAnzahlEingabe > 0 && ZwischenPunktAnzahlEingabe < Zwischenpunktanzahl)
                    {
                        Zwischenpunktanzahl = ZwischenPunktAnzahlEingabe;
                    }
                    // Keeps any point from landing on or beyond BE. For example, an angle of 1.0
                    // with a step of 0.25 gives count 4; since 4·0.25 ≥ 1.0 the count drops to 3,
                    // giving points at 0.25, 0.5 and 0.75.
                    if (Zwischenpunktanzahl * m_Ridelta >= num2)
                    {
                        Zwischenpunktanzahl = checked(Zwischenpunktanzahl - 1);
                    }
                    if (Typ != Typen.Pfeilhöhe)
                    {
                        // Sagitta of one step: 2R·sin²(δ/4), which equals R(1−cos(δ/2)).
                        Pfeilhöhe = 2.0 * m_Radius * Math.Sin(m_Ridelta / 4.0) * Math.Sin(m_Ridelta / 4.0);
                    }
                    Bogenlänge = m_Radius * m_Ridelta;
                    // Both reported values are divided by Qstr to undo the scaling and are passed
                    // through Helfer.CGeo with NKStreckeA.
                    Pfeilhöhe = Helfer.CGeo(Pfeilhöhe / Rechenparameter.Qstr, Rechenparameter.NKStreckeA);
                    Bogenlänge = Helfer.CGeo(Bogenlänge / Rechenparameter.Qstr, Rechenparameter.NKStreckeA);
                }
            }
        }
    }
    /// <summary>
    /// One corner of the figure. A Radius of 0 means a straight edge to the next corner, and any
    /// other value means an arc whose sign picks the side. A value strictly between 0 and 0.02 is a
    /// marker that FlbKr3P replaces with a radius derived from three points.
    /// </summary>
    public class EckpunktFLFormeln
    {
        public double AM;
        public double EM;
        public double Radius;
        public Ortho Punkt;
        public string Objektart;
        public EckpunktFLFormeln()
        {
            Objektart = "";
        }
    }
    /// <summary>
    /// The caller creates the instance with the corner count, fills Eckpunkte, sets Bundesland,
    /// Abbildung and MRWFlaeche as needed, and calls FlächeRechnen, which sets Fläche, FlächeQm,
    /// AnteilRad, AnteilGK and Statuscode.
    /// </summary>
    public class Flächenberechnung
    {
        private bool _LinksDrehung;
        private bool _RadiusVorhanden;
        public EckpunktFLFormeln[] Eckpunkte;
        public double Fläche;
        /// <summary>
        /// Area after halving and adding arc segments, before FlbRed and the final Helfer.CGeo.
        /// </summary>
        private double FLächeAusKoo;
        private double m_BogenSegmentFlaeche;
        public double FlächeQm;
        public double Bogenanteil;
        public int Fehlerindex;
        public double AnteilRad;
        public double AnteilGK;
        public StatusCodes Statuscode;
        public static string s_FLBFehlerMeldung;
        public string Bundesland;
        public bool RPFModus;
        public string Abbildung;
        /// <summary>
        /// Read only in FlbRed's branch for Bundesland "RPF" with Abbildung "UTM".
        /// </summary>
        private double m_mrwflaeche;
        public bool LinksDrehung
        {
            get
            {
                return _LinksDrehung;
            }
            set
            {
                _LinksDrehung = value;
            }
        }
        public bool RadiusVorhanden
        {
            get
            {
                return _RadiusVorhanden;
            }
            set
            {
                _RadiusVorhanden = value;
            }
        }
        public Flächenberechnung(int AnzahlEckpunkte)
        {
            _LinksDrehung = false;
            _RadiusVorhanden = false;
            RPFModus = false;
            // The length equals AnzahlEckpunkte, and every entry starts as null until the caller
            // fills it.
            Eckpunkte = new EckpunktFLFormeln[checked(AnzahlEckpunkte - 1 + 1)];
        }
        public double MRWFlaeche
        {
            set
            {
                m_mrwflaeche = value;
            }
        }
        /// <summary>
        /// Changes each corner's Punkt in place. The closing copy appended by FlächeRechnen shares
        /// its Punkt object with the first corner, so that object passes through Helfer.CGeo twice.
        /// </summary>
        private void FlKooRu()
        {
            int num = checked(Eckpunkte.Length - 1);
            int num2 = 0;
            int num3 = num;
            for (int i = num2; i <= num3; i = checked(i + 1))
            {
                EckpunktFLFormeln eckpunktFLFormeln = Eckpunkte[i];
                eckpunktFLFormeln.Punkt.Y = Helfer.CGeo(eckpunktFLFormeln.Punkt.Y, Rechenparameter.NKStellenKooFlächen);
                eckpunktFLFormeln.Punkt.X = Helfer.CGeo(eckpunktFLFormeln.Punkt.X, Rechenparameter.NKStellenKooFlächen);
            }
        }
        private void FlbKr3P(int AnzZ)
        {
            int num = 0;
            Ortho ortho = new Ortho();
            Ortho ortho2 = new Ortho();
            checked
            {
                Ortho ortho3 = new Ortho();
                int num2 = AnzZ;
                // If the last corner is the closing copy sharing the first corner's Punkt, the
                // modulus AnzZ wraps onto index 0 and skips the copy; otherwise all AnzZ+1 corners
                // take part. For example, with the copy at index 4, corner 3 uses corners 3, 0 and
                // 1.
                int num3 = object.ReferenceEquals(Eckpunkte[AnzZ].Punkt, Eckpunkte[0].Punkt) ? AnzZ : AnzZ + 1;
                for (num = 0; num <= num2; num++)
                {
                    // A marker turns both edges, from this corner and from the next one, into arcs
                    // with the same positive circumradius through the three points.
                    if (Eckpunkte[num].Radius > 0.0 & Eckpunkte[num].Radius < 0.02)
                    {
                        ortho.Y = Eckpunkte[num].Punkt.Y;
                        ortho.X = Eckpunkte[num].Punkt.X;
                        ortho2.Y = Eckpunkte[(num + 1) % num3].Punkt.Y;
                        ortho2.X = Eckpunkte[(num + 1) % num3].Punkt.X;
                        ortho3.Y = Eckpunkte[(num + 2) % num3].Punkt.Y;
                        ortho3.X = Eckpunkte[(num + 2) % num3].Punkt.X;
                        double radiusAus3Punkten = RadiusAus3Punkten(ortho, ortho2, ortho3);
                        Eckpunkte[num].Radius = radiusAus3Punkten;
                        Eckpunkte[(num + 1) % num3].Radius = radiusAus3Punkten;
                    }
                }
            }
        }
        private bool FlbRed(int AnzZ, ref double Fläche, ref double AnteilGK)
        {
            bool result;
            if (Bundesland == "RPF" && Abbildung == "UTM")
            {
                double num = 0.0;
                double num2 = 0.9992001600000001;
                double num3 = 6381.8;
                double num4 = 500.0 - m_mrwflaeche;
                // The correction is Fläche/num2 × (1 − num2 − (500 − m_mrwflaeche)²/num3²); it is
                // added to Fläche and reported as AnteilGK.
                num = Fläche / num2 * (1.0 - num2 - Math.Pow(num4, 2.0) / Math.Pow(num3, 2.0));
                AnteilGK = num;
                Fläche += num;
                result = true;
            }
            else
            {
                // AnteilGK is Fläche·(1−Qflaeche). For example, Fläche 1000 with Qflaeche 0.999
                // gives AnteilGK 1 and a new Fläche of 1001.
                AnteilGK = Fläche - Fläche * Rechenparameter.Qflaeche;
                Fläche += AnteilGK;
                result = true;
            }
            return result;
        }
        /// <summary>
        /// Finds the centre by starting at the midpoint of P2P3 and moving along that chord's
        /// perpendicular by t = s·cos(r−r1)/sin(r2−r1). Here s and r are the distance and direction
        /// between the two chord midpoints, which puts the centre on P1P2's perpendicular bisector
        /// as well. Collinear points make the sine zero, and the double division then yields an
        /// infinite or NaN result.
        /// </summary>
        private double RadiusAus3Punkten(Ortho P1, Ortho P2, Ortho P3)
        {
            Ortho hPmiP1P = new Ortho();
            Ortho hPmiP2P = new Ortho();
            Ortho result = new Ortho();
            hPmiP1P.Y = (P1.Y + P2.Y) / 2.0;
            hPmiP1P.X = (P1.X + P2.X) / 2.0;
            hPmiP2P.Y = (P2.Y + P3.Y) / 2.0;
            hPmiP2P.X = (P2.X + P3.X) / 2.0;
            double num = P1.get_Delta(P2).Richtung;
            double num2 = P2.get_Delta(P3).Richtung;
            Ortho hH1H2 = hPmiP1P.get_Delta(hPmiP2P);
            double streckeOert = hH1H2.StreckeOert;
            double num3 = hH1H2.Richtung;
            double num4 = streckeOert * Math.Cos(num3 - num) / Math.Sin(num2 - num);
            result.Y = hPmiP2P.Y + num4 * Math.Sin(num2 + Math.PI / 2.0);
            result.X = hPmiP2P.X + num4 * Math.Cos(num2 + Math.PI / 2.0);
            return result.get_Delta(P2).StreckeOert;
        }
        /// <summary>
        /// Resets the accumulators, keeps only corners whose Punkt is set, closes the ring, then
        /// runs one pass over the corners adding either a straight shoelace term or an arc through
        /// FlbRad.
        /// </summary>
        public void FlächeRechnen()
        {
            double num = 0.0;
            int num2;
            double num3;
            double num4;
            int num5;
            int num8;
            Fläche = 0.0;
            AnteilRad = 0.0;
            AnteilGK = 0.0;
            m_BogenSegmentFlaeche = 0.0;
            _LinksDrehung = false;
            _RadiusVorhanden = false;
            num5 = checked(Eckpunkte.Length - 1);
            List<EckpunktFLFormeln> list = new List<EckpunktFLFormeln>();
            int num6;
            num8 = num5;
            for (num6 = 0; num6 <= num8; num6 = checked(num6 + 1))
            {
                if (!Helfer.IsNothing(Eckpunkte[num6].Punkt))
                {
                    list.Add(Eckpunkte[num6]);
                }
            }
            // If the last corner carries a radius (or gets one from a three-point marker on the
            // corner before it), its arc needs an end point, so the first corner is appended again.
            if (list.Count >= 3 && (list[checked(list.Count - 1)].Radius != 0.0 || (list[checked(list.Count - 2)].Radius > 0.0 && list[checked(list.Count - 2)].Radius < 0.02)))
            {
                list.Add(new EckpunktFLFormeln { Punkt = list[0].Punkt, AM = list[0].AM, EM = list[0].EM, Objektart = list[0].Objektart });
            }
            Eckpunkte = list.ToArray();
            num5 = checked(Eckpunkte.Length - 1);
            // At least three corners are needed; with fewer, Fläche stays 0.
            if (num5 >= 2)
            {
                FlKooRu();
                // Seeds Yminus with the last corner's Y and Yplus with corner 1's Y, the
                // neighbours of corner 0 in the shoelace term.
                num4 = Eckpunkte[num5].Punkt.Y;
                num3 = Eckpunkte[1].Punkt.Y;
                // The centroid serves as the local origin for the products; a null centroid ends
                // the method with Fläche at 0.
                Ortho ortho = FlSchwerP(num5);
                if (!Helfer.IsNothing(ortho))
                {
                    FlbKr3P(num5);
                    num2 = -1;
                    do
                    {
                        num2 = checked(num2 + 1);
                        // The next corner wraps from the last index back to 0.
                        int num9 = (num2 != num5) ? checked(num2 + 1) : 0;
                        if (Eckpunkte[num2].Radius != 0.0)
                        {
                            Ortho hBA = new Ortho();
                            Ortho hBE = new Ortho();
                            _RadiusVorhanden = true;
                            hBA.Y = Eckpunkte[num2].Punkt.Y;
                            hBA.X = Eckpunkte[num2].Punkt.X;
                            hBE.Y = Eckpunkte[num9].Punkt.Y;
                            hBE.X = Eckpunkte[num9].Punkt.X;
                            if (hBA.Y == hBE.Y && hBA.X == hBE.X)
                            {
                                Statuscode = StatusCodes.RadiusNichtOk;
                                Fläche = 0.0;
                                return;
                            }
                            Ortho ortho2 = hBA.get_Delta(hBE);
                            double num11 = ortho2.StreckeKoo / 2.0;
                            num = Eckpunkte[num2].Radius;
                            // Half the chord longer than |radius| means no circle of that radius
                            // fits both ends, so the area is zeroed and Fehlerindex records the
                            // corner.
                            if (num11 > Math.Abs(num))
                            {
                                Fläche = 0.0;
                                Fehlerindex = num2;
                                Statuscode = StatusCodes.RadiusNichtOk;
                                return;
                            }
                            int num13 = num2;
                            // FlbRad adds the shoelace terms of the arc's vertices straight into
                            // Fläche and advances num4. It returns only the area between the arc
                            // and its chords.
                            Bogenanteil = FlbRad(ortho, ref Fläche, num, num13, num9, ref num4, ref num3);
                            AnteilRad += Bogenanteil;
                        }
                        else
                        {
                            double xakt = Eckpunkte[num2].Punkt.X;
                            // Gauss term X_i·(Y_{i+1} − Y_{i−1}), taken relative to the centroid.
                            Fläche += FlTeil(ortho, xakt, num3, num4);
                            num4 = Eckpunkte[num2].Punkt.Y;
                        }
                        // Yplus for the next corner is the Y two corners ahead, wrapping to corner
                        // 0 when the next corner is the last one. On the final pass the 0.0 is
                        // never used.
                        num3 = ((num2 == checked(num5 - 1)) ? Eckpunkte[0].Punkt.Y : ((checked(num2 + 2) <= num5) ? Eckpunkte[checked(num2 + 2)].Punkt.Y : 0.0));
                    }
                    while (num2 < num5);
                    // A negative double sum means the corners run the other way round.
                    if (Fläche < 0.0)
                    {
                        _LinksDrehung = true;
                        if (Helfer.s_Alkis == "1")
                        {
                            Fläche *= -1.0;
                            AnteilRad *= -1.0;
                        }
                        else
                        {
                            Statuscode = StatusCodes.Linksläufig;
                        }
                    }
                    // The shoelace sum is twice the area, while the arc segments are already true
                    // areas, so only the sum is halved.
                    Fläche = Fläche / 2.0 + AnteilRad;
                    FLächeAusKoo = Fläche;
                    if (Rechenparameter.FlächenUeberMRW)
                    {
                        if (FlbRed(num5, ref Fläche, ref AnteilGK))
                        {
                            Statuscode = StatusCodes.Ok;
                        }
                        else
                        {
                            Statuscode = StatusCodes.ReduktionNichtMöglich;
                        }
                    }
                    Fläche = Helfer.CGeo(Fläche, 3);
                    if (Fläche < 0.0)
                    {
                        FlächeQm = Helfer.CGeo(Fläche, 1);
                    }
                    else
                    {
                        FlächeQm = Helfer.CGeo(Fläche, 0);
                        if (Rechenparameter.Land == "TH")
                        {
                            FlächeQm = ((!(Fläche < 0.5)) ? Helfer.CGeo(Fläche, 0) : Helfer.CGeo(Fläche, 1));
                        }
                        if (Rechenparameter.Land == "HE" && Fläche < 0.5)
                        {
                            FlächeQm = Helfer.CGeo(Fläche, 2);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Replaces the arc from corner Nba to Nbe by a chain of equal chords. It adds each chord
        /// vertex's shoelace term into Fläche and returns the total area of the thin segments
        /// between chords and arc, signed by Drad.
        /// </summary>
        private double FlbRad(Ortho Schwerp, ref double Fläche, double Drad, int Nba, int Nbe, ref double Yminus, ref double Xminus)
        {
            double num3 = 0.0;
            double num;
            int num4;
            Ortho ortho = new Ortho();
            Ortho ortho2 = new Ortho();
            ortho.Y = Eckpunkte[Nba].Punkt.Y;
            ortho.X = Eckpunkte[Nba].Punkt.X;
            ortho2.Y = Eckpunkte[Nbe].Punkt.Y;
            ortho2.X = Eckpunkte[Nbe].Punkt.X;
            Ortho ortho3 = ortho.get_Delta(ortho2);
            double streckeKoo = ortho3.StreckeKoo;
            double num5 = Math.Abs(Drad) * Rechenparameter.Qstr;
            // Angle at BA between the chord and the radius to the centre: tan(θ/2) =
            // √((2R−s)/(2R+s)). For R=5 and s=6 that is √(4/16) = 0.5, so θ ≈ 0.927 and cos θ =
            // 0.6 = 3/5.
            double num6 = 2.0 * Math.Atan(Math.Sqrt((Math.Pow(num5, 2.0) - Math.Pow(streckeKoo - num5, 2.0)) / (Math.Pow(num5 + streckeKoo, 2.0) - Math.Pow(num5, 2.0))));
            double num7 = ortho3.Richtung + num6 * Math.Sign(Drad);
            double num8 = ortho.Y + num5 * Math.Sin(num7);
            double num9 = ortho.X + num5 * Math.Cos(num7);
            // Direction from the centre back to BA, wrapped once into the full-circle range; the
            // walk starts from here.
            double num10 = num7 + Math.PI;
            if (num10 > 2.0 * Math.PI)
            {
                num10 -= 2.0 * Math.PI;
            }
            double num11;
            // Central angle: π for a semicircle, otherwise 2·asin(s/2R), so the arc taken is never
            // the larger one.
            if (num5 == streckeKoo / 2.0)
            {
                num11 = Math.PI;
            }
            else
            {
                double num12 = streckeKoo / 2.0;
                num11 = Math.Atan(num12 / Math.Sqrt(Math.Pow(num5, 2.0) - Math.Pow(num12, 2.0))) * 2.0;
            }
            // Tries a chord sagitta of 0.01 and rounds the number of chords needed; a count of 0
            // divides the sagitta by 10 and retries. For R=100 and an angle of 0.1, one chord
            // spans about 0.0283, so the count is round(3.54) = 4.
            double num21 = 0.01;
            do
            {
                double num16 = num5 - num21;
                num = Math.Atan(Math.Sqrt(Math.Pow(num5, 2.0) - Math.Pow(num16, 2.0)) / num16) * 2.0;
                num4 = checked((int)Math.Round(num11 / num));
                if (num4 == int.MinValue)
                {
                    return 0.0;
                }
                if (num4 == 0)
                {
                    num21 /= 10.0;
                }
            }
            while (num4 <= 0);
            // Spreads the angle evenly; num20 is the chord and num24 the sagitta of one step.
            num = num11 / num4;
            double num20 = Math.Sin(num / 2.0) * num5 * 2.0;
            double num24 = num5 - Math.Cos(num / 2.0) * num5;
            double num2 = ortho.X;
            double num22 = ortho.Y;
            num7 = num10;
            num *= Math.Sign(Drad);
            for (int num23 = 1; num23 <= num4; num23 = checked(num23 + 1))
            {
                num7 += num;
                double d = num8 + Math.Sin(num7) * num5;
                double xakt = num9 + Math.Cos(num7) * num5;
                // Adds the term for the previous vertex, using the new vertex as its Yplus, then
                // shifts the window. After the loop Yminus holds the last interior vertex's Y, so
                // the main loop's term for corner Nbe gets its correct neighbour.
                Fläche = Fläche + FlTeil(Schwerp, num2, d, Yminus);
                Yminus = num22;
                num2 = xakt;
                num22 = d;
            }
            // The expression reduces to (R²φ − c·(R−h))/2, a sector minus its triangle, which is
            // one circular segment; it is multiplied by the count and Drad's sign.
            double num26 = (num5 * 2.0 * Math.PI / (2.0 * Math.PI / Math.Abs(num)) * num5 - num20 * (num5 - num24)) / 2.0;
            num3 += num26 * num4 * Math.Sign(Drad);
            return num3;
        }
        /// <summary>
        /// (Xakt−Sx)·(Yplus−Yminus), since the Schwerp.Y terms cancel. Over a closed ring the Y
        /// differences sum to zero, so shifting X by Sx leaves the total unchanged while keeping
        /// the products small.
        /// </summary>
        private double FlTeil(Ortho Schwerp, double Xakt, double Yplus, double Yminus)
        {
            double result = (Xakt - Schwerp.X) * (Yplus - Schwerp.Y - (Yminus - Schwerp.Y));
            return result;
        }
        /// <summary>
        /// Returns null when AnZpunkte is not positive or the corner array, any checked corner or
        /// its point is null. Two points give their midpoint. Otherwise it returns the polygon
        /// centroid over corners 0 to AnZpunkte.
        /// </summary>
        public Ortho FlSchwerP(int AnZpunkte)
        {
            Ortho result;
            if (AnZpunkte > 0 && Eckpunkte != null)
            {
                Ortho result2 = new Ortho();
                Ortho ortho = new Ortho();
                double num = 0.0;
                double num4;
                double num5;
                double num6;
                double num7;
                double num8;
                if (Eckpunkte[0] == null || Eckpunkte[0].Punkt == null)
                {
                    result = null;
                }
                else if (AnZpunkte == 2)
                {
                    if (Eckpunkte[1] == null || Eckpunkte[1].Punkt == null)
                    {
                        result = null;
                    }
                    else
                    {
                        result2.Y = (Eckpunkte[0].Punkt.Y + Eckpunkte[1].Punkt.Y) / 2.0;
                        result2.X = (Eckpunkte[0].Punkt.X + Eckpunkte[1].Punkt.X) / 2.0;
                        result = result2;
                    }
                }
                else
                {
                    // Corner 0 is the local origin, so every edge touching it contributes a zero
                    // cross product and the closing edge needs no term.
                    ortho.Y = Eckpunkte[0].Punkt.Y;
                    ortho.X = Eckpunkte[0].Punkt.X;
                    int num11 = checked(AnZpunkte - 1);
                    for (int num9 = 0; num9 <= num11; num9 = checked(num9 + 1))
                    {
                        if (Eckpunkte[num9] == null || Eckpunkte[num9].Punkt == null || Eckpunkte[checked(num9 + 1)] == null || Eckpunkte[checked(num9 + 1)].Punkt == null)
                        {
                            return null;
                        }
                        num5 = ortho.X - Eckpunkte[num9].Punkt.X;
                        num6 = ortho.X - Eckpunkte[checked(num9 + 1)].Punkt.X;
                        num7 = ortho.Y - Eckpunkte[num9].Punkt.Y;
                        num8 = ortho.Y - Eckpunkte[checked(num9 + 1)].Punkt.Y;
                        num += num5 * num8 - num6 * num7;
                    }
                    num4 = num / 2.0;
                    double num15 = 0.0;
                    double num3 = 0.0;
                    int num16 = checked(AnZpunkte - 1);
                    for (int num10 = 0; num10 <= num16; num10 = checked(num10 + 1))
                    {
                        num5 = ortho.X - Eckpunkte[num10].Punkt.X;
                        num6 = ortho.X - Eckpunkte[checked(num10 + 1)].Punkt.X;
                        num7 = ortho.Y - Eckpunkte[num10].Punkt.Y;
                        num8 = ortho.Y - Eckpunkte[checked(num10 + 1)].Punkt.Y;
                        num3 += (num5 + num6) * (num5 * num8 - num6 * num7);
                        num15 += (num7 + num8) * (num5 * num8 - num6 * num7);
                    }
                    // num4 is the signed area; collinear corners make it zero, and the division
                    // then gives an infinite or NaN centroid.
                    double num20 = 1.0 / (6.0 * num4) * num15;
                    double num21 = 1.0 / (6.0 * num4) * num3;
                    // The differences were taken as origin minus corner, so the offsets are
                    // subtracted from the origin.
                    result2.Y = ortho.Y - num20;
                    result2.X = ortho.X - num21;
                    result = result2;
                }
            }
            else
            {
                result = null;
            }
            return result;
        }
        /// <summary>
        /// Averages the Y and X of corners 0 to AnZpunkte−2, skipping corners whose Punkt is unset.
        /// </summary>
        public Ortho FlMittlerRW(int AnZpunkte)
        {
            double num = 0.0;
            double num2 = 0.0;
            int num3 = 0;
            Ortho ortho = new Ortho();
            int num4 = checked(AnZpunkte - 2);
            for (int num5 = 0; num5 <= num4; num5 = checked(num5 + 1))
            {
                // Any exception for a corner, such as an index beyond the array, is swallowed, and
                // that corner is left out of the count.
                try
                {
                    if (!Helfer.IsNothing(Eckpunkte[num5].Punkt))
                    {
                        num += Eckpunkte[num5].Punkt.Y;
                        num2 += Eckpunkte[num5].Punkt.X;
                        num3 = checked(num3 + 1);
                    }
                }
                catch (Exception)
                {
                }
            }
            // If no corner was counted, both averages are 0/0 and therefore NaN.
            ortho.Y = num / num3;
            ortho.X = num2 / num3;
            return ortho;
        }
    }
}
