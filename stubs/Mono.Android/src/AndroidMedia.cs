// Stand-in for Android.Media.ExifInterface of Mono.Android: reads the orientation from a JPEG's Exif
// segment; SaveAttributes writes an Exif segment with the orientation and the GPS position set
// (it replaces the old Exif segment, other tags are not carried over).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Android.Media
{
	public class ExifInterface : Java.Lang.Object
	{
		public const string TagOrientation = "Orientation";
		public const string TagGpsLatitude = "GPSLatitude";
		public const string TagGpsLongitude = "GPSLongitude";
		public const string TagGpsLatitudeRef = "GPSLatitudeRef";
		public const string TagGpsLongitudeRef = "GPSLongitudeRef";

		private readonly string _pfad;
		private readonly Dictionary<string, string> _werte = new Dictionary<string, string>();

		public ExifInterface(Stream inputStream)
		{
			var ms = new MemoryStream();
			inputStream.CopyTo(ms);
			Lesen(ms.ToArray());
		}

		public ExifInterface(string filename)
		{
			_pfad = filename;
			Lesen(File.ReadAllBytes(filename));
		}

		public string GetAttribute(string tag) => _werte.TryGetValue(tag, out string wert) ? wert : null;

		public void SetAttribute(string tag, string value) => _werte[tag] = value;

		/// <summary>Returns the start of the Exif segment's data (after its length) and its length, or -1.</summary>
		private static int ExifSegment(byte[] jpeg, out int länge)
		{
			länge = 0;
			int pos = 2;
			while (pos + 4 <= jpeg.Length && jpeg[pos] == 0xFF)
			{
				byte marker = jpeg[pos + 1];
				int segLänge = (jpeg[pos + 2] << 8) | jpeg[pos + 3];
				if (marker == 0xE1 && pos + 10 <= jpeg.Length && Encoding.ASCII.GetString(jpeg, pos + 4, 4) == "Exif")
				{
					länge = segLänge;
					return pos;
				}
				if (marker == 0xDA)
					break;
				pos += 2 + segLänge;
			}
			return -1;
		}

		private void Lesen(byte[] jpeg)
		{
			int segment = ExifSegment(jpeg, out _);
			if (segment < 0)
				return;
			int tiff = segment + 10;
			bool intel = jpeg[tiff] == (byte)'I';
			int U16(int p) => intel ? jpeg[p] | (jpeg[p + 1] << 8) : (jpeg[p] << 8) | jpeg[p + 1];
			int U32(int p) => intel ? U16(p) | (U16(p + 2) << 16) : (U16(p) << 16) | U16(p + 2);
			int ifd = tiff + U32(tiff + 4);
			int anzahl = U16(ifd);
			for (int i = 0; i < anzahl; i++)
			{
				int eintrag = ifd + 2 + 12 * i;
				if (U16(eintrag) == 0x0112)
					_werte[TagOrientation] = U16(eintrag + 8).ToString();
			}
		}

		/// <summary>Writes the file anew with an Exif segment of the orientation and GPS values.</summary>
		public void SaveAttributes()
		{
			byte[] jpeg = File.ReadAllBytes(_pfad);
			int segment = ExifSegment(jpeg, out int länge);
			byte[] rest = segment < 0 ? jpeg.Skip(2).ToArray() : jpeg.Take(segment).Skip(2).Concat(jpeg.Skip(segment + 2 + länge)).ToArray();
			byte[] tiff = Tiff();
			using (var ms = new MemoryStream())
			{
				ms.Write(new byte[] { 0xFF, 0xD8, 0xFF, 0xE1 });
				int segLänge = 2 + 6 + tiff.Length;
				ms.WriteByte((byte)(segLänge >> 8));
				ms.WriteByte((byte)segLänge);
				ms.Write(Encoding.ASCII.GetBytes("Exif\0\0"));
				ms.Write(tiff);
				ms.Write(rest);
				File.WriteAllBytes(_pfad, ms.ToArray());
			}
		}

		private byte[] Tiff()
		{
			var ifd0 = new List<(int tag, int typ, int anzahl, byte[] daten)>();
			var gps = new List<(int tag, int typ, int anzahl, byte[] daten)>();
			if (_werte.TryGetValue(TagOrientation, out string o))
				ifd0.Add((0x0112, 3, 1, BitConverter.GetBytes((ushort)int.Parse(o))));
			void Ref(int tag, string name)
			{
				if (_werte.TryGetValue(name, out string wert))
					gps.Add((tag, 2, 2, Encoding.ASCII.GetBytes(wert.Substring(0, 1) + "\0")));
			}
			void Rational(int tag, string name)
			{
				if (!_werte.TryGetValue(name, out string wert))
					return;
				var teile = wert.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(t => t.Split('/')).ToList();
				byte[] daten = teile.SelectMany(t => BitConverter.GetBytes(uint.Parse(t[0])).Concat(BitConverter.GetBytes(uint.Parse(t[1])))).ToArray();
				gps.Add((tag, 5, teile.Count, daten));
			}
			Ref(0x0001, TagGpsLatitudeRef);
			Rational(0x0002, TagGpsLatitude);
			Ref(0x0003, TagGpsLongitudeRef);
			Rational(0x0004, TagGpsLongitude);
			if (gps.Count > 0)
				ifd0.Add((0x8825, 4, 1, new byte[4]));

			using (var ms = new MemoryStream())
			using (var w = new BinaryWriter(ms))
			{
				w.Write(Encoding.ASCII.GetBytes("II"));
				w.Write((ushort)42);
				w.Write(8u);
				int ifd0Ende = 8 + 2 + 12 * ifd0.Count + 4;
				int gpsStart = ifd0Ende;
				int gpsEnde = gpsStart + 2 + 12 * gps.Count + 4;
				// IFD0, its GPS pointer points behind it
				Schreiben(w, ifd0, ifd0Ende, gpsStart);
				if (gps.Count > 0)
					Schreiben(w, gps, gpsEnde, 0);
				return ms.ToArray();
			}
		}

		/// <summary>Writes one IFD; values over 4 bytes follow it from datenStart on.</summary>
		private static void Schreiben(BinaryWriter w, List<(int tag, int typ, int anzahl, byte[] daten)> einträge, int datenStart, int gpsStart)
		{
			w.Write((ushort)einträge.Count);
			int versatz = datenStart;
			var daten = new List<byte[]>();
			foreach (var e in einträge)
			{
				w.Write((ushort)e.tag);
				w.Write((ushort)e.typ);
				w.Write((uint)e.anzahl);
				if (e.tag == 0x8825)
					w.Write((uint)gpsStart);
				else if (e.daten.Length <= 4)
					w.Write(e.daten.Concat(new byte[4 - e.daten.Length]).ToArray());
				else
				{
					w.Write((uint)versatz);
					versatz += e.daten.Length;
					daten.Add(e.daten);
				}
			}
			w.Write(0u);
			foreach (byte[] d in daten)
				w.Write(d);
		}

		protected override void Dispose(bool disposing)
		{
		}
	}
}
