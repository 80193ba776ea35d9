// Stand-in for Android.Content of Mono.Android: the context (package name, folders in the data folder,
// system services), intents and content resolution of file:// and content:// links on this machine.
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.Content
{
	public class Context : Java.Lang.Object
	{
		public const string NotificationService = "notification";
		public const string WifiService = "wifi";
		public const string LocationService = "location";
		public const string ConnectivityService = "connectivity";
		public const string BluetoothService = "bluetooth";

		public virtual string PackageName => "de.ixritra.norbetialt";

		public virtual Context ApplicationContext => Android.App.Application.Context;

		public ContentResolver ContentResolver { get; } = new ContentResolver();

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
	}
}
