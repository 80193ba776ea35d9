using System;

namespace IXRITRA.Funktionen.Boris
{
	/// <summary>
	/// Ein Bodenrichtwert mit Stand, Lage und Nutzung
	/// </summary>
	public class BRWErgebnis
	{
		public DateTime Stand { get; set; }
		public string Adresse { get; set; }
		public decimal Bodenrichtwert { get; set; }
		public string Nutzungsart { get; set; }
		public string Nutzungsart2 { get; set; }
		public string Entwicklungszustand { get; set; }
		public string Geschosszahl { get; set; }
		public decimal GFZ { get; set; }
		public decimal GRZ { get; set; }
	}

	/// <summary>
	/// Antwort der Abfrage, ob Richtwerte vorhanden sind, bei Flurstücken mit den Flurstücksdaten
	/// </summary>
	public class ExistAntwort
	{
		public bool exists { get; set; }
		public string kennzeichen { get; set; }
		public string gemarkung { get; set; }
		public int gemarkungsnummer { get; set; }
		public int flur { get; set; }
		public int nenner { get; set; }
		public int zaehler { get; set; }
		public PointD coordinates { get; set; }
	}

	/// <summary>
	/// Punkt mit Dezimalkoordinaten (Hochwert, Rechtswert)
	/// </summary>
	public class PointD
	{
		public PointD(decimal X, decimal Y)
		{
			this.X = X;
			this.Y = Y;
		}

		public decimal X { get; }
		public decimal Y { get; }
	}
}
