/*
 * A contract for drawing tools that render onto a given SkiaSharp canvas.
 */
using NorbeTiaLT.KartenZeichnen.Objekte;
using SkiaSharp;
using Xamarin.Forms;

namespace NorbeTiaLT.KartenZeichnen.Werkzeuge
{
    public interface IZeichenwerkzeug
    {
        void Zeichnen(SKCanvas Zeichenfläche);
    }
}
