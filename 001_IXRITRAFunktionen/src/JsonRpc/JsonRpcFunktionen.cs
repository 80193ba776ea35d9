using System.IO;
using StreamJsonRpc;

namespace IXRITRA.Funktionen.JsonRpc
{
	/// <summary>
	/// Hilfen für StreamJsonRpc
	/// </summary>
	public static class JsonRpcFunktionen
	{
		/// <summary>
		/// Baut den MessageHandler für das gewählte Format auf dem Stream
		/// </summary>
		public static IJsonRpcMessageHandler BuildMessageHandler(eMessageFormatter Formatter, Stream Stream)
		{
			switch (Formatter)
			{
				case eMessageFormatter.SystemTextJsonFormatter:
					return new HeaderDelimitedMessageHandler(Stream, Stream, new StreamJsonRpc.SystemTextJsonFormatter());
				case eMessageFormatter.MessagePackFormatter:
					return new LengthHeaderMessageHandler(Stream, Stream, new StreamJsonRpc.MessagePackFormatter());
				default:
					return new HeaderDelimitedMessageHandler(Stream, Stream, new JsonMessageFormatter());
			}
		}
	}
}
