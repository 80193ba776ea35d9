using System;
using System.Net.NetworkInformation;
using Serilog;
using IXRITRA.Logging;

namespace IXRITRA.Funktionen.Netzwerk
{
	/// <summary>
	/// Netzwerk
	/// </summary>
	public class Netzwerk
	{
		/// <summary>
		/// Denn einmal gestartet, ändert sich die VPN Verbindung nicht mehr..
		/// </summary>
		static int _IstVpnAktiv = 0;

		/// <summary>
		/// Gibt an, ob VPN konfiguriert ist
		/// </summary>
		/// <returns>VPN konfiguriert oder nicht</returns>
		public static bool IstVpnAktiv()
		{
			var logger = Log.Logger.ForContext<Netzwerk>();
			logger.TraceStart("IstVpnAktiv");

			try
			{
				// The result is cached for the process lifetime: 0 means not checked yet, 1 means
				// a PPP interface was up, and -1 means none was found or the check failed.
				if (_IstVpnAktiv == 0)
				{
					// -1 is set before probing, so a check with no network available is never
					// repeated.
					_IstVpnAktiv = -1;
					if (NetworkInterface.GetIsNetworkAvailable())
					{
						var interfaces = NetworkInterface.GetAllNetworkInterfaces();
						foreach (NetworkInterface ni in interfaces)
						{
							if (ni.OperationalStatus == OperationalStatus.Up)
							{
								// Only point-to-point interfaces count as VPN, so VPNs showing up
								// as other interface types report false.
								if ((ni.NetworkInterfaceType == NetworkInterfaceType.Ppp) && (ni.NetworkInterfaceType != NetworkInterfaceType.Loopback))
								{
									_IstVpnAktiv = 1;
									break;
								}

							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// A failed probe is cached as -1 and not retried.
				_IstVpnAktiv = -1;
				logger.Error(ex);
			}

			logger.Information($"IstVpnAktiv {_IstVpnAktiv}");

			return _IstVpnAktiv == 1 ? true : false;
		}

		/// <summary>
		/// gibt die externe Ip Adresse im String Format zurück
		/// z.b. 203.0.113.42
		/// </summary>
		/// <returns></returns>
		public static string GetPublicIpAddressV4()
		{
			using (var client = new System.Net.WebClient())
			{
				// This call blocks, and network errors reach the caller as WebException. The
				// service answers with the bare IPv4 address as text.
				string externalIp = client.DownloadString("https://api.ipify.org");
				return externalIp;
			}
		}

		/// <summary>
		/// gibt die externe Ip Adresse im String Format zurück
		/// z.b. 203.0.113.42 oder [2001:db8::42]
		/// </summary>
		/// <returns></returns>
		public static string GetPublicIpAddressV6V4()
		{
			using (var client = new System.Net.WebClient())
			{
				// Depending on connectivity, this service answers with either an IPv6 or an IPv4
				// address.
				string externalIp = client.DownloadString("https://api64.ipify.org");
				return externalIp;
			}
		}

	}
}
