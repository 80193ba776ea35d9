// Stand-in for Android.Locations of Mono.Android. The phone's GNSS chip is a TCP source of NMEA lines:
// the data folder's file "gnss.txt" names it as 127.0.0.1:port. An NMEA listener gets each line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Android.OS;

namespace Android.Locations
{
	public enum Availability
	{
		OutOfService = 0,
		TemporarilyUnavailable = 1,
		Available = 2,
	}

	public class Location : Java.Lang.Object
	{
		public double Latitude { get; set; }

		public double Longitude { get; set; }

		public double Altitude { get; set; }

		public float Accuracy { get; set; }

		public float Speed { get; set; }

		public float Bearing { get; set; }

		/// <summary>UTC time of the fix in milliseconds since 1970.</summary>
		public long Time { get; set; }
	}

	public interface ILocationListener
	{
		void OnLocationChanged(Location location);

		void OnProviderDisabled(string provider);

		void OnProviderEnabled(string provider);

		void OnStatusChanged(string provider, [Android.Runtime.GeneratedEnum] Availability status, Bundle extras);
	}

	public interface IOnNmeaMessageListener
	{
		void OnNmeaMessage(string message, long timestamp);
	}

	public class LocationManager : Java.Lang.Object
	{
		public const string GpsProvider = "gps";

		private readonly Dictionary<IOnNmeaMessageListener, CancellationTokenSource> _nmeaLeser = new Dictionary<IOnNmeaMessageListener, CancellationTokenSource>();
		private readonly List<ILocationListener> _ortsEmpfänger = new List<ILocationListener>();

		public static string GnssDatei => Path.Combine(Android.Runtime.HostSchnittstelle.Datenordner, "gnss.txt");

		public IReadOnlyCollection<IOnNmeaMessageListener> NmeaListener
		{
			get
			{
				lock (_nmeaLeser)
					return new List<IOnNmeaMessageListener>(_nmeaLeser.Keys);
			}
		}

		public bool IsProviderEnabled(string provider) => provider == GpsProvider && File.Exists(GnssDatei);

		/// <summary>Reads the NMEA lines of the TCP source in gnss.txt and hands each to the listener.</summary>
		public bool AddNmeaListener(IOnNmeaMessageListener listener)
		{
			var cts = new CancellationTokenSource();
			lock (_nmeaLeser)
			{
				if (_nmeaLeser.ContainsKey(listener))
					return true;
				_nmeaLeser.Add(listener, cts);
			}
			if (!File.Exists(GnssDatei))
				return true;
			string endpunkt = File.ReadAllText(GnssDatei).Trim();
			Task.Run(() => LesenAsync(endpunkt, listener, cts.Token));
			return true;
		}

		public void RemoveNmeaListener(IOnNmeaMessageListener listener)
		{
			lock (_nmeaLeser)
			{
				if (_nmeaLeser.TryGetValue(listener, out var cts))
				{
					cts.Cancel();
					_nmeaLeser.Remove(listener);
				}
			}
		}

		private static async Task LesenAsync(string endpunkt, IOnNmeaMessageListener listener, CancellationToken token)
		{
			int doppelpunkt = endpunkt.LastIndexOf(':');
			try
			{
				using (var client = new TcpClient())
				{
					await client.ConnectAsync(endpunkt.Substring(0, doppelpunkt), int.Parse(endpunkt.Substring(doppelpunkt + 1)), token);
					using (var leser = new StreamReader(client.GetStream()))
					{
						string zeile;
						while (!token.IsCancellationRequested && (zeile = await leser.ReadLineAsync(token)) != null)
						{
							if (!token.IsCancellationRequested)
								listener.OnNmeaMessage(zeile, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
						}
					}
				}
			}
			catch (Exception) when (token.IsCancellationRequested)
			{
			}
			catch (Exception ex)
			{
				Android.Runtime.HostSchnittstelle.Melden("GNSS-Quelle " + endpunkt + ": " + ex.Message);
			}
		}

		public void RequestLocationUpdates(string provider, long minTimeMs, float minDistanceM, ILocationListener listener)
		{
			lock (_ortsEmpfänger)
				_ortsEmpfänger.Add(listener);
		}

		public void RemoveUpdates(ILocationListener listener)
		{
			lock (_ortsEmpfänger)
				_ortsEmpfänger.Remove(listener);
		}
	}
}
