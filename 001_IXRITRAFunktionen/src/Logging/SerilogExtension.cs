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

		public static Exception Error(this ILogger logger, Exception ex)
		{
			logger?.Error(ex, ex?.Message ?? string.Empty);
			return ex;
		}
	}
}
