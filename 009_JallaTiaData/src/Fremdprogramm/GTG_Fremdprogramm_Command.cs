using JallaTia.Data.Datenhaltung.JsonDB;

namespace JallaTia.Data.Fremdprogramm
{
	/// <summary>
	/// Command with which another program (the order app or a norbetia:// link) starts the app for
	/// an order: the order hub's address, the user's and the server's token, and the order.
	/// </summary>
	public class GTG_Fremdprogramm_Command
	{
		public string PririlorBaseAdress { get; set; }

		public string UserToken { get; set; }

		public string ServerToken { get; set; }

		public Datenhaltung.GTG_Auftrag.GTG_Auftrag Auftrag { get; set; }

		public string AsJson()
		{
			return JsonDatenSpeicherung.AsJson(this);
		}
	}
}
