using IXRITRA.Funktionen.WebApi.Lizenz.Datenbank;

namespace IXRITRA.Funktionen.WebApi.Lizenz.Austausch
{
	/// <summary>
	/// Anfrage zur Aktivierung eines Lizenzschlüssels auf einem Gerät
	/// </summary>
	public class LizenzAktivierungV1
	{
		public string LizenzSchlüssel { get; set; }
		public string ComputerName { get; set; }
		public string Fingerprint { get; set; }
	}

	/// <summary>
	/// Anfrage eines Demo-Schlüssels
	/// </summary>
	public class NeuerDemoKundeAnfrage
	{
		public string email { get; set; }
		public string name { get; set; }
		public string Fingerprint { get; set; }
		public Seriennummer.eProgrammId ProgrammId { get; set; }
	}

	/// <summary>
	/// Antwort auf die Demo-Anfrage: bei Erfolg der Schlüssel (SN), sonst die Beschreibung des Fehlers
	/// </summary>
	public class NeuerDemoKundeResult
	{
		public bool Erfolg { get; set; }
		public string SN { get; set; }
		public string Beschreibung { get; set; }
	}
}
