using JallaTia.Data.Datenhaltung.JsonDB;

namespace JallaTia.Data.Datenhaltung.GTG_Auftrag
{
	/// <summary>
	/// An order of the order management, as handed to the app (internal and customer-facing number).
	/// </summary>
	public class GTG_Auftrag
	{
		public string AuftragsnummerIntern { get; set; }

		public string Auftragsnummer { get; set; }

		public byte[] AsByte()
		{
			return JsonDatenSpeicherung.AsByte(this);
		}
	}

	/// <summary>
	/// A photo taken for an order, sent back with it.
	/// </summary>
	public class GTG_Auftrags_Foto
	{
	}
}
