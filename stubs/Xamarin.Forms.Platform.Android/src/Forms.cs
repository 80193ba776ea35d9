// Stand-in for Xamarin.Forms.Forms and FormsMaterial of Xamarin.Forms.Platform.Android: Forms.Init makes
// Xamarin.Forms run headless (platform services, device info, a ticking ticker, dispatch on the host's UI
// thread, system resources, the properties store, and the text screen that shows and answers dialogs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Looper = global::Android.OS.Looper;
using HostSchnittstelle = global::Android.Runtime.HostSchnittstelle;

namespace Xamarin.Forms
{
	public static class Forms
	{
		public static bool IsInitialized { get; private set; }

		public static void SetFlags(params string[] flags)
		{
			Device.SetFlags(flags);
		}

		public static void Init(global::Android.Content.Context activity, global::Android.OS.Bundle bundle)
		{
			if (IsInitialized)
				return;
			Device.PlatformServices = new HeadlessPlattform();
			Device.Info = new HeadlessGeräteInfo();
			Device.SetIdiom(TargetIdiom.Phone);
			DependencyService.Register<ISystemResourcesProvider, HeadlessSystemResourcen>();
			DependencyService.Register<IDeserializer, HeadlessDeserializer>();
			Textbildschirm.Aktuell.Anmelden();
			IsInitialized = true;
		}
	}

	public static class FormsMaterial
	{
		/// <summary>Material visuals need no set-up headless.</summary>
		public static void Init(global::Android.Content.Context context, global::Android.OS.Bundle bundle)
		{
		}
	}
}

namespace Xamarin.Forms.Platform.Android
{
	internal sealed class HeadlessPlattform : IPlatformServices
	{
		public bool IsInvokeRequired => Looper.MainLooper != null && !Looper.MainLooper.IsCurrentThread;

		public string RuntimePlatform => Device.Android;

		public OSAppTheme RequestedTheme => OSAppTheme.Light;

		/// <summary>Posted to the main looper, also from the UI thread itself, as on Android.</summary>
		public void BeginInvokeOnMainThread(Action action)
		{
			if (Looper.MainLooper != null)
				new global::Android.OS.Handler(Looper.MainLooper).Post(action);
			else
				action();
		}

		public Ticker CreateTicker() => new HeadlessTicker();

		/// <summary>
		/// The app's assemblies: those loaded and all they reference (on the phone the whole app is loaded at
		/// start), so that DependencyService finds every [assembly: Dependency].
		/// </summary>
		public Assembly[] GetAssemblies()
		{
			var geladen = new Dictionary<string, Assembly>();
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
				geladen.TryAdd(assembly.GetName().Name, assembly);
			var offen = new Queue<Assembly>(geladen.Values);
			while (offen.Count > 0)
			{
				foreach (AssemblyName name in offen.Dequeue().GetReferencedAssemblies())
				{
					if (geladen.ContainsKey(name.Name) || name.Name.StartsWith("System") || name.Name.StartsWith("Microsoft") || name.Name == "netstandard" || name.Name == "mscorlib")
						continue;
					try
					{
						Assembly assembly = Assembly.Load(name);
						geladen[name.Name] = assembly;
						offen.Enqueue(assembly);
					}
					catch (Exception)
					{
					}
				}
			}
			return geladen.Values.ToArray();
		}

		public string GetHash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

		public string GetMD5Hash(string input) => GetHash(input);

		/// <summary>Android's text sizes in dp.</summary>
		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
		{
			switch (size)
			{
				case NamedSize.Micro: return 10;
				case NamedSize.Small: return 14;
				case NamedSize.Medium: return 17;
				case NamedSize.Large: return 22;
				case NamedSize.Body: return 16;
				case NamedSize.Caption: return 12;
				case NamedSize.Header: return 96;
				case NamedSize.Title: return 24;
				case NamedSize.Subtitle: return 16;
				default: return 14;
			}
		}

		public Color GetNamedColor(string name) => Color.Default;

