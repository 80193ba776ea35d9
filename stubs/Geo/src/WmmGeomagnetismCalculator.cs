// Stands in for the Geo package (not served): CoordinateZ and Geomagnetism.WmmGeomagnetismCalculator.TryCalculate
// as 006 Kompass calls them. The World Magnetic Model's coefficient tables would outgrow their one caller, so the
// declination comes from the centred dipole: the bearing of the great circle towards the geomagnetic north pole
// (80.8° N, 72.7° W). It is a few degrees off the full model and does not change with the date.
using System;

namespace Geo
{
	public class CoordinateZ
	{
		/// <summary>The height does not change the dipole's declination.</summary>
		public CoordinateZ(double latitude, double longitude, double z)
		{
			Latitude = latitude;
			Longitude = longitude;
		}

		public double Latitude { get; }
		public double Longitude { get; }
	}
}

namespace Geo.Geomagnetism
{
	public class GeomagnetismResult
	{
		public double Declination { get; set; }
	}

	public class WmmGeomagnetismCalculator
	{
		const double PolBreite = 80.8, PolLänge = -72.7;

		public GeomagnetismResult TryCalculate(CoordinateZ koordinate, DateTime datum)
		{
			double f1 = koordinate.Latitude * Math.PI / 180, f2 = PolBreite * Math.PI / 180;
			double dl = (PolLänge - koordinate.Longitude) * Math.PI / 180;
			double richtung = Math.Atan2(Math.Sin(dl) * Math.Cos(f2), Math.Cos(f1) * Math.Sin(f2) - Math.Sin(f1) * Math.Cos(f2) * Math.Cos(dl));
			return new GeomagnetismResult { Declination = richtung * 180 / Math.PI };
		}
	}
}
