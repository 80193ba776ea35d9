/*
 * Holds a polar measurement of length, horizontal direction and zenith angle, with angles in
 * radians. It can be built from an Ortho difference and turned back by the Ortho(Polar, bool)
 * constructor.
 */
using System;
using Microsoft.VisualBasic.CompilerServices;

namespace NorbeTia.Formeln
{
    public sealed class Polar
    {

        #region Membervariablen

        private double _Strecke;
        private double _Richtung;
        private double _Zenit;

        #endregion Variablen

        #region Eigenschaften

        public double Strecke
        {
            get { return _Strecke; }
            set { _Strecke = value; }
        }

        public double Richtung
        {
            get { return _Richtung; }
            set { _Richtung = value; }
        }

        public double Zenit
        {
            get { return _Zenit; }
            set { _Zenit = value; }
        }

        #endregion Eigenschaften

        #region Konstruktoren
        /// <summary>
        /// Takes the Qstr-reduced length and the bearing from the difference; Zenit keeps its
        /// default 0.
        /// </summary>
        public Polar(Ortho Ortho)
        {
            // Berechnet aus einem Ortho-Objekt, wenn das reicht.
            Strecke = Ortho.StreckeOert;
            Richtung = Ortho.Richtung;
        }

        public Polar()
        {
            // Standardkonstruktor
        }

        #endregion Konstruktoren

        public override string ToString()
        {
            // Shows both angles converted to the unit with 200 per π via cRohGon.
            return "S: " + Conversions.ToString(Strecke) + " R: " + Conversions.ToString((double)Richtung * Helfer.cRohGon) + " Z: " + Conversions.ToString((double)Zenit * Helfer.cRohGon);
        }

        public void StrOertlich()
        {
            // Multiplies in place, so each further call scales Strecke again.
            Strecke = Strecke * Rechenparameter.Qstr;
        }

        public double Deltah
        {
            get { return Strecke * Math.Cos(Zenit); }
        }
        public double StreckeHor
        {
            get
            {
                // With Zenit 0 this is 0, while Deltah returns the full Strecke.
                double StreckeHor = Strecke * Math.Abs(Math.Sin(Zenit));
                return StreckeHor;
            }
        }
    }
}
