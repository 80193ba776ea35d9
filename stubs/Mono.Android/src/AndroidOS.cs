// Stand-in for Android.OS of Mono.Android: bundles, the build version, and the main thread's looper
// (a message queue run by the host's UI thread, which also serves as that thread's SynchronizationContext).
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
	public class Bundle : Java.Lang.Object
	{
	}

	public enum BuildVersionCodes
	{
		Gingerbread = 9,
		JellyBean = 16,
		Lollipop = 21,
		R = 30,
		S = 31,
		Tiramisu = 33,
	}

	public static class Build
	{
		public const string Manufacturer = "NorbeTiaLT";
		public const string Model = "AndroidHost";

		public static class VERSION
		{
			/// <summary>The Android version the host plays (13).</summary>
			public static BuildVersionCodes SdkInt { get; set; } = BuildVersionCodes.Tiramisu;

			public static string Release => ((int)SdkInt >= 33) ? "13" : ((int)SdkInt).ToString();
		}
	}

	public static class Environment
	{
		/// <summary>The user's data folder ($NORBETIA_DATA).</summary>
		public static Java.IO.File DataDirectory => new Java.IO.File(Android.Runtime.HostSchnittstelle.Datenordner);

		public static bool IsExternalStorageManager => Android.Runtime.HostSchnittstelle.AlleDateienZugriff;
	}

	/// <summary>A thread's message queue; the main looper is the host's UI thread.</summary>
	public sealed class Looper
	{
		[ThreadStatic]
		private static Looper _eigener;

		private readonly BlockingCollection<Action> _warteschlange = new BlockingCollection<Action>();

		private Looper()
		{
			Thread = System.Threading.Thread.CurrentThread;
		}

		public static Looper MainLooper { get; private set; }

		public System.Threading.Thread Thread { get; }

		/// <summary>Not Android's: how many messages the loop has run (the host waits for quiet with it).</summary>
		public long Ausgeführt => Interlocked.Read(ref _ausgeführt);

		private long _ausgeführt;

		public bool IsCurrentThread => System.Threading.Thread.CurrentThread == Thread;

		public static Looper MyLooper() => _eigener;

		public static void Prepare()
		{
			_eigener = new Looper();
		}

		public static void PrepareMainLooper()
		{
			Prepare();
			MainLooper = _eigener;
		}

		/// <summary>Runs the current thread's queue until Quit.</summary>
		public static void Loop()
		{
			Looper looper = _eigener;
			SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(looper));
			foreach (Action aktion in looper._warteschlange.GetConsumingEnumerable())
			{
				try
				{
					aktion();
				}
				catch (Exception ex)
				{
					// On a device an uncaught exception ends the app; the host reports it and goes on.
					Android.Runtime.HostSchnittstelle.Melden("Ausnahme im UI-Thread: " + ex);
				}
				finally
				{
					Interlocked.Increment(ref looper._ausgeführt);
				}
			}
		}

		/// <summary>Ends the loop; the host's main looper may end too (then work runs on the calling thread).</summary>
		public void Quit()
		{
			if (MainLooper == this)
				MainLooper = null;
			_warteschlange.CompleteAdding();
		}

		internal bool Einreihen(Action aktion)
		{
			if (_warteschlange.IsAddingCompleted)
				return false;
			try
			{
				_warteschlange.Add(aktion);
				return true;
			}
			catch (InvalidOperationException)
			{
				return false;
			}
		}

		private sealed class LooperSynchronizationContext : SynchronizationContext
		{
			private readonly Looper _looper;

			public LooperSynchronizationContext(Looper looper)
			{
				_looper = looper;
			}

			public override void Post(SendOrPostCallback d, object state)
			{
				_looper.Einreihen(() => d(state));
			}

			public override void Send(SendOrPostCallback d, object state)
			{
				if (_looper.IsCurrentThread)
				{
					d(state);
					return;
				}
				using (var fertig = new ManualResetEventSlim())
				{
					Exception fehler = null;
					_looper.Einreihen(() =>
					{
						try { d(state); }
						catch (Exception ex) { fehler = ex; }
						finally { fertig.Set(); }
					});
					fertig.Wait();
					if (fehler != null)
						throw fehler;
				}
			}

			public override SynchronizationContext CreateCopy() => this;
		}
	}

	public class Handler : Java.Lang.Object
	{
		private readonly Looper _looper;

		public Handler(Looper looper)
		{
			_looper = looper;
		}

		public bool Post(Action action) => _looper.Einreihen(action);
	}
}
