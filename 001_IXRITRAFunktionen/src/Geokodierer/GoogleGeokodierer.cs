/*
 * Sends an address made from street, house number, place and country to the Google Geocoding JSON
 * service. Each result becomes a GeokoderErgebnis with coordinates and address parts. Without an
 * API key it returns an empty list and sends no request. Each call uses its own WebClient and
 * blocks until the answer arrives.
 */
using System.Collections.Generic;
using System.Net;
using System.Web;
using System.Text;
using Newtonsoft.Json.Linq;

namespace IXRITRA.Funktionen.Geokodierer
{
    /* API Key abrufen unter http://code.google.com/apis/console */


    public class GoogleGeokodierer : IGsGeocoder
    {


        /// <summary>
        /// The API key given to the constructor.
        /// </summary>
        private string Parameter { get; set; }

        /// <summary>
        /// Einstellung: Adresse des Geokodierdienstes
        /// </summary>
        public static string Dienstadresse { get; set; } = "https://maps.googleapis.com/maps/api/geocode/json";

        public GoogleGeokodierer(string APIKey)
        {
            this.Parameter = APIKey;
        }

        
        /// <summary>
        /// Empty parts are left out of the address. Land defaults to "DEU".
        /// </summary>
        public List<GeokoderErgebnis> GetData(string Ortsname, string Straße = "", string Hausnummer = "", string Land = "DEU")
        {
            var lstRet = new List<GeokoderErgebnis>();

            if (string.IsNullOrWhiteSpace(this.Parameter))
            {
                return lstRet;
            }
            // A Land that already starts with a comma is kept as it is. Otherwise "DEU" becomes
            // ",DEU".
            if (!Land.StartsWith(",")) Land = "," + Land;

            string suchergebnis = "";

            // Parts are joined by single spaces in the order street, number, place. For example,
            // only "Bonn" gives "Bonn,DEU".
            if (Straße.Length > 0) suchergebnis = Straße;
            if (Hausnummer.Length > 0)
            {
                if (suchergebnis.Length > 0) suchergebnis = suchergebnis + " " + Hausnummer; else suchergebnis = Hausnummer;
            }
            if (Ortsname.Length > 0)
            {
                if (suchergebnis.Length > 0) suchergebnis = suchergebnis + " " + Ortsname; else suchergebnis = Ortsname;
            }

            // The country closes the address, e.g. "Hauptstr 5 Bonn,DEU".
            suchergebnis = suchergebnis + Land;

            // Encoding keeps spaces and commas from breaking the query string.
            suchergebnis = HttpUtility.UrlEncode(suchergebnis);

            string GotAPIKey = this.Parameter;


            //URL zusammenbauen

            string AbfrageURI = Dienstadresse + "?address=" + suchergebnis + "&sensor=false&language=de&key=" + GotAPIKey;

            using (WebClient wc = new WebClient())
            {
                string geoQuery = Encoding.UTF8.GetString(wc.DownloadData(AbfrageURI));

                JObject jsonResult = JObject.Parse(geoQuery);
                // Each element of "results" becomes one entry, in the order the service returns
                // them.
                foreach (var result in jsonResult["results"])
                {
                    bool recordValid = true;

                    if (recordValid)
                    {
                        var jsonAddress_components = result["address_components"];

                        var gr = new GeokoderErgebnis();
                        gr.FormatierteAdresse = (string)result["formatted_address"];
                        // When there is no location, Koordinate stays unset. Latitude and
                        // longitude are narrowed to float.
                        var jsonLocation = result.SelectToken("geometry.location");
                        if (jsonLocation != null)
                        {
                            gr.Koordinate = new GeokoderKoordinate(
                                (float)jsonLocation["lat"],
                                (float)jsonLocation["lng"]);
                        }
                        foreach (var jsonAddressComponent in jsonAddress_components)
                        {
                            // Only the first entry of each component's "types" array is compared,
                            // so a component listed first as another type is ignored. A later
                            // component of the same type overwrites an earlier one.
                            if (((string)(jsonAddressComponent["types"].First).ToString()) == "street_number") gr.Hausnummer = (jsonAddressComponent["long_name"]).ToString();
                            if (((string)(jsonAddressComponent["types"].First).ToString()) == "route") gr.Straße = (jsonAddressComponent["long_name"]).ToString();
                            if (((string)(jsonAddressComponent["types"].First).ToString()) == "locality") gr.Ort = (jsonAddressComponent["long_name"]).ToString();
                            if (((string)(jsonAddressComponent["types"].First).ToString()) == "postal_code") gr.Postleitzahl = (jsonAddressComponent["long_name"]).ToString();
                            if (((string)(jsonAddressComponent["types"].First).ToString()) == "sublocality") gr.Ortsteil = (jsonAddressComponent["long_name"]).ToString();
                            if (((string)(jsonAddressComponent["types"].First).ToString()) == "administrative_area_level_1") gr.Bundesland = (jsonAddressComponent["long_name"]).ToString();
                            if (((string)(jsonAddressComponent["types"].First).ToString()) == "administrative_area_level_2") gr.Bezirk = (jsonAddressComponent["long_name"]).ToString();
                            if (((string)(jsonAddressComponent["types"].First).ToString()) == "administrative_area_level_3") gr.Kreis = (jsonAddressComponent["long_name"]).ToString();
                        }

                        // Falls back to the place when no level-3 area was returned.
                        if (string.IsNullOrWhiteSpace(gr.Kreis)) gr.Kreis = gr.Ort;
                        if (!string.IsNullOrWhiteSpace(gr.FormatierteAdresse))
                        {
                            // 13 is the length of ", Deutschland", which is cut from the end.
                            if (gr.FormatierteAdresse.EndsWith(", Deutschland")) gr.FormatierteAdresse = gr.FormatierteAdresse.Remove(gr.FormatierteAdresse.Length - 13, 13);
                        }
                        lstRet.Add(gr);
                    }
                }
                return lstRet;
            }
        }


    }
}
