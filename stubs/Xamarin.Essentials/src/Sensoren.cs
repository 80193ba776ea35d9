// Stand-in for Xamarin.Essentials Accelerometer, Compass, Geolocation, Geocoding and Location: the host
// has no sensors and no location fix, so the sensors report that the feature is missing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
	public class FeatureNotSupportedException : NotSupportedException
	{
		public FeatureNotSupportedException(string message) : base(message)
		{
		}
	}

	public class PermissionException : UnauthorizedAccessException
	{
		public PermissionException(string message) : base(message)
		{
		}
	}

	public enum SensorSpeed
	{
		Default = 0,
		UI = 1,
		Game = 2,
		Fastest = 3,
	}

	public readonly struct AccelerometerData
	{
		public AccelerometerData(float x, float y, float z)
		{
			Acceleration = new Vector3(x, y, z);
		}

		public Vector3 Acceleration { get; }
	}

	public class AccelerometerChangedEventArgs : EventArgs
	{
		public AccelerometerChangedEventArgs(AccelerometerData reading)
		{
			Reading = reading;
		}

		public AccelerometerData Reading { get; }
	}

	public static class Accelerometer
	{
		public static event EventHandler<AccelerometerChangedEventArgs> ReadingChanged;

		public static bool IsMonitoring => false;

		public static void Start(SensorSpeed sensorSpeed) => throw new FeatureNotSupportedException("Das Gerät hat keinen Beschleunigungssensor.");

		public static void Stop()
		{
		}
	}

	public readonly struct CompassData
	{
		public CompassData(double headingMagneticNorth)
		{
			HeadingMagneticNorth = headingMagneticNorth;
		}

		public double HeadingMagneticNorth { get; }
	}

	public class CompassChangedEventArgs : EventArgs
	{
		public CompassChangedEventArgs(CompassData reading)
		{
			Reading = reading;
		}

		public CompassData Reading { get; }
	}

	public static class Compass
	{
		public static event EventHandler<CompassChangedEventArgs> ReadingChanged;

		public static bool IsMonitoring => false;

		public static void Start(SensorSpeed sensorSpeed, bool applyLowPassFilter) => throw new FeatureNotSupportedException("Das Gerät hat keinen Kompass.");

		public static void Stop()
		{
		}
	}

	public class Location
	{
		public Location(double latitude, double longitude)
		{
			Latitude = latitude;
			Longitude = longitude;
			Timestamp = DateTimeOffset.UtcNow;
		}

		public Location(double latitude, double longitude, DateTimeOffset timestamp)
		{
			Latitude = latitude;
			Longitude = longitude;
			Timestamp = timestamp;
		}

		public Location(double latitude, double longitude, double altitude) : this(latitude, longitude)
		{
			Altitude = altitude;
		}

		public double Latitude { get; set; }

		public double Longitude { get; set; }

		public double? Altitude { get; set; }

		public double? Accuracy { get; set; }

		public double? Speed { get; set; }

		public double? Course { get; set; }

		public DateTimeOffset Timestamp { get; set; }

		public override string ToString() => $"Latitude: {Latitude}, Longitude: {Longitude}, Altitude: {Altitude}, Timestamp: {Timestamp}";
	}

	public enum GeolocationAccuracy
	{
		Default = 0,
		Lowest = 1,
		Low = 2,
		Medium = 3,
		High = 4,
		Best = 5,
	}

	public class GeolocationRequest
	{
		public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
		{
			DesiredAccuracy = accuracy;
			Timeout = timeout;
		}

		public GeolocationAccuracy DesiredAccuracy { get; set; }

		public TimeSpan Timeout { get; set; }
	}

	public static class Geolocation
	{
		/// <summary>No fix was ever taken on the host.</summary>
		public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult<Location>(null);

		public static Task<Location> GetLocationAsync(GeolocationRequest request) =>
			Task.FromException<Location>(new FeatureNotSupportedException("Das Gerät hat keinen Ortungsdienst."));
	}

	public class Placemark
	{
		public string AdminArea { get; set; }
	}

	public static class Geocoding
	{
		/// <summary>No geocoder service on the host: no places are found.</summary>
		public static Task<IEnumerable<Placemark>> GetPlacemarksAsync(Location location) =>
			Task.FromResult(Enumerable.Empty<Placemark>());
	}
}
