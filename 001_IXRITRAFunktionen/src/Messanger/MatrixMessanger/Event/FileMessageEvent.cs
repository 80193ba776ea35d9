/*
 * Message body for a file attachment: the shown file name and the content URI that the upload
 * returned.
 */
namespace IXRITRA.Funktionen.Messanger.MatrixMessanger.Event
{
	public class FileMessageEvent
	{

		public string msgtype { get; } = "m.file";

		public FileMessageEvent(string body, string url)
		{
			this.body = body;
			this.url = url;
		}

		public string body { get; set; }
		public string url { get; set; }

	}

}
