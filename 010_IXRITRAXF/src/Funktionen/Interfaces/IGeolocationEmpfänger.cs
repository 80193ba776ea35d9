using IXRITRA.XF.Funktionen.Geolocation;

namespace IXRITRA.XF.Funktionen.Interfaces
{
	/// <summary>
	/// Platform position feed: pushes each fix into GsGeolocation.UpdateaPosition until stopped.
	/// </summary>
	public interface IGeolocationEmpfänger
	{
		void Start(GsGeolocation geolocation);
		void Stop();
	}
}
