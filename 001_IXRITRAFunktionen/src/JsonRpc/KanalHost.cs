/*
 * Accepts TCP connections and wraps each one in a TLS 1.2 server stream. Over that stream it
 * builds a multiplexing stream and offers one named channel per IKanal. Each channel gets a
 * JSON-RPC connection with the IKanal as its local target, reported through ClientConnected. Port
 * 0 lets the system choose a port, and the real port is read after the listener starts and
 * announced through PortChanged. StartMitSsl stops any earlier run and creates a fresh token
 * source. Stop cancels that source and stops the listener.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Security;
using System.Security.Authentication;
using Nerdbank.Streams;
using IXRITRA.Logging;
using Serilog;
using StreamJsonRpc;
using System.Security.Cryptography.X509Certificates;
using System.Net;
using System.Net.Sockets;
using static IXRITRA.Funktionen.JsonRpc.KanalHost;
using System.Collections.Generic;

namespace IXRITRA.Funktionen.JsonRpc
{
    public class KanalHost
    {

        private ILogger _logger = Log.Logger.ForContext<KanalHost>();

        public delegate void PortChangedEventHandler(object sender, PortChangedEventArgs e);
        public event PortChangedEventHandler PortChanged;

        /// <summary>
        /// Raised on pool threads, once for each channel of each client, with the channel name and
        /// its running connection.
        /// </summary>
        public delegate void ClientConnectedEventHandler(object sender, string Kanel, StreamJsonRpc.JsonRpc client);
        public event ClientConnectedEventHandler ClientConnected;


        private eMessageFormatter _messageFormatter;

        private UdpClient UDP;

        private int _Port = 0;
        /// <summary>
        /// The setter raises PortChanged only when the value changes. Starting with a fixed port
        /// therefore raises nothing, while port 0 raises the event once the real port is known.
        /// </summary>
        public int Port
        {
            get => _Port; private set
            {
                if (value == this._Port) return;
                this._Port = value;
                PortChanged?.Invoke(this, new PortChangedEventArgs(value));
            }
        }

        private TcpListener _TcpListener;
        public TcpListener TcpListener
        {
            get => _TcpListener;
        }

        private CancellationTokenSource _serverCts = null;

        /// <summary>
        /// The listener is bound to all IPv4 addresses but not started here.
        /// </summary>
        public KanalHost(int Port, eMessageFormatter messageFormatter)
        {
            _messageFormatter = messageFormatter;
            this.Port = Port;
            _TcpListener = new TcpListener(IPAddress.Any, Port);
        }


        /// <summary>
        /// Runs until the token source of its own start is cancelled. The token is checked once per
        /// pass, after a client was accepted or an error was logged, because AcceptTcpClient blocks
        /// until then.
        /// </summary>
        private async void _Start(X509Certificate2 sslCertifikat, IEnumerable<IKanal> lstKanäle)
        {
            this._logger.TraceStart();

            // This start's own token source is kept, so a later StartMitSsl that replaces
            // _serverCts does not keep this loop running.
            CancellationTokenSource serverCts = _serverCts;

            try
            {
                this._TcpListener.Start();

                // get the actual port number
                this.Port = int.Parse(this._TcpListener.LocalEndpoint.ToString().Split(':')[1]);
                _logger.Debug("verwende Port: {0}", this.Port);
            }
            catch (Exception ex)
            {
                // When the listener fails to start, the method returns and the accept loop never
                // runs.
                this._logger.Error(ex, "Start des TcpListener");
                return;
            }

            while (!serverCts.IsCancellationRequested)
            {
                try
                {
                    this._logger.Information("Warte auf eingehende Verbidungen");
                    // When Stop stops the listener, this call throws. The exception is caught
                    // below, and the loop then sees the cancelled token and exits.
                    TcpClient c = _TcpListener.AcceptTcpClient();
                    this._logger.Information("Client verbunden");
                    // The handshake runs on a pool thread so the loop can accept the next client
                    // right away.
                    _ = Task.Run(async () =>
                    {
                        try
                        {
                            this._logger.Information("erstelle SSL Verschlüsselung");
                            SslStream sslStream = new SslStream(c.GetStream(), false, null, null, EncryptionPolicy.RequireEncryption);
                            // The server offers TLS 1.2 only, needs no client certificate, and
                            // does not check revocation.
                            sslStream.AuthenticateAsServer(sslCertifikat, false, SslProtocols.Tls12, false);
                            var mp = await MultiplexingStream.CreateAsync(sslStream);

                            foreach (IKanal kanal in lstKanäle)
                            {
                                // Each channel is offered in its own task because
                                // OfferChannelAsync completes only when the other side accepts a
                                // channel of that name.
                                Task.Run(async () =>
                                {
                                    _logger.Debug("OfferChannelAsync(" + kanal.KanalBezeichnung + ")");
                                    var channel = await mp.OfferChannelAsync(kanal.KanalBezeichnung);
                                    _logger.Debug("JsonRpc.Attach (" + kanal.KanalBezeichnung + ")");
                                    var rpc = new StreamJsonRpc.JsonRpc(JsonRpcFunktionen.BuildMessageHandler(this._messageFormatter, channel.AsStream()));
                                    rpc.AddLocalRpcTarget(kanal);
                                    rpc.StartListening();
                                    // Raised after StartListening, so handlers get a connection
                                    // that already processes messages.
                                    this.ClientConnected?.Invoke(this, kanal.KanalBezeichnung, rpc);
                                });
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failed handshake or stream setup affects only this client.
                            this._logger.Error(ex, "Verbindungsaufbau");
                        }
                    });

                }
                catch (Exception ex)
                {

                    // An error while accepting is logged. The loop goes on to the next connection.
                    Funktionen.Logger.Error("", ex);
                }

            }

            // Abort listening, unless a later start already runs its own loop on this listener
            if (serverCts == _serverCts) _TcpListener.Stop();


        }


        /// <summary>
        /// Needs a certificate, because only encrypted connections are served. Any earlier run is
        /// stopped before the new one begins.
        /// </summary>
        public void StartMitSsl(IEnumerable<IKanal> kanäle, X509Certificate2 sslCertifikat)
        {
            this._logger.TraceStart();

            if (sslCertifikat == null) throw new System.NotSupportedException("Ein SSL Zertifikat muss angegeben sein. Es werden nur verschlüsselte Verbindungen unterstützt.");

            this.Stop();

            // The previous loop keeps its own cancelled source and exits after its current pass.
            this._serverCts = new CancellationTokenSource();

            // Start listening to incoming connections in another thread
            Task.Run(() => this._Start(sslCertifikat, kanäle), this._serverCts.Token);

        }


        /// <summary>
        /// Requests cancellation and stops the listener, so a waiting AcceptTcpClient ends and the
        /// port is closed. Before the first start it does nothing.
        /// </summary>
        public void Stop()
        {
            if (this._serverCts != null)
            {
                this._serverCts.Cancel();
                this._TcpListener.Stop();
            }
        }
    }
}
