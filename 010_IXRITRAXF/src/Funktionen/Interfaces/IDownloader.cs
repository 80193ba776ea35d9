using System;
using System.Threading.Tasks;

namespace IXRITRA.XF.Funktionen.Interfaces
{
	/// <summary>
	/// Platform download with progress in percent (Android: IXRITRAXamarinSystemImplementation).
	/// </summary>
	public interface IDownloader
	{
		event Action<int> ProgressChangedEvent;
		Task<byte[]> DownloadAsync(string URL);
	}
}
