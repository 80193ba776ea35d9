/*
 * Routes incoming JSON-RPC messages to registered services and sends the outcome back as
 * JavaScript through the channel. Services are keyed by DienstName, and a method string
 * "Dienst.Methode" picks both the service and its method. A result is serialized and passed to
 * window.resolveJsRpc with the request id, and an exception message goes to window.rejectJsRpc. A
 * message that deserializes to null, lacks exactly one dot or names an unregistered service gets
 * no reply.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Text.Json;

namespace JallaTia.Data.AngularBridge
{
    /// <summary>
    /// Verwalter für die gebündelten JSON-RPC Aufrufe zwischen Angular und .NET.
    /// </summary>
    public class AngularRpcDienstVerwalter
    {
        private readonly IAngularRpcKanal _kanal;
        private readonly Dictionary<string, IAngularRpcDienst> _dienste = new Dictionary<string, IAngularRpcDienst>();

        public AngularRpcDienstVerwalter(IAngularRpcKanal kanal)
        {
            _kanal = kanal;
        }

        public void DienstRegistrieren(IAngularRpcDienst dienst)
        {
            // A second service with the same DienstName replaces the first, because the indexer
            // overwrites the entry.
            _dienste[dienst.DienstName] = dienst;
        }

        public async Task VerarbeiteNachrichtAsync(string json)
        {
            var anfrage = JsonSerializer.Deserialize<AngularRpcNachricht>(json);
            if (anfrage == null) return;

            // Aufteilung in Dienstname.Methodenname
            string[] teile = anfrage.Method.Split('.');
            // Exactly one dot is required: "Kunden.Laden" splits into two parts, while "Laden" or
            // "a.b.c" are dropped without any reply.
            if (teile.Length == 2)
            {
                string dienstName = teile[0];
                string methodenName = teile[1];

                if (_dienste.ContainsKey(dienstName))
                {
                    var dienst = _dienste[dienstName];

                    // A non-JsonElement Params becomes default(JsonElement), whose ValueKind is
                    // Undefined, meaning no parameters. Exceptions from the service or from
                    // sending the answer both become a rejection.
                    try
                    {
                        // Die delegierte Ausführung vollzieht der spezifische Dienst!
                        object ergebnis = await dienst.MethodeAusfuehrenAsync(methodenName, anfrage.Params is JsonElement parameter ? parameter : default);
                        await AntwortSenden(anfrage.Id, ergebnis);
                    }
                    catch (Exception ex)
                    {
                        await FehlerSenden(anfrage.Id, ex.Message);
                    }
                }
            }
        }

        private async Task AntwortSenden(string id, object daten)
        {
            string json = JsonSerializer.Serialize(daten);
            await _kanal.SendeJavaScriptAsync($"window.resolveJsRpc({JsonSerializer.Serialize(id)}, {json})");
        }

        private async Task FehlerSenden(string id, string fehler)
        {
            await _kanal.SendeJavaScriptAsync($"window.rejectJsRpc({JsonSerializer.Serialize(id)}, {JsonSerializer.Serialize(fehler)})");
        }
    }

    /// <summary>
    /// Datenstruktur für eingehende JSON-RPC Aufrufe.
    /// </summary>
    public class AngularRpcNachricht
    {
        [System.Text.Json.Serialization.JsonPropertyName("id")]
        public string Id { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("method")]
        public string Method { get; set; }

        /// <summary>
        /// System.Text.Json fills an object-typed property with a JsonElement, which the type check
        /// in VerarbeiteNachrichtAsync relies on.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("params")]
        public object Params { get; set; }
    }
}
