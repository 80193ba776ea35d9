using System.Threading.Tasks;

namespace IXRITRA.Funktionen.JsonRpc.StandardServer
{
    /// <summary>
    /// Generic command channel: one call carries a command or file name plus optional data.
    /// </summary>
    public interface IStandardCommandResponseInterface
    {
        Task<bool> PingAsync();
        //es muss byte[] sein siehe GSObjekttyp3.GSByteClass, da es als base64 codiert wird und so von js dekodiert werden kann
        Task<byte[]> CommandAsync(string BefehlOderDatei, byte[] Data = null);
    }
}