		/// <summary>A rough text measure: half the font size per character, lines wrapped at the width.</summary>
		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
		{
			string text = (view as Label)?.Text ?? (view as Button)?.Text ?? (view as Entry)?.Text ?? (view as Editor)?.Text;
			double schrift = (view as Label)?.FontSize ?? (view as Button)?.FontSize ?? 14;
			double breite = Math.Max(1, (text ?? string.Empty).Length) * schrift * 0.55 + ((view is Button || view is Entry) ? 32 : 0);
			double zeilen = 1;
			if (!double.IsInfinity(widthConstraint) && widthConstraint > 0 && breite > widthConstraint)
			{
				zeilen = Math.Ceiling(breite / widthConstraint);
				breite = widthConstraint;
			}
			double höhe = zeilen * schrift * 1.4 + ((view is Button || view is Entry || view is Picker) ? 20 : 0);
			if (view is Editor)
				höhe = Math.Max(höhe, 80);
			if (!(view is Label || view is Button || view is Entry || view is Editor))
				return new SizeRequest(new Size(40, 40));
			return new SizeRequest(new Size(breite, höhe));
		}

		public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
		{
			var client = new HttpClient();
			var antwort = await client.GetAsync(uri, cancellationToken);
			antwort.EnsureSuccessStatusCode();
			return await antwort.Content.ReadAsStreamAsync();
		}

		public IIsolatedStorageFile GetUserStoreForApplication() => new HeadlessSpeicher();

		public void OpenUriAction(Uri uri) => HostSchnittstelle.Melden("Öffnet: " + uri);

		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			Timer timer = null;
			timer = new Timer(_ => HostSchnittstelle.AufUiThread(() =>
			{
				if (!callback())
					timer.Dispose();
				else
					timer.Change(interval, Timeout.InfiniteTimeSpan);
			}), null, interval, Timeout.InfiniteTimeSpan);
		}

		public void QuitApplication() => HostSchnittstelle.Beenden();
	}

	/// <summary>The phone screen: 1080 x 2400 pixels at 420 dpi.</summary>
	internal sealed class HeadlessGeräteInfo : DeviceInfo
	{
		public override Size PixelScreenSize => new Size(1080, 2400);

		public override Size ScaledScreenSize => new Size(1080 / ScalingFactor, 2400 / ScalingFactor);

		public override double ScalingFactor => 2.625;
	}

	/// <summary>Ticks every 16 ms on the UI thread while animations run.</summary>
	internal sealed class HeadlessTicker : Ticker
	{
		private Timer _timer;

		protected override void EnableTimer()
		{
			_timer = new Timer(_ => HostSchnittstelle.AufUiThread(() => SendSignals()), null, 16, 16);
		}

		protected override void DisableTimer()
		{
			_timer?.Dispose();
			_timer = null;
		}
	}

	internal sealed class HeadlessSystemResourcen : ISystemResourcesProvider
	{
		public IResourceDictionary GetSystemResources() => new ResourceDictionary();
	}

	/// <summary>Application.Properties in properties.json in the data folder.</summary>
	internal sealed class HeadlessDeserializer : IDeserializer
	{
		private static string Datei => Path.Combine(HostSchnittstelle.Datenordner, "properties.json");

		public Task<IDictionary<string, object>> DeserializePropertiesAsync()
		{
			IDictionary<string, object> werte = new Dictionary<string, object>();
			if (File.Exists(Datei))
			{
				foreach (var paar in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(Datei)))
				{
					switch (paar.Value.ValueKind)
					{
						case JsonValueKind.String: werte[paar.Key] = paar.Value.GetString(); break;
						case JsonValueKind.Number: werte[paar.Key] = paar.Value.TryGetInt32(out int i) ? i : (object)paar.Value.GetDouble(); break;
						case JsonValueKind.True: werte[paar.Key] = true; break;
						case JsonValueKind.False: werte[paar.Key] = false; break;
					}
				}
			}
			return Task.FromResult(werte);
		}

		public Task SerializePropertiesAsync(IDictionary<string, object> properties)
		{
			File.WriteAllText(Datei, JsonSerializer.Serialize(properties));
			return Task.CompletedTask;
		}
	}

	/// <summary>The app's isolated store: the data folder's "isolated" folder.</summary>
	internal sealed class HeadlessSpeicher : IIsolatedStorageFile
	{
		private static string Pfad(string path) => Path.Combine(HostSchnittstelle.Unterordner("isolated"), path);

		public Task CreateDirectoryAsync(string path)
		{
			Directory.CreateDirectory(Pfad(path));
			return Task.CompletedTask;
		}

		public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Pfad(path)));

		public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Pfad(path)));

		public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Pfad(path))));

		public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => Task.FromResult<Stream>(new FileStream(Pfad(path), mode, access));

		public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(Pfad(path), mode, access, share));
	}
}
