/*
 * Wraps the platform IDownloader resolved through DependencyService. Each download hooks this
 * object's progress handlers onto the platform event, and Dispose unhooks them.
 */
using IXRITRA.XF.Funktionen.Interfaces;
using System;
using System.Text;
using Xamarin.Forms;

namespace IXRITRA.XF.Klassen
{
    public class Downloader : IDisposable
    {
        public event Action<int> ProgressChangedEvent;

        public void Dispose()
        {
            try
            {
                // Removes the handler list that is current at this moment, and any exception is
                // swallowed. Handlers added after a download began are not removed.
                DependencyService.Get<IDownloader>().ProgressChangedEvent -= ProgressChangedEvent;
            }
            catch (Exception)
            {
            }
        }

        public async System.Threading.Tasks.Task<string> DownloadStringAsync(string URL)
        {

            // Decodes the bytes with Encoding.Default.
            return Encoding.Default.GetString(await DownloadAsync(URL));
        }

        public System.Threading.Tasks.Task<byte[]> DownloadAsync(string URL)
        {
            // Adds the handlers current at call time; if none are subscribed, nothing is added.
            // Each call adds them again.
            DependencyService.Get<IDownloader>().ProgressChangedEvent += ProgressChangedEvent;
            return DependencyService.Get<IDownloader>().DownloadAsync(URL);
        }
    }
}
