using System;
using System.Runtime.CompilerServices;
using Serilog;
using Serilog.Core;

namespace IXRITRA.Logging
{
	/// <summary>
	/// Gemeinsame Serilog-Erweiterungen aller Teile: Zugriff auf den Logger, Level-Schalter, Ablaufverfolgung.
	/// </summary>
	public static class SerilogExtension
	{
		public static LoggingLevelSwitch LoglevelSwitch { get; } = new LoggingLevelSwitch();

		public static ILogger Logger => Log.Logger;

		public static void TraceStart(this ILogger logger, [CallerMemberName] string name = "")
		{
			logger?.Verbose("Start {Name}", name);
		}

		public static void TraceStop(this ILogger logger, [CallerMemberName] string name = "")
		{
			logger?.Verbose("Stop {Name}", name);
		}

		private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, System.Diagnostics.Stopwatch> _stoppuhren = new System.Collections.Concurrent.ConcurrentDictionary<string, System.Diagnostics.Stopwatch>();

		public static void StoppUhrStarten(ILogger logger, string name)
		{
			_stoppuhren[name] = System.Diagnostics.Stopwatch.StartNew();
		}

		public static void StoppUhrStoppen(ILogger logger, string name)
		{
			if (_stoppuhren.TryRemove(name, out var uhr))
				logger?.Debug("{Name} dauerte {Ms} ms", name, uhr.ElapsedMilliseconds);
		}

		public static Exception Error(this ILogger logger, Exception ex)
		{
			logger?.Error(ex, ex?.Message ?? string.Empty);
			return ex;
		}
	}
}
