// Stand-in for Xamarin.Essentials Connectivity and Permissions: the network state is this machine's;
// every permission counts as granted.
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
	public enum NetworkAccess
	{
		Unknown = 0,
		None = 1,
		Local = 2,
		ConstrainedInternet = 3,
		Internet = 4,
	}

	public enum ConnectionProfile
	{
		Unknown = 0,
		Bluetooth = 1,
		Cellular = 2,
		Ethernet = 3,
		WiFi = 4,
	}

	public static class Connectivity
	{
		private static IEnumerable<NetworkInterface> AktiveSchnittstellen =>
			NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up
				&& n.NetworkInterfaceType != NetworkInterfaceType.Loopback);

		/// <summary>Internet when an interface is up with a gateway, Local when one is up, else None.</summary>
		public static NetworkAccess NetworkAccess
		{
			get
			{
				var aktive = AktiveSchnittstellen.ToList();
				if (aktive.Count == 0)
					return NetworkAccess.None;
				if (aktive.Any(n => n.GetIPProperties().GatewayAddresses.Count > 0))
					return NetworkAccess.Internet;
				return NetworkAccess.Local;
			}
		}

		/// <summary>The machine's network counts as the phone's Wi-Fi.</summary>
		public static IEnumerable<ConnectionProfile> ConnectionProfiles =>
			AktiveSchnittstellen.Any() ? new[] { ConnectionProfile.WiFi } : new ConnectionProfile[0];
	}

	public enum PermissionStatus
	{
		Unknown = 0,
		Denied = 1,
		Disabled = 2,
		Granted = 3,
		Restricted = 4,
	}

	public static class Permissions
	{
		public abstract class BasePermission
		{
			public virtual Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(PermissionStatus.Granted);

			public virtual Task<PermissionStatus> RequestAsync() => Task.FromResult(PermissionStatus.Granted);
		}

		public class LocationWhenInUse : BasePermission
		{
		}

		public class Photos : BasePermission
		{
		}

		public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
			=> new TPermission().CheckStatusAsync();

		public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
			=> new TPermission().RequestAsync();
	}
}
