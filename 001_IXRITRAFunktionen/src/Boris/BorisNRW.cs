/*
 * Queries the BRW and IRW services of an online order service for one search term, either checking
 * whether data exists or downloading the values themselves. The constructor fixes how the term is
 * read (address, coordinates or Flurstück identifier) and the term itself. Every request URL is
 * built from these two values: one of six templates gets its %Service% placeholder replaced, and a
 * GeoJSON-style Feature is appended as the data parameter. The Get methods then pick features for
 * a requested year, falling back to neighbouring years. Each public method opens its own
 * GsWebClient, so no call order is required, but KoordinatenReferenzSystem and
 * WertermittlungsModus must be set before the call that uses them.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace IXRITRA.Funktionen.Boris
{
    public class BorisNRW
    {
        /// <summary>
        /// Chooses which URL builder the switches call; any value outside the three handled cases
        /// makes GetExistUrl, GetBRWDataUrl and GetIRWDataUrl return null.
        /// </summary>
        private eArtDesAbrufes _artDesAbrufes;

        /// <summary>
        /// The templates come in exists/get pairs per lookup kind; %Service% is replaced by the
        /// upper-cased service name, and the payload is appended after data=.
        /// </summary>
        private readonly string urlExistByLocation = $"https://www.gis-rest.nrw.de/borisplus/orderService/exists%Service%byLocation.json?data=";
        private readonly string urlGetByLocation = $"https://www.gis-rest.nrw.de/borisplus/orderService/get%Service%byLocation.json?data=";
        /// <summary>
        /// Both coordinate templates use a different path prefix from the address and Flurstück
        /// templates.
        /// </summary>
        private readonly string urlExistsByCoords = $"https://www.gis-rest.nrw.de/grs/rest/borisplus/orderService/exists%Service%byCoords.json?data=";
        private readonly string urlGetByCoords = $"https://www.gis-rest.nrw.de/grs/rest/borisplus/orderService/get%Service%byCoords.json?data=";
        private readonly string urlExistsByFlurstueck = $"https://www.gis-rest.nrw.de/borisplus/orderService/exists%Service%byFlurstueck.json?data=";
        private readonly string urlGetByFlurstueck = $"https://www.gis-rest.nrw.de/borisplus/orderService/get%Service%byFlurstueck.json?data=";

        /// <summary>
        /// Inserted unchanged into the payload; for coordinate lookups it becomes the contents of
        /// the coordinates array, so "350000.5,5650000.2" yields [350000.5,5650000.2].
        /// </summary>
        private string _Suchbegriff = "";

        /// <summary>
        /// Definiert die Ausgabe des Koordinatensystems für die Antwort mit Koordinaten. 
        /// Dieser Parameter ist optional. (EPSG:25832, EPSG:25833, EPSG:3857, EPSG:4326)
        /// </summary>
        public string KoordinatenReferenzSystem { get; set; } = "EPSG:25832";

        private bool KoordinatenSystem = false;

        /// <summary>
        /// When true, both year filters first try the year after the requested one before falling
        /// back to that year and then the year before.
        /// </summary>
        public bool WertermittlungsModus { get; set; } = false;

        /// <summary>
        /// Both values stay fixed for the lifetime of the instance; a blank or whitespace search
        /// term makes every URL builder return null.
        /// </summary>
        public BorisNRW(eArtDesAbrufes artDesAbrufes, string Suchbegriff)
        {
            _artDesAbrufes = artDesAbrufes;
            _Suchbegriff = Suchbegriff;
        }

        private Uri GetExistUrl(string Service)
        {
            switch (_artDesAbrufes)
            {
                case eArtDesAbrufes.Koordinaten:
                    return GetExistUrlKoordinate(Service);
                case eArtDesAbrufes.Adresse:
                    return GetExistUrlAdresse(Service);
                case eArtDesAbrufes.Flurstueckskennzeichen:
                    return GetExistUrlFlurstueckskennzeichen(Service);
                default:
                    return null;
            }
        }

        /// <summary>
        /// The payload is plain JSON with the term under properties.flurstueck, e.g. term X gives
        /// {"type":"Feature","properties":{"flurstueck":"X"}}.
        /// </summary>
        private Uri GetExistUrlFlurstueckskennzeichen(string Service)
        {
            if (!string.IsNullOrWhiteSpace(_Suchbegriff))
                return new Uri(urlExistsByFlurstueck.Replace("%Service%", Service.ToUpper()) + "{\"type\":\"Feature\",\"properties\":{\"flurstueck\":\"" + _Suchbegriff + "\"}}");
            else
                return null;
        }

        /// <summary>
        /// Same payload shape as the Flurstück variant, but the term goes under properties.adresse
        /// and the exists-by-location template is used.
        /// </summary>
        private Uri GetExistUrlAdresse(string Service)
        {
            if (!string.IsNullOrWhiteSpace(_Suchbegriff))
                return new Uri(urlExistByLocation.Replace("%Service%", Service.ToUpper()) + "{\"type\":\"Feature\",\"properties\":{\"adresse\":\"" + _Suchbegriff + "\"}}");
            else
                return null;
        }

        /// <summary>
        /// The payload is already percent-encoded (%7b, %22, %5b and %5d stand for braces, quotes
        /// and brackets): a Point geometry whose coordinates are the search term, plus a crs object
        /// whose name is read from KoordinatenReferenzSystem at call time.
        /// </summary>
        private Uri GetExistUrlKoordinate(string Service)
        {
            if (!string.IsNullOrWhiteSpace(_Suchbegriff))
                return new Uri(urlExistsByCoords.Replace("%Service%", Service.ToUpper()) + "%7b%22type%22:%22Feature%22,%22geometry%22:%7b%22type%22:%22Point%22,%22coordinates%22:%5b" + _Suchbegriff + "%5d%7d,%22crs%22:%7b%22type%22:%22name%22,%22properties%22:%7b%22name%22:%22" + KoordinatenReferenzSystem + "%22%7d%7d%7d");
            else
                return null;
        }

        /// <summary>
        /// Same encoded Point payload as GetExistUrlKoordinate, placed on the get template instead
        /// of the exists template.
        /// </summary>
        private Uri GetDataUrlKoordinate(string Service)
        {
            if (!string.IsNullOrWhiteSpace(_Suchbegriff))
                return new Uri(urlGetByCoords.Replace("%Service%", Service.ToUpper()) + "%7b%22type%22:%22Feature%22,%22geometry%22:%7b%22type%22:%22Point%22,%22coordinates%22:%5b" + _Suchbegriff + "%5d%7d,%22crs%22:%7b%22type%22:%22name%22,%22properties%22:%7b%22name%22:%22" + KoordinatenReferenzSystem + "%22%7d%7d%7d");
            else
                return null;
        }

        /// <summary>
        /// Address payload for data retrieval, matching the one built by GetExistUrlAdresse.
        /// </summary>
        private Uri GetDataUrlLocation(string Service)
        {
            if (!string.IsNullOrWhiteSpace(_Suchbegriff))
                return new Uri(urlGetByLocation.Replace("%Service%", Service.ToUpper()) + "{\"type\":\"Feature\",\"properties\":{\"adresse\":\"" + _Suchbegriff + "\"}}");
            else
                return null;
        }

        private Uri GetDataUrlFlurstueckskennzeichen(string Service)
        {
            if (!string.IsNullOrWhiteSpace(_Suchbegriff))
                return new Uri(urlGetByFlurstueck.Replace("%Service%", Service.ToUpper()) + "{\"type\":\"Feature\",\"properties\":{\"flurstueck\":\"" + _Suchbegriff + "\"}}");
            else
                return null;
        }

        /// <summary>
        /// Maps the retrieval kind to the matching get URL for the BRW service; unhandled kinds
        /// give null.
        /// </summary>
        private Uri GetBRWDataUrl()
        {
            switch (_artDesAbrufes)
            {
                case eArtDesAbrufes.Adresse:
                    return GetDataUrlLocation("BRW");

                case eArtDesAbrufes.Koordinaten:
                    return GetDataUrlKoordinate("BRW");
                case eArtDesAbrufes.Flurstueckskennzeichen:
                    return GetDataUrlFlurstueckskennzeichen("BRW");

                default:
                    return null;
            }
        }

        /// <summary>
        /// Same mapping as GetBRWDataUrl, but with the IRW service name.
        /// </summary>
        private Uri GetIRWDataUrl()
        {
            switch (_artDesAbrufes)
            {
                case eArtDesAbrufes.Adresse:
                    return GetDataUrlLocation("IRW");

                case eArtDesAbrufes.Koordinaten:
                    return GetDataUrlKoordinate("IRW");
                case eArtDesAbrufes.Flurstueckskennzeichen:
                    return GetDataUrlFlurstueckskennzeichen("IRW");

                default:
                    return null;
            }
        }

        /// <summary>
        /// Downloads all IRW features and returns those whose stag ends in the chosen year, highest
        /// imrw first. With WertermittlungsModus and Jahr 2023, it tries ".2024", then ".2023",
        /// then ".2022"; without the mode it tries ".2023", then ".2022". No exceptions are caught
        /// here, so download or parse errors reach the caller.
        /// </summary>
        public async Task<List<IRW.Properties>> GetImmobilienrichtwerte(int Jahr)
        {
            List<IRW.Properties> lstData = new List<IRW.Properties>();
            List<IRW.Properties> lstIrw = new List<IRW.Properties>();
            using (GsWebClient c = new GsWebClient())
            {
                Uri Url = GetIRWDataUrl();
                string JsonErg = await c.DownloadStringTaskAsync(Url);
                // Parsed with System.Text.Json into typed classes, whereas the other methods walk
                // Newtonsoft JTokens.
                IRW.IrwErgebnis myDeserializedClass = System.Text.Json.JsonSerializer.Deserialize<IRW.IrwErgebnis>(JsonErg);
                lstData.AddRange(myDeserializedClass.features.Select(x => x.properties).ToList());
                if (WertermittlungsModus)
                {
                    // The match is textual, so stag must end with a dot followed by the year, e.g.
                    // "01.01.2024" for Jahr 2023 in this branch.
                    lstIrw = lstData.Where(x => x.stag.EndsWith($".{Jahr + 1}")).OrderByDescending(x => x.imrw).ToList();
                }
                // The list is still empty here if the mode is off or if nothing matched the
                // following year.
                if (!lstIrw.Any())
                    lstIrw = lstData.Where(x => x.stag.EndsWith($".{Jahr}")).OrderByDescending(x => x.imrw).ToList();
                if (!lstIrw.Any()) // Gibt es nicht, nehmen wir die nächst ältesten
                    lstIrw = lstData.Where(x => x.stag.EndsWith($".{Jahr - 1}")).OrderByDescending(x => x.imrw).ToList();
            }

            return lstIrw;
        }

        /// <summary>
        /// Jahr -1 sends the overload into its unfiltered branch, which returns every feature.
        /// </summary>
        public async Task<List<BRWErgebnis>> GetBodenRichtwerte()
        { 
            return await GetBodenRichtwerte(-1);
        }

        /// <summary>
        /// Returns null when the response is blank, an empty list when any exception occurs
        /// (download, JSON, missing or invalid stag), and otherwise the parsed features, filtered
        /// by year when Jahr is positive.
        /// </summary>
        public async Task<List<BRWErgebnis>> GetBodenRichtwerte(int Jahr)
        {
            List<BRWErgebnis> lst = new List<BRWErgebnis>();
            try
            {
                List<BRWErgebnis> lstData = new List<BRWErgebnis>();
                using (GsWebClient c = new GsWebClient())
                {
                    Uri Url = GetBRWDataUrl();
                    string JsonErg = await c.DownloadStringTaskAsync(Url);
                    if (!string.IsNullOrWhiteSpace(JsonErg))
                    {
                        JToken data = (JToken)JsonConvert.DeserializeObject(JsonErg);
                        JToken features = data.SelectToken("features");
                        foreach (JToken f in features)
                        {
                            var p = f.SelectToken("properties");
                            // A brw value that does not parse as decimal under the current culture
                            // leaves Bodenrichtwert at 0 instead of failing.
                            string value = Convert.ToString(p.SelectToken("brw"));
                            decimal brwToken = 0;
                            decimal.TryParse(value, out brwToken);
                            // The explicit DateTime cast throws if stag is missing or not a date;
                            // the catch below then turns this into an empty list for the whole
                            // call.
                            BRWErgebnis itm = new BRWErgebnis()
                            {
                                Adresse = Convert.ToString(p.SelectToken("geocoding.text")),
                                Bodenrichtwert = brwToken,
                                Stand = (DateTime)(p.SelectToken("stag")),
                            };
                            string entw = Convert.ToString(p.SelectToken("entw"));
                            // The entw, nuta and ergnuta codes are mapped through BorisFactory,
                            // while gez is kept as text.
                            itm.Entwicklungszustand = BorisFactory.GetEntwicklungszustandByENTW(entw);
                            string nutzung = Convert.ToString(p.SelectToken("nuta"));
                            itm.Nutzungsart = BorisFactory.GetNutzungsartByNUTA(nutzung);
                            itm.Geschosszahl = Convert.ToString(p.SelectToken("gez"));
                            string ergnutzung = Convert.ToString(p.SelectToken("ergnuta"));
                            itm.Nutzungsart2 = BorisFactory.GetNutzungsartByERGNUTA(ergnutzung);
                            // GFZ and GRZ are set only when the token is present and parses;
                            // otherwise they keep whatever default BRWErgebnis gives them.
                            if (decimal.TryParse(p.SelectToken("gfz")?.ToString(), out decimal tmpitm))
                                itm.GFZ = tmpitm;
                            if (decimal.TryParse(p.SelectToken("grz")?.ToString(), out tmpitm))
                                itm.GRZ = tmpitm;

                            lstData.Add(itm);
                        }
                        // Filters by Stand.Year with the same fallback as the IRW lookup: Jahr
                        // 2023 in valuation mode tries 2024, then 2023, then 2022. Each result is
                        // ordered by Bodenrichtwert, highest first.
                        if (Jahr > 0)
                        {
                            List<BRWErgebnis> BRW = new List<BRWErgebnis>();

                            if (WertermittlungsModus)
                                BRW = lstData.Where(x => x.Stand.Year == Jahr + 1).OrderByDescending(x => x.Bodenrichtwert).ToList();

                            if (!BRW.Any())
                                BRW = lstData.Where(x => x.Stand.Year == Jahr).OrderByDescending(x => x.Bodenrichtwert).ToList();
                            if (!BRW.Any())
                                BRW = lstData.Where(x => x.Stand.Year == Jahr-1).OrderByDescending(x => x.Bodenrichtwert).ToList();

                            lst.AddRange(BRW);
                        }
                        else
                        {
                            // Without a year, every feature is returned, newest year first and,
                            // within a year, highest value first.
                            lst.AddRange(lstData.OrderByDescending(x => x.Stand.Year).ThenByDescending(x => x.Bodenrichtwert).ToList());
                        }
                    }
                    else
                        return null;
                }
            }
            catch (Exception)
            {
                return new List<BRWErgebnis>();
            }
            return lst;
        }

        /// <summary>
        /// Sets exists to true only if properties.exists is present and true; a blank response or a
        /// missing token gives false. For Flurstück lookups it also copies the parcel data from
        /// geocoding. Any missing field other than nenner throws, and the catch then returns a
        /// freshly constructed ExistAntwort.
        /// </summary>
        public async Task<ExistAntwort> ExistBRW()
        {
            try
            {
                ExistAntwort Rückgabe = new ExistAntwort();
                using (GsWebClient c = new GsWebClient())
                {
                    Uri Url = GetExistUrl("BRW");
                    // Any exception from the download, including one caused by a null URL, lands
                    // in the catch below.
                    string erg = await c.DownloadStringTaskAsync(Url);
                    if (!string.IsNullOrWhiteSpace(erg))
                    {
                        JToken data = (JToken)JsonConvert.DeserializeObject(erg);
                        JToken exists = data.SelectToken("properties.exists");
                        if (exists != null)
                        {
                            if (exists.Value<bool>() == true)
                            {
                                Rückgabe.exists = true;
                                if (_artDesAbrufes == eArtDesAbrufes.Flurstueckskennzeichen)
                                {
                                    Rückgabe.kennzeichen = data.SelectToken("geocoding.kennzeichen").Value<string>();
                                    Rückgabe.gemarkung = data.SelectToken("geocoding.gemarkung").Value<string>();
                                    Rückgabe.gemarkungsnummer = data.SelectToken("geocoding.gemarkungsnummer").Value<int>();
                                    Rückgabe.flur = data.SelectToken("geocoding.flur").Value<int>();
                                    // nenner is optional and becomes 0 when absent, unlike the
                                    // other geocoding fields.
                                    Rückgabe.nenner = (data.SelectToken("geocoding.nenner") == null ? 0 : data.SelectToken("geocoding.nenner").Value<int>());
                                    Rückgabe.zaehler = data.SelectToken("geocoding.zaehler").Value<int>();
                                    // PointD receives the second coordinate first, and the first
                                    // coordinate increased by 32000000, e.g. [350000, 5650000]
                                    // gives (5650000, 32350000).
                                    Rückgabe.coordinates = new PointD(data.SelectToken("geocoding.geometry.coordinates")[1].Value<decimal>(), 32000000 + data.SelectToken("geocoding.geometry.coordinates")[0].Value<decimal>());
                                }
                            }
                            else
                            {
                                Rückgabe.exists = false;
                            }
                        }
                        else
                        {
                            Rückgabe.exists = false;
                        }
                    }
                    else
                    {
                        Rückgabe.exists = false;
                    }
                }
                return Rückgabe;
            }
            catch (Exception)
            {
                return new ExistAntwort();
            }
        }

        /// <summary>
        /// Identical to ExistBRW apart from the service name passed to GetExistUrl, so any change
        /// to one body must be repeated in the other.
        /// </summary>
        public async Task<ExistAntwort> ExistIRW()
        {
            try
            {
                ExistAntwort Rückgabe = new ExistAntwort();
                using (GsWebClient c = new GsWebClient())
                {
                    Uri Url = GetExistUrl("IRW");
                    string erg = await c.DownloadStringTaskAsync(Url);
                    if (!string.IsNullOrWhiteSpace(erg))
                    {
                        JToken data = (JToken)JsonConvert.DeserializeObject(erg);
                        JToken exists = data.SelectToken("properties.exists");
                        if (exists != null)
                        {
                            if (exists.Value<bool>() == true)
                            {
                                Rückgabe.exists = true;
                                if (_artDesAbrufes == eArtDesAbrufes.Flurstueckskennzeichen)
                                {
                                    Rückgabe.kennzeichen = data.SelectToken("geocoding.kennzeichen").Value<string>();
                                    Rückgabe.gemarkung = data.SelectToken("geocoding.gemarkung").Value<string>();
                                    Rückgabe.gemarkungsnummer = data.SelectToken("geocoding.gemarkungsnummer").Value<int>();
                                    Rückgabe.flur = data.SelectToken("geocoding.flur").Value<int>();
                                    // As in ExistBRW, a missing nenner gives 0.
                                    Rückgabe.nenner = (data.SelectToken("geocoding.nenner") == null ? 0 : data.SelectToken("geocoding.nenner").Value<int>());
                                    Rückgabe.zaehler = data.SelectToken("geocoding.zaehler").Value<int>();
                                    // Same coordinate swap and 32000000 offset as in ExistBRW.
                                    Rückgabe.coordinates = new PointD(data.SelectToken("geocoding.geometry.coordinates")[1].Value<decimal>(), 32000000 + data.SelectToken("geocoding.geometry.coordinates")[0].Value<decimal>());
                                }
                            }
                            else
                            {
                                Rückgabe.exists = false;
                            }
                        }
                        else
                        {
                            Rückgabe.exists = false;
                        }
                    }
                    else
                    {
                        Rückgabe.exists = false;
                    }
                }
                return Rückgabe;
            }
            catch (Exception)
            {
                return new ExistAntwort();
            }
        }
    }
}
