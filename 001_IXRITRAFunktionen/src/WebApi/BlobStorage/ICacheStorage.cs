/*
 * Contract for a value of type T stored as a blob through a WebApiClient and identified by Id. It
 * offers ping, existence check, download, upload and delete, and it is disposable.
 */
using System;
using System.Threading.Tasks;

namespace IXRITRA.Funktionen.WebApi.BlobStorage
{
    /// <summary>
    /// Reports transfer progress as the bytes of the current step, the bytes so far and the
    /// expected total.
    /// </summary>
    public delegate void ProgressDelegate(long bytes, long totalBytes, long totalBytesExpected);

    public interface ICacheStorage<T> : IDisposable
    {
        WebApiClient client { get; set; }
        Guid Id { get; set; }
        ProgressDelegate? Progress { get; set; }

        Task<bool> PingAsync();
        Task<bool> ExistsAsync();
        Task<T> DownloadAsync();
        Task<bool> UploadAsync(T Data);
        Task<bool> DeleteAsync();
        

    }
}
