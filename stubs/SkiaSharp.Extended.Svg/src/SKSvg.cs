// Stands in for SkiaSharp.Extended.Svg.SKSvg (006 GrafikSymbol draws point symbols from SVG). It hands on to
// Svg.Skia 2.0.0.4: Load(Stream) parses the SVG into an SKPicture; CanvasSize is the picture's bounds, the SVG's
// own size.
using System.IO;

namespace SkiaSharp.Extended.Svg
{
	public class SKSvg
	{
		private readonly global::Svg.Skia.SKSvg svg = new global::Svg.Skia.SKSvg();

		public SKPicture Picture => svg.Picture;

		public SKSize CanvasSize => svg.Picture?.CullRect.Size ?? SKSize.Empty;

		public SKPicture Load(Stream stream) => svg.Load(stream);
	}
}
