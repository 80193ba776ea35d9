/*
 * Turns a place name with an optional street and house number into geocoding results; street and
 * number default to empty and the country to "DEU".
 */
using System.Collections.Generic;

namespace IXRITRA.Funktionen.Geokodierer
{
    public interface IGsGeocoder
    {
        List<GeokoderErgebnis> GetData(string Ortsname, string Straße = "", string Hausnummer = "", string Land = "DEU");
    }
}
