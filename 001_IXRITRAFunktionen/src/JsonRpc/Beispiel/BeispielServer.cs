/*
 * Sample RPC target that answers ping, machine name and local time with tasks that are already
 * completed.
 */
using System.Threading.Tasks;

namespace IXRITRA.Funktionen.JsonRpc.Beispiel
{
    
    public class BeispielServer : IBeispielInterface
    {

        public static string HeaderBeispiel = "GsBroadcastBeispielHeader";

        public async Task<bool> PingAsync()
        {
            return await Task.FromResult(true);
        }

        public async Task<string> ServerNameAsync()
        {
            return await Task.FromResult(System.Environment.MachineName );
        }

        public async Task<System.DateTime> ServerUhrzeitAsync()
        {
            return await Task.FromResult(System.DateTime.Now);
        } 

    }
}
