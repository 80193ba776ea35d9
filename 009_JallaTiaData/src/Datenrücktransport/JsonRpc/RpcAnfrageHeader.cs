/*
 * Request header that wraps the AuthenticationToken holding the user token.
 */
namespace JallaTia.Data.Datenrücktransport.JsonRpc {
    public class RpcAnfrageHeader {
        public AuthenticationToken Authentication { get; set; }
    }
}
