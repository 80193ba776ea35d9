/*
 * Fetches land values (Bodenrichtwerte) for one parcel identifier from the Baden-Württemberg REST
 * service and turns each returned sub-area into a BRWErgebnis. The public GetBodenRichtwerte
 * overloads decide which years to request, and each request goes through GetBodenRichtwerteINTERN.
 * That method builds the URL, downloads the JSON, deserializes it into Flurstuecksdaten and
 * converts the codes through BorisFactory. Only land values are supported: the existence checks
 * return fixed answers without contacting the service, and the property-value method throws.
 */
using IXRITRA.Funktionen.Boris.IRW;
using IXRITRA.Logging;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Properties = IXRITRA.Funktionen.Boris.IRW.Properties;

namespace IXRITRA.Funktionen.Boris.BW
{
    public class BorisBW : iBoris
    {
        /// <summary>
        /// The {flst} and {jahr} placeholders are filled by plain string replacement with the
        /// stored parcel identifier and the requested year.
        /// </summary>
        private const string constUrl = "https://www.gutachterausschuesse-bw.de/borisbw-gstb-rest/v1/flurstueck/{flst}/{jahr}";

        public bool kannBRW => true;
        public bool kannIRW => false;


        private ILogger logger = Serilog.Log.ForContext<BorisBW>();
        /// <summary>
        /// Set once in the constructor and inserted into every request URL.
        /// </summary>
        private string _flstkennzeichen = "";

        public BorisBW(string flstkennzeichen)
        {
            _flstkennzeichen = flstkennzeichen;
        }

        /// <summary>
        /// When true, a request for an explicit year is repeated once for that year and then tried
        /// for the previous year if the result is still empty or failed; in this mode null is never
        /// returned.
        /// </summary>
        public bool WertermittlungsModus { get; set; }

        /// <summary>
        /// Fixed answers: land values are always reported as present and property values as absent.
        /// </summary>
        public Task<ExistAntwort> ExistBRW() => Task.FromResult(new ExistAntwort() { exists = true });
        public Task<ExistAntwort> ExistIRW() => Task.FromResult(new ExistAntwort() { exists = false });
        public async Task<List<BRWErgebnis>> GetBodenRichtwerte()
        {
            // -1 is the sentinel that the other overload reads as "latest available year".
            return await GetBodenRichtwerte(-1);
        }
        public async Task<List<BRWErgebnis>> GetBodenRichtwerte(int Jahr)
        {
            logger.TraceStart("GetBodenRichtwerte");
            logger.Information("für das Jahr {0}", Jahr);
            // Example: in 2025 the loop requests 2025, then 2024, and so on. It stops at the first
            // non-empty list, at a null result from a failure, or after 1900 has been tried. If
            // every year is empty, the last empty list is returned.
            if (Jahr == -1)
            {
                int jetzt = DateTime.Now.Year;
                List<BRWErgebnis> ergebnis = null;
                do
                {
                    ergebnis = await GetBodenRichtwerteINTERN(jetzt);
                    jetzt--;
                } while (ergebnis != null && !ergebnis.Any() && jetzt >= 1900);
                return ergebnis;
            }
            if (WertermittlungsModus)
            {
                List<BRWErgebnis> ergebnis = await GetBodenRichtwerteINTERN(Jahr);
                if (ergebnis == null || !ergebnis.Any())
                { 
                    // The second call asks for the same year again; only the third call falls back
                    // to Jahr-1.
                    ergebnis = await GetBodenRichtwerteINTERN(Jahr);
                }
                if (ergebnis == null || !ergebnis.Any())
                { 
                    ergebnis = await GetBodenRichtwerteINTERN(Jahr-1);
                }

                return ergebnis ?? new List<BRWErgebnis>();
            }
            // Outside that mode a single request is made, and a null from a failure reaches the
            // caller unchanged.
            return await GetBodenRichtwerteINTERN(Jahr);
        }

        /// <summary>
        /// Returns an empty list when no data exists (also on a 404). Any other failure
        /// gives null, which callers use to stop retrying.
        /// </summary>
        private async Task<List<BRWErgebnis>> GetBodenRichtwerteINTERN(int Jahr)
        {
            // Starts empty so that the no-data cases (no parcel identifier, no sub-areas, 404)
            // return an empty list rather than null, which keeps the year loop going.
            List<BRWErgebnis> ergebnis = new List<BRWErgebnis>();
            string url = constUrl.Replace("{flst}",_flstkennzeichen).Replace("{jahr}",Jahr.ToString());
            using (GsWebClient c = new GsWebClient())
            {
                try
                {
                    logger.Verbose("DownloadStringTaskAsync({0})", url);
                    string jsonString = await c.DownloadStringTaskAsync(url);
                    logger.Verbose("Ergebnis {0}", jsonString);
                    var flst = JsonSerializer.Deserialize<Flurstuecksdaten>(jsonString);
                    // A response without a parcel identifier is treated as "no data for this
                    // year".
                    if (flst != null && !string.IsNullOrWhiteSpace( flst.flurstueckskennzeichen))
                    {
                        if (flst.teilflaechen.Any())
                        {
                            logger.Information("{@0} Teilflächen gefunden",flst.teilflaechen);
                            // Each sub-area becomes one result: the municipality name serves as
                            // the address, the double BRW is cast to decimal, and the three codes
                            // are mapped through BorisFactory.
                            foreach (var item in flst.teilflaechen)
                            {
                                BRWErgebnis a = new BRWErgebnis();
                                a.Stand = item.STAG;
                                a.Adresse = flst.gemeinde_name;
                                a.Bodenrichtwert = (decimal)item.BRW;
                                a.Nutzungsart = BorisFactory.GetNutzungsartByNUTA(item.NUTA);
                                a.Nutzungsart2 = BorisFactory.GetNutzungsartByERGNUTA(item.ERGNUTA);
                                a.Entwicklungszustand = BorisFactory.GetEntwicklungszustandByENTW(item.ENTW);
                                a.Geschosszahl = item.GEZ;
                                ergebnis.Add(a);
                            }
                        }
                        else
                        {
                            logger.Warning("flst hat keine Teilflächen");
                        }
                    }
                    else
                    {
                        logger.Information("für das Jahr {0}, sind keine Daten vorhanden", Jahr);
                    }
                }
                catch (System.Net.WebException ex)
                {
                    // A 404 falls through to the empty list. Any other HTTP status, a WebException
                    // without an HTTP response, or any other exception returns null.
                    var s = ex.Response;
                    if (s is System.Net.HttpWebResponse httpResponse)
                    {
                        if (httpResponse.StatusCode == System.Net.HttpStatusCode.NotFound)
                        {
                            logger.Information("für das Jahr {0}, sind keine Daten vorhanden", Jahr);
                        }
                        else
                        {
                            logger.Error(ex, $"FEHLER: Ein HTTP-Fehler ist aufgetreten ({httpResponse.StatusCode} - {httpResponse.StatusDescription}) beim Zugriff auf '{url}'.");
                            return null;
                        }
                    }
                    else
                    {
                        logger.Error(ex, ex.ToString());
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex, ex.ToString());
                    return null;
                }

            }
            return ergebnis;
        }


        /// <summary>
        /// Always throws, in line with kannIRW being false.
        /// </summary>
        public Task<List<Properties>> GetImmobilienrichtwerte(int Jahr)
        {
            throw new NotSupportedException("IRW Daten können nicht über die Schnittstelle abgerufen werden");
        }
    }
}
