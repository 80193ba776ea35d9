namespace IXRITRA.Funktionen.WebApi.Lizenz.Datenbank
{
	/// <summary>
	/// Seriennummer (Produktschlüssel) eines Programms
	/// </summary>
	public class Seriennummer
	{
		/// <summary>
		/// Programme, für die Schlüssel ausgegeben werden
		/// </summary>
		public enum eProgrammId
		{
			NorbeTiaLite
		}
	}
}
