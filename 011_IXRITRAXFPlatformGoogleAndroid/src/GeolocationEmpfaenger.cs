using System;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Runtime;
using IXRITRA.XF.Funktionen.Geolocation;
using IXRITRA.XF.Funktionen.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(IXRITRA.XF.Platform.GoogleAndroid.GeolocationEmpfaenger))]

namespace IXRITRA.XF.Platform.GoogleAndroid
{
	/// <summary>
	/// Position feed of the phone's GPS: each fix of the location manager goes to GsGeolocation.
	/// </summary>
	public class GeolocationEmpfaenger : Java.Lang.Object, IGeolocationEmpfänger, ILocationListener
	{
		private GsGeolocation _geolocation;
		private LocationManager _locationManager;

		public void Start(GsGeolocation geolocation)
		{
			_geolocation = geolocation;
			_locationManager = (LocationManager)Android.App.Application.Context.GetSystemService(Context.LocationService);
			_locationManager.RequestLocationUpdates(LocationManager.GpsProvider, 1000, 0, this);
		}

		public void Stop()
		{
			_locationManager?.RemoveUpdates(this);
			_geolocation = null;
		}

		public void OnLocationChanged(Location location)
		{
			_geolocation?.UpdateaPosition(new GsPosition
			{
				Latitude = location.Latitude,
				Longitude = location.Longitude,
				Altitude = location.Altitude,
				Accuracy = location.Accuracy,
				Speed = location.Speed,
				Heading = location.Bearing,
				Timestamp = DateTimeOffset.FromUnixTimeMilliseconds(location.Time),
			});
		}

		public void OnProviderDisabled(string provider)
		{
		}

		public void OnProviderEnabled(string provider)
		{
		}

		public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
		{
		}
	}
}
