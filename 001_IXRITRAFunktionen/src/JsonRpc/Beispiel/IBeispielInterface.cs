/*
 * Example JSON-RPC contract with three asynchronous calls: a ping, the server's current time and
 * the server's name.
 */
using System;
using System.Threading.Tasks;

namespace IXRITRA.Funktionen.JsonRpc.Beispiel
{
    public interface IBeispielInterface
    {
        Task<bool> PingAsync();
        Task<DateTime> ServerUhrzeitAsync();

        Task<string> ServerNameAsync();
    }
}
