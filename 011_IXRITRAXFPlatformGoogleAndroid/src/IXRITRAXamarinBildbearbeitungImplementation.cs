/*
 * Turns image bytes into Android bitmaps, can scale and rotate them, and encodes the result as
 * JPEG. It can also read the EXIF orientation as an angle and write GPS position tags into EXIF.
 * The angle from GetImageRotation fits the Rotation parameter of the Resize methods, which apply
 * it to the pixels themselves. Every method takes and returns byte arrays and keeps no state
 * between calls. The class is registered with the Xamarin.Forms DependencyService as the
 * iBildbearbeitung implementation.
 */
using System;
using System.Drawing;
using System.IO;
using static IXRITRA.Logging.SerilogExtension;
using IXRITRA.XF.Funktionen.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;
using static Android.Graphics.Bitmap;
using Matrix = Android.Graphics.Matrix;

[assembly: Dependency(typeof(IXRITRA.XF.Platform.GoogleAndroid.IXRITRAXamarinBildbearbeitungImplementation))]

namespace IXRITRA.XF.Platform.GoogleAndroid
{
	public class IXRITRAXamarinBildbearbeitungImplementation : iBildbearbeitung
	{
		public byte[] CompressImage(byte[] imageData, int Quality)
		{
			Logger.Verbose("CompressImage");
			Logger.Debug($"imageData {imageData.Length}");
			Logger.Debug($"Quality {Quality}");


 			// If the bytes cannot be decoded, DecodeByteArray returns null and the Compress call
 			// below throws. Quality is the JPEG quality that Bitmap.Compress takes, from 0 to 100.
 			var bmp = Android.Graphics.BitmapFactory.DecodeByteArray(
 				imageData, 0, imageData.Length);
 			using (var ms = new MemoryStream())
			{
				bmp.Compress(CompressFormat.Jpeg , Quality, ms);
 				return ms.ToArray();
 			}
		}

		/// <summary>
		/// Maps the EXIF orientation tag to an angle in degrees for Matrix.PostRotate. Values 3 and
		/// 4 give 180, 5 and 6 give 90, 7 and 8 give -90. Value 1, value 2, any other value and a
		/// missing tag all give 0; a missing tag makes GetAttribute return null, which matches no
		/// case.
		/// </summary>
		public int GetImageRotation(byte[] File)
		{
			int rotate = 0;
			using (var ms = new MemoryStream(File))
			{
				// Reads the tag from a stream over the byte array, so no file is needed.
				var exif = new Android.Media.ExifInterface(ms);
				var orientation = exif.GetAttribute(Android.Media.ExifInterface.TagOrientation);

				switch (orientation)
				{
					case "1":
						{
							break;
						}
					case "3":
						{
							rotate = 180;
							break;
						}
					case "4":
						{
							rotate = 180;
							break;
						}
					case "5":
						{
							rotate = 90;
							break;
						}
					case "6":
						{
							rotate = 90;
							break;
						}
					case "7":
						{
							rotate = -90;
							break;
						}
					case "8":
						{
							rotate = -90;
							break;
						}

				}
			}

			return rotate;
		}

		/// <summary>
		/// Uses the same value-to-angle table as the byte-array overload, but reads the tag from a
		/// file path; a path that cannot be opened makes ExifInterface throw.
		/// </summary>
		public int GetImageRotation(string FilePath)
		{
			int rotate = 0;
				var exif = new Android.Media.ExifInterface(FilePath);
				var orientation = exif.GetAttribute(Android.Media.ExifInterface.TagOrientation);

				switch (orientation)
				{
					case "1":
						{
							break;
						}
					case "3":
						{
							rotate = 180;
							break;
						}
					case "4":
						{
							rotate = 180;
							break;
						}
					case "5":
						{
							rotate = 90;
							break;
						}
					case "6":
						{
							rotate = 90;
							break;
						}
					case "7":
						{
							rotate = -90;
							break;
						}
					case "8":
						{
							rotate = -90;
							break;
						}

				}

			return rotate;
		}

		public byte[] ResizeImageByMegaPixel(byte[] imageData,
			int Quality,
			int MP,
			int Rotation)
		{
			// MP counts millions of pixels, so MP = 2 sets a limit of 2,000,000 pixels.
			int mp = 1000000 * MP;
			Logger.Verbose("ResizeImage");
			Logger.Debug($"imageData {imageData.Length}");
			Logger.Debug($"MP {MP}");

			var bmp = Android.Graphics.BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);

			int width = bmp.Width;
			int height = bmp.Height;
				int currentMP = width * height;

				// Only shrinks, and keeps the aspect ratio. For a 4000×3000 image and MP = 2, the
				// area ratio is 12,000,000 / 2,000,000 = 6 and comp = √6 ≈ 2.449, so the target is
				// 1633×1225. Images at or under the limit keep their size.
				if (currentMP > mp)
				{
					double comp = Math.Sqrt((double)currentMP / mp);
					width = Convert.ToInt32(width / comp);
					height = Convert.ToInt32(height / comp);
					Logger.Debug($"Ziel-Width {width}");
					Logger.Debug($"Ziel-Height {height}");
					var tmp = Android.Graphics.Bitmap.CreateScaledBitmap(bmp, width, height, false);
					try
					{
						// The original bitmap is released once the scaled copy exists; an error
						// while disposing is ignored.
						bmp.Dispose();
					}
					catch
					{ 
					}
					bmp = tmp;
				}

				// Rotation runs after scaling, so it works on the smaller bitmap. For ±90 the new
				// bitmap has width and height swapped, and the true flag turns on filtering.
				if (Rotation != 0)
				{
					var matrix = new Matrix();
					matrix.PostRotate(Rotation);
					bmp = Android.Graphics.Bitmap.CreateBitmap(bmp, 0, 0, bmp.Width, bmp.Height, matrix, true);
				}

