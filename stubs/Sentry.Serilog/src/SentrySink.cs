// Stands in for Sentry.Serilog (LoggerSinkConfiguration.Sentry(Action<SentrySerilogOptions>), SentrySerilogOptions;
// 007 IxritraLogger). The sink hands log events on to the served Sentry SDK: events from MinimumEventLevel up are
// captured, events from MinimumBreadcrumbLevel up become breadcrumbs. The DSN the code names is not used: the SDK is
// started only with a DSN from the SENTRY_DSN environment variable; without it nothing is sent.
using Sentry;
using Sentry.Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using System;

namespace Sentry.Serilog
{
	public class SentrySerilogOptions : SentryOptions
	{
		public LogEventLevel MinimumBreadcrumbLevel { get; set; } = LogEventLevel.Information;

		public LogEventLevel MinimumEventLevel { get; set; } = LogEventLevel.Error;
	}

	internal sealed class SentrySink : ILogEventSink
	{
		private readonly SentrySerilogOptions options;

		public SentrySink(SentrySerilogOptions options)
		{
			this.options = options;
		}

		public void Emit(LogEvent logEvent)
		{
			if (!SentrySdk.IsEnabled)
				return;
			string nachricht = logEvent.RenderMessage();
			if (logEvent.Level >= options.MinimumEventLevel)
			{
				if (logEvent.Exception != null)
					SentrySdk.CaptureException(logEvent.Exception);
				else
					SentrySdk.CaptureMessage(nachricht, Level(logEvent.Level));
			}
			else if (logEvent.Level >= options.MinimumBreadcrumbLevel)
			{
				logEvent.Properties.TryGetValue("SourceContext", out LogEventPropertyValue quelle);
				SentrySdk.AddBreadcrumb(nachricht, (quelle as ScalarValue)?.Value as string, level: BreadcrumbLevelVon(logEvent.Level));
			}
		}

		private static BreadcrumbLevel BreadcrumbLevelVon(LogEventLevel level)
		{
			switch (level)
			{
				case LogEventLevel.Verbose:
				case LogEventLevel.Debug: return BreadcrumbLevel.Debug;
				case LogEventLevel.Information: return BreadcrumbLevel.Info;
				case LogEventLevel.Warning: return BreadcrumbLevel.Warning;
				case LogEventLevel.Error: return BreadcrumbLevel.Error;
				default: return BreadcrumbLevel.Fatal;
			}
		}

		private static SentryLevel Level(LogEventLevel level)
		{
			switch (level)
			{
				case LogEventLevel.Verbose:
				case LogEventLevel.Debug: return SentryLevel.Debug;
				case LogEventLevel.Information: return SentryLevel.Info;
				case LogEventLevel.Warning: return SentryLevel.Warning;
				case LogEventLevel.Error: return SentryLevel.Error;
				default: return SentryLevel.Fatal;
			}
		}
	}
}

namespace Serilog
{
	public static class SentrySinkExtensions
	{
		public static LoggerConfiguration Sentry(this LoggerSinkConfiguration loggerConfiguration, Action<SentrySerilogOptions> configureOptions)
		{
			SentrySerilogOptions options = new SentrySerilogOptions();
			configureOptions?.Invoke(options);
			options.Dsn = Environment.GetEnvironmentVariable("SENTRY_DSN");
			if (!string.IsNullOrWhiteSpace(options.Dsn) && !SentrySdk.IsEnabled)
				SentrySdk.Init(options);
			return loggerConfiguration.Sink(new SentrySink(options));
		}
	}
}
