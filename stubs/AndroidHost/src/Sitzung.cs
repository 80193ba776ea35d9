// The start (stubs/AndroidHost): plays Android's part and no more. It makes the UI thread (the main
// looper), creates MainActivity, runs OnCreate(null), OnStart and OnResume with the intent built from the
// command line, and passes typed lines to the text screen; quit ends the app as Android does when the user leaves it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Xamarin.Forms.Platform.Android;

namespace AndroidHost
{
	public sealed class Sitzung : IDisposable
	{
		private readonly Thread _uiThread;
		private Looper _looper;
		private readonly ManualResetEventSlim _beendet = new ManualResetEventSlim();

		public Activity Activity { get; private set; }

		public bool Beendet => _beendet.IsSet;

		private Sitzung()
		{
			var bereit = new ManualResetEventSlim();
			_uiThread = new Thread(() =>
			{
				Looper.PrepareMainLooper();
				_looper = Looper.MyLooper();
				bereit.Set();
				Looper.Loop();
			}) { IsBackground = true, Name = "UI" };
			_uiThread.Start();
			bereit.Wait();
			HostSchnittstelle.Beenden = () => _beendet.Set();
		}

		/// <summary>
		/// The intent Android would hand over: a norbetia:// link is viewed, a file path is shared (as from a
		/// file manager), nothing is the launcher's start.
		/// </summary>
		public static Intent IntentAus(IEnumerable<string> argumente)
		{
			string ziel = argumente.FirstOrDefault(a => !a.StartsWith("--"));
			if (ziel == null)
				return new Intent("android.intent.action.MAIN");
			if (ziel.StartsWith("norbetia:", StringComparison.OrdinalIgnoreCase))
				return new Intent(Intent.ActionView, Android.Net.Uri.Parse(ziel));
			var datei = new Java.IO.File(ziel);
			var intent = new Intent(Intent.ActionSend);
			intent.ClipData = new ClipData(new ClipData.Item(Android.Net.Uri.FromFile(datei)));
			intent.Type = Android.Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(Path.GetExtension(ziel).TrimStart('.').ToLowerInvariant()) ?? "application/octet-stream";
			return intent;
		}

		/// <summary>
		/// Starts the app: new MainActivity(), then OnCreate(null), OnStart and OnResume on the UI thread.
		/// --berechtigungen-fragen starts without granted permissions, as a first start does; --ohne-dateizugriff
		/// without all-files access.
		/// </summary>
		public static Sitzung Starten(string[] argumente, Func<Activity> erzeugen = null)
		{
			if (argumente.Contains("--berechtigungen-fragen"))
				HostSchnittstelle.BerechtigungenErteilt = false;
			if (argumente.Contains("--ohne-dateizugriff"))
				HostSchnittstelle.AlleDateienZugriff = false;
			var sitzung = new Sitzung();
			Intent intent = IntentAus(argumente);
			sitzung.AufUi(() =>
			{
				sitzung.Activity = erzeugen != null ? erzeugen() : HauptActivity();
				sitzung.Activity.Intent = intent;
				sitzung.Activity.PerformCreate(null);
				sitzung.Activity.PerformStart();
				sitzung.Activity.PerformResume();
				return true;
			});
			sitzung.AufRuheWarten();
			return sitzung;
		}

		private static Activity HauptActivity() => new NorbeTiaLT.Droid.MainActivity();

		/// <summary>A later intent (another shared file or link) goes to OnNewIntent, as with launch mode SingleTop.</summary>
		public void NeuerIntent(Intent intent)
		{
			AufUi(() =>
			{
				Activity.PerformNewIntent(intent);
				Activity.PerformResume();
				return true;
			});
			AufRuheWarten();
		}

		/// <summary>Runs f on the UI thread and waits for its result.</summary>
		public T AufUi<T>(Func<T> f)
		{
			var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
			new Handler(_looper).Post(() =>
			{
				try
				{
					tcs.SetResult(f());
				}
				catch (Exception ex)
				{
					tcs.SetException(ex);
				}
			});
			return tcs.Task.GetAwaiter().GetResult();
		}

		/// <summary>
		/// Waits until the UI thread has had nothing to do for a while (the app's work after a touch, which
		/// includes a new page's Appearing), at most maxMs.
		/// </summary>
		public void AufRuheWarten(int maxMs = 15000)
		{
			var ende = DateTime.UtcNow.AddMilliseconds(maxMs);
			long vorher = -1;
			int ruhig = 0;
			while (DateTime.UtcNow < ende && !Beendet)
			{
				AufUi(() =>
				{
					Textbildschirm.Aktuell.Prüfen();
					return true;
				});
				Thread.Sleep(50);
				long jetzt = _looper.Ausgeführt;
				ruhig = jetzt == vorher + 1 ? ruhig + 1 : 0;
				vorher = jetzt;
				if (ruhig >= 6)
					return;
			}
		}

		/// <summary>The lines shown meanwhile and the screen as text.</summary>
		public string Bildschirm()
		{
			string schirm = AufUi(() => Textbildschirm.Aktuell.Zeichnen());
			var meldungen = Textbildschirm.Aktuell.MeldungenHolen();
			return string.Concat(meldungen.Select(m => "> " + m + System.Environment.NewLine)) + schirm;
		}

		/// <summary>Carries out one typed line (quit leaves the app); the answer is an error text or null.</summary>
		public string Eingabe(string zeile)
		{
			if (zeile.Trim() == "quit")
			{
				Verlassen();
				return null;
			}
			string fehler = AufUi(() => Textbildschirm.Aktuell.Ausführen(zeile));
			AufRuheWarten();
			return fehler;
		}

		/// <summary>
		/// The user leaves the app: OnPause, OnStop and OnDestroy on the UI thread, as Android ends it; then waits
		/// until the app is idle (the backups of App.OnSleep written) and the session ends.
		/// </summary>
		private void Verlassen()
		{
			AufUi(() =>
			{
				Activity.PerformPause();
				Activity.PerformStop();
				Activity.PerformDestroy();
				return true;
			});
			AufRuheWarten();
			_beendet.Set();
		}

		public void Dispose()
		{
			_looper?.Quit();
		}
	}
}