			using (var ms = new MemoryStream())
			{
				bmp.Compress(CompressFormat.Jpeg, Quality, ms);
				return ms.ToArray();
			}
		}

		public byte[] ResizeImageByRatio(byte[] imageData,
			int Quality,
			float ratio,
			int Rotation)
		{
			Logger.Verbose("ResizeImage");
			Logger.Debug($"imageData {imageData.Length}");
			Logger.Debug($"ratio {ratio}");

			var bmp = Android.Graphics.BitmapFactory.DecodeByteArray(
				imageData, 0, imageData.Length);
			// Both sides are multiplied by ratio: 0.5 on 4000×3000 gives 2000×1500, and values
			// above 1 enlarge.
			Logger.Debug($"Ziel-Width {Convert.ToInt32(bmp.Width * ratio)}");
			Logger.Debug($"Ziel-Height {Convert.ToInt32(bmp.Height * ratio)}");

			var resized = Android.Graphics.Bitmap.CreateScaledBitmap(bmp, Convert.ToInt32(bmp.Width * ratio),
				Convert.ToInt32(bmp.Height * ratio), false);

			if (Rotation != 0)
			{
				var matrix = new Matrix();
				matrix.PostRotate(Rotation);
				resized = Android.Graphics.Bitmap.CreateBitmap(resized, 0, 0, resized.Width, resized.Height, matrix, true);
			}

			using (var ms = new MemoryStream())
			{
				resized.Compress(CompressFormat.Jpeg, Quality, ms);
				return ms.ToArray();
			}
		}

		public byte[] ResizeImage(byte[] imageData,
			int Quality,
			int dstWidth,
			int Rotation)
		{
			Logger.Verbose("ResizeImage");
			Logger.Debug($"imageData {imageData.Length}");
			Logger.Debug($"dstWidth {dstWidth}");
			var bmp = Android.Graphics.BitmapFactory.DecodeByteArray(
				imageData, 0, imageData.Length);
			// This works out to dstWidth / width, so the height follows the aspect ratio. Width
			// 4000 with dstWidth 1000 gives 0.25 and a 1000×750 result; a dstWidth above the
			// source width enlarges.
			var ratio = (double)100 / ((double)bmp.Width) * dstWidth / 100;
			Logger.Debug($"Ziel-Width {Convert.ToInt32(bmp.Width * ratio)}");
			Logger.Debug($"Ziel-Height {Convert.ToInt32(bmp.Height * ratio)}");
			var resized = Android.Graphics.Bitmap.CreateScaledBitmap(bmp, Convert.ToInt32(bmp.Width * ratio),
				Convert.ToInt32(bmp.Height * ratio), false);

			if (Rotation != 0)
			{
				var matrix = new Matrix();
				matrix.PostRotate(Rotation);
				resized = Android.Graphics.Bitmap.CreateBitmap(resized, 0, 0, resized.Width, resized.Height, matrix, true);
			}

			using (var ms = new MemoryStream())
			{
				resized.Compress(CompressFormat.Jpeg, Quality, ms);
				return ms.ToArray();
			}
		}

		/// <summary>
		/// Returns null for a null location or for any exception; otherwise returns the bytes read
		/// back with the GPS tags written.
		/// </summary>
		public byte[] SaveImageWithGpsTags(byte[] imageData, Location loc)
		{
			Logger.Verbose("SaveImageWithGpsTags");
			if (loc == null)
			{
				Logger.Debug("Loc == NULL ausstieg");
				return null;
			}

			try
			{
				// ExifInterface saves attributes only to a file, so the bytes go to a temp file,
				// SaveAttributes rewrites it, and the tagged bytes are read back before the file
				// is deleted.
				var tempFile = Path.GetTempFileName();
				File.WriteAllBytes(tempFile, imageData);

				using (var image = new global::Android.Media.ExifInterface(tempFile))
				{
					image.SetAttribute(global::Android.Media.ExifInterface.TagGpsLatitude, Dec2Dms(loc.Latitude));
					image.SetAttribute(global::Android.Media.ExifInterface.TagGpsLongitude, Dec2Dms(loc.Longitude));
					// Dec2Dms stores coordinates without sign, so the hemisphere is carried in the
					// Ref tags; a value of exactly 0 gives "S" or "W".
					image.SetAttribute(global::Android.Media.ExifInterface.TagGpsLatitudeRef, loc.Latitude > 0 ? "N" : "S");
					image.SetAttribute(global::Android.Media.ExifInterface.TagGpsLongitudeRef, loc.Longitude > 0 ? "E" : "W");
					image.SaveAttributes();
				}

				imageData = File.ReadAllBytes(tempFile);
				File.Delete(tempFile);
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "SaveImageWithGpsTags");
				return null;
			}

			return imageData;
		}

		/// <summary>
		/// Formats the absolute value of decimal degrees as the EXIF rational triple degrees,
		/// minutes, seconds. For 48.1234 it writes "48/1,", then 0.1234×60 = 7.404 gives "7/1,",
		/// then 0.404×60000 ≈ 24240 gives "24240/1000,". The /1000 denominator keeps seconds to
		/// thousandths.
		/// </summary>
		private string Dec2Dms(double coord)
		{
			coord = coord > 0 ? coord : -coord;

			string sOut = string.Format("{0}/1,", (int)coord);
			coord = coord % 1 * 60;
			sOut += string.Format("{0}/1,", (int)coord);
			coord = coord % 1 * 60000;
			sOut += string.Format("{0}/1000,", (int)coord);
			return sOut;
		}
	}
}
