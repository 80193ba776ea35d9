using SkiaSharp;
using IXRITRA.Logging;
using Serilog;

namespace NorbeTiaLT.KartenZeichnen.Objekte
{
    /// <summary>
    /// Objekt WmsKarte
    /// </summary>
    public class WmsKarte : GrafikBasis
    {
        /// <summary>
        /// Bild
        /// </summary>
        public SKBitmap Image { get; set; }

        /// <summary>
        /// LocalClipBound
        /// </summary>
        public SKRect LocalClipBound { get; set; }

        private ILogger logger = SerilogExtension.Logger.ForContext<WmsKarte>();

        /// <summary>
        /// Erstellt ein neues Objekt WmsKarte
        /// </summary>
        /// <param name="image">Bild</param>
        /// <param name="localClipBound">Clip</param>
        public WmsKarte(SKImage image, SKRect localClipBound)
        {
            // The image is converted to a bitmap once, at construction.
            Image = SKBitmap.FromImage(image);
            LocalClipBound = localClipBound;
        }

        /// <summary>
        /// Erstellt ein neues Objekt WmsKarte
        /// </summary>
        /// <param name="bitmap">Bitmap</param>
        /// <param name="localClipBound">Clip</param>
        public WmsKarte(SKBitmap bitmap, SKRect localClipBound)
        {
            Image = bitmap;
            LocalClipBound = localClipBound;
        }

        /// <summary>
        /// Zeichnen
        /// </summary>
        /// <param name="Zeichenfläche"></param>
        public override void Zeichnen(SKCanvas Zeichenfläche)
        {
            try
            {
                // The bitmap is scaled into LocalClipBound. Errors are logged and not passed on,
                // so one failed tile does not stop the drawing.
                Zeichenfläche.DrawBitmap(Image, LocalClipBound);
            }
            catch (System.Exception Ex)
            {
                logger.Error(Ex, "Fehler WMS zeichnen");
            }
        }
    }
}
