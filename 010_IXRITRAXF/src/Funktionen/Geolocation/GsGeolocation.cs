/*
 * Starts and stops continuous position updates through a platform IGeolocationEmpfänger after
 * checking location-when-in-use permission. The receiver gets this object in Start so it can
 * report through UpdateaPosition, which stores the position and raises PositionChanged. Dispose
 * simply stops the receiver.
 */
using System;

using System.Threading.Tasks;

using Xamarin.Essentials;

using Serilog;
using IXRITRA.Logging;
using IXRITRA.XF.Funktionen.Interfaces;
using Xamarin.Forms;


namespace IXRITRA.XF.Funktionen.Geolocation
{
	public class GsGeolocation : IDisposable
	{
		public event EventHandler<GsPositionEventArgs> PositionChanged;

		public GsPosition Position { get; private set; }

		public void UpdateaPosition(GsPosition pos)
		{
			Position = pos;
			// The event arguments are built only when there are subscribers; in that case a null
			// pos throws ArgumentNullException after Position has already been set.
			PositionChanged?.Invoke(this, new GsPositionEventArgs(pos));
		}

		public async Task<PermissionStatus> StartAsync()
		{
			ILogger Logger = Log.Logger.ForContext<GsGeolocation>();
			Logger.TraceStart("StartAsync");

			try
			{
				PermissionStatus status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

				// The preference flag makes the permission prompt appear at most once; later
				// Denied results are returned without asking again.
				if (status == PermissionStatus.Denied && Preferences.Get("GPSAbgefragt", false) == false)
				{
					status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
					Preferences.Set("GPSAbgefragt", true);
				}
				Logger.Debug($"Permissions.LocationWhenInUse={status}");

				if (status == PermissionStatus.Granted)
				{
					DependencyService.Get<IGeolocationEmpfänger>().Start(this);
				}
				return status;
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "GsGeolocation StartAsync");
			}
			// Reached only after an exception; the receiver is not started in that case.
			return PermissionStatus.Unknown;
		}

		public void Stop()
		{
			DependencyService.Get<IGeolocationEmpfänger>().Stop();
		}

		public void Dispose()
		{
			Stop();
		}

		public class GsPositionEventArgs : EventArgs
		{
			public GsPositionEventArgs(GsPosition position)
			{
				if (position == null)
					throw new ArgumentNullException("position");

				Position = position;
			}

			public GsPosition Position { get; private set; }
		}
	}
}
