/*
 * Static helpers shared by the geometry code: angle constants, conversion between radians and a
 * unit with 200 per π, decimal rounding, and normalising angles into [0, 2π).
 */
using System;

namespace NorbeTia.Formeln
{
    public sealed class Helfer
    {
        public const double ZweiPI = Math.PI * 2;
        public const double PIHalbe = Math.PI / 2;
        public const double cRohGon = 200.0d / Math.PI;
        // Alkis wird zentral gesetzt
        public static string s_Alkis;

        public static bool IsNothing(object gtg)
        {
            bool IsNothing;
            if (gtg == null)
            {
                IsNothing = true;
            }
            else
            {
                IsNothing = false;
            }
            return IsNothing;
        }
        // VB-Funktion
        public static double Gradmaß_zu_Bogenmaß(double Gradmaß)
        {
            // Divides by 200/π, so 200 becomes π and 100 becomes π/2.
            return Gradmaß / cRohGon;
        }
        // VB-Funktion
        public static double Bogenmaß_zu_Gradmaß(double Bogenmaß)
        {
            return Bogenmaß * cRohGon;
        }

        public static double CGeo(double Zahl, int Stellen)
        {
            double CGeo;
            if (double.IsNaN(Zahl))
            {
                CGeo = Zahl;
            }
            else
            {
                // Rounds through decimal to Stellen places with decimal.Round's default to-even
                // rule, so 0.125 at 2 places gives 0.12; NaN is returned unchanged before the
                // decimal conversion is tried.
                CGeo = Convert.ToDouble(decimal.Round(new decimal(Zahl), Stellen));
            }
            return CGeo;
        }


        public static double WinkelOk(double winkel)

        {

            // Adds or subtracts full turns until the angle lies in [0, 2π), e.g. -π/2 becomes
            // 3π/2.
            while (winkel < 0d)
            {

                winkel += Helfer.ZweiPI;

            }

            while (winkel >= Helfer.ZweiPI)

            {

                winkel -= Helfer.ZweiPI;

            }

            return winkel;

        }
    }
}
