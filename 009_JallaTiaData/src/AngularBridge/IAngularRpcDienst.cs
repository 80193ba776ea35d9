/*
 * A service has a name and runs a named method with JSON parameters; a channel sends script text.
 */
using System.Text.Json;
using System.Threading.Tasks;

namespace JallaTia.Data.AngularBridge
{
    public interface IAngularRpcDienst
    {
        string DienstName { get; }

        Task<object> MethodeAusfuehrenAsync(string methodName, JsonElement parameters);
    }

    public interface IAngularRpcKanal
    {
        Task SendeJavaScriptAsync(string skript);
    }
}
