using System;
using System.Linq;
using System.Net.Security;
using System.Net.Sockets;
using System.Threading.Tasks;
using IXRITRA.Funktionen.JsonRpc;
using IXRITRA.Logging;
using Nerdbank.Streams;
using Serilog;

namespace NorbeTiaLT.Klassen
{
    /// <summary>
    /// The project export's Wi-Fi transfer to the desktop program, whose address comes from the scanned QR code
    /// ("RPC=host:port"). The desktop side is a KanalHost (001): TLS, a multiplexing stream and one JSON-RPC channel;
    /// its methods carry the names of this class's members.
    /// </summary>
    public class NorbeTiaLiteNachGeo8Verbindung : IDisposable
    {
        private readonly ILogger _log = SerilogExtension.Logger.ForContext<NorbeTiaLiteNachGeo8Verbindung>();
        private readonly string _host;
        private readonly int _port;
        private TcpClient _client;
        private StreamJsonRpc.JsonRpc _rpc;

        public NorbeTiaLiteNachGeo8Verbindung(string rpcQrTeil)
        {
            string[] adresse = rpcQrTeil.Substring("RPC=".Length).Split(':');
            _host = adresse[0];
            _port = int.Parse(adresse.Last());
        }

        public async Task<bool> ConnectAsync()
        {
            try
            {
                _client = new TcpClient();
                await _client.ConnectAsync(_host, _port);
                // The desktop program in the surveyor's WLAN signs with its own certificate.
                SslStream ssl = new SslStream(_client.GetStream(), false, (s, c, k, f) => true);
                await ssl.AuthenticateAsClientAsync(_host);
                var mp = await MultiplexingStream.CreateAsync(ssl);
                var kanal = await mp.AcceptChannelAsync("NorbeTiaLite");
                _rpc = new StreamJsonRpc.JsonRpc(JsonRpcFunktionen.BuildMessageHandler(eMessageFormatter.NewtonsoftJsonFormatter, kanal.AsStream()));
                _rpc.StartListening();
                return true;
            }
            catch (Exception ex)
            {
                _log.Warning(ex, "ConnectAsync");
                return false;
            }
        }

        public Task<bool> SendProjektAsync(byte[] projekt) => _rpc.InvokeAsync<bool>("SendProjektAsync", projekt);

        /// <summary>
        /// Loads the desktop program's parameter ZIP and merges it into the settings.
        /// </summary>
        public async Task EinstellungenNachladenUndImportierenAsync()
        {
            byte[] zip = await _rpc.InvokeAsync<byte[]>("EinstellungenNachladenAsync");
            if (zip != null)
                await Projektmanager.Instanz.Einstellung.ImportNorbeTia2TabletParameterAsync(zip, true);
        }

        public Task CloseAsync()
        {
            Dispose();
            return Task.CompletedTask;
        }

        public void Dispose()
        {
            _rpc?.Dispose();
            _client?.Dispose();
        }
    }
}
