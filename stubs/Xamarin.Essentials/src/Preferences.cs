// Stand-in for Xamarin.Essentials Preferences, FileSystem and VersionTracking: preferences are kept in
// preferences.json in the data folder; the app's folders lie in the data folder too.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Xamarin.Essentials
{
	public static class Preferences
	{
		private static readonly object _sperre = new object();

		private static string Datei => Path.Combine(Android.Runtime.HostSchnittstelle.Datenordner, "preferences.json");

		private static Dictionary<string, string> Lesen()
		{
			if (!File.Exists(Datei))
				return new Dictionary<string, string>();
			return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Datei)) ?? new Dictionary<string, string>();
		}

		private static string Holen(string key)
		{
			lock (_sperre)
			{
				return Lesen().TryGetValue(key, out string wert) ? wert : null;
			}
		}

		private static void Setzen(string key, string value)
		{
			lock (_sperre)
			{
				var werte = Lesen();
				if (value == null)
					werte.Remove(key);
				else
					werte[key] = value;
				File.WriteAllText(Datei, JsonSerializer.Serialize(werte, new JsonSerializerOptions { WriteIndented = true }));
			}
		}

		public static string Get(string key, string defaultValue) => Holen(key) ?? defaultValue;

		public static bool Get(string key, bool defaultValue)
		{
			string wert = Holen(key);
			return wert == null ? defaultValue : bool.Parse(wert);
		}

		public static int Get(string key, int defaultValue)
		{
			string wert = Holen(key);
			return wert == null ? defaultValue : int.Parse(wert, CultureInfo.InvariantCulture);
		}

		public static DateTime Get(string key, DateTime defaultValue)
		{
			string wert = Holen(key);
			return wert == null ? defaultValue : DateTime.FromBinary(long.Parse(wert, CultureInfo.InvariantCulture));
		}

		public static void Set(string key, string value) => Setzen(key, value);

		public static void Set(string key, bool value) => Setzen(key, value.ToString());

		public static void Set(string key, int value) => Setzen(key, value.ToString(CultureInfo.InvariantCulture));

		public static void Set(string key, DateTime value) => Setzen(key, value.ToBinary().ToString(CultureInfo.InvariantCulture));
	}

	public static class FileSystem
	{
		public static string AppDataDirectory => Platform.AppContext.FilesDir.AbsolutePath;

		public static string CacheDirectory => Platform.AppContext.CacheDir.AbsolutePath;
	}

	public static class VersionTracking
	{
		private const string VersionsSchlüssel = "VersionTracking.Versions";
		private static readonly object _sperre = new object();
		private static bool? _erstesMal;

		public static void Track()
		{
			lock (_sperre)
			{
				if (_erstesMal.HasValue)
					return;
				var versionen = (Preferences.Get(VersionsSchlüssel, string.Empty))
					.Split('|', StringSplitOptions.RemoveEmptyEntries).ToList();
				_erstesMal = versionen.Count == 0;
				if (!versionen.Contains(CurrentVersion))
				{
					versionen.Add(CurrentVersion);
					Preferences.Set(VersionsSchlüssel, string.Join("|", versionen));
				}
			}
		}

		public static bool IsFirstLaunchEver
		{
			get
			{
				Track();
				return _erstesMal.Value;
			}
		}

		public static string CurrentVersion => AppInfo.VersionString;
	}
}
