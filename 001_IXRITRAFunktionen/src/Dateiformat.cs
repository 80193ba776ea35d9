using System;
using System.Text;

namespace IXRITRA.Funktionen
{
	/// <summary>
	/// Erkennt Dateiformate an ihren ersten Bytes
	/// </summary>
	public static class Dateiformat
	{
		/// <summary>
		/// ZIP: "PK" 03 04 (Einträge) oder "PK" 05 06 (leeres Archiv)
		/// </summary>
		public static bool IstZIP(ref byte[] b)
		{
			return b != null && b.Length >= 4 && b[0] == 0x50 && b[1] == 0x4B
				&& ((b[2] == 3 && b[3] == 4) || (b[2] == 5 && b[3] == 6));
		}

		private static readonly byte[] LiteDbKennung = Encoding.ASCII.GetBytes("** This is a LiteDB file **");

		/// <summary>
		/// LiteDB: Kennung im Kopf der ersten Seite (ab Byte 32 bei Version 5, ab Byte 25 bei Version 4)
		/// </summary>
		public static bool IstLiteDB(ref byte[] b)
		{
			return Enthält(b, 32) || Enthält(b, 25);
		}

		private static bool Enthält(byte[] b, int Offset)
		{
			if (b == null || b.Length < Offset + LiteDbKennung.Length) return false;
			return b.AsSpan(Offset, LiteDbKennung.Length).SequenceEqual(LiteDbKennung);
		}
	}
}
