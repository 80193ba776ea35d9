namespace IXRITRA.Funktionen.Geokodierer
{
	/// <summary>
	/// Ein Treffer des Geokodierers
	/// </summary>
	public class GeokoderErgebnis
	{
		public string FormatierteAdresse { get; set; }
		public string Hausnummer { get; set; }
		public string Straße { get; set; }
		public string Ort { get; set; }
		public string Postleitzahl { get; set; }
		public string Ortsteil { get; set; }
		public string Bundesland { get; set; }
		public string Bezirk { get; set; }
		public string Kreis { get; set; }
		public GeokoderKoordinate Koordinate { get; set; }
	}

	/// <summary>
	/// Geographische Koordinate eines Treffers (WGS84, Grad)
	/// </summary>
	public class GeokoderKoordinate
	{
		public GeokoderKoordinate(float Breite, float Länge)
		{
			this.Breite = Breite;
			this.Länge = Länge;
		}

		public float Breite { get; }
		public float Länge { get; }
	}
}
