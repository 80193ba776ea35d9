// Stand-in for Android.Net (connectivity), Android.Net.Wifi and Android.Provider.Settings of Mono.Android:
// the machine's network counts as the phone's Wi-Fi; the device settings are the host's.
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using Android.Content;

namespace Android.Net
{
	public enum TransportType
	{
		Cellular = 0,
		Wifi = 1,
	}

	public class Network : Java.Lang.Object
	{
	}

	public class NetworkCapabilities : Java.Lang.Object
	{
		public bool HasTransport(TransportType transportType) => transportType == TransportType.Wifi;
	}

	public class ConnectivityManager : Java.Lang.Object
	{
		internal static bool NetzVorhanden => NetworkInterface.GetAllNetworkInterfaces()
			.Any(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);

		/// <summary>Null when the machine has no network up.</summary>
		public Network ActiveNetwork => NetzVorhanden ? new Network() : null;

		public NetworkCapabilities GetNetworkCapabilities(Network network) => network == null ? null : new NetworkCapabilities();
	}
}

namespace Android.Net.Wifi
{
	public class WifiInfo : Java.Lang.Object
	{
		/// <summary>The machine's name stands for the network name, quoted as Android does.</summary>
		public string SSID => "\"" + System.Environment.MachineName + "\"";
	}

	public class WifiManager : Java.Lang.Object
	{
		public bool IsWifiEnabled => ConnectivityManager.NetzVorhanden;

		public WifiInfo ConnectionInfo => new WifiInfo();

		/// <summary>The host does not switch the machine's network; the request is shown.</summary>
		public bool SetWifiEnabled(bool enabled)
		{
			Android.Runtime.HostSchnittstelle.Melden("WLAN " + (enabled ? "einschalten" : "ausschalten"));
			return false;
		}
	}
}

namespace Android.Provider
{
	public static class Settings
	{
		public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
		public const string ActionBluetoothSettings = "android.settings.BLUETOOTH_SETTINGS";
		public const string ActionDateSettings = "android.settings.DATE_SETTINGS";
		public const string ActionManageUnknownAppSources = "android.settings.MANAGE_UNKNOWN_APP_SOURCES";
		public const string ActionManageAppAllFilesAccessPermission = "android.settings.MANAGE_APP_ALL_FILES_ACCESS_PERMISSION";

		public static class Secure
		{
			public const string AndroidId = "android_id";
			public const string DefaultInputMethod = "default_input_method";

			public static string GetString(ContentResolver resolver, string name)
			{
				switch (name)
				{
					case AndroidId:
						return GeräteId();
					case DefaultInputMethod:
						return "com.android.inputmethod.latin/.LatinIME";
					default:
						return null;
				}
			}

			/// <summary>A random 64-bit id made on first use and kept in the data folder, as Android keeps its ANDROID_ID.</summary>
			private static string GeräteId()
			{
				string datei = Path.Combine(Android.Runtime.HostSchnittstelle.Datenordner, "android_id");
				if (!File.Exists(datei))
					File.WriteAllText(datei, BitConverter.ToString(Guid.NewGuid().ToByteArray(), 0, 8).Replace("-", string.Empty).ToLowerInvariant());
				return File.ReadAllText(datei).Trim();
			}
		}

		public static class Global
		{
			public const string AutoTime = "auto_time";

			/// <summary>The machine's clock is set automatically.</summary>
			public static int GetInt(ContentResolver resolver, string name, int def) => name == AutoTime ? 1 : def;
		}
	}
}

namespace Android.Speech
{
	public static class RecognizerIntent
	{
		public const string ActionRecognizeSpeech = "android.speech.action.RECOGNIZE_SPEECH";
		public const string ExtraLanguageModel = "android.speech.extra.LANGUAGE_MODEL";
		public const string LanguageModelFreeForm = "free_form";
		public const string ExtraPrompt = "android.speech.extra.PROMPT";
		public const string ExtraSpeechInputCompleteSilenceLengthMillis = "android.speech.extras.SPEECH_INPUT_COMPLETE_SILENCE_LENGTH_MILLIS";
		public const string ExtraSpeechInputPossiblyCompleteSilenceLengthMillis = "android.speech.extras.SPEECH_INPUT_POSSIBLY_COMPLETE_SILENCE_LENGTH_MILLIS";
		public const string ExtraSpeechInputMinimumLengthMillis = "android.speech.extras.SPEECH_INPUT_MINIMUM_LENGTH_MILLIS";
		public const string ExtraMaxResults = "android.speech.extra.MAX_RESULTS";
		public const string ExtraLanguage = "android.speech.extra.LANGUAGE";
		public const string ExtraResults = "android.speech.extra.RESULTS";
	}
}
