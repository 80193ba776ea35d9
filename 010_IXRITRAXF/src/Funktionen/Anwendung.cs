/*
 * Gathers static entry points that app code calls for platform features: window colours, display
 * metrics, update checks, installation identity, vibration, toasts, speech recognition, file
 * paths, camera capture, image processing, network state and text-to-speech. Most members look up
 * an ISystem or iBildbearbeitung implementation through DependencyService on every call and pass
 * their arguments straight on, so the real behaviour comes from the platform project that
 * registers it. A few members keep process-wide static state: the cached Play Store check, the
 * once-per-process time check flag and the speech switches. Camera capture chains into image
 * resizing and, for some resolutions, GPS tagging before it overwrites the captured file.
 */
using IXRITRA.XF.Funktionen.Interfaces;
using IXRITRA.Logging;

using System;
using System.Linq;
using System.Drawing;
using System.Threading.Tasks;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Essentials;

using IXRITRA.XF.Klassen.Updater;
using Tasks = System.Threading.Tasks;
using Color = System.Drawing.Color;

namespace IXRITRA.XF.Funktionen
{
	/// <summary>
	/// Groups app-level helpers; the nested Fenster and Bildschirm classes hold window colouring
	/// and display metrics.
	/// </summary>
	public class Anwendung
	{
		public class Fenster
		{
			public static void SetNavigationBarColor(Color Farbe)
			{
				DependencyService.Get<ISystem>().SetNavigationBarColor(Farbe);
			}
			/// <summary>
			/// resetWindowBackgroundDrawable is passed on unchanged; what it does is decided by the
			/// ISystem implementation.
			/// </summary>
			public static void SetStatusBarColor(Color Farbe, bool resetWindowBackgroundDrawable=false)
			{
				DependencyService.Get<ISystem>().SetStatusBarColor(Farbe, resetWindowBackgroundDrawable);
			}
			/// <summary>
			/// Takes any number of colours as strings; parsing and combining them is left to the
			/// ISystem implementation, as with the Color array overload below.
			/// </summary>
			public static void SetStatusBarColor(params string[] farben)
			{
				DependencyService.Get<ISystem>().SetStatusBarColor(farben);
			}
			public static void SetStatusBarColor(params Color[] farben)
			{
				DependencyService.Get<ISystem>().SetStatusBarColor(farben);
			}
			public static void SetStatusBarColor(Color Farbe)
			{
				DependencyService.Get<ISystem>().SetStatusBarColor(Farbe);
			}

			/// <summary>
			/// The colour and the battery percentage are forwarded together; how the percentage
			/// shapes the drawable is decided by the ISystem implementation.
			/// </summary>
			public static void SetStatusBarGradientDrawable(Color greenColor, int batteryPercentage)
			{
				DependencyService.Get<ISystem>().SetStatusBarGradientDrawable(greenColor, batteryPercentage);
			}
		}
		public class Bildschirm
		{
			public static double GetDisplayDpi()
			{
				// Converts the density factor to dots per inch using the Android baseline of 160
				// dpi, so a density of 2.0 yields 320.
				return 160 * DeviceDisplay.MainDisplayInfo.Density;
			}
			public static double GetDisplayHeight()
			{
				// Height and width are raw pixels as reported by DeviceDisplay, not
				// device-independent units.
				return DeviceDisplay.MainDisplayInfo.Height;
			}
			public static double GetDisplayWidth()
			{
				return DeviceDisplay.MainDisplayInfo.Width;
			}
		}

		/// <summary>
		/// Überprüfung nach einem App-Update.
		///
		/// Wenn die App über den PlayStore installiert wurde wird die Aktuallität der App dort überprüft,
		/// ansonsten wird ein Update über dieses AppUpdateTool installiert.
		/// </summary>
		public static async Task CheckForUpdateAsync(bool ManuellesUpdate = false)
		{
			// Both install paths share the IUpdater call below, and ManuellesUpdate is passed on
			// unchanged so the chosen updater decides whether to prompt.
			IUpdater Updater;
			if (IsPlayStoreInstallation())
			{
				Updater = new PlayStoreUpdater();
			}
			else
			{
				Updater = new ApkUpdater();
			}

			await Updater.UpdateprüfenUndAutomatischInstallierenAsync(ManuellesUpdate);
		}

