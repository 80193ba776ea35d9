/*
 * Global calculation settings shared through static fields, chiefly the length factor Qstr and the
 * area factor Qflaeche that Ortho and Polar apply when converting lengths. Callers set Erdradius,
 * MRW, MGH, the flags, Abbildung and Land, then call MFaktorenBerechnen to derive the factors;
 * both factors start at 1. The method picks a formula by projection, overrides some cases for Land
 * "TH", forces 1 for a local projection, and finally sets UTM and YVerteilung.
 */
using System;

namespace NorbeTia.Formeln
{
    public enum AbbildungskorrekturWerte
    {
        Keine = 0,
        GK_UTM = 1,
        UTM_GK = 2
    }

    public sealed class Rechenparameter
    {
        public enum Abbildungen : byte
        {
            GaußKrüger = 0,
            UTM = 1,
            lokal = 2
        }

        public static bool YVerteilung = true;
        public static double Erdradius;

        public static bool UTM;

        // Variablen für die Streckenreduktion auf MRW
        public static double Qstr = 1;            // Längenreduktionsfaktor
        public static double Qflaeche = 1;              // Flächenreduktionsfaktor

        public static double MRW;
        public static bool KooStreckenMRW;
        public static bool KooStreckenMGH;
        public static bool FlächenUeberMRW;
        public static bool FlächenUeberMGH;
        public static bool HöhenRechnen;
        public static double MGH;

        public static int NKStellenZ = 3;                    // Nachkommastellen für Koordinaten in Zentimetern
        public static int NKStreckeA = 3;                    // Nachkommastellen für Strecke in Absteckung
        public static int NKStellenKooFlächen = 3;            // Nachkommastellen für Koordinaten/Flächen in Zentimetern
        public static Abbildungen Abbildung = Abbildungen.UTM;

        public static string Land;

