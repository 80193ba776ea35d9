/*
 * Plain position record filled from a Xamarin.Essentials Location. Missing optional values
 * (accuracy, speed, course, altitude) become 0, and AltitudeAccuracy is never set by the Location
 * constructor.
 */
using System;
using Xamarin.Essentials;

namespace IXRITRA.XF.Funktionen.Geolocation
{
	public class GsPosition
	{
		public GsPosition()
		{ }

		public GsPosition(Location loc)
		{
			Latitude = loc.Latitude;
			Longitude = loc.Longitude;
			Accuracy = loc.Accuracy.GetValueOrDefault();
			Timestamp = loc.Timestamp;
			Speed = loc.Speed.GetValueOrDefault();
			// Heading takes the Location's Course value.
			Heading = loc.Course.GetValueOrDefault();
			Altitude = loc.Altitude.GetValueOrDefault();
		}

		public DateTimeOffset Timestamp { get; set; }

		public double Latitude { get; set; }

		public double Longitude { get; set; }

		public double Altitude { get; set; }

		public double Accuracy { get; set; }

		public double AltitudeAccuracy { get; set; }

		public double Heading { get; set; }

		public double Speed { get; set; }
	}
}
