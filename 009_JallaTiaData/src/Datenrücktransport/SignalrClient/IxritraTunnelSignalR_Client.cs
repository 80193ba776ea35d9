/*
 * Sends request/response calls through a SignalR hub tunnel and matches each response to its
 * request by message id. AnfrageStellenAsync makes sure a connection exists and wraps the URL and
 * post data in an RpcNachricht. It registers a TaskCompletionSource under the message's
 * NachrichtenId and invokes SendeRpc on the hub. The hub's EmpfangeRpc callback hands incoming
 * messages to Nachrichtempfangen, which completes the matching source. The pending-request
 * dictionary is the state shared by the sending and receiving sides, and a static lock runs
 * connection setup one attempt at a time across all instances.
 */
using IXRITRA.Logging;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace JallaTia.Data.Datenrücktransport.SignalrClient {
    public class IxritraTunnelSignalR_Client {
        private ILogger logger;
        /// <summary>
        /// Null until the first successful connect, and set back to null when a connect attempt
        /// throws.
        /// </summary>
        internal HubConnection _signalr = null;

        // Pending requests waiting for responses
        private readonly ConcurrentDictionary<string, TaskCompletionSource<object>> offeneAnfragen
        = new ConcurrentDictionary<string, TaskCompletionSource<object>>();

        /// <summary>
        /// Sent as x-client-id in the hub URL, as the sender of every request and again inside its
        /// Optionen.
        /// </summary>
        public string UserToken { get; set; }

        /// <summary>
        /// Target of each request. It is taken from a servertoken query parameter when BaseAddress
        /// is set with one.
        /// </summary>
        public string ServerToken { get; set; }

        /// <summary>
        /// Handler for the connection's HTTP requests (e.g. one accepting any certificate); null
        /// uses the default.
        /// </summary>
        public System.Net.Http.HttpMessageHandler HttpMessageHandler { get; set; }
        /// <summary>
        /// Public backing field. Writing it directly skips the servertoken extraction done by the
        /// setter.
        /// </summary>
        public Uri _baseAddrese;
        public Uri BaseAddress {
            get { return _baseAddrese; }
            // If the query contains servertoken, its value becomes ServerToken and the query is
            // removed. Example: query "?servertoken=abc/" gives IndexOf 1; adding 12 skips
            // "servertoken=", leaving "abc/", which is trimmed to "abc".
            set {
                _baseAddrese = value;
                if(!string.IsNullOrWhiteSpace(_baseAddrese.Query) && _baseAddrese.Query.Contains("servertoken")) {
                    ServerToken = _baseAddrese.Query.Substring(_baseAddrese.Query.IndexOf("servertoken") + 12).Trim("/".ToCharArray());
                    UriBuilder uriBuilder = new UriBuilder(_baseAddrese);
                    uriBuilder.Query = string.Empty;
                    _baseAddrese = uriBuilder.Uri;
                }
            }
        }

        /// <summary>
        /// Static, so only one connection attempt runs at a time across all instances of this
        /// class.
        /// </summary>
        private static readonly SemaphoreSlim _verbindungsLock = new SemaphoreSlim(1, 1);

        public IxritraTunnelSignalR_Client() {
            logger = SerilogExtension.Logger.ForContext<IxritraTunnelSignalR_Client>();
        }

        /// <summary>
        /// Only responses are handled; other messages are ignored. TryRemove lets each id complete
        /// its source at most once. A second answer for the same id, or one arriving after its
        /// request already removed the entry, is only logged.
        /// </summary>
        private void Nachrichtempfangen(RpcNachricht paket)  {

            if(paket.IstAntwort) {
                string paketId = paket.NachrichtenId;
                TaskCompletionSource<object> tcs = null;

                if(offeneAnfragen.TryRemove(paket.NachrichtenId, out tcs)) {
                    if(paket.IstFehler) {
                        // A remote error faults the awaiting task, so AnfrageStellenAsync throws
                        // with the response content in the message.
                        tcs.SetException(new Exception($"Remote Fehler: {paket.Inhalt}"));
                    } else if(paket.Inhalt != null) {
                        tcs.SetResult(paket.Inhalt);
                    } else {
                        tcs.SetResult(null);
                    }
                } else {
                    logger.Warning("Unerwartete Antwort für unbekannte ID: " + paketId);
                }
            }
        }

        /// <summary>
        /// Returns true or throws; it never returns false. The state is checked once without the
        /// lock and again inside it, so concurrent callers wait and then reuse the connection the
        /// first one built.
        /// </summary>
        public async Task<bool> MitVerbindungsServerVerbindenAsync() {
            if(_signalr != null && _signalr.State == HubConnectionState.Connected) {
                return true;
            }

            await _verbindungsLock.WaitAsync();
            try
            {
                //weitere suche lohnt nicht, wurde im Lock sicher aufgebaut
                if (_signalr != null && _signalr.State == HubConnectionState.Connected)
                    return true;

                // A connection that exists but is not connected is disposed before a new one
                // replaces it.
                if (_signalr != null)
                    await _signalr.DisposeAsync();

                string tK = Konstanten.AppKey;

                // tunnelkey and x-client-id are appended after a "?", which expects BaseAddress to
                // carry no query. Only WebSockets are allowed, and the buffer limit comes from
                // Konstanten. A set HttpMessageHandler replaces the default one for every
                // connection request.
                _signalr = new HubConnectionBuilder()
                    .WithUrl(BaseAddress?.ToString() + "?tunnelkey=" + tK + "&x-client-id=" + UserToken, opts =>
                    {
                        opts.ApplicationMaxBufferSize = Konstanten.MaxPayloadSizeInBytes;
                        opts.Transports = HttpTransportType.WebSockets;
                        if (HttpMessageHandler != null) opts.HttpMessageHandlerFactory = _ => HttpMessageHandler;
                    })
                    .AddJsonProtocol(opt => {
                        // For example, NachrichtenId and IstAntwort go over the wire with exactly
                        // these names, not in camelCase.
                        opt.PayloadSerializerOptions.PropertyNamingPolicy = null; //Keine Namens Änderung bei Feldern
                    })
                    .WithAutomaticReconnect(new UnendlicheRetryPolicy())
                    .WithServerTimeout(Konstanten.ServerTimeout)
                    .Build();


                // Registered before StartAsync, so no response arrives without a handler. It
                // passes the first argument on and completes at once.
                _signalr.On("EmpfangeRpc", new Type[] { typeof(RpcNachricht) }, (object[] args, object state) =>
                {
                    var nachricht = (RpcNachricht)args[0];
                    Nachrichtempfangen(nachricht);
                    return Task.CompletedTask;
                }, null);

                await _signalr.StartAsync();
                return true;
            }
            catch (Exception err)
            {
                logger.Error(err, "SignalR-Verbindung fehlgeschlagen:");
                _signalr = null;
                throw;
            }
            finally
            {
                _verbindungsLock.Release();
            }
        }

        /// <summary>
        /// Sends a request for praefix plus pfad and returns the reply as T; for example, "api/"
        /// and "kunden" give the Url "api/kunden". postData is serialized to a JSON string, or
        /// stays null when absent. Without a timeout it waits until a response arrives, and errors
        /// from connecting propagate to the caller.
        /// </summary>
        public async Task<T> AnfrageStellenAsync<T>(string praefix, string pfad, object postData = null, TimeSpan? timeout = null) {
            await MitVerbindungsServerVerbindenAsync();
            var nachricht = new RpcNachricht (this.UserToken, this.ServerToken ) {
                Kanal = "WebApiKanalSignalR",
                Aktion = "GetAsyncRAW",
            };

            string serializedPostData = null;
            if(postData != null) {
                serializedPostData = JsonSerializer.Serialize(postData);
            }

            nachricht.Inhalt = new System.Collections.Generic.Dictionary<string, object> {
                {"Url",  $"{praefix}{pfad}" },
                {"Optionen",  new System.Collections.Generic.Dictionary<string,object>
                    {
                        { "UserToken",  this.UserToken },
                        { "PostData", serializedPostData }
                    }
                }
            };

            // The source is registered before the message is sent, so even an immediate reply
            // finds its entry.
            var tcs = new TaskCompletionSource<object>();
            try
            {
                // 2. Request-Tracking registrieren
                offeneAnfragen.TryAdd(nachricht.NachrichtenId, tcs);

                // 3. Nachricht senden
                if (_signalr != null)
                    await _signalr.InvokeAsync("SendeRpc", nachricht);

                // 4. Auf Antwort warten (beliebiger JSON-Typ)
                object result;
                // When the timeout expires, the source is cancelled and the await throws a
                // cancellation exception, which is logged and rethrown. The finally block then
                // drops the entry.
                if (timeout.HasValue)
                {
                    using (var timeoutCts = new CancellationTokenSource(timeout.Value))
                    {
                        timeoutCts.Token.Register(() => tcs.TrySetCanceled());
                        result = await tcs.Task;
                    }
                }
                else
                {
                    result = await tcs.Task;
                }

                // Auto-Deserialisierung
                if (result is JsonElement jsonElement) {
                    // A reply read into an object-typed value arrives as a JsonElement, so its raw
                    // JSON is deserialized into T.
                    return JsonSerializer.Deserialize<T>(jsonElement.GetRawText());
                }

                // Any other value is cast directly; a value whose type does not match T throws
                // InvalidCastException.
                return (T)result; // Bereits typsicher
            }
            catch (Exception error)
            {

                logger.Error(error, "SignalR-Verbindung fehlgeschlagen:");
                throw;
            }
            finally
            {
                // 6. Tracking entfernen
                offeneAnfragen.TryRemove(nachricht.NachrichtenId, out var _);
            }
        }
    }
}
