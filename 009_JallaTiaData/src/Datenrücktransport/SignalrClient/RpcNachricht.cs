/*
 * Message envelope exchanged over the SignalR tunnel. Each new instance gets a fresh GUID string
 * as NachrichtenId, which the client uses to pair a response with its pending request.
 */
using System;

namespace JallaTia.Data.Datenrücktransport.SignalrClient {
    public class RpcNachricht {
       public string NachrichtenId { get; set; } = Guid.NewGuid().ToString();


        public string QuickConnectId { get; set; }
        public string Absender { get; set; }
        public string Ziel { get; set; }
        public string Kanal { get; set; }
        public string Aktion { get; set; }
        public object Inhalt { get; set; }
        public bool IstAntwort { get; set; }
        public bool IstFehler { get; set; }

        public RpcNachricht() { }

        /// <summary>
        /// absender and ziel become Absender and Ziel; the tunnel client passes its UserToken and
        /// ServerToken here.
        /// </summary>
        public RpcNachricht(string absender, string ziel)
        {
            NachrichtenId = Guid.NewGuid().ToString();
            Absender = absender;
            Ziel = ziel;
        }

        private static string GenerateUuid()
        {
            return Guid.NewGuid().ToString();
        }
    }
}
