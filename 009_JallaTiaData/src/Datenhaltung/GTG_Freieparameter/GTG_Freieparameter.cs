using JallaTia.Data.Datenhaltung.JsonDB;

namespace JallaTia.Data.Datenhaltung.GTG_Freieparameter
{
	/// <summary>
	/// The free parameters (switches, see eSchalter) sent back with an order.
	/// </summary>
	public class GTG_Freieparameter
	{
		public byte[] AsByte()
		{
			return JsonDatenSpeicherung.AsByte(this);
		}
	}

	public class GTG_FreieparameterItem
	{
	}
}
