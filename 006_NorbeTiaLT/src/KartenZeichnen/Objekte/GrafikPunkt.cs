/*
 * Draws a database point on the map as a filled circle or a symbol, with its point number beside
 * it. Refresh chooses the point's position record for the configured standard LST, takes the
 * graphic coordinate from it and sets the fill colour from the GST value. On every call, Zeichnen
 * reads the display options and the map view's Massstab to choose the symbol size, whether a label
 * is shown and how the label is shortened.
 */
using NorbeTia.Datenbank.Projekt;
using NorbeTiaLT.Klassen;
using IXRITRA.Logging;
using Serilog;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using static NorbeTiaLT.KartenZeichnen.GsTouchCanvasView;

namespace NorbeTiaLT.KartenZeichnen.Objekte
{
    [DebuggerDisplay("PunktNr = {ToString()}")]
    public class GrafikPunkt : GrafikBasis
    {
        Serilog.ILogger Log = App.Log.ForContext<GrafikPunkt>();
        public Punkt DatenbankPunkt { get; }
        Lage lage;
        public SKPoint Schwerpunkt { get; private set; }

        SKPaint Stift = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = SKColors.White,
            IsAntialias = true,
            StrokeWidth = 0.2f,

        };
        SKPaint Stift2 = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = SKColors.Black,
            IsAntialias = true,
            StrokeWidth = 0.2f,
        };

        SKPaint Stift3 = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = SKColors.Black,
            IsAntialias = true,
            TextSize = 1f

        };

        /// <summary>
        /// Optional symbol; when set and symbols are enabled, it replaces the circle.
        /// </summary>
        public GrafikSymbolTransformed SY = null;

        public GrafikPunkt(Punkt master) : base()
        {
            _Geometrie = GeometrieOption.Punkt;
            DatenbankPunkt = master;
            // Refresh runs once here and must be called again after the point's position records
            // change.
            Refresh();

        }
        public void Refresh()
        {
            // Takes the last matching entry; if none matches, Schwerpunkt and the colour keep
            // their previous values.
            lage = DatenbankPunkt.Lagen.Where(l => l.LST == Projektmanager.Instanz.Einstellung.LokaleEinstellungen.Standard_LST).LastOrDefault();
            if (lage != null)
            {
                Schwerpunkt = lage.GetGrafikKoordinate();
                if (lage.GST != null)
                {
                    // A non-numeric GST, or a value in none of the ranges (e.g. 2250, 2500 or a
                    // negative one), leaves the fill colour unchanged, which is white at first.
                    // Values above 3200 fall through to the last branch.
                    if (int.TryParse(lage.GST, out int GSTint))
                    {
                        if (GSTint >= 0 && GSTint <= 2100)
                        {
                            Stift.Color = new SKColor(0, 128, 0);
                        }
                        else if (GSTint >= 2101 && GSTint <= 2200)
                        {
                            Stift.Color = new SKColor(255, 165, 0);
                        }
                        else if (GSTint == 2300)
                        {
                            Stift.Color = new SKColor(255, 0, 0);
                        }
                        else if (GSTint >= 3000 && GSTint <= 3200)
                        {
                            Stift.Color = new SKColor(0, 190, 255);
                        }
                        else if (GSTint >= 3000)
                        {
                            Stift.Color = new SKColor(190, 0, 255);
                        }


                    }
                }
            }
        }

        public override void Zeichnen(SKCanvas Zeichenfläche)
        {
            try
            {
                
                // Points outside the visible area are not drawn at all.
                if (!Zeichenfläche.IstSichtbar(Schwerpunkt)) return;

                var Symbolgröße = 0f;
                var Faktor = 0f;
                var MessungsübersichtMode = false;
                switch (Projektmanager.Instanz.GrafikAnzeige.PunktAnzeigeOptionen.PunktAnzeigeArt)
                {
                    case PunktAnzeigeOptionen.ePunktAnzeigeArt.Messungsübersicht:
                        MessungsübersichtMode = true;
                        // In overview mode the diameter is 2 × factor × Massstab/1000; e.g.
                        // Massstab 2000 and factor 1.5 give 6 units and an outline of 0.6. Since
                        // the view's scale is _DpiCm/Massstab, the size on screen stays the same
                        // at every zoom.
                        Symbolgröße = GsTouchCanvasView.Current.Massstab / 1000f;
                        Faktor = Projektmanager.Instanz.GrafikAnzeige.PunktAnzeigeOptionen.MessungsübersichtSkalierungsFaktor;
                        var SymbolGröße = 2f * Faktor * Symbolgröße;
                        Stift2.StrokeWidth = 0.2f * Faktor * GsTouchCanvasView.Current.Massstab / 1000;
                        Zeichenfläche.DrawCircle(Schwerpunkt, SymbolGröße / 2, Stift);
                        Zeichenfläche.DrawCircle(Schwerpunkt, SymbolGröße / 2, Stift2);
                        break;
                    default:
                        Symbolgröße = GetMaßstabFaktor();
                        if (SY != null && Projektmanager.Instanz.GrafikAnzeige.PunktAnzeigeOptionen.SymboleFürPunkteZeigen)
                        {
                            // With a symbol, nothing is drawn at Massstab 1500 or more, and this
                            // early return also skips the label.
                            if (GsTouchCanvasView.Current.Massstab >= 1500) return;
                            SY.Zeichnen(Zeichenfläche);
                        }
                        else
                        {
                            // Without a symbol, the circle is 0.8 × the scale factor wide with an
                            // outline of 0.2 × it.
                            var size = 0.8f * Symbolgröße;
                            Stift2.StrokeWidth = 0.2f * Symbolgröße;
                            Zeichenfläche.DrawCircle(Schwerpunkt, size / 2, Stift);
                            Zeichenfläche.DrawCircle(Schwerpunkt, size / 2, Stift2);
                        }
                        break;
                }
                // Labels appear only at Massstab 1000 or less, or in overview mode at any scale,
                // and never for a blank point number.
                if ((GsTouchCanvasView.Current.Massstab <= 1000 || MessungsübersichtMode == true) && !string.IsNullOrWhiteSpace(DatenbankPunkt.PNR))
                {
                    if (MessungsübersichtMode == true)
                    {
                        Stift3.TextSize = 3f * Faktor * Symbolgröße;

                    }
                    else
                    {
                        Stift3.TextSize = 1f * Symbolgröße;
                    }
                    var Pnr = DatenbankPunkt.PNR;
                    if (Projektmanager.Instanz.GrafikAnzeige.PunktAnzeigeOptionen.PnrKürzen)
                    {
                        if (Pnr.Length > Projektmanager.Instanz.GrafikAnzeige.PunktAnzeigeOptionen.PnrLänge)
                        {
                            // Keeps the last PnrLänge characters before leading zeros are
                            // stripped; e.g. '12340000567' with length 6 becomes '000567' and then
                            // '567'. A number made only of zeros ends up as an empty label.
                            Pnr = Pnr.Substring(Pnr.Length - Projektmanager.Instanz.GrafikAnzeige.PunktAnzeigeOptionen.PnrLänge, Projektmanager.Instanz.GrafikAnzeige.PunktAnzeigeOptionen.PnrLänge);
                        }
                    }

                    Pnr = Pnr.TrimStart(TrimChar);
                    
                    var schwerpunkt = new SKPoint(Schwerpunkt.X, Schwerpunkt.Y);
                    var Mindestpfad = 0.4f;
                    if (SY == null || !Projektmanager.Instanz.GrafikAnzeige.PunktAnzeigeOptionen.SymboleFürPunkteZeigen) Mindestpfad = 0.01f;
                    // The label is offset to the lower right by 0.75 × size, but by at least 0.4
                    // next to a symbol and 0.01 otherwise; LimitValue has no upper bound here.
                    var pfad = (float)Klassen.Funktionen.LimitValue((double)(0.75f * Symbolgröße), Mindestpfad, double.PositiveInfinity);
                    schwerpunkt.Offset(pfad, pfad);
                    
                    // Four white copies shifted by 0.05 × size up, down, left and right form a
                    // halo, and the black text is drawn over them. Stift3 is shared between calls,
                    // so its colour is reset before the final draw.
                    Stift3.Color = SKColors.White;
                    var Randabstand = 0.05f * Symbolgröße;
                    Zeichenfläche.DrawText(Pnr, schwerpunkt.X, schwerpunkt.Y + Randabstand, Stift3);
                    Zeichenfläche.DrawText(Pnr, schwerpunkt.X, schwerpunkt.Y - Randabstand, Stift3);
                    Zeichenfläche.DrawText(Pnr, schwerpunkt.X + Randabstand, schwerpunkt.Y, Stift3);
                    Zeichenfläche.DrawText(Pnr, schwerpunkt.X - Randabstand, schwerpunkt.Y, Stift3);
                    Stift3.FakeBoldText = false;
                    Stift3.Color = SKColors.Black;
                    Zeichenfläche.DrawText(Pnr, schwerpunkt, Stift3);
                }
            }
            catch (Exception ex)
            {

                // Errors are logged instead of propagating to the caller.
                Log.Error(ex, "GrafikPunkt.Zeichnen");
            }
        }
        public override async Task ZoomToAsync()
        {
            await GsTouchCanvasView.Current.ZoomToAsync(Schwerpunkt);

        }
        /// <summary>
        /// Leading zeros removed from displayed point numbers.
        /// </summary>
        private static char[] TrimChar = new char[] { '0' };
        public override string ToString()
        {
            // Returns null when there is no database point.
            return DatenbankPunkt?.PNR;
        }
    }
}
