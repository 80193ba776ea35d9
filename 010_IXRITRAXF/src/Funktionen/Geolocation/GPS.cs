/*
 * Static helpers that ask the platform ISystem service about GPS state and obtain a position. The
 * lookup tries a fresh fix within a timeout, 30 seconds by default, and falls back to the last
 * known location when that returns null.
 */
using IXRITRA.Logging;

using Serilog;

using System;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;

using IXRITRA.XF.Funktionen.Interfaces;

namespace IXRITRA.XF.Funktionen.Geolocation
{
	public class GPS
	{
		public static bool IstGPSAktiv()
		{
			return DependencyService.Get<ISystem>().IsGPSEnabled();
		}

		public static bool GpsEinstellungsFensterZeigen()
		{
			return DependencyService.Get<ISystem>().GpsEinstellungsFensterZeigen();
		}

		public static async Task<GsPosition> TryGetBestGPSLocation(GeolocationAccuracy accuracy)
		{
			return await TryGetBestGPSLocation(accuracy, new TimeSpan(0, 0, 30));
		}

		public static async Task<GsPosition> TryGetBestGPSLocation(GeolocationAccuracy accuracy, TimeSpan timeout)
		{
			ILogger Logger = Log.Logger.ForContext<GPS>();
			Logger.TraceStart("TryGetBestGPSLocation");

			try
			{
				Location location = await Xamarin.Essentials.Geolocation.GetLocationAsync(
					new GeolocationRequest(accuracy, timeout));

				if (location == null)
				{
					Logger.Verbose("GetLastKnownLocationAsync");
					// Reached only when the fresh request returned null rather than throwing.
					location = await Xamarin.Essentials.Geolocation.GetLastKnownLocationAsync();
				}

				if (location != null)
				{
					Logger.Debug("location= " + location.ToString());
				}
				else
				{
					Logger.Debug("location=NULL");
				}

				return new GsPosition(location);
			}
			catch (Exception ex)
			{
				// Any exception from the lookups is logged, and the method returns null instead of
				// throwing.
				Logger.Error(ex, "TryGetBestGPSLocation");
			}
			return null;
		}
	}
}
