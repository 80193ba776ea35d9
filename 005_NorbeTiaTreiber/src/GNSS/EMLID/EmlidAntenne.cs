namespace NorbeTia.Treiber.GNSS.EMLID
{
	/// <summary>
	/// Diese Klasse repräsentiert eine Emlid-Antenne. 
	/// </summary>
	public class EmlidAntenne
	{
		/// <summary>
		/// Liefert die Bezeichnung sowie die IP des Servers, auf dem der Ntripcaster konfiguriert ist.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// With the empty defaults this gives " ()".
			return Bezeichnung + " (" + IP + ")";
		}


		/// <summary>
		/// Bezeichnung des zugrundeliegenden Ntrip-Casters (Bezeichnung kann in den entsprechenden Caster-Properties geändert werden).
		/// </summary>
		public string Bezeichnung { get; set; } = string.Empty;
		/// <summary>
		/// IP-Adresse des Servers, auf dem der Ntrip-Caster läuft.
		/// </summary>
		public string IP { get; set; } = string.Empty;
	}
}