		#region Pasthrue
		public static bool IsPlayStoreInstallation()
		{
			return DependencyService.Get<ISystem>().IsPlayStoreInstallation();
		}
		public static void Close()
		{
			DependencyService.Get<ISystem>().Beenden();
		}

		public static void Vibrieren()
		{
			// Vibrates for a fixed 500 milliseconds.
			Vibration.Vibrate(500);
		}
		/// <summary>
		/// duration is in milliseconds, as Vibration.Vibrate expects.
		/// </summary>
		public static void Vibrieren(double duration)
		{
			Vibration.Vibrate(duration);
		}

		/// <summary>
		/// Returns a stable per-installation ID: a stored preference wins, then the platform's
		/// InstallationsID, then a new GUID. Whatever is chosen is written back, so later calls
		/// answer from preferences without touching ISystem.
		/// </summary>
		public static string InstallationsID()
		{
			string Id = Xamarin.Essentials.Preferences.Get("InstallationsID", string.Empty) ?? string.Empty;
			// Whitespace-only values count as missing, just like empty ones.
			if (string.IsNullOrWhiteSpace(Id))
			{
				Id = DependencyService.Get<ISystem>().InstallationsID;
				if (string.IsNullOrWhiteSpace(Id))
				{
					Id = System.Guid.NewGuid().ToString();
				}
				// Persisting here is what keeps a generated GUID the same across restarts.
				Xamarin.Essentials.Preferences.Set("InstallationsID", Id);
			}
			return Id;
		}

		public static void Toast(string Nachricht)
		{
			DependencyService.Get<ISystem>().Toast(Nachricht);
		}
		public static bool IstVirtuell()
		{
			// True on emulators and simulators, which DeviceInfo reports as Virtual.
			if (DeviceInfo.DeviceType == DeviceType.Virtual)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		public static async Tasks.Task<string> SpracheZuTextAsync(string Beschreibung)
		{
			// Awaits the platform's speech recognition; Beschreibung is forwarded as given.
			return await DependencyService.Get<ISystem>().SpracheZuText(Beschreibung);
		}
		#endregion

	}

	/// <summary>
	/// OS-level helpers: checking for and launching installed apps by package name, device idiom,
	/// theme and the automatic time check.
	/// </summary>
	public class Betriebssystem
	{
		public const string AnwendungsURLRustDesk = "com.carriez.flutter_hbb";
		public const string AnwendungsURLAnyDesk = "com.anydesk.anydeskandroid";
		public const string AnwendungsURLOfficeLens = "com.microsoft.office.officelens";
		public const string AnwendungsURLGEORG = "de.ixritra.pririlor";
		public const string AnwendungsURLNorbeTiaLITE = "de.ixritra.norbetialt";
		public const string AnwendungsURLIXRITRAAppUpdater = "de.ixritra.ixritra_apps_updater";

		/// <summary>
		/// Caches the store lookup for the process lifetime; null means it has not been queried
		/// yet.
		/// </summary>
		static bool? _IsPlaystoreInstalled = null;
		/// <summary>
		/// Queries the store package only on the first call; later calls return the cached answer
		/// even if the store app was installed or removed in the meantime.
		/// </summary>
		public static bool IsPlayStoreInstalled()
		{
			if (!_IsPlaystoreInstalled.HasValue)
				_IsPlaystoreInstalled = IstAnwendungInstalliert("com.android.vending");

			return _IsPlaystoreInstalled.Value;
		}

		public static bool IstAnwendungInstalliert(string packageName)
		{
			return DependencyService.Get<ISystem>().IstAnwendungInstalliert(packageName);
		}

