// Stand-in for Xamarin.Essentials (Platform, AppInfo, DeviceInfo, DeviceDisplay): the Android side of the
// package as the app calls it, answered for the host machine, which plays an Android 13 phone.
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.Essentials
{
	public static class Platform
	{
		public static Activity CurrentActivity { get; private set; }

		public static Context AppContext => Application.Context;

		public static void Init(Activity activity, Bundle bundle)
		{
			CurrentActivity = activity;
		}

		/// <summary>Permissions are granted at once here, so no request waits for a result.</summary>
		public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
		{
		}
	}

	public static class AppInfo
	{
		public static string PackageName => Platform.AppContext.PackageName;

		public static string Name => "NorbeTia";

		public static string VersionString => Version.ToString(3);

		public static Version Version => new Version(1, 0, 0);

		public static string BuildString => "1";
	}

	public readonly struct DevicePlatform : IEquatable<DevicePlatform>
	{
		private readonly string _name;

		private DevicePlatform(string name)
		{
			_name = name;
		}

		public static DevicePlatform Android { get; } = new DevicePlatform("Android");

		public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");

		public bool Equals(DevicePlatform other) => string.Equals(_name, other._name);

		public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);

		public override int GetHashCode() => _name == null ? 0 : _name.GetHashCode();

		public override string ToString() => _name ?? string.Empty;

		public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);

		public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
	}

	public readonly struct DeviceIdiom : IEquatable<DeviceIdiom>
	{
		private readonly string _name;

		private DeviceIdiom(string name)
		{
			_name = name;
		}

		public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");

		public static DeviceIdiom Tablet { get; } = new DeviceIdiom("Tablet");

		public static DeviceIdiom Desktop { get; } = new DeviceIdiom("Desktop");

		public bool Equals(DeviceIdiom other) => string.Equals(_name, other._name);

		public override bool Equals(object obj) => obj is DeviceIdiom other && Equals(other);

		public override int GetHashCode() => _name == null ? 0 : _name.GetHashCode();

		public override string ToString() => _name ?? string.Empty;

		public static bool operator ==(DeviceIdiom left, DeviceIdiom right) => left.Equals(right);

		public static bool operator !=(DeviceIdiom left, DeviceIdiom right) => !left.Equals(right);
	}

	public enum DeviceType
	{
		Unknown = 0,
		Physical = 1,
		Virtual = 2,
	}

	public static class DeviceInfo
	{
		public static string Model => Build.Model;

		public static string Manufacturer => Build.Manufacturer;

		public static string Name => System.Environment.MachineName;

		public static string VersionString => Build.VERSION.Release;

		public static Version Version => new Version(int.Parse(VersionString), 0);

		public static DevicePlatform Platform => DevicePlatform.Android;

		public static DeviceIdiom Idiom => DeviceIdiom.Phone;

		public static DeviceType DeviceType => DeviceType.Physical;
	}

	public readonly struct DisplayInfo
	{
		public DisplayInfo(double width, double height, double density)
		{
			Width = width;
			Height = height;
			Density = density;
		}

		public double Width { get; }

		public double Height { get; }

		public double Density { get; }
	}

	public static class DeviceDisplay
	{
		/// <summary>A phone screen in portrait: 1080 x 2400 pixels at 420 dpi.</summary>
		public static DisplayInfo MainDisplayInfo => new DisplayInfo(1080, 2400, 2.625);

		public static bool KeepScreenOn { get; set; }
	}
}
