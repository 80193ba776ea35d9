/*
 * Opens and holds a JSON-RPC connection to a connection server and exposes one proxy per remote
 * channel. MitVerbindungsServerVerbindenAsync first tries to reuse a live TCP connection by
 * pinging it. Otherwise it resolves BaseAddress, connects a new KanalClient and opens the channels
 * one after another by interface name, adding the Fahrtenbuch channel only for recent server
 * versions. The channel properties are assigned only by that connect call, so BaseAddress must be
 * set before it. Dispose closes the client and sets the channel properties it lists back to null.
 */
using JallaTia.Data.Datenrücktransport.JsonRpc.Kanäle;
using IXRITRA.Funktionen.JsonRpc;
using IXRITRA.Logging;
using Serilog;
using System;
using System.Net;
using System.Threading.Tasks;

namespace JallaTia.Data.Datenrücktransport.JsonRpc {
    public class JsonRpcClient : IDisposable {

        private ILogger logger;
        public Uri BaseAddress { get; set; }

        public JsonRpcClient() {
            logger = SerilogExtension.Logger.ForContext<JsonRpcClient>();
        }



        /// <summary>
        /// The underlying connection. It is replaced on every full connect, and set to null when
        /// the host does not resolve or on Dispose.
        /// </summary>
        private KanalClient _client { get; set; }

        public IAuthKanal AuthKanal { get; private set; }

        public INeutralKanal NeutralKanal { get; private set; }

        public IAdressverwaltungKanal AdressverwaltungKanal { get; private set; }

        public IAuftragsverwaltungKanal AuftragsverwaltungKanal { get; private set; }

        public IDatenkarussellKanal DatenkarussellKanal { get; private set; }

        public IFilterKanal FilterKanal { get; private set; }

        public IKonfigurationKanal KonfigurationKanal { get; private set; }

        public ITimKanal TimKanal { get; private set; }

        /// <summary>
        /// Interface zum Prüfen der Anmeldedaten -> ermitteln des AppKeys für den Aufruf aller anderen Interfaces
        /// </summary>
        public ILoginKanal LoginKanal { get; private set; }

        public IStundenzettelImportKanal StundenzettelImportKanal { get; private set; }

        public IFahrtenbuchKanal FahrzeugverwaltungKanal { get; private set; }





