/*
 * Adapters that pass the pixel point and circle types to SkiaSharp drawing calls, and turn an
 * SKPoint into a Punkt through GrafikAnzeige.
 */
using NorbeTiaLT.KartenZeichnen;
using NorbeTiaLT.Mathe;
using SkiaSharp;

namespace IXRITRA.Skia
{
    public static class ExtensionSkiaSharp
    {
        public static void DrawLine(this SKCanvas canvas, Formelsammlung.Geometrie.Pxy p1, Formelsammlung.Geometrie.Pxy p2, SKPaint Stift) => canvas.DrawLine((float)p1.X, (float)p1.Y, (float)p2.X, (float)p2.Y, Stift);
        /// <summary>
        /// The centre is converted from int to float, and the radius is passed through unchanged.
        /// </summary>
        public static void DrawCircle(this SKCanvas canvas, Formelsammlung.Geometrie.Kreis Kreis, SKPaint Stift) => canvas.DrawCircle((float)Kreis.Zentrum.X, (float)Kreis.Zentrum.Y, Kreis.Radius, Stift);
        public static SKPoint AlsSKPoint(this Formelsammlung.Geometrie.Pxy p1) => new SKPoint((float)p1.X, (float)p1.Y);

        public static Punkt AlsETRSKoordinate(this SKPoint p1)
        {
            return GrafikAnzeige.GetEtrsKoordinate(p1);
        }
    }
}
