// Stands in for Serilog.Formatting.Log4Net (Log4NetTextFormatter, its options builder with UseCDataMode and
// UseNoXmlNamespace, CDataMode; 007 IxritraLogger). Writes each Serilog event as a log4net XML <event> (timestamp,
// level, logger from SourceContext, thread from ThreadId, properties, message, exception), one event after the
// other in the file, with or without the log4net: namespace prefix.
using Serilog.Events;
using Serilog.Formatting;
using System;
using System.IO;
using System.Linq;
using System.Xml;

namespace Serilog.Formatting.Log4Net
{
	public enum CDataMode
	{
		Always,
		Never,
		IfNeeded
	}

	public class Log4NetTextFormatterOptionsBuilder
	{
		internal CDataMode CDataMode { get; private set; } = CDataMode.Always;
		internal bool XmlNamespace { get; private set; } = true;

		public Log4NetTextFormatterOptionsBuilder UseCDataMode(CDataMode cDataMode)
		{
			CDataMode = cDataMode;
			return this;
		}

		public Log4NetTextFormatterOptionsBuilder UseNoXmlNamespace()
		{
			XmlNamespace = false;
			return this;
		}
	}

	public class Log4NetTextFormatter : ITextFormatter
	{
		private const string Log4NetNamespace = "http://logging.apache.org/log4net/schemas/log4net-events-1.2/";
		private readonly Log4NetTextFormatterOptionsBuilder options = new Log4NetTextFormatterOptionsBuilder();

		public Log4NetTextFormatter(Action<Log4NetTextFormatterOptionsBuilder> configureOptions = null)
		{
			configureOptions?.Invoke(options);
		}

		public void Format(LogEvent logEvent, TextWriter output)
		{
			XmlWriterSettings settings = new XmlWriterSettings { OmitXmlDeclaration = true, ConformanceLevel = ConformanceLevel.Fragment, Indent = true, IndentChars = "  ", NamespaceHandling = NamespaceHandling.OmitDuplicates };
			using (XmlWriter writer = XmlWriter.Create(output, settings))
			{
				Start(writer, "event");
				writer.WriteAttributeString("timestamp", logEvent.Timestamp.ToString("yyyy-MM-ddTHH:mm:ss.fffzzz"));
				writer.WriteAttributeString("level", Level(logEvent.Level));
				if (logEvent.Properties.TryGetValue("SourceContext", out LogEventPropertyValue quelle))
					writer.WriteAttributeString("logger", Text(quelle));
				if (logEvent.Properties.TryGetValue("ThreadId", out LogEventPropertyValue thread))
					writer.WriteAttributeString("thread", Text(thread));

				var eigenschaften = logEvent.Properties.Where(x => x.Key != "SourceContext" && x.Key != "ThreadId").ToList();
				if (eigenschaften.Count > 0)
				{
					Start(writer, "properties");
					foreach (var eigenschaft in eigenschaften)
					{
						Start(writer, "data");
						writer.WriteAttributeString("name", eigenschaft.Key);
						writer.WriteAttributeString("value", Text(eigenschaft.Value));
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
				}

				Start(writer, "message");
				Inhalt(writer, logEvent.RenderMessage());
				writer.WriteEndElement();

				if (logEvent.Exception != null)
				{
					Start(writer, "exception");
					Inhalt(writer, logEvent.Exception.ToString());
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
			output.WriteLine();
		}

		private void Start(XmlWriter writer, string name)
		{
			if (options.XmlNamespace)
				writer.WriteStartElement("log4net", name, Log4NetNamespace);
			else
				writer.WriteStartElement(name);
		}

		private void Inhalt(XmlWriter writer, string text)
		{
			bool cdata = options.CDataMode == CDataMode.Always
				|| (options.CDataMode == CDataMode.IfNeeded && text.IndexOfAny(new[] { '<', '>', '&', '"', '\'' }) >= 0);
			if (cdata && !text.Contains("]]>"))
				writer.WriteCData(text);
			else
				writer.WriteString(text);
		}

		private static string Text(LogEventPropertyValue value)
		{
			return value is ScalarValue scalar && scalar.Value is string s ? s : value.ToString();
		}

		private static string Level(LogEventLevel level)
		{
			switch (level)
			{
				case LogEventLevel.Verbose: return "TRACE";
				case LogEventLevel.Debug: return "DEBUG";
				case LogEventLevel.Information: return "INFO";
				case LogEventLevel.Warning: return "WARN";
				case LogEventLevel.Error: return "ERROR";
				default: return "FATAL";
			}
		}
	}
}
