/*
 * Holds the current GPS position as a point in graphic coordinates and draws it as a marker on the
 * map canvas. Setting Schwerpunkt to a new value raises the property change on the main thread,
 * and GsTouchCanvasView listens for it to repaint or re-centre. ZoomToAsync centres that view on
 * the point at its default scale.
 */
using NorbeTiaLT.Klassen;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace NorbeTiaLT.KartenZeichnen.Objekte
{
    /// <summary>
    /// Übersetzt die aktuelle GPS Position in einen Schwerpunkt und zeichnet diesen an die richtige Stelle der Canvasview
    /// </summary>
    public class GrafikAktuelleGPSPosition : GrafikBasis
    {
        private SKPoint _Schwerpunkt;
        SKPaint Stift = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = Konstanten.Farben.Blau.ToSKColor().WithAlpha(160),
            IsAntialias = true,
            StrokeWidth = 0.2f,

        };
        SKPaint Stift2 = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = SKColors.Black.WithAlpha(160),
            IsAntialias = true,
            StrokeWidth = 0.2f,
        };
        SKPaint Stift3 = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = Konstanten.Farben.Weiß.ToSKColor().WithAlpha(160),
            IsAntialias = true,
            StrokeWidth = 0.1f,

        };

        public GrafikAktuelleGPSPosition() : base()
        { }

        public override string ToString()
        {
            return "aktuelle GPS Position";
        }

        public SKPoint Schwerpunkt
        {
            get { return _Schwerpunkt; }
            set
            {
                // An equal value raises nothing; the notification is queued on the main thread
                // without being awaited.
                if (value != _Schwerpunkt)
                {
                    _Schwerpunkt = value;
                    MainThread.InvokeOnMainThreadAsync(() => RaisePropertyChanged());
                }
            }
        }

        public override void Zeichnen(SKCanvas Zeichenfläche)
        {
            // Nothing is drawn when the point lies outside the visible area; sizes below are in
            // the drawing units of the canvas passed in.
            if (!Zeichenfläche.IstSichtbar(Schwerpunkt)) return;

            var size = 2f;//SymbolGröße
            // Draws an outlined Stift3 disc of diameter 2, then an outlined Stift disc of diameter
            // 0.8 on top of it.
            Zeichenfläche.DrawCircle(Schwerpunkt, size / 2, Stift3);
            Zeichenfläche.DrawCircle(Schwerpunkt, size / 2, Stift2);
            size = 0.8f;
            Zeichenfläche.DrawCircle(Schwerpunkt, size / 2, Stift);
            Zeichenfläche.DrawCircle(Schwerpunkt, size / 2, Stift2);

        }
        public override async Task ZoomToAsync()
        {
            // No zoom level is passed, so the view centres here with Massstab set to 1000.
            await GsTouchCanvasView.Current.ZoomToAsync(Schwerpunkt);
        }
    }
}
