// Stands in for Serilog.Sinks.Udp (LoggerSinkConfiguration.Udp(remoteAddress, remotePort, family, formatter);
// 007 IxritraLogger adds it only on one emulator device name). Each event is formatted and sent as one UTF-8 UDP
// datagram to the address and port given; nothing is sent unless a logger is configured with it.
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting;
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Serilog
{
	public static class UdpSinkExtensions
	{
		public static LoggerConfiguration Udp(this LoggerSinkConfiguration sinkConfiguration, string remoteAddress, int remotePort, AddressFamily family, ITextFormatter formatter)
		{
			return sinkConfiguration.Sink(new UdpSink(remoteAddress, remotePort, family, formatter));
		}

		private sealed class UdpSink : ILogEventSink, IDisposable
		{
			private readonly string remoteAddress;
			private readonly int remotePort;
			private readonly ITextFormatter formatter;
			private readonly UdpClient client;

			public UdpSink(string remoteAddress, int remotePort, AddressFamily family, ITextFormatter formatter)
			{
				this.remoteAddress = remoteAddress;
				this.remotePort = remotePort;
				this.formatter = formatter;
				client = new UdpClient(family);
			}

			public void Emit(LogEvent logEvent)
			{
				StringWriter writer = new StringWriter();
				formatter.Format(logEvent, writer);
				byte[] bytes = Encoding.UTF8.GetBytes(writer.ToString());
				client.Send(bytes, bytes.Length, remoteAddress, remotePort);
			}

			public void Dispose() => client.Dispose();
		}
	}
}
