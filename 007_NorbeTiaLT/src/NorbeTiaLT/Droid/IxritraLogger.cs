/*
 * Builds the app's Serilog configuration once per process. It writes to a Log4Net-style XML file
 * in the given folder and to an e-mail sink for errors and Sentry. Events also go to a UDP sink,
 * but only on one emulator and only when the log host resolves to IPv4. Every event is enriched
 * with app, device and licence properties. As side effects, the method fixes the shared level
 * switch at Information, fills the e-mail sink's static app details and initialises the Sentry
 * SDK. The caller must still build the logger from the returned configuration.
 */
using Android.Graphics;
using Serilog;
using Serilog.Exceptions;

using System.Linq;
using System.Net;
using System.Net.Sockets;

using static IXRITRA.Logging.SerilogExtension;
using Serilog.Formatting.Log4Net;

using IXRITRA.XF.Funktionen;

using Xamarin.Essentials;
using Serilog.Events;
using Sentry;
using Sentry.Serilog;

namespace NorbeTiaLT.Droid
{
	internal class IxritraLogger
	{

		private static Serilog.ILogger _Logger;
		public static Serilog.LoggerConfiguration GetIxritraStandardLogConfiguration (string ZielOrdner, string loggerName, Serilog.Core.ILogEventSink logEventSink = null)
		{
			// This one formatter is shared by the file, UDP and e-mail sinks, so all three emit
			// the same format.
			var serilogFormatter = new Log4NetTextFormatter (x => { x.UseCDataMode (CDataMode.Never); x.UseNoXmlNamespace (); });
			//Minimum Log level für restart auf information setzten
			LoglevelSwitch.MinimumLevel = Serilog.Events.LogEventLevel.Information;
			// Einrichten des Loggers
			if (_Logger != null)
			{
				throw new System.Exception ("Logger bereits definiert. Es kann ein Logger nur einmal erstellt werden.");
			}

			// The file name is the date at call time, a space, the logger name and ".xml". It is
			// fixed once here for the whole run.
			var _rollingLogFile = System.IO.Path.Combine (ZielOrdner, System.DateTime.Now.ToString ("yyyy-MM-dd") + " " + loggerName + ".xml");

			LoglevelSwitch.MinimumLevel = Serilog.Events.LogEventLevel.Information;
			// The size limit is 1 * 1048576 * 1024 = 1,073,741,824 bytes, which is 1 GiB.
			var config = new Serilog.LoggerConfiguration ()
							.MinimumLevel.ControlledBy (LoglevelSwitch)
								.Enrich.WithExceptionDetails ().Enrich.FromLogContext ()
								.WriteTo.File (
									 serilogFormatter,
									 _rollingLogFile,
									 fileSizeLimitBytes: 1 * 1048576 * 1024
								);

			// The UDP sink is added only on a virtual device with this exact name. The DNS lookup
			// only confirms that the host has an IPv4 address first.
			if (IXRITRA.XF.Funktionen.Anwendung.IstVirtuell () && (DeviceInfo.Name == "sdk_gphone64_x86_64"))
			{
				var x = Dns.GetHostAddresses ("logserver.example").Where (x => x.AddressFamily == AddressFamily.InterNetwork).FirstOrDefault ();
				if (x != null)
				{
					config.WriteTo.Udp ("logserver.example", 7070, AddressFamily.InterNetwork, formatter: serilogFormatter);
				}
			}
			// These are static properties of the e-mail sink, set again on every call.
			IXRITRA.Logging.Sinks.GsEmailSink.App.Name = "NorbeTia LT";
			IXRITRA.Logging.Sinks.GsEmailSink.App.Version = AppInfo.Version;
			IXRITRA.Logging.Sinks.GsEmailSink.App.Betriebssystem = DeviceInfo.VersionString;

			//Geräte und user infos
			//Geräte info

			config.Enrich.WithProperty ("NorbeTiaLITE-Version", AppInfo.Version, false);
			config.Enrich.WithProperty ("Android", DeviceInfo.VersionString, false);
			config.Enrich.WithProperty ("Geräte-Hersteller", DeviceInfo.Manufacturer, false);
			config.Enrich.WithProperty ("Geräte-Name", DeviceInfo.Name, false);
			config.Enrich.WithProperty ("Geräte-Model", DeviceInfo.Model, false);
			//Wenn es eine Lizens gibt...
			string GemeinsamerName = Preferences.Get ("Lizenz.Kunde", string.Empty);
			if(!string.IsNullOrWhiteSpace(GemeinsamerName))
			{
				config.Enrich.WithProperty ("Lizenz.Kunde", GemeinsamerName, false);
			}

			GemeinsamerName = Preferences.Get ("Lizenz.Lizenznummer", string.Empty);
			if(!string.IsNullOrWhiteSpace (GemeinsamerName))
			{
				config.Enrich.WithProperty ("Lizenz.Lizenznummer", GemeinsamerName, false);
			}

			IXRITRA.Logging.Sinks.GsEmailSink Mail = new IXRITRA.Logging.Sinks.GsEmailSink (new IXRITRA.Funktionen.WebApi.MailClient.MailAddress ("support@company.example"), serilogFormatter);
			// Only Error and Fatal events are mailed.
			config.WriteTo.Sink (Mail, restrictedToMinimumLevel: LogEventLevel.Error);

			// The Sentry SDK is initialised here as a side effect of building the configuration,
			// before any logger exists.
			SentryXamarin.Init ( options =>
			{
				options.AddXamarinFormsIntegration (); // WICHTIG für Xamarin.Forms-Stacktraces!
				options.Dsn = "https://PUBLIC_KEY@o0.ingest.sentry.io/0";
				options.Debug = true;
				options.TracesSampleRate = 1.0;       // Bessere Performance-Überwachung aktivieren
			} );

			config.WriteTo.Sentry ( options =>
			{
				options.Dsn = "https://PUBLIC_KEY@o0.ingest.sentry.io/0"; // Gleicher DSN wie oben
				// Events from Debug upward become breadcrumbs that give context to the events
				// reported to Sentry.
				options.MinimumBreadcrumbLevel = LogEventLevel.Debug;
				options.Debug = true;
				options.AutoSessionTracking = true;
				options.TracesSampleRate = 1.0;
				options.ProfilesSampleRate = 1.0;
			} );

			// Marks the logger as made, so the guard above stops a second file sink and Sentry set-up.
			_Logger = Serilog.Log.Logger;
			// Returned without CreateLogger, so the caller decides when to build and assign the
			// global logger.
			return config;
		}
	}
}
