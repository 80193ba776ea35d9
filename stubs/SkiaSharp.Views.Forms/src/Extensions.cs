// Stands in for SkiaSharp.Views.Forms.Extensions: ToSKColor turns a Xamarin.Forms colour (0..1 channels) into an
// SKColor (0..255 channels), as the map and skyplot colour their paints.
namespace SkiaSharp.Views.Forms
{
	public static class Extensions
	{
		public static SKColor ToSKColor(this Xamarin.Forms.Color color)
		{
			return new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255), (byte)(color.A * 255));
		}
	}
}
