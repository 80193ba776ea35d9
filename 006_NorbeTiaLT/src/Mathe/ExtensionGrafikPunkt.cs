using NorbeTiaLT.KartenZeichnen;
using SkiaSharp;

namespace NorbeTiaLT.Mathe
{
    public static class ExtensionGrafikPunkt
    {
        /// <summary>
        /// Lage des Punktes auf der Kartenzeichenfläche (wie GrafikAnzeige.GetGrafikKoordinate)
        /// </summary>
        public static SKPoint GetGrafikPunkt(this Punkt p)
        {
            return GrafikAnzeige.GetGrafikKoordinate((decimal)p.X, (decimal)p.Y);
        }
    }
}
