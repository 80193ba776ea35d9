/*
 * Text message body whose HTML form wraps the plain text in a paragraph, so both forms carry the
 * same text.
 */
namespace IXRITRA.Funktionen.Messanger.MatrixMessanger.Event
{
	public class MessageEvent
	{
		public MessageEvent(string Message)
		{
			body = Message;
			formatted_body = $"<p>{body}</p>\n";
		}

		public string msgtype { get; } = "m.text";

		public string format = "org.matrix.custom.html";

		public string body { get; }

		public string formatted_body { get; }

	}
}
