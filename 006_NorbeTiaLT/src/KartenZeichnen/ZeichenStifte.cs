/*
 * Shared static paints for map overlays: dashed guide lines from the own position, a line
 * extension, filled points for intersections, a solid green line and a translucent grey area. Each
 * paint is one instance used by every caller, so changing a property changes all drawings that use
 * it. Widths and dash lengths are in canvas units, so their size on screen follows the canvas
 * scale.
 */
using static NorbeTiaLT.Klassen.Konstanten;
using SkiaSharp;

namespace NorbeTiaLT.KartenZeichnen
{
    internal class ZeichenStifte
    {
        /// <summary>
        /// The dash is 0.3 on and 0.6 off. Phase 25 is 0.7 into the 0.9 cycle, so the line starts
        /// inside a gap. Round caps add 0.1 at each dash end.
        /// </summary>
        public static SKPaint LinieGestricheltEigenePositionZumZiel { get; } =
            new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                Color = SKColor.Parse(Farben.Blau.ToHex()),
                StrokeWidth = 0.2f,
                TextSize = 2,
                StrokeCap = SKStrokeCap.Round,
                PathEffect = SKPathEffect.CreateDash(new float[] { 0.3f, 0.6f }, 25),
            };

        /// <summary>
        /// Same dash as the blue guide line, in green.
        /// </summary>
        public static SKPaint LinieGestricheltEigenePositionZumLinienAnfang { get; } =
            new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                Color = SKColor.Parse(Farben.Grün.ToHex()),
                StrokeWidth = 0.2f,
                TextSize = 2,
                StrokeCap = SKStrokeCap.Round,
                PathEffect = SKPathEffect.CreateDash(new float[] { 0.3f, 0.6f }, 25),
            };

        /// <summary>
        /// Same dash pattern, in magenta.
        /// </summary>
        public static SKPaint LinienVerlängerungAbsteckung { get; } =
            new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                Color = SKColor.Parse(Farben.Magenta.ToHex()),
                StrokeWidth = 0.2f,
                TextSize = 2,
                StrokeCap = SKStrokeCap.Round,
                PathEffect = SKPathEffect.CreateDash(new float[] { 0.3f, 0.6f }, 25),
            };

        /// <summary>
        /// Fill style, so StrokeWidth has no effect on shapes drawn with it.
        /// </summary>
        public static SKPaint BogenschnittStandpunkt1 { get; } =
            new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = SKColor.Parse(Farben.Magenta.ToHex()),
                IsAntialias = true,
                StrokeWidth = 0.2f
            };

        public static SKPaint BogenschnittZielPunkt { get; } =
            new SKPaint
            {
                Style = SKPaintStyle.Fill,
                Color = SKColor.Parse(Farben.Blau.ToHex()),
                IsAntialias = true,
                StrokeWidth = 0.2f
            };


        /// <summary>
        /// Solid counterpart of the green dashed line.
        /// </summary>
        public static SKPaint LinieGrün { get; } =
            new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                Color = SKColor.Parse(Farben.Grün.ToHex()),
                StrokeWidth = 0.2f,
                TextSize = 2,
                StrokeCap = SKStrokeCap.Round,
            };

        /// <summary>
        /// Alpha 155 of 255 is about 61 % opacity. StrokeAndFill grows the shape by half the stroke
        /// width, 0.1 on each side.
        /// </summary>
        public static SKPaint FlächeGrau { get; } =
             new SKPaint
             {
                 IsAntialias = true,
                 Style = SKPaintStyle.StrokeAndFill,
                 Color = SKColor.Parse("#232322").WithAlpha(155),
                 StrokeWidth = 0.2f,
                 TextSize = 2,
                 StrokeCap = SKStrokeCap.Round,
             };
    }
}
