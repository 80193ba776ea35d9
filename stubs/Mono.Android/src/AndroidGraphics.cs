// Stand-in for Android.Graphics and Android.Graphics.Drawables of Mono.Android: bitmaps are SkiaSharp
// bitmaps (decode, scale, rotate, JPEG compress); drawables only hold what was set.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
	public readonly struct Color
	{
		private readonly int _argb;

		public Color(int argb)
		{
			_argb = argb;
		}

		public static Color Transparent => new Color(0);

		public static Color Black => new Color(unchecked((int)0xFF000000));

		public int ToArgb() => _argb;

		public static implicit operator int(Color color) => color._argb;

		/// <summary>#RRGGBB or #AARRGGBB.</summary>
		public static Color ParseColor(string colorString)
		{
			string hex = colorString.TrimStart('#');
			uint wert = Convert.ToUInt32(hex, 16);
			if (hex.Length == 6)
				wert |= 0xFF000000;
			return new Color(unchecked((int)wert));
		}
	}

	public class Matrix : Java.Lang.Object
	{
		internal SKMatrix Wert { get; private set; } = SKMatrix.Identity;

		public bool PostRotate(float degrees)
		{
			Wert = Wert.PostConcat(SKMatrix.CreateRotationDegrees(degrees));
			return true;
		}
	}

	public class Bitmap : Java.Lang.Object
	{
		internal SKBitmap Skia { get; }

		internal Bitmap(SKBitmap skia)
		{
			Skia = skia;
		}

		public int Width => Skia.Width;

		public int Height => Skia.Height;

		public sealed class CompressFormat
		{
			internal SKEncodedImageFormat Format { get; }

			private CompressFormat(SKEncodedImageFormat format)
			{
				Format = format;
			}

			public static CompressFormat Jpeg { get; } = new CompressFormat(SKEncodedImageFormat.Jpeg);

			public static CompressFormat Png { get; } = new CompressFormat(SKEncodedImageFormat.Png);
		}

		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			using (var bild = SKImage.FromBitmap(Skia))
			using (var daten = bild.Encode(format.Format, quality))
			{
				if (daten == null)
					return false;
				daten.SaveTo(stream);
				return true;
			}
		}

		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
		{
			var ziel = new SKBitmap(dstWidth, dstHeight, src.Skia.ColorType, src.Skia.AlphaType);
			src.Skia.ScalePixels(ziel, filter ? SKFilterQuality.Medium : SKFilterQuality.None);
			return new Bitmap(ziel);
		}

		/// <summary>The part x, y, width, height of source, transformed by m (e.g. rotated).</summary>
		public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
		{
			SKRect grenzen = m.Wert.MapRect(new SKRect(0, 0, width, height));
			var ziel = new SKBitmap((int)Math.Round(grenzen.Width), (int)Math.Round(grenzen.Height), source.Skia.ColorType, source.Skia.AlphaType);
			using (var leinwand = new SKCanvas(ziel))
			using (var farbe = new SKPaint { FilterQuality = filter ? SKFilterQuality.Medium : SKFilterQuality.None })
			{
				leinwand.SetMatrix(SKMatrix.CreateTranslation(-grenzen.Left, -grenzen.Top).PreConcat(m.Wert));
				leinwand.DrawBitmap(source.Skia, new SKRect(x, y, x + width, y + height), new SKRect(0, 0, width, height), farbe);
			}
			return new Bitmap(ziel);
		}
	}

	public static class BitmapFactory
	{
		public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
		{
			var skia = SKBitmap.Decode(new ReadOnlySpan<byte>(data, offset, length));
			return skia == null ? null : new Bitmap(skia);
		}
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
	}

	public class ColorDrawable : Drawable
	{
		public Color Color { get; set; }
	}

	public class ShapeDrawable : Drawable
	{
	}

	public enum GradientType
	{
		LinearGradient = 0,
	}

	public enum ShapeType
	{
		Rectangle = 0,
	}

	public class GradientDrawable : Drawable
	{
		public enum Orientation
		{
			LeftRight = 6,
		}

		public GradientDrawable()
		{
		}

		public GradientDrawable(Orientation orientation, int[] colors)
		{
			GradientOrientation = orientation;
			Colors = colors;
		}

		public Orientation GradientOrientation { get; private set; }

		public int[] Colors { get; private set; }

		public float[] Offsets { get; private set; }

		public void SetGradientType(GradientType gradient)
		{
		}

		public void SetGradientRadius(float gradientRadius)
		{
		}

		public void SetShape(ShapeType shape)
		{
		}

		public void SetOrientation(Orientation orientation) => GradientOrientation = orientation;

		public void SetColors(int[] colors, float[] offsets)
		{
			Colors = colors;
			Offsets = offsets;
		}
	}
}
