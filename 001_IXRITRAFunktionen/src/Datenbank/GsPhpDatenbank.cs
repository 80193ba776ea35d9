/*
 * Forwards SQL to a remote HTTP endpoint and returns the answer as JSON. Every query builds the
 * same form body with getPostData and POSTs it to the URL in Einstellungen.ConnectionString. All
 * requests go through the one GsHttpClient created in the constructor. The reply is parsed either
 * as a raw JsonArray (QueryAsync) or as typed rows (QueryAsync<T>). The scalar, single and first
 * helpers all run on these two methods and differ only in how many result rows they accept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;


using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace IXRITRA.Funktionen.Datenbank
{
    public class GsPhpDatenbank
    {

        private GsHttpClient _httpClient;
        public VerbindungsEinstellungen Einstellungen { get; }

        private string ApiKey { get; }
        public class VerbindungsEinstellungen
        {
            /// <summary>
            /// Used as the target URL of every POST. It is read on each request, so a change
            /// affects later calls.
            /// </summary>
            public string? ConnectionString { get; set; }
        }



        public GsPhpDatenbank(VerbindungsEinstellungen Einstellungen, string apiKey)
        {
            this.Einstellungen = Einstellungen;

            ApiKey = apiKey;
            _httpClient = new GsHttpClient();
        }

        public async Task<JsonArray?> ExecuteReaderAsync(string commandText, object? parameters = null)
        {

            JsonArray? erg = await QueryAsync(commandText, parameters);
            return erg;
        }


        /// <summary>
        /// Builds the form fields sent with every call: the SQL text, the parameters serialized to
        /// JSON and the API key. A null becomes the text "null"; new { id = 3 } becomes {"id":3}.
        /// </summary>
        private Dictionary<string, string> getPostData(string commandText, object? parameters = null)
        {

            var daten = new Dictionary<string, string>
{
    { "sql", commandText },
    { "params", JsonSerializer.Serialize(parameters) },
    { "api_Key", ApiKey }
};

            return daten;
        }


        public async Task<JsonArray?> QueryAsync(string commandText, object? parameters = null)
        {
            var data = getPostData(commandText, parameters);

            var content = new FormUrlEncodedContent(data);

            try
            {
                var response = await _httpClient.PostAsync(Einstellungen.ConnectionString, content);

                // A non-success HTTP status throws here, before the body is parsed.
                response.EnsureSuccessStatusCode();
                try
                {
                    var ret = await response.Content.ReadFromJsonAsync<JsonArray>();

                    return ret;
                }
                catch (Exception)
                {
                    // If the body is not a JSON array, the raw reply text becomes the exception
                    // message, so error texts from the endpoint reach the caller.
                    throw new Exception(await response.Content.ReadAsStringAsync());
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }




        public async Task<T?> ExecuteScalarAsync<T>(string commandText, object? parameters = null)
        {
            JsonArray? erg = await QueryAsync(commandText, parameters);

            // Takes the first property of the first row. For T=int, a reply [{"anz":5}] yields 5.
            // An empty or null array yields default(T).
            if (erg != null && erg.Count > 0)
                return JsonSerializer.Deserialize<T>(erg[0]!.AsObject().First().Value!);
            else
                return default(T);
        }





        public async Task<T> QuerySingleAsync<T>(string commandText, object? parameters = null)
        {
            IEnumerable<T> itms = await QueryAsync<T>(commandText, parameters);
            // Exactly one row is accepted; zero or several rows throw.
            if (itms.Count() == 1) return itms.First();
            throw new InvalidOperationException($"Ergebnismenge != 1");
        }


        public async Task<T?> QuerySingleOrDefaultAsync<T>(string commandText, object? parameters = null)
        {
            IEnumerable<T> erg = await QueryAsync<T>(commandText, parameters);
            // Zero rows give default(T), one row gives that row, and more rows throw.
            switch (erg.Count())
            {
                case 0:
                    return default(T);
                case 1:
                    return erg.First();
                default:
                    throw new InvalidOperationException($"Ergebnismenge != 0 oder 1");
            }
        }



        public async Task<T> QueryFirstAsync<T>(string commandText, object? parameters = null)
        {
            IEnumerable<T> erg = await QueryAsync<T>(commandText, parameters);
            if (erg.Any()) return erg.First();

            throw new InvalidOperationException($"Ergebnismenge != 0 oder 1");
        }
        public async Task<T?> QueryFirstOrDefaultAsync<T>(string commandText, object? parameters = null)
        {
            IEnumerable<T> erg = await QueryAsync<T>(commandText, parameters);
            // An empty result gives default(T) instead of throwing.
            return erg.FirstOrDefault();

        }



        public async Task<IEnumerable<T>?> QueryAsync<T>(string commandText, object? parameters = null)
        {
            var data = getPostData(commandText, parameters);

            var content = new FormUrlEncodedContent(data);


            try
            {
                var response = await _httpClient.PostAsync(Einstellungen.ConnectionString, content);
                response.EnsureSuccessStatusCode();


                try
                {
                    // Sends the same request as QueryAsync, but maps each array element directly
                    // onto T. The catch below again turns a body that does not fit into an
                    // exception carrying the raw reply.
                    var ret = await response.Content.ReadFromJsonAsync<IEnumerable<T>>();

                    return ret;
                }
                catch (Exception)
                {
                    throw new Exception(await response.Content.ReadAsStringAsync());
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }




    }
}
