// Stand-in for Android.Content, Android.Content.PM and Android.Content.Res of Mono.Android: the context
// (package name, folders in the data folder, system services, broadcasts), package manager and resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Android.Content
{
	public class Context : Java.Lang.Object
	{
		public const string NotificationService = "notification";
		public const string WifiService = "wifi";
		public const string LocationService = "location";
		public const string ConnectivityService = "connectivity";
		public const string BluetoothService = "bluetooth";

		private static readonly Dictionary<string, Java.Lang.Object> _dienste = new Dictionary<string, Java.Lang.Object>
		{
			{ NotificationService, new Android.App.NotificationManager() },
			{ WifiService, new Android.Net.Wifi.WifiManager() },
			{ LocationService, new Android.Locations.LocationManager() },
			{ ConnectivityService, new Android.Net.ConnectivityManager() },
			{ BluetoothService, new Android.Bluetooth.BluetoothManager() },
		};

		private static readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> _empfänger = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();

		private Android.Content.Res.Resources _resources;

		public virtual string PackageName => "de.ixritra.norbetialt";

		public virtual Context ApplicationContext => Android.App.Application.Context;

		public ContentResolver ContentResolver { get; } = new ContentResolver();

		public Android.Content.PM.PackageManager PackageManager { get; } = new Android.Content.PM.PackageManager();

		public virtual Android.Content.Res.Resources Resources => _resources ??= new Android.Content.Res.Resources();

		public Java.IO.File FilesDir => new Java.IO.File(Android.Runtime.HostSchnittstelle.Unterordner("files"));

		public Java.IO.File CacheDir => new Java.IO.File(Android.Runtime.HostSchnittstelle.Unterordner("cache"));

		/// <summary>The app's private folder on the shared storage: the data folder's "extern" folder.</summary>
		public Java.IO.File GetExternalFilesDir(string type)
		{
			string ordner = Android.Runtime.HostSchnittstelle.Unterordner("extern");
			if (!string.IsNullOrEmpty(type))
			{
				ordner = Path.Combine(ordner, type);
				Directory.CreateDirectory(ordner);
			}
			return new Java.IO.File(ordner);
		}

		public Java.IO.File[] GetExternalCacheDirs()
		{
			return new[] { new Java.IO.File(Android.Runtime.HostSchnittstelle.Unterordner("extern-cache")) };
		}

		/// <summary>The system services of the phone the host plays (one of each per process).</summary>
		public Java.Lang.Object GetSystemService(string name) => _dienste.TryGetValue(name, out var dienst) ? dienst : null;

		public Context CreateConfigurationContext(Android.Content.Res.Configuration overrideConfiguration) => new Context();

		public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
		{
			lock (_empfänger)
				_empfänger.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
			return null;
		}

		public void UnregisterReceiver(BroadcastReceiver receiver)
		{
			lock (_empfänger)
				_empfänger.RemoveAll(e => e.Key == receiver);
		}

		public void SendBroadcast(Intent intent)
		{
			List<BroadcastReceiver> ziele;
			lock (_empfänger)
				ziele = _empfänger.Where(e => e.Value.Action == intent.Action).Select(e => e.Key).Distinct().ToList();
			foreach (var empfänger in ziele)
				Android.Runtime.HostSchnittstelle.AufUiThread(() => empfänger.OnReceive(this, intent));
		}

		/// <summary>
		/// No other app runs on the host: the started activity is shown on the text screen. The all-files access
		/// settings page pauses the app, grants the access and returns to the app (resume).
		/// </summary>
		public void StartActivity(Intent intent)
		{
			Android.Runtime.HostSchnittstelle.Melden("Startet: " + intent.Action + (intent.Data != null ? " " + intent.Data : string.Empty));
			if (intent.Action == Android.Provider.Settings.ActionManageAppAllFilesAccessPermission && this is Android.App.Activity activity)
				new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() =>
				{
					activity.PerformPause();
					Android.Runtime.HostSchnittstelle.AlleDateienZugriff = true;
					activity.PerformResume();
				});
		}
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class BroadcastReceiverAttribute : Attribute
	{
		public bool Exported { get; set; }
	}

	public class IntentFilter : Java.Lang.Object
	{
		public IntentFilter(string action)
		{
			Action = action;
		}

		public string Action { get; }
	}
}

namespace Android.Content.PM
{
	public enum Permission
	{
		Denied = -1,
		Granted = 0,
	}

	[Flags]
	public enum ConfigChanges
	{
		Orientation = 0x80,
		ScreenSize = 0x400,
	}

	public enum LaunchMode
	{
		Multiple = 0,
		SingleTop = 1,
	}

	public enum ScreenOrientation
	{
		Unspecified = -1,
		Portrait = 1,
	}

	public class PackageManager : Java.Lang.Object
	{
		/// <summary>No other app is installed on the host.</summary>
		public Intent GetLaunchIntentForPackage(string packageName) => null;

		/// <summary>The host cannot install app packages.</summary>
		public bool CanRequestPackageInstalls() => false;

		/// <summary>Installed by hand, not from a store.</summary>
		public string GetInstallerPackageName(string packageName) => null;
	}
}

namespace Android.Content.Res
{
	public class Configuration : Java.Lang.Object
	{
	}

	public class Resources : Java.Lang.Object
	{
		public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

		public void UpdateConfiguration(Configuration config, Android.Util.DisplayMetrics metrics)
		{
		}
	}
}

namespace Android.Util
{
	/// <summary>The phone screen the host plays: 1080 x 2400 pixels at 420 dpi.</summary>
	public class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels => 1080;

		public int HeightPixels => 2400;

		public float Density => 2.625f;
	}
}