        /// <summary>
        /// Does nothing while Erdradius is 0, leaving every factor and flag unchanged.
        /// </summary>
        public static void MFaktorenBerechnen(bool Silent = false)
        {
            double M;                  // Maßstab in Abhängigkeit des y
            double mrw;                // mittlerer Rechtswert
            double MGHh;               // mittlere Geländehöhe
            double MGHFl = 0d;         // mittlere Geländehöhe in Abhängigkeit des Gebietes
            bool ErdradiusNichtOk = true;

            if (Rechenparameter.Erdradius != 0)
            {
                if ((Rechenparameter.Erdradius != 0))
                {
                    // ErdradiusNichtOk starts true and is cleared when Erdradius lies outside
                    // 6370..6390. An out-of-range value is then replaced by 6382 for UTM or 6381
                    // otherwise, while an in-range value is kept.
                    if ((Rechenparameter.Erdradius < 6370) || (Rechenparameter.Erdradius > 6390))
                    {
                        ErdradiusNichtOk = false;
                    }
                }
                if (!ErdradiusNichtOk)
                {
                    if (Abbildung == Rechenparameter.Abbildungen.UTM)
                    {
                        Rechenparameter.Erdradius = 6382;   // Selbstgewählter Erdradius
                    }
                    else
                    {
                        Rechenparameter.Erdradius = 6381;   // Selbstgewählter Erdradius
                    }

                }


                // For Land TH with UTM, FlächenUeberMGH is switched on and stays on, whatever the
                // caller set.
                if ((Rechenparameter.Land == "TH" && Rechenparameter.Abbildung == Rechenparameter.Abbildungen.UTM))
                {
                    if (!Rechenparameter.FlächenUeberMGH)
                    {
                        Rechenparameter.FlächenUeberMGH = true;
                    }
                }

                // Fallunterscheidungen vorbereiten
                if (!Rechenparameter.FlächenUeberMGH)
                {
                    MGHFl = 0;
                }
                else
                {
                    MGHFl = Rechenparameter.MGH;
                }
                mrw = Rechenparameter.MRW;
                if (!Rechenparameter.KooStreckenMGH)
                {
                    MGHh = 0;
                }
                else
                {
                    MGHh = Rechenparameter.MGH;
                }

                // M is 500 minus MRW. An MRW of 0 gives M = 0 and, in both projection branches
                // below, factors of exactly 1.
                if (mrw == 0)
                {
                    M = (double)0;
                }
                else
                {
                    M = 500 - mrw;
                }

                // GaußKrüger oder UTM
                if (Rechenparameter.Abbildung == Rechenparameter.Abbildungen.UTM)
                {
                    // UTM: Qstr = 1 + M²/(2·0.9996²·R²) − MGHh/1000/R − 0.0004, and the trailing
                    // *1000/1000 cancels out. With MRW 400 (M = 100), Erdradius 6382 and MGHh 0:
                    // 10000/81394693 ≈ 0.000123, so Qstr ≈ 0.99972.
                    Rechenparameter.Qstr = (double)1 + (System.Math.Pow(M, 2) / (2 * 0.9996 * 0.9996 * System.Math.Pow(Rechenparameter.Erdradius, 2)) - MGHh / 1000 / Rechenparameter.Erdradius - 0.0004) * 1000 / 1000;
                    Rechenparameter.Qflaeche = 1 + (System.Math.Pow(M, 2) / (2 * 0.9996 * 0.9996 * System.Math.Pow(Rechenparameter.Erdradius, 2)) - MGHFl / 1000 / Rechenparameter.Erdradius - 0.0004) * 1000 / 1000;
                    // Qflaeche is built like Qstr but with the area height MGHFl, then squared.
                    Rechenparameter.Qflaeche = System.Math.Pow(Rechenparameter.Qflaeche, 2);

                    if (mrw == 0)
                    {
                        Rechenparameter.Qstr = (double)1;
                        Rechenparameter.Qflaeche = System.Math.Pow(Rechenparameter.Qstr, 2);
                    }
                }
                else
                {
                    // Gauss-Krüger and local use the same shape without the 0.9996 terms, with
                    // Erdradius divided by 1000 and the bracket divided by 1,000,000; a local
                    // projection is reset to 1 further down.
                    Rechenparameter.Qstr = (double)1 + (System.Math.Pow(M, 2) / (2 * System.Math.Pow((Rechenparameter.Erdradius / 1000), 2)) - MGHh / (Rechenparameter.Erdradius / 1000)) / 1000000;
                    Rechenparameter.Qflaeche = 1 + (System.Math.Pow(M, 2) / (2 * System.Math.Pow((Rechenparameter.Erdradius / 1000), 2)) - MGHFl / (Rechenparameter.Erdradius / 1000)) / 1000000;
                    Rechenparameter.Qflaeche = System.Math.Pow(Rechenparameter.Qflaeche, 2);

                    if (Rechenparameter.MRW == 0)
                    {
                        Rechenparameter.Qstr = 1;
                        Rechenparameter.Qflaeche = System.Math.Pow(Rechenparameter.Qstr, 2);
                    }
                }

                if (Rechenparameter.Land == "TH")
                {
                    if (Rechenparameter.Abbildung == Rechenparameter.Abbildungen.GaußKrüger)
                    {
                        // For Gauss-Krüger, Land TH replaces only the area factor and leaves Qstr
                        // from above.
                        Rechenparameter.Qflaeche = (double)1 / ((double)1 - System.Math.Pow(M, 2) / System.Math.Pow(Rechenparameter.Erdradius, 2) + (double)0.00000824);
                    }
                    if (Rechenparameter.Abbildung == Rechenparameter.Abbildungen.UTM)
                    {
                        const double mo = 0.9996;
                        // For Land TH with UTM, MGH is used directly, ignoring KooStreckenMGH, and
                        // Qflaeche comes out as Qstr squared.
                        MGHh = Rechenparameter.MGH / 1000d;
                        Rechenparameter.Qstr = mo * ((double)1 - MGHh / Rechenparameter.Erdradius + System.Math.Pow(M, 2) / (2 * System.Math.Pow(Rechenparameter.Erdradius, 2)));
                        Rechenparameter.Qflaeche = System.Math.Pow(mo, 2) * System.Math.Pow(((double)1 - MGHh / Rechenparameter.Erdradius + System.Math.Pow(M, 2) / (2 * System.Math.Pow(Rechenparameter.Erdradius, 2))), 2);
                    }
                }

                // Lokal
                if (Rechenparameter.Abbildung == Rechenparameter.Abbildungen.lokal)
                {
                    // A local projection always ends with factors of 1, overriding every branch
                    // above.
                    Rechenparameter.Qstr = 1;
                    Rechenparameter.Qflaeche = System.Math.Pow(Rechenparameter.Qstr, 2);
                }
                // UTM-Abbildung
                if (Rechenparameter.Abbildung == Rechenparameter.Abbildungen.UTM)
                {
                    Rechenparameter.UTM = true;
                }
                else
                {
                    Rechenparameter.UTM = false;
                }

                // YVerteilung is false only for Land SH.
                Rechenparameter.YVerteilung = Rechenparameter.Land != "SH";
            }
        }
    }
}
