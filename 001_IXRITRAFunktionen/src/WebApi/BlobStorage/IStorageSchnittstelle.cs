/*
 * The same ping, existence, upload, delete and download operations as ICacheStorage, without
 * client, Id, progress or disposal.
 */
using System.Threading.Tasks;

namespace IXRITRA.Funktionen.WebApi.BlobStorage
{
    public interface IStorageSchnittstelle<T>
    {
        Task<bool> PingAsync();
        Task<bool> ExistsAsync();
        Task<bool> UploadAsync(T Data);
        Task<bool> DeleteAsync();
        Task<T> DownloadAsync();
    }
}
