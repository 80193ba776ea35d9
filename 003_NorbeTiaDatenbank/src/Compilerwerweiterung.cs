using System;

namespace NorbeTia.Datenbank.Compilerwerweiterung
{
    public static class DecimalErweiterung
    {
        /// <summary>
        /// Rounds to the given number of decimals and returns the value as double.
        /// </summary>
        public static double AlsDouble(this decimal Wert, int Nachkommastellen)
        {
            return (double)Math.Round(Wert, Nachkommastellen);
        }
    }
}