        /// <summary>
        /// Returns true when connected and false on any failure; failures are logged, not thrown.
        /// It can be called repeatedly, because with a live connection it only pings.
        /// </summary>
        public async Task<bool> MitVerbindungsServerVerbindenAsync() {
            try {
                logger.TraceStart(nameof(MitVerbindungsServerVerbindenAsync));


                // Fast path: a connected socket is checked with a ping and that result is returned
                // directly. Only a lost connection falls through to a full reconnect; other errors
                // end in the outer catch and return false.
                if (_client != null && _client.TcpClient.Connected) {
                    try {
                        return await NeutralKanal.PINGAsync();
                    } catch (StreamJsonRpc.ConnectionLostException ex) { 
                        logger.Error(ex, $"{nameof(MitVerbindungsServerVerbindenAsync)}1");
                        logger.Information("versuche Verbindung erneut aufzubauen");
                    }
                
                }

              
                logger.Information($"jsonrpc.ConnectAsync({BaseAddress})");
                // A new client that formats messages with System.Text.Json. Every channel proxy
                // below is taken from this new client.
                _client = new KanalClient(eMessageFormatter.SystemTextJSON);

                // All resolved addresses are passed to ConnectAsync. An empty result means the
                // server was not found.
                IPAddress[] erg = await System.Net.Dns.GetHostAddressesAsync(BaseAddress.DnsSafeHost);
                if (erg.Length > 0) {
                    logger.Information($"Start ConnectAsync(); Warte auf Ende");
                    await _client.ConnectAsync(erg, BaseAddress.Port);
                    logger.Information($"Ende ConnectAsync()");
                    logger.Information($"Start Anfrage nach PRIRILOR RS Version");

                    logger.Information($"Start INeutralKanal(); Warte auf Ende");
                    // Each channel is opened under the interface name as a string, for example
                    // "INeutralKanal", so the server must offer channels under exactly these
                    // names.
                    NeutralKanal = await _client.VerbindeMitKanalAsync<INeutralKanal>(nameof(INeutralKanal));
                    logger.Information($"Ende INeutralKanal()");

                    logger.Information($"Start IAuthKanal(); Warte auf Ende");
                    AuthKanal = await _client.VerbindeMitKanalAsync<IAuthKanal>(nameof(IAuthKanal));
                    logger.Information($"Ende IAuthKanal()");

                    logger.Information($"Start IAdressverwaltungKanal(); Warte auf Ende");
                    AdressverwaltungKanal = await _client.VerbindeMitKanalAsync<IAdressverwaltungKanal>(nameof(IAdressverwaltungKanal));
                    logger.Information($"Ende IAdressverwaltungKanal()");

                    logger.Information($"Start IAuftragsverwaltungKanal(); Warte auf Ende");
                    AuftragsverwaltungKanal = await _client.VerbindeMitKanalAsync<IAuftragsverwaltungKanal>(nameof(IAuftragsverwaltungKanal));
                    logger.Information($"Ende IAuftragsverwaltungKanal()");

                    logger.Information($"Start IDatenkarussellKanal(); Warte auf Ende");
                    DatenkarussellKanal = await _client.VerbindeMitKanalAsync<IDatenkarussellKanal>(nameof(IDatenkarussellKanal));
                    logger.Information($"Ende IDatenkarussellKanal()");

                    logger.Information($"Start IFilterKanal(); Warte auf Ende");
                    FilterKanal = await _client.VerbindeMitKanalAsync<IFilterKanal>(nameof(IFilterKanal));
                    logger.Information($"Ende IFilterKanal()");

                    logger.Information($"Start IKonfigurationKanal(); Warte auf Ende");
                    KonfigurationKanal = await _client.VerbindeMitKanalAsync<IKonfigurationKanal>(nameof(IKonfigurationKanal));
                    logger.Information($"Ende IKonfigurationKanal()");

                    logger.Information($"Start ITimKanal(); Warte auf Ende");
                    TimKanal = await _client.VerbindeMitKanalAsync<ITimKanal>(nameof(ITimKanal));
                    logger.Information($"Ende ITimKanal()");

                    logger.Information($"Start ILoginKanal(); Warte auf Ende");
                    LoginKanal = await _client.VerbindeMitKanalAsync<ILoginKanal>(nameof(ILoginKanal));
                    logger.Information($"Ende ILoginKanal()");

                    logger.Information($"Start IStundenzettelImportKanal(); Warte auf Ende");
                    StundenzettelImportKanal = await _client.VerbindeMitKanalAsync<IStundenzettelImportKanal>(nameof(IStundenzettelImportKanal));
                    logger.Information($"Ende IStundenzettelImportKanal()");


                    //Ab diesem Zeitpunkt kann PINGAsync aufgerufen werden
                    var pririlorRs = await NeutralKanal.VersionAsync();
                    logger.Debug("PRIRILOR RS Version {@0}", pririlorRs);

                    if(pririlorRs >= new Version(25, 1, 21, 1)) {
                        logger.Information($"Start IStundenzettelImportKanal(); Warte auf Ende");
                        FahrzeugverwaltungKanal = await _client.VerbindeMitKanalAsync<IFahrtenbuchKanal>(nameof(IFahrtenbuchKanal));
                        logger.Information($"Ende IStundenzettelImportKanal()");
                    }


                    

                    logger.Information($"Frage PING an Server an");
                    // The final ping must finish without throwing, but its result does not change
                    // the returned true.
                    bool ret = await NeutralKanal.PINGAsync(); 
                    return true;
                }

                // No address resolved: the client is dropped, so the next call builds a new one.
                _client = null;
                return false; // verbindungsserver nicht gefunden
            } catch (Exception ex) {
                // Any failure is logged and reported as false, including a null BaseAddress or a
                // channel that fails to open. Channels opened before the failure stay assigned.
                logger.Error(ex, $"{nameof(MitVerbindungsServerVerbindenAsync)}2");
                return false;
            }


        }

        /// <summary>
        /// Disposes the underlying client and nulls the channel proxies set here. A second call
        /// skips the dispose because _client is already null.
        /// </summary>
        public void Dispose() {
            if (_client != null) {
                _client.Dispose();
                _client = null;
            }
            AdressverwaltungKanal = null;
            AuftragsverwaltungKanal = null;
            DatenkarussellKanal = null;
            FilterKanal = null;
            KonfigurationKanal = null;
            NeutralKanal = null;
            TimKanal = null;
            LoginKanal = null;
            StundenzettelImportKanal = null;
        }

    }

}
