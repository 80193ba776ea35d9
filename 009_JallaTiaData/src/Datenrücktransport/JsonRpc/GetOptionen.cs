/*
 * Options for a forwarded request; UserToken and PostData match the keys of the Optionen
 * dictionary that AnfrageStellenAsync builds.
 */
namespace JallaTia.Data.Datenrücktransport.JsonRpc {
    public class GetOptionen {
        public string UserToken { get; set; }

        public string PostData { get; set; }
        public string RequestUrl { get; set; }
    }
}
