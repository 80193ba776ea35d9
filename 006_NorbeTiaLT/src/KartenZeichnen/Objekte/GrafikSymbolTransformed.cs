/*
 * Draws a prepared SKPicture with a fixed matrix, such as a symbol placed by
 * GrafikSymbol.GetGrafikSymbolTransformed. Both values are set only in the constructor.
 */
using SkiaSharp;

namespace NorbeTiaLT.KartenZeichnen.Objekte
{
    public class GrafikSymbolTransformed : GrafikBasis
    {
        public GrafikSymbolTransformed(SKPicture picture, SKMatrix matrix)
        {
            Picture = picture;
            Matrix = matrix;
        }

        SKPicture Picture;
        SKMatrix Matrix;

        public override void Zeichnen(SKCanvas Zeichenfläche)
        {
            Zeichenfläche.DrawPicture(Picture, ref this.Matrix, null);
        }

    }
}
