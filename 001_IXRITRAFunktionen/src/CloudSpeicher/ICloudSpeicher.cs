/*
 * Path-based operations on a cloud store: create directories, check existence, read metadata,
 * download as bytes or as a stream, delete, and upload from bytes or a stream. GetAsync may return
 * null, so callers must check the result before reading.
 */
using System.IO;
using System.Threading.Tasks;

namespace IXRITRA.Funktionen.CloudSpeicher
{
    public interface ICloudSpeicher
    {
        Task CreateDirectoryAsync(string path);
        Task<bool> ExistAsync(string path);
        Task<FileInfo> GetFileInfoAsync(string path);
        Task<byte[]> GetBytesAsync(string path);
        Task<Stream?> GetAsync(string path);
        Task<bool> DeleteAsync(string path);
        Task<bool> UploadAsync(string path, byte[] buffer );
        Task<bool> UploadAsync(string path, Stream s);
    }
}
