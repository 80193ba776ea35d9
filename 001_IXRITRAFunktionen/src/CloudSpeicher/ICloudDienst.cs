/*
 * LoginAsync signs in, and AppOrdner and Drive expose two separate ICloudSpeicher storage areas.
 */
using System.Threading.Tasks;

namespace IXRITRA.Funktionen.CloudSpeicher
{
    public interface ICloudDienst
    {
        Task<bool> LoginAsync();

        ICloudSpeicher AppOrdner { get; }
        ICloudSpeicher Drive { get; }

    }
}
