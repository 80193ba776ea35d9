using System;

namespace NorbeTiaLT.Mathe
{
    /// <summary>
    /// Winkel, gespeichert im Bogenmaß, lesbar im Grad- und Bogenmaß.
    /// </summary>
    public class Winkel
    {
        public Winkel(eWinkelArt Art, double Wert)
        {
            Bogenmaß = Art == eWinkelArt.Gradmaß ? Wert * Math.PI / 180 : Wert;
        }

        public double Bogenmaß { get; }

        public double Gradmaß => Bogenmaß * 180 / Math.PI;
    }
}
