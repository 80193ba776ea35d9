using System;
using System.IO;
using IXRITRA.Funktionen.WebApi.MailClient;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting;

namespace IXRITRA.Logging.Sinks
{
	/// <summary>
	/// Serilog-Senke, die jedes Ereignis als Mail über den <see cref="MailClient"/> versendet
	/// (die Stufe begrenzt der Aufrufer, z. B. restrictedToMinimumLevel: Error)
	/// </summary>
	public class GsEmailSink : ILogEventSink
	{
		/// <summary>
		/// Angaben zur App, die in jeder Mail stehen
		/// </summary>
		public static class App
		{
			public static string Name { get; set; }
			public static Version Version { get; set; }
			public static string Betriebssystem { get; set; }
		}

		/// <summary>
		/// Angaben zum Lizenznehmer, die in jeder Mail stehen
		/// </summary>
		public static class Kunde
		{
			public static string Name { get; set; }
			public static string Lizenznummer { get; set; }
		}

		private readonly MailAddress Empfänger;
		private readonly ITextFormatter Formatter;

		public GsEmailSink(MailAddress Empfänger, ITextFormatter Formatter)
		{
			this.Empfänger = Empfänger;
			this.Formatter = Formatter;
		}

		public void Emit(LogEvent logEvent)
		{
			var text = new StringWriter();
			Formatter.Format(logEvent, text);
			text.WriteLine();
			text.WriteLine($"App: {App.Name} {App.Version}, Betriebssystem: {App.Betriebssystem}");
			text.WriteLine($"Kunde: {Kunde.Name}, Lizenznummer: {Kunde.Lizenznummer}");

			var nachricht = new MailMessage
			{
				Empfänger = Empfänger,
				Sender = new MailAddress(Empfänger.Address, App.Name),
				Betreff = $"{App.Name} {logEvent.Level}: {logEvent.Exception?.Message ?? logEvent.RenderMessage()}",
				Body = text.ToString()
			};
			// Der Logger wartet nicht auf das Senden
			_ = MailClient.SendMailAsync(nachricht);
		}
	}
}
