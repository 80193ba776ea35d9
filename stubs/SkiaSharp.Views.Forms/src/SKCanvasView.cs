// Stands in for SkiaSharp.Views.Forms.SKCanvasView (the map's GsTouchCanvasView, the skyplot, ctrlLibellendose.xaml).
// A plain Xamarin.Forms View: InvalidateSurface paints at once into a raster SKSurface of the view's size in pixels
// (laid-out size, else the requested size, else the screen's, times the screen's scaling factor) by raising
// PaintSurface through OnPaintSurface. The last painted surface is kept: SaveAsPng writes it (painting first if
// nothing was painted yet), which is how the text screen's `shot` saves each canvas.
using System;
using System.IO;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
	public class SKCanvasView : View
	{
		private readonly object zeichnenLock = new object();
		private SKSurface surface;
		private SKImageInfo info;
		private bool zeichnet;
		private bool nochmal;

		public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

		public SKSize CanvasSize => new SKSize(info.Width, info.Height);

		protected virtual void OnPaintSurface(SKPaintSurfaceEventArgs e)
		{
			PaintSurface?.Invoke(this, e);
		}

		/// <summary>
		/// Paints now; a call made while painting (from a paint handler) leads to one more pass afterwards.
		/// </summary>
		public void InvalidateSurface()
		{
			lock (zeichnenLock)
			{
				if (zeichnet)
				{
					nochmal = true;
					return;
				}
				zeichnet = true;
				try
				{
					do
					{
						nochmal = false;
						Zeichnen();
					}
					while (nochmal);
				}
				finally
				{
					zeichnet = false;
				}
			}
		}

		/// <summary>
		/// Writes the last painted picture as a PNG file; paints first if nothing was painted yet.
		/// </summary>
		public void SaveAsPng(string path)
		{
			lock (zeichnenLock)
			{
				if (surface == null)
					InvalidateSurface();
				using (SKImage image = surface.Snapshot())
				using (SKData data = image.Encode(SKEncodedImageFormat.Png, 100))
				using (FileStream stream = File.Create(path))
					data.SaveTo(stream);
			}
		}

		private void Zeichnen()
		{
			SKImageInfo neu = new SKImageInfo(Pixel(Width, WidthRequest, true), Pixel(Height, HeightRequest, false));
			// a new surface (and canvas) each pass, as Android's view draws each frame into a new one: the map
			// keeps its visible box per canvas instance (CompilerErweiterung.Erweitern)
			{
				surface?.Dispose();
				info = neu;
				surface = SKSurface.Create(info);
			}
			OnPaintSurface(new SKPaintSurfaceEventArgs(surface, info));
			surface.Canvas.Flush();
		}

		private static int Pixel(double groesse, double angefordert, bool breite)
		{
			// Without Forms.Init (no Device.Info) a phone screen of 360 x 640 units at scale 1 is taken.
			double skalierung = 1;
			double bildschirm = breite ? 360 : 640;
			try
			{
				skalierung = Device.Info.ScalingFactor;
				bildschirm = breite ? Device.Info.ScaledScreenSize.Width : Device.Info.ScaledScreenSize.Height;
			}
			catch (InvalidOperationException)
			{
			}
			double einheiten = groesse > 0 ? groesse : angefordert > 0 ? angefordert : bildschirm;
			return Math.Max(1, (int)Math.Round(einheiten * skalierung));
		}
	}
}
