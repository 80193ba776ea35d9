/*
 * Image message body with fixed type m.image that carries a caption or file name and a content
 * URL.
 */
namespace IXRITRA.Funktionen.Messanger.MatrixMessanger.Event
{
	public class ImageMessageEvent
	{

		public string msgtype { get; } = "m.image";

		public ImageMessageEvent(string body, string url)
		{
			this.body = body;
			this.url = url;
		}

		public string body { get; set; }
		public string url { get; set; }

	}

}
