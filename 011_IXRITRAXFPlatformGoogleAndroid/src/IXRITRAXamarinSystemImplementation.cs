/*
 * Implements the platform interfaces ISystem, IDownloader and IAllFilesAccessPermission for
 * Android, and the assembly attribute registers the class with the Xamarin.Forms DependencyService
 * so shared code can resolve it. Most methods act on Xamarin.Essentials.Platform.CurrentActivity,
 * so they need a running activity; a few use Application.Context instead. Settings screens and
 * other apps are opened by building intents and starting them from that activity. Shared state is
 * small: two lazily cached flags, the static field through which speech recognition results
 * arrive, and the download progress event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Locations;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Widget;
using Android.Net.Wifi;
using static IXRITRA.Logging.SerilogExtension;
using IXRITRA.XF.Funktionen;
using IXRITRA.XF.Funktionen.Interfaces;
using static IXRITRA.XF.Funktionen.Netzwerk;
using Xamarin.Forms;
using Xamarin.Essentials;
using Application = Android.App.Application;
using File = Java.IO.File;
using HttpClientHandler = System.Net.Http.HttpClientHandler;
using Uri = Android.Net.Uri;
using Android.Views;
using AndroidX.Core.App;

[assembly: Dependency(typeof(IXRITRA.XF.Platform.GoogleAndroid.IXRITRAXamarinSystemImplementation))]

namespace IXRITRA.XF.Platform.GoogleAndroid
{
	public class IXRITRAXamarinSystemImplementation : ISystem, IDownloader, IAllFilesAccessPermission
	{
		/// <summary>
		/// Receives the recognized text for SpracheZuText. That method clears it to null and then
		/// waits until it holds a non-null value, so whatever writes here must store a string, even
		/// an empty one, to end the wait.
		/// </summary>
		internal static string SpracheZuTextRückgabe;

		private bool? _IsGsMainActivity = null;
		private bool IsGsMainActivity
		{
			get
			{
				// The result is cached, including a failed check: the first access with a
				// non-matching activity stores false and throws, and later accesses return false
				// without throwing.
				if (!_IsGsMainActivity.HasValue)
				{
					// IsAssignableFrom is true when the current activity's type is
					// IxritraMainActivity or derives from it.
					_IsGsMainActivity = typeof(IxritraMainActivity).IsAssignableFrom(Xamarin.Essentials.Platform.CurrentActivity.GetType());
					if (_IsGsMainActivity.HasValue && _IsGsMainActivity.Value == false)
					{
						throw new Exception("Ein Aufruf benötigt Komponenten der gsMainActivity. Bitte erben Sie Ihre MainActivity von IXRITRA.XF.Platform.GoogleAndroid.gsMainActivity");
					}
				}

				return _IsGsMainActivity.Value;
			}
		}

		/// <summary>
		/// Returns the device's Settings.Secure Android ID. A null or blank value is only logged as
		/// an error and is still returned to the caller.
		/// </summary>
		public string InstallationsID
		{
			get
			{
				Logger.Verbose("Get AndroidID");
				var androidId =
					Settings.Secure.GetString(Xamarin.Essentials.Platform.CurrentActivity.ContentResolver,
						Settings.Secure.AndroidId);
				if (string.IsNullOrWhiteSpace(androidId))
				{
					Logger.Error("AndroidID ist NULL");
				}
				else
				{
					Logger.Information("AndroidID:" + androidId);
				}

				return androidId;
			}
		}

		public void Beenden()
		{
			var aktuell = Xamarin.Essentials.Platform.CurrentActivity;
			// FinishAffinity closes this activity and every activity below it in the same task
			// that shares its affinity.
			aktuell.FinishAffinity();
		}

		public void SetNavigationBarColor(System.Drawing.Color Farbe)
		{
			// Window.SetNavigationBarColor exists only from API 21, so older devices keep their
			// default bar colour.
			if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
			{
				Xamarin.Essentials.Platform.CurrentActivity
					.Window.SetNavigationBarColor(new global::Android.Graphics.Color(Farbe.ToArgb()));
			}
		}

		public void SetStatusBarColor(System.Drawing.Color Farbe, bool resetWindowBackgroundDrawable = false)
		{
			var Hex = new global::Android.Graphics.Color(Farbe.ToArgb());
			// With resetWindowBackgroundDrawable set, the window background is filled with the
			// same colour as the status bar.
			if (resetWindowBackgroundDrawable)
				Xamarin.Essentials.Platform.CurrentActivity.Window.SetBackgroundDrawable(new ColorDrawable {Color = Hex});
			// This call binds to the single-colour overload, which the compiler prefers over the
			// params overloads.
			SetStatusBarColor(Farbe);
		}

		/// <summary>
		///***
		///  SetStatusBarColor
		/// ****
		/// 
		/// </summary>
		public void SetStatusBarColor(System.Drawing.Color Farbe)
		{
			var Hex = new global::Android.Graphics.Color(Farbe.ToArgb());
			var window =
				Xamarin.Essentials.Platform.CurrentActivity.Window;
			window.SetStatusBarColor(Hex);
		}

		/// <summary>
		///***
		/// SetStatusBarColor
		/// ****
		/// 
		/// </summary>
		public void SetStatusBarColor(params string[] farben)
		{
			// ParseColor accepts strings such as "#RRGGBB" or "#AARRGGBB" and throws on input it
			// cannot parse. The resulting ARGB ints become gradient stops spaced evenly from left
			// to right.
			var colors = farben.Select(x => Android.Graphics.Color.ParseColor(x).ToArgb()).ToArray();
			GradientDrawable gd = new
				GradientDrawable(GradientDrawable.Orientation.LeftRight, colors);

			var window =
				Xamarin.Essentials.Platform.CurrentActivity.Window;

			// Drawing the system bar backgrounds and making the status bar transparent lets the
			// window background gradient show behind the status bar.
			window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
			window.SetStatusBarColor(global::Android.Graphics.Color.Transparent);
			window.SetBackgroundDrawable(gd);
		}

		/// <summary>
		/// SetStatusBarColor
		/// </summary>
		public void SetStatusBarColor(params System.Drawing.Color[] farben)
		{
			// Works like the string overload, but the colours are already System.Drawing values,
			// so no parsing step can fail.
			var colors = farben.Select(x => x.ToArgb()).ToArray();
			GradientDrawable gd = new
				GradientDrawable(GradientDrawable.Orientation.LeftRight, colors);

			var window =
				Xamarin.Essentials.Platform.CurrentActivity.Window;

			window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
			window.SetStatusBarColor(global::Android.Graphics.Color.Transparent);
			window.SetBackgroundDrawable(gd);
		}

		/// <summary>
		/// Draws a left-to-right bar in the window background, shown through a transparent status
		/// bar: greenColor up to batteryPercentage, then black.
		/// </summary>
		public void SetStatusBarGradientDrawable(System.Drawing.Color greenColor, int batteryPercentage = 0)
		{
			var window = Xamarin.Essentials.Platform.CurrentActivity.Window;
			window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
			window.SetStatusBarColor(global::Android.Graphics.Color.Transparent);

			GradientDrawable gd = new GradientDrawable();
			ShapeDrawable shapeDrawable = new ShapeDrawable();
			gd.SetGradientType(GradientType.LinearGradient);
			gd.SetGradientRadius(0f);
			gd.SetShape(ShapeType.Rectangle);
			gd.SetOrientation(GradientDrawable.Orientation.LeftRight);

			int[] color;
			color = new int[3]
			{
				new global::Android.Graphics.Color(greenColor.ToArgb()),
				new global::Android.Graphics.Color(greenColor.ToArgb()),
				global::Android.Graphics.Color.Black
			};

			float[] position;
			// With 0, all three stops sit at position 0, so everything after the left edge is
			// black. For 40 the stops are 0, 0.395 and 0.405: green from the edge to 39.5%, a 1%
			// blend into black, then black to the right edge.
			if (batteryPercentage == 0)
				position = new float[3];
			else
			{
				position = new float[3]
				{
					0f,
					batteryPercentage / 100f - 0.005f,
					batteryPercentage / 100f + 0.005f
				};
			}

			gd.SetColors(color, position);
			window.SetBackgroundDrawable(gd);
		}

		public void SetWifiEnabled(bool value)
		{
			try
			{
				// SetWifiEnabled is only called when the current state differs from the requested
				// one. Any exception is swallowed, so the caller gets no feedback.
				var wifi = (WifiManager) Xamarin.Essentials.Platform.CurrentActivity.GetSystemService(Context.WifiService);
				if (value)
				{
					if (!wifi.IsWifiEnabled)
					{
						wifi.SetWifiEnabled(value);
					}
				}
				else
				{
					if (wifi.IsWifiEnabled)
					{
						wifi.SetWifiEnabled(value);
					}
				}
			}
			catch
			{
			}
		}

		public string GetSSID()
		{
			try
			{
				var wifi = (WifiManager) Application.Context.GetSystemService(Context.WifiService);

				// An empty SSID is reported as null, the same as a missing service or an
				// exception.
				if (wifi != null && !string.IsNullOrEmpty(wifi.ConnectionInfo.SSID))
				{
					return wifi.ConnectionInfo.SSID;
				}

				return null;
			}
			catch (Exception)
			{
				return null;
			}
		}

		public void Toast(string Nachricht)
		{
			global::Android.Widget.Toast toast =
				global::Android.Widget.Toast.MakeText(Application.Context, Nachricht, ToastLength.Long);
			toast.Show();
		}

		public bool IsGPSEnabled()
		{
			try
			{
				LocationManager mlocManager = (LocationManager) Xamarin.Essentials.Platform.CurrentActivity
					.GetSystemService(Context.LocationService);
				// Only the GPS provider is checked, so network-based location does not count. Any
				// failure yields false.
				bool enabled = mlocManager.IsProviderEnabled(LocationManager.GpsProvider);
				return enabled;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public bool GpsEinstellungsFensterZeigen()
		{
			try
			{
				Logger.TraceStart("GpsEinstellungsFensterZeigen");
				// Returns true as soon as the settings screen has been started. This says nothing
				// about whether the user actually turns GPS on.
				var intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
				Logger.Information("StartActivity()");
				Xamarin.Essentials.Platform.CurrentActivity
					.StartActivity(intent);
				Logger.TraceStop("GpsEinstellungsFensterZeigen");
				return true;
			}
			catch (Exception ex)
			{
				Logger.Error(ex);
				return false;
			}
		}

		public bool IsWifiEnabled()
		{
			try
			{
				var wifiManager =
					Xamarin.Essentials.Platform.CurrentActivity.GetSystemService(Context.WifiService) as WifiManager;
				// A null manager makes this line throw, and the catch turns that into false.
				return wifiManager.IsWifiEnabled;
			}
			catch
			{
				return false;
			}
		}

		public HttpClientHandler GetIgnoreSSLClientHandler()
		{
			// The server certificate is checked as usual; a handler that accepts every certificate
			// would expose the user token to anyone in between.
			return new HttpClientHandler();
		}

		public void BluetoothSystemEinstellungen()
		{
			Intent intent = new Intent();
			intent.SetFlags(ActivityFlags.NewTask);
			intent.SetAction(Android.Provider.Settings.ActionBluetoothSettings);
			Xamarin.Essentials.Platform.CurrentActivity
				.StartActivity(intent);
		}

		public string GetPrivateExternalAppDataPath()
		{
			var fi = Application.Context
				.GetExternalFilesDir(null);
			return fi.AbsolutePath;
		}

		public string GetPrivateExternalTempPath()
		{
			// The first entry of GetExternalCacheDirs is the primary external cache directory.
			// Without one, the method falls back to the directory one level above the external
			// files directory.
			var dirs = Application.Context.GetExternalCacheDirs();
			if (dirs != null && dirs.Length > 0)
				return dirs[0].AbsolutePath;

			string dir = GetPrivateExternalAppDataPath();
			//eine Dirr nach oben
			dir = System.IO.Path.GetFullPath(System.IO.Path.Combine(dir, ".."));
			return dir;
		}

		public bool IstAnwendungInstalliert(string url)
		{
			// The argument is used as a package name. A non-null launch intent means the package
			// is installed and has a launcher activity visible to this app.
			Intent intent = Application.Context.PackageManager.GetLaunchIntentForPackage(url);
			if (intent != null)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		public void AnwendungStarten(string url)
		{
			AnwendungStarten(url, null);
 		}

		/// <summary>
		/// If the package has a launch intent, it is started; otherwise its Play Store page is
		/// opened through a market link.
		/// </summary>
		public void AnwendungStarten(string url, Dictionary<string, string> keyValues)
		{
			var log = Logger.ForContext<IXRITRAXamarinSystemImplementation>();

			log.TraceStart("AnwendungStarten");
			Intent intent = Application.Context.PackageManager.GetLaunchIntentForPackage(url);
			if (intent != null)
			{
				log.Information("Anwendung gefunden");
				// We found the activity now start the activity
				if (keyValues != null)
				{
					// Extras are passed only on this path, together with ClearTask, and each pair
					// is added as a string extra.
					intent.AddFlags(ActivityFlags.ClearTask);
					log.Debug("keyValues {@0}", keyValues);
					foreach (var kv in keyValues)
					{
						intent.PutExtra(kv.Key,kv.Value);
					}
				}
				else
				{
					intent.AddFlags(ActivityFlags.NewTask);
 				}
				Xamarin.Essentials.Platform.CurrentActivity
					.StartActivity(intent);
			}
			else
			{
				intent = new Intent(Intent.ActionView);
				intent.AddFlags(ActivityFlags.NewTask);
				intent.SetData(Android.Net.Uri.Parse("market://details?id=" + url));
				Xamarin.Essentials.Platform.CurrentActivity
					.StartActivity(intent);
			}
		}

		public bool IsAutoTimeEnabled()
		{
			if (Build.VERSION.SdkInt >= BuildVersionCodes.Gingerbread)
			{
				// AutoTime is 1 when network-provided time is on. A missing setting defaults to 0,
				// which counts as off; devices below Gingerbread are always reported as enabled.
				int timeAuto = Settings.Global.GetInt(Xamarin.Essentials.Platform.CurrentActivity.ContentResolver,
					Settings.Global.AutoTime, 0);
				if (timeAuto == 1)
					return true;
				else
					return false;
			}
			else
			{
				return true;
			}
		}

		public void DatumUhrzeitSystemEinstellungen()
		{
			Intent intent = new Intent();
			intent.SetFlags(ActivityFlags.NewTask);
			intent.SetAction(Android.Provider.Settings.ActionDateSettings);
			Xamarin.Essentials.Platform.CurrentActivity
				.StartActivity(intent);
		}

		private bool? bIsPlayStoreInstallation = null;

		public bool IsPlayStoreInstallation()
		{
			// The result is cached after the first call. The installer package name of this app is
			// compared with the Play Store's "com.android.vending", so any other installer, or
			// null for a sideloaded install, gives false.
			if (!bIsPlayStoreInstallation.HasValue)
			{
				var result = Xamarin.Essentials.Platform.CurrentActivity.PackageManager.GetInstallerPackageName(Xamarin.Essentials.AppInfo.PackageName);
				switch (result)
				{
					case "com.android.vending":
						bIsPlayStoreInstallation = true;
						break;
                 	default:
						bIsPlayStoreInstallation = false;
						break;
				}
			}
			return bIsPlayStoreInstallation.Value;
		}

		public async Task<string> SpracheZuText(string Beschreibung)
		{
			// Requires an IxritraMainActivity and an installed Play Store. If the Play Store check
			// fails, the current value of SpracheZuTextRückgabe is returned without starting
			// recognition.
			if (IsGsMainActivity)
			{
				if (Betriebssystem.IsPlayStoreInstalled())
				{ 
					var voiceIntent = new Intent(Android.Speech.RecognizerIntent.ActionRecognizeSpeech);
					voiceIntent.PutExtra(Android.Speech.RecognizerIntent.ExtraLanguageModel,
						Android.Speech.RecognizerIntent.LanguageModelFreeForm);
					voiceIntent.PutExtra(Android.Speech.RecognizerIntent.ExtraPrompt, Beschreibung);
					// A silence of 1.5 s ends the input, the minimum input length is 15 s, and
					// only the single best result is requested, in the device's default locale.
					voiceIntent.PutExtra(Android.Speech.RecognizerIntent.ExtraSpeechInputCompleteSilenceLengthMillis, 1500);
					voiceIntent.PutExtra(Android.Speech.RecognizerIntent.ExtraSpeechInputPossiblyCompleteSilenceLengthMillis, 1500);
					voiceIntent.PutExtra(Android.Speech.RecognizerIntent.ExtraSpeechInputMinimumLengthMillis, 15000);
					voiceIntent.PutExtra(Android.Speech.RecognizerIntent.ExtraMaxResults, 1);
					voiceIntent.PutExtra(Android.Speech.RecognizerIntent.ExtraLanguage, Java.Util.Locale.Default);
					// The result comes back to the activity's OnActivityResult under request code
					// 52249.
					Xamarin.Essentials.Platform.CurrentActivity.StartActivityForResult(voiceIntent, 52249);
					// The field is cleared after the recognizer starts and is then polled every
					// 100 ms on a pool thread. The task completes only once a non-null value has
					// been stored, and that value is returned.
					SpracheZuTextRückgabe = null;
					await Task.Run(async () =>
					{
						while (SpracheZuTextRückgabe == null)
							await Task.Delay(100);
					});
				}
			}

			return SpracheZuTextRückgabe;
		}

		public bool UpdateÜberIXRITRAUpdaterStarten()
		{
			try
			{
				Logger.TraceStart("UpdateÜberIXRITRAUpdaterStarten");
				Logger.Verbose("GetLaunchIntentForPackage(de.ixritra.ixritra_apps_updater)");
				// False means the updater has no launch intent, or that starting it threw. On
				// success, this app's package name is passed as the "PackageName" extra.
				var intent = Application.Context.PackageManager.GetLaunchIntentForPackage(
					"de.ixritra.ixritra_apps_updater");
				if (intent == null)
				{
					Logger.Information(
						"Internt == NULL; Wahrscheinlich ist App de.ixritra.ixritra_apps_updater nicht installiert");
					Logger.Information(
						"Internt == NULL; ODER \t<queries>\t\t<package android:name=\"de.ixritra.ixritra_apps_updater\" />\t</queries>\r\n nicht definiert.");
					return false;
				}

				Logger.Information("PackageName = " + AppInfo.PackageName);
				intent.PutExtra("PackageName", AppInfo.PackageName);
				intent.AddFlags(ActivityFlags.NewTask);
				Logger.Information("StartActivity()");
				Xamarin.Essentials.Platform.CurrentActivity
					.StartActivity(intent);
				Logger.TraceStop("UpdateÜberIXRITRAUpdaterStarten");
				return true;
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "UpdateÜberIXRITRAUpdaterStarten");
				return false;
			}
		}

		public eNetzwerkStatus getNetzwerkStatus()
		{
			// Wi-Fi is checked before cellular, so a network that offers both reports WLAN. Any
			// other transport, or a missing active network or missing capabilities, reports
			// KeinNetz.
			var cm = (ConnectivityManager) Xamarin.Essentials.Platform.CurrentActivity.GetSystemService(Context.ConnectivityService);
			NetworkCapabilities cap = null;
			var activeNetwork = cm?.ActiveNetwork; // may be null
			if (activeNetwork != null)
				cap = cm.GetNetworkCapabilities(activeNetwork); // may be null

			if (cap == null) return eNetzwerkStatus.KeinNetz;
			if (cap.HasTransport(TransportType.Wifi)) return eNetzwerkStatus.WLAN;
			if (cap.HasTransport(TransportType.Cellular)) return eNetzwerkStatus.MobileDaten;
			return eNetzwerkStatus.KeinNetz;
		}

		public event Action<int> ProgressChangedEvent;

		private void RaiseProgressChangedEvent(int Progress)
		{
			ProgressChangedEvent?.Invoke(Progress);
		}

		/// <summary>
		/// The whole response is buffered into a byte array, and each DownloadProgressChanged
		/// percentage is forwarded to ProgressChangedEvent. The await sits inside the using block,
		/// so the WebClient is disposed only after the download finishes.
		/// </summary>
		public async Task<byte[]> DownloadAsync(string URL)
		{
			using (var client = new System.Net.WebClient())
			{
				client.DownloadProgressChanged += (s, e) => { RaiseProgressChangedEvent(e.ProgressPercentage); };
				return await client.DownloadDataTaskAsync(URL);
			}
		}

		public bool MindestAndroidVersion()
		{
			// BuildVersionCodes.R is API 30, the level that introduced all-files access.
			if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
			{
				return true;
			}

			return false;
		}

		public void RechteAnfordern()
		{
			if (MindestAndroidVersion())
			{
				// Opens the all-files access screen for this package. If that intent throws, the
				// general list of apps holding that permission is opened instead; below API 30
				// nothing happens.
				try
				{
					Uri uri = Uri.Parse("package:" + AppInfo.PackageName);

					Intent intent = new Intent(Android.Provider.Settings.ActionManageAppAllFilesAccessPermission, uri);

					Xamarin.Essentials.Platform.CurrentActivity.StartActivity(intent);
				}
				catch (Exception)
				{
					Intent intent = new Intent();
					intent.SetAction(Android.Provider.Settings.ActionManageAppAllFilesAccessPermission);
					Xamarin.Essentials.Platform.CurrentActivity.StartActivity(intent);
				}
			}
		}

		public bool RechteVorhanden()
		{
			// IsExternalStorageManager reports whether all-files access has been granted to this
			// app.
			if (Android.OS.Environment.IsExternalStorageManager)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
	}
}
