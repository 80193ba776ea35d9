// Stands in for Sentry.Xamarin (SentryXamarin.Init, SentryXamarinOptions; 007 IxritraLogger). It hands on to the
// served Sentry SDK, but never with the DSN the code names: the DSN comes from the SENTRY_DSN environment variable,
// and without it the SDK is not started and nothing is sent.
using System;

namespace Sentry
{
	public class SentryXamarinOptions : SentryOptions
	{
	}

	public static class SentryXamarin
	{
		public static IDisposable Init(Action<SentryXamarinOptions> configureOptions)
		{
			SentryXamarinOptions options = new SentryXamarinOptions();
			configureOptions?.Invoke(options);
			options.Dsn = Environment.GetEnvironmentVariable("SENTRY_DSN");
			if (string.IsNullOrWhiteSpace(options.Dsn))
				return null;
			return SentrySdk.Init(options);
		}
	}
}