		public static bool IstTablet()
		{
			// True only for the Tablet idiom; phones, desktops and unknown idioms give false.
			if (DeviceInfo.Idiom == DeviceIdiom.Tablet)
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		public static bool IstDarkMode()
		{
			// Reads the app's own theme choice, not the system theme, so it returns false while
			// the app follows the system setting (Unspecified).
			if (Application.Current.UserAppTheme == OSAppTheme.Dark)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		public static void AnwendungStarten(string packageName)
		{
			DependencyService.Get<ISystem>().AnwendungStarten(packageName);
		}
		/// <summary>
		/// keyValues are handed to the platform launcher together with the package name.
		/// </summary>
		public static void AnwendungStarten(string packageName, Dictionary<string, string> keyValues)
		{
			DependencyService.Get<ISystem>().AnwendungStarten(packageName, keyValues);
		}

		public class DatumUhrzeit
		{
			/// <summary>
			/// Set once the time check has passed or the warning was dismissed, so later calls in
			/// the same process return at once.
			/// </summary>
			private static bool Geprüft = false;
			public static bool IsAutoTimeEnabled()
			{
				return DependencyService.Get<ISystem>().IsAutoTimeEnabled();
			}
			public static void SystemEinstellungenÖffnen()
			{
				DependencyService.Get<ISystem>().DatumUhrzeitSystemEinstellungen();
			}

			/// <summary>
			/// Warns when automatic time sync is off and counts the warnings in a preference that
			/// starts at 30. Example: the first failing run reads 30, offers Abbruch and stores 29;
			/// after 30 such runs the stored value is 0, the cancel button reads App schließen and
			/// the app closes whatever the user picks. Turning automatic time on resets the counter
			/// to 30.
			/// </summary>
			public static async Task Zeitprüfung(Application application)
			{
				if (!Geprüft)
				{
					if (!IsAutoTimeEnabled())
					{
						int RunsLeft = Xamarin.Essentials.Preferences.Get("IXRITRA.XF.AutoTimeEnabledChecks", 30);
						// Accepting opens the date and time settings; the alert needs
						// application.MainPage to be set.
						if (await application.MainPage.DisplayAlert(
							"Datumsfehler",
							"Ihre Systemzeit synchronisiert sich nicht automatisch. Bitte aktivieren Sie in Ihren Geräteeinstellungen die automatische Uhrzeit.",
							"Zeiteinstellungen anpassen",
							RunsLeft <= 0 ? "App schließen" : "Abbruch"))
						{
							SystemEinstellungenÖffnen();
						}
						if (RunsLeft <= 0)
						{
							Anwendung.Close();
							Geprüft = false;
						}
						else
							Geprüft = true;

						RunsLeft--;
						Xamarin.Essentials.Preferences.Set("IXRITRA.XF.AutoTimeEnabledChecks", RunsLeft);
					}
					else
					{
						// Sync is on, so the warning counter is restored to its full 30 runs.
						Xamarin.Essentials.Preferences.Set("IXRITRA.XF.AutoTimeEnabledChecks", 30);
						Geprüft = true;
					}
				}
			}
		}
	}

	/// <summary>
	/// Static wrappers over the platform iBildbearbeitung implementation; Quality values come from
	/// Kamera's mapping of 75, 85 or 95.
	/// </summary>
	public class Bildbearbeitung
	{
		public static byte[] CompressImage(byte[] imageData, int Quality)
		{
			return DependencyService.Get<iBildbearbeitung>().CompressImage(imageData, Quality);
		}
		public static byte[] ResizeImageByRatio(byte[] imageData, int Quality, float ratio, int Rotation)
		{
			return DependencyService.Get<iBildbearbeitung>().ResizeImageByRatio(imageData, Quality, ratio, Rotation);
		}
		public static byte[] ResizeImageByMegaPixel(byte[] imageData, int Quality, int MP, int Rotation)
		{
			return DependencyService.Get<iBildbearbeitung>().ResizeImageByMegaPixel(imageData, Quality, MP, Rotation);
		}
		public static byte[] ResizeImage(byte[] imageData, int Quality, int dstWidth, int Rotation)
		{
			return DependencyService.Get<iBildbearbeitung>().ResizeImage(imageData, Quality, dstWidth, Rotation);
		}
		public static int GetImageRotation(byte[] File)
		{
			return DependencyService.Get<iBildbearbeitung>().GetImageRotation(File);
		}
		public static int GetImageRotation(string FilePath)
		{
			return DependencyService.Get<iBildbearbeitung>().GetImageRotation(FilePath);
		}

		public static async Task<byte[]> SaveImageWithGpsTagsAsync(byte[] imageData, Location loc)
		{
			// Runs the synchronous tagging call on a thread-pool thread so the caller's thread is
			// not blocked.
			return await Task.Run(() =>
			{
				return DependencyService.Get<iBildbearbeitung>().SaveImageWithGpsTags(imageData, loc);
			});
		}
		public static async Task<byte[]> SaveImageWithGpsTagsAsync(byte[] imageData, Geolocation.GsPosition pos)
		{
			return await Task.Run(() =>
			{
				// Only latitude, longitude and timestamp are carried over from the GsPosition.
				Location loc = new Location(pos.Latitude, pos.Longitude, pos.Timestamp);
				return DependencyService.Get<iBildbearbeitung>().SaveImageWithGpsTags(imageData, loc);
			});
		}
	}

	public static class Dateisystem
	{
		public static string GetAppdataPath()
		{
			// Android uses the platform's private external app data path; every other platform
			// uses FileSystem.AppDataDirectory.
			if (DeviceInfo.Platform == DevicePlatform.Android)
				return DependencyService.Get<ISystem>().GetPrivateExternalAppDataPath();
			else
				return FileSystem.AppDataDirectory;
		}
		public static string GetTempPath()
		{
			// Outside Android this returns the same directory as GetAppdataPath, not a separate
			// temp location.
			if (DeviceInfo.Platform == DevicePlatform.Android)
				return DependencyService.Get<ISystem>().GetPrivateExternalTempPath();
			else
				return FileSystem.AppDataDirectory;
		}

		public static string GetExternalMediaPath()
		{
			// Builds the path from a fixed primary storage root and the package name without
			// asking the platform; package a.b gives /storage/emulated/0/Android/media/a.b.
			string package = AppInfo.PackageName;
			 string Pfad = "/storage/emulated/0/Android/media/" + package;
			return Pfad;
		}

		public static string GetPublicDocumentsPath()
		{
			string package = AppInfo.PackageName;
			string Pfad = "/storage/emulated/0/Documents";
			return Pfad;
		}
	}

	public class Kamera
	{
		/// <summary>
		/// mittel is an alias of Standard, so both map to quality 85 in GetQualität.
		/// </summary>
		public enum eJpgQualität
		{
			Niedrig,
			Standard,
			Fein,
			// The app's name for the middle quality
			mittel = Standard,
		}
		/// <summary>
		/// Maps the enum to a compression quality: Niedrig 75, Standard and mittel 85, Fein 95; any
		/// other value falls back to 75.
		/// </summary>
		static int GetQualität(eJpgQualität Qualität)
		{
			switch (Qualität)
			{
				case eJpgQualität.Niedrig:
					return 75;
				case eJpgQualität.Standard:
					return 85;
				case eJpgQualität.Fein:
					return 95;
				default:
					return 75;
			}
		}

		/// <summary>
		/// mittel is an alias of Mittel and so takes the half-size ratio path in
		/// FotoAufnehmenAsync.
		/// </summary>
		public enum eAuflösung
		{
			Klein,
			Mittel,
			Original,
			// The app's name for the middle resolution
			mittel = Mittel,
		}
		/// <summary>
		/// Global switch read by MitGeoTaggingAsync; when false, images are written without GPS
		/// tags.
		/// </summary>
		public static bool MitGeoTaggingVersuchen { get; set; } = true;

		/// <summary>
		/// Adds GPS tags only when location permission is already granted and tagging is switched
		/// on; it never asks for permission itself. Without a location fix, or on any exception,
		/// the input bytes come back unchanged, so a photo is never dropped because tagging failed.
		/// </summary>
		static async Task<byte[]> MitGeoTaggingAsync(byte[] originalImageData)
		{
			var Logger = Serilog.Log.Logger.ForContext<Kamera>();
			Logger.TraceStart("MitGeoTaggingAsync");
			var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
			Logger.Debug($"Permissions.LocationWhenInUse={status}");
			Logger.Debug($"MitGeoTaggingVersuchen={MitGeoTaggingVersuchen}");
			if (status == PermissionStatus.Granted && MitGeoTaggingVersuchen == true)
			{
				try
				{
					Logger.Verbose("geolocation.Position");
					var location = await Geolocation.GPS.TryGetBestGPSLocation(Xamarin.Essentials.GeolocationAccuracy.Best);
					if (location!=null)
					{
						Logger.Verbose("SaveImageWithGpsTagsAsync");
						originalImageData = await IXRITRA.XF.Funktionen.Bildbearbeitung.SaveImageWithGpsTagsAsync(originalImageData, location);
					}
					else
					{
						Logger.Debug("Keine Koordinate erhalten");
					}

				}
				catch (Exception ex)
				{
					Logger.Error(ex);
				}
			}
			Logger.TraceStop("MitGeoTaggingAsync");
			return originalImageData;
		}

		/// <summary>
		/// Takes a photo and rewrites the captured file in place with the processed bytes, so the
		/// returned FileResult points at the resized and possibly tagged image. Returns null when
		/// Photos permission is not granted or the capture returned nothing.
		/// </summary>
		public static async Task<FileResult> FotoAufnehmenAsync(IXRITRA.XF.Funktionen.Kamera.eAuflösung Auflösung = IXRITRA.XF.Funktionen.Kamera.eAuflösung.Klein, IXRITRA.XF.Funktionen.Kamera.eJpgQualität Qualität = IXRITRA.XF.Funktionen.Kamera.eJpgQualität.Standard)
		{
			var Logger = Serilog.Log.Logger.ForContext<Kamera>();
			Logger.TraceStart("FotoAufnehmenAsync");
			Logger.Debug($"eAuflösung {Auflösung}");
			Logger.Debug($"eJpgQualität {Qualität}");

			Logger.Verbose("Check Permissions.Photos");
			FileResult Rückgabe = null;
			if (await Permissions.RequestAsync<Permissions.Photos>() == PermissionStatus.Granted)
			{
				// Location permission is requested only once per installation, marked by a
				// preference, so later captures don't prompt again; MitGeoTaggingAsync then only
				// checks its status.
				if (!Xamarin.Essentials.Preferences.Get("IXRITRA.XF.Permissions.LocationWhenInUse", false))
				{
					await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
					Xamarin.Essentials.Preferences.Set("IXRITRA.XF.Permissions.LocationWhenInUse", true);
				}
				Logger.Debug($"Permissions.Photos {true}");
				Logger.Information($"Xamarin.Essentials.MediaPicker.CapturePhotoAsync");
				Rückgabe = await MediaPicker.CapturePhotoAsync();

				if (Rückgabe != null)
				{
					Logger.Debug("Rückgabe.FullPath = " + Rückgabe.FullPath);
					Logger.Verbose("lese Bytes zur Weitergabe weiter ein");
					// Rotation is later read from these original bytes and passed to the resize
					// calls.
					var imageData = System.IO.File.ReadAllBytes(Rückgabe.FullPath);

					// Processing errors are logged and swallowed while the FileResult is still
					// returned; if the failure happens before the write, the file still holds the
					// original capture.
					try
					{
						switch (Auflösung)
						{
							case IXRITRA.XF.Funktionen.Kamera.eAuflösung.Klein:
								Logger.Verbose("ResizeImageByMegaPixel");
								Logger.Debug($"Image Bytes Length1 {imageData.Length}");
								// Klein scales to 4 megapixels at the chosen quality, then geotags
								// before writing.
								imageData = IXRITRA.XF.Funktionen.Bildbearbeitung.ResizeImageByMegaPixel(imageData, GetQualität(Qualität), 4, IXRITRA.XF.Funktionen.Bildbearbeitung.GetImageRotation(imageData));
								Logger.Debug($"Image Bytes Length2 {imageData.Length}");
								System.IO.File.WriteAllBytes(Rückgabe.FullPath, await MitGeoTaggingAsync(imageData));
								break;

							case IXRITRA.XF.Funktionen.Kamera.eAuflösung.Mittel:

								Logger.Verbose("ResizeImageByRatio");
								Logger.Debug($"Image Bytes Length1 {imageData.Length}");
								// Mittel scales by a ratio of 0.5 and writes the result without
								// GPS tagging.
								imageData = IXRITRA.XF.Funktionen.Bildbearbeitung.ResizeImageByRatio(imageData, GetQualität(Qualität), 0.5f, IXRITRA.XF.Funktionen.Bildbearbeitung.GetImageRotation(imageData));
								Logger.Debug($"Image Bytes Length2 {imageData.Length}");
								System.IO.File.WriteAllBytes(Rückgabe.FullPath, imageData);
								break;

							case IXRITRA.XF.Funktionen.Kamera.eAuflösung.Original:
								// Original keeps the captured bytes and only adds GPS tags.
								System.IO.File.WriteAllBytes(Rückgabe.FullPath, await MitGeoTaggingAsync(imageData));
								break;
						}
					}
					catch (Exception ex)
					{
						Logger.Error(ex, nameof(FotoAufnehmenAsync));
					}
				}
			}
			else
			{
				Logger.Debug($"Permissions.Photos {false}");
			}

			Logger.TraceStop("FotoAufnehmenAsync");

			return Rückgabe;
		}
	}

	public class Netzwerk
	{
		public enum eNetzwerkStatus
		{
			KeinNetz,
			WLAN,
			MobileDaten,
		}


		/// <summary>
		/// Only full Internet access counts; Local, ConstrainedInternet or None give false.
		/// </summary>
		public static bool IsNetworkConnectionAvailable => Connectivity.NetworkAccess == NetworkAccess.Internet;

		/// <summary>
		/// Each read of this property calls into ISystem again instead of caching a handler.
		/// </summary>
		public static System.Net.Http.HttpClientHandler GetIgnoreSSLClientHandler => DependencyService.Get<ISystem>().GetIgnoreSSLClientHandler();

		public class Bluetooth
		{
			public static void SystemEinstellungenÖffnen()
			{
				DependencyService.Get<ISystem>().BluetoothSystemEinstellungen();
			}
		}

		public class WIFI
		{
			public static bool IsWifiEnabled
			{
				get
				{
					// True while WiFi is one of the active connection profiles reported by
					// Connectivity.
					IEnumerable<ConnectionProfile> profiles = Xamarin.Essentials.Connectivity.ConnectionProfiles;
					if (profiles.Contains(ConnectionProfile.WiFi)) return true; else return false;
				}
			}

			public static string SSID => DependencyService.Get<ISystem>().GetSSID();

			public static void SetWifiEnabled(bool value)
			{
				DependencyService.Get<ISystem>().SetWifiEnabled(value);
			}
		}
		/// <summary>
		/// The status comes from the platform implementation; KeinNetz, WLAN and MobileDaten are
		/// the only values.
		/// </summary>
		public static eNetzwerkStatus getNetzwerkStatus()
		{
			return DependencyService.Get<ISystem>().getNetzwerkStatus();
		}
	}

	public class Sprachausgabe
	{
		/// <summary>
		/// Public switch that callers can use to silence all speech output.
		/// </summary>
		public static bool IsEnabled = true;
		/// <summary>
		/// Cleared after the first TextToSpeech failure, which silences speech for the rest of the
		/// process even while IsEnabled stays true.
		/// </summary>
		static bool DoSpeak = true;

		/// <summary>
		/// Speaks only when enabled and the store app is present on the device; otherwise the text
		/// is logged at Information level instead.
		/// </summary>
		public static async Task SpeakAsync(string Text)
		{
			var Logger = Serilog.Log.Logger.ForContext<Sprachausgabe>();
			if (IsEnabled == true)
			{
				if (Betriebssystem.IsPlayStoreInstalled())
				{
					try
					{
						if (DoSpeak)
							await TextToSpeech.SpeakAsync(Text);
					}
					catch (Exception ex)
					{
						DoSpeak = false;
						Logger.Error(ex, "Sprachausgabe.SpeakAsync " + Text);
					}

				}
				else
					Logger.Information("Sprachausgabe.SpeakAsync " + Text + " | Sprachausgabe deaktiviert, kein PlayStore.");
			}
			else
				Logger.Information("Sprachausgabe.SpeakAsync " + Text + " | Sprachausgabe deaktiviert.");
		}

	}
}
