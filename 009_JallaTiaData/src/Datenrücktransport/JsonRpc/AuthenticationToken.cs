/*
 * Holds the user token that RpcAnfrageHeader carries as authentication.
 */
namespace JallaTia.Data.Datenrücktransport.JsonRpc {
    public class AuthenticationToken {
        public string UserToken { get; set; }
    }
}
